/*
 * Checks the I4Framework permanent-data and property helpers against real XML files in a fresh
 * temporary folder. The constructor sets Prop.AppRootPath and Prop.AppID before any Func call, and
 * Dispose clears both and deletes the folder. Those two static properties are shared state, and
 * the [Collection] attribute keeps this class from running in parallel with other classes in that
 * collection. Global data lives in the root's file, while app data and properties live under
 * Users\<AppID>. ValueInFile reads a stored value straight from disk, so the checks see what the
 * helpers wrote rather than what a Get returns.
 */
using System;
using System.IO;
using System.Xml;
using I4Framework;
using Xunit;

namespace FrontEnd.Tests.I4FrameworkTests
{
    [Collection("I4Framework")]
    public class PermanentDataTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder. The
        /// trailing separator is required because paths below are built by plain concatenation,
        /// e.g. root + "I4Framework.PermanentData.xml".
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "i4f_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public PermanentDataTests()
        {
            Directory.CreateDirectory(root);
            Prop.AppRootPath = root;
            Prop.AppID = "A00026";
        }

        public void Dispose()
        {
            // Resetting the statics keeps a later test in the collection from inheriting this
            // folder, which is deleted on the next line.
            Prop.AppRootPath = null;
            Prop.AppID = null;
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Returns the value attribute of the first property element whose key attribute matches,
        /// or null if no element matches; the root element's name is never checked.
        /// </summary>
        private static string ValueInFile(string path, string key)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement element in doc.GetElementsByTagName("property"))
                if (element.GetAttribute("key") == key)
                    return element.GetAttribute("value");
            return null;
        }

        [Fact]
        public void GlobalDataIsReadFromTheFileTheToolsWriteAndSetValuesSurviveAReload()
        {
            // The file as CopyFileM2 and the installer leave it: property elements under any root.
            string file = root + "I4Framework.PermanentData.xml";
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><I4Framework><property key=\"TCSystemName\" value=\"tc4\" /><property key=\"Master2_BrowserMode\" value=\"1\" /></I4Framework>");

            Assert.Equal("tc4", Func.GetAppGlobalPermanentData("TCSystemName", "", true));
            // A key absent from the file yields the caller's default, here "0".
            Assert.Equal("0", Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false));

            Func.SetAppGlobalPermanentData("TCSystemName", "tc3");
            Func.SetAppGlobalPermanentData("LastLoginTime", "20231201 08:45:00");

            // Set writes through to the same file: the changed key holds its new value and the
            // untouched Master2_BrowserMode entry is kept.
            Assert.Equal("tc3", ValueInFile(file, "TCSystemName"));
            Assert.Equal("1", ValueInFile(file, "Master2_BrowserMode"));
            Assert.Equal("tc3", Func.GetAppGlobalPermanentData("TCSystemName", "", true));
            // A key that did not exist before the Set is added and read back.
            Assert.Equal("20231201 08:45:00", Func.GetAppGlobalPermanentData("LastLoginTime", "", true));
        }

        [Fact]
        public void AppDataAndPropertiesLiveInTheAppsUserFolder()
        {
            Func.SetAppPermanentData("LockMinute", "15");
            Func.SetAppCommonProperty("AlertOrderFail", "1", false);
            Func.SetAppProperty("View", "4");
            Func.ReloadComponentProperty(true);
            Func.ReloadComponentProperty(false);

            // Resolves to <root>Users\A00026\, matching the AppID set in the constructor.
            string users = root + "Users" + Path.DirectorySeparatorChar + "A00026" + Path.DirectorySeparatorChar;
            Assert.Equal("15", ValueInFile(users + "I4Framework.PermanentData.xml", "LockMinute"));
            Assert.Equal("1", ValueInFile(users + "I4Framework.App.xml", "AlertOrderFail"));
            Assert.Equal("15", Func.GetAppPermanentData("LockMinute", "10"));
            Assert.Equal("1", Func.GetAppCommonProperty("AlertOrderFail", "0").ToString());
            // The property getters return objects, so values are compared through ToString.
            Assert.Equal("4", Func.GetAppProperty("View", "100").ToString());
            Assert.Equal("10", Func.GetAppPermanentData("LockPassword", "10"));
            // Writing app-level data must not create the global file in the root.
            Assert.False(File.Exists(root + "I4Framework.PermanentData.xml"));
            // No user value and no default in the app's xpl: the caller's default.
            Assert.Equal("0", Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString());
        }
    }
}
