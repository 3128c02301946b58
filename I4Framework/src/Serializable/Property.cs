using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace I4Framework.Serializable
{
    /// <summary>
    /// A dictionary kept in XML as &lt;property key=".." value=".."/&gt; elements, the form of AppInfo.xml,
    /// I4Framework.App.xml and I4Framework.PermanentData.xml.
    /// </summary>
    public class Property<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string RootElement = "properties";
        private const string Entry = "property";

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>Reads every property element of the current element, or of the whole document when the
        /// reader stands at its start. A later entry of the same key wins.</summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            int depth = reader.Depth;
            bool empty = reader.IsEmptyElement;
            if (reader.NodeType == XmlNodeType.Element && reader.Name == Entry)
            {
                Add(reader);
                depth--;
            }
            if (empty)
            {
                reader.Read();
                return;
            }
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == Entry)
                    Add(reader);
            }
            if (reader.NodeType == XmlNodeType.EndElement)
                reader.Read();
        }

        private void Add(XmlReader reader)
        {
            string key = reader.GetAttribute("key");
            if (key == null)
                return;
            this[Convert<TKey>(key)] = Convert<TValue>(reader.GetAttribute("value") ?? "");
        }

        /// <summary>Writes the entries; on a writer that has written nothing yet, inside a root element.</summary>
        public void WriteXml(XmlWriter writer)
        {
            bool document = writer.WriteState == WriteState.Start;
            if (document)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(RootElement);
            }
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement(Entry);
                writer.WriteAttributeString("key", System.Convert.ToString(pair.Key));
                writer.WriteAttributeString("value", System.Convert.ToString(pair.Value));
                writer.WriteEndElement();
            }
            if (document)
            {
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        private static T Convert<T>(string text)
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
        }
    }
}
