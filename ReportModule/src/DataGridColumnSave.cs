/*
 * Holds one column's saved layout, namely display position, visibility and width, as plain
 * settable properties.
 */
using System.Xml.Serialization;

namespace ReportModule
{
    public class DataGridColumnSave
    {
        public int DefaultDisplayIndex { get; set; }
        public int DisplayIndex { get; set; }
        public bool IsShow { get; set; }
        public double Width { get; set; }
    }
}
