/*
 * Patches every application folder under the install root with a widget set and then records the
 * patch in an XML settings file. The constructor derives rootPath from the executable's location
 * and reads an optional version from the command line. It then runs CopyFiles, which also fills
 * appid, and after that ChangePremanentData, which writes appid and version. Both steps share
 * bError: every caught exception sets it, and a set flag skips the XML update and shows a failure
 * message. The window is never left open, because the process exits at the end of the constructor.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace CopyFileM2
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Install root: the parent of the folder holding the executable. For example,
        /// C:\App\Patch\CopyFileM2.exe gives C:\App.
        /// </summary>
        String rootPath = "";
        Boolean bError = false;
        /// <summary>
        /// Filled by CopyFiles from the name of the last patched folder. It stays empty when no
        /// folder qualifies, and then no Master2_Appid entry is written.
        /// </summary>
        String appid = "";
        String version = "";

        public MainWindow()
        {
            InitializeComponent();

            string location = System.Reflection.Assembly.GetEntryAssembly().Location;
            System.IO.FileInfo file = new System.IO.FileInfo(location);
            rootPath = file.Directory.Parent.FullName;

            string[] args = Environment.GetCommandLineArgs();

            // args[0] is the program path, so the first real argument is at index 1. Any further
            // arguments are ignored.
            if (args != null && args.Length > 1)
            {
                version = args[1];
            }

            // CopyFiles must run first, because it sets appid, which ChangePremanentData reads.
            CopyFiles();

            if (!bError)
            {
                ChangePremanentData();
            }

            if (bError)
            {
                System.Windows.MessageBox.Show("Patch Failed :(");
            }

            // The process ends here with exit code 1 whether the patch succeeded or failed.
            Environment.Exit(1);
        }
        /// <summary>
        /// Sets Master2_BrowserMode to "1" in every case, and writes Master2_Appid and
        /// CefPatchInstallVer only when their values are non-empty. If the file does not exist,
        /// nothing is written and no error is raised.
        /// </summary>
        private void ChangePremanentData()
        {
            try
            {
                string path = rootPath + @"\I4Framework.PermanentData.xml";

                if (File.Exists(path))
                {
                    Boolean bRet = false;
                    var doc = new System.Xml.XmlDocument();
                    doc.Load(path);

                    System.Xml.XmlNodeList propertys = doc.GetElementsByTagName("property");
                    for (int i = 0; i < propertys.Count; i++)
                    {
                        // This reads the key attribute without a null check. A property element
                        // without key or value throws, ends the whole update and sets bError, which
                        // is then reported as a failed patch.
                        if (propertys[i].Attributes["key"].Value == "Master2_BrowserMode")
                        {
                            bRet = true;
                            propertys[i].Attributes["value"].Value = "1";
                        }
                    }
                    // The file is saved before each later step reloads it from disk, so each step
                    // works on the results of the one before.
                    doc.Save(path);

                    // No existing entry matched, so a new property element is appended directly
                    // under the document's root element.
                    if (bRet == false)
                    {
                        System.Xml.XmlDocument docNew = new System.Xml.XmlDocument();
                        docNew.Load(path);
                        System.Xml.XmlElement nodeViewKey = docNew.CreateElement("property");
                        nodeViewKey.SetAttribute("key", "Master2_BrowserMode");
                        nodeViewKey.SetAttribute("value", "1");
                        System.Xml.XmlNode node = docNew.DocumentElement;
                        node.AppendChild(nodeViewKey);
                        docNew.Save(path);
                    }

                    if (string.IsNullOrEmpty(appid) == false)
                    {
                        Boolean bAppId = false;

                        doc = new System.Xml.XmlDocument();
                        doc.Load(path);

                        propertys = doc.GetElementsByTagName("property");
                        for (int i = 0; i < propertys.Count; i++)
                        {
                            // Every property carrying this key is updated, not only the first one
                            // found.
                            if (propertys[i].Attributes["key"].Value == "Master2_Appid")
                            {
                                bAppId = true;
                                propertys[i].Attributes["value"].Value = appid;
                            }
                        }
                        doc.Save(path);

                        if (bAppId == false)
                        {
                            System.Xml.XmlDocument docNew = new System.Xml.XmlDocument();
                            docNew.Load(path);
                            System.Xml.XmlElement nodeViewKey = docNew.CreateElement("property");
                            nodeViewKey.SetAttribute("key", "Master2_Appid");
                            nodeViewKey.SetAttribute("value", appid);
                            System.Xml.XmlNode node = docNew.DocumentElement;
                            node.AppendChild(nodeViewKey);
                            docNew.Save(path);
                        }
                    }

                    if (string.IsNullOrEmpty(version) == false)
                    {
                        Boolean bVersion = false;

                        doc = new System.Xml.XmlDocument();
                        doc.Load(path);

                        propertys = doc.GetElementsByTagName("property");
                        for (int i = 0; i < propertys.Count; i++)
                        {
                            if (propertys[i].Attributes["key"].Value == "CefPatchInstallVer")
                            {
                                bVersion = true;
                                propertys[i].Attributes["value"].Value = version;
                            }
                        }

                        doc.Save(path);

                        if (bVersion == false)
                        {
                            System.Xml.XmlDocument docNew = new System.Xml.XmlDocument();
                            docNew.Load(path);
                            System.Xml.XmlElement nodeViewKey = docNew.CreateElement("property");
                            nodeViewKey.SetAttribute("key", "CefPatchInstallVer");
                            nodeViewKey.SetAttribute("value", version);
                            System.Xml.XmlNode node = docNew.DocumentElement;
                            node.AppendChild(nodeViewKey);
                            docNew.Save(path);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or writing the XML is only recorded here. Changes
                // saved before the failure stay on disk.
                bError = true;
            }
        }
        /// <summary>
        /// Only subfolders of AppFiles whose Release\Widgets already contain TVChart.dll are
        /// patched. The whole M2CefPatch\Widgets tree is copied into each such folder. A missing
        /// AppFiles folder is skipped without setting an error.
        /// </summary>
        private void CopyFiles()
        {
            if (System.IO.Directory.Exists(rootPath + @"\AppFiles"))
            {
                DirectoryInfo di = new DirectoryInfo(rootPath + @"\AppFiles");
                DirectoryInfo[] presets = di.GetDirectories();
                foreach (DirectoryInfo d in presets)
                {
                    // This try sits inside the loop, so a failure in one application folder does
                    // not stop the others from being patched.
                    try
                    {
                        var fileName = d.FullName + @"\Release\Widgets\TVChart.dll";
                        if (File.Exists(fileName))
                        {
                            // Underscores are removed from the folder name. For example, Acme_01
                            // becomes Acme01.
                            appid = d.Name.Replace("_", "");
                            DirectoryInfo source = new DirectoryInfo(rootPath + @"\M2CefPatch\Widgets");
                            String target = d.FullName + @"\Release\Widgets";
                            CopyTo(source, target, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        bError = true;
                    }
                }
            }
        }
        /// <summary>
        /// filter 0 copies all files, 1 skips thumbs.db and .exe.config files, and 2 copies only
        /// names containing .exe or .dll. Any other value copies nothing, although folders are
        /// still created. Existing files are overwritten.
        /// </summary>
        private void CopyTo(DirectoryInfo source, string destDirectory, bool recursive, int filter = 0)
        {
            try
            {
                var destination = new DirectoryInfo(destDirectory);
                if (!destination.Exists) destination.Create();

                // Copy
                foreach (var file in source.GetFiles())
                {
                    try
                    {
                        if (file.Name == @"TVChart.dll" || file.Name == @"OIList.dll")
                        {
                            if (File.Exists(destination.FullName + @"\" + file.Name))
                            {
                                var checkInfo = FileVersionInfo.GetVersionInfo(file.FullName);
                                var destinationInfo = FileVersionInfo.GetVersionInfo(destination.FullName + @"\" + file.Name);

                                var checkVersion = checkInfo.FileVersion;
                                var destinationVersion = destinationInfo.FileVersion;

                                // A FileVersion string that Version cannot parse throws. The
                                // per-file catch then sets bError, and that file is not copied.
                                Version Fileversion1 = new Version(checkVersion);
                                Version Fileversion2 = new Version(destinationVersion);

                                if (Fileversion1 < Fileversion2)
                                {
                                    continue;
                                }
                            }
                        }

                        if (filter == 1) //為跳過設定檔
                        {
                            // The match is case-sensitive for .exe.config but case-insensitive for
                            // thumbs.db.
                            if (file.Name.ToLower() != "thumbs.db" && file.Name.Contains(".exe.config") == false)//跳過config
                            {
                                Trace.WriteLine("[CopyTo] " + file.FullName + " --> " + destination.FullName + @"\" + file.Name);
                                file.CopyTo(destination.FullName + @"\" + file.Name, true);
                            }
                        }
                        else if (filter == 2)//copy只有執行檔
                        {
                            //copy file(執行檔)
                            if (file.Name.ToLower().Contains(".exe") || file.Name.ToLower().Contains(".dll"))
                            {
                                Trace.WriteLine("[CopyTo] " + file.FullName + " --> " + destination.FullName + @"\" + file.Name);
                                file.CopyTo(destination.FullName + @"\" + file.Name, true);
                            }
                        }
                        else if (filter == 0)//全特
                        {
                            Trace.WriteLine("[CopyTo] " + file.FullName + " --> " + destination.FullName + @"\" + file.Name);
                            file.CopyTo(destination.FullName + @"\" + file.Name, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // This per-file catch lets the rest of the folder continue copying after
                        // one file fails.
                        bError = true;
                    }
                }

                // With recursive set to false, only the top level of the source folder is copied.
                if (!recursive) return;

                foreach (var folder in source.GetDirectories())
                {
                    try
                    {
                        // The separator is added only when neither side already supplies one,
                        // which avoids a doubled backslash. Both branches pass a true value,
                        // because a false one has already returned above.
                        if (destination.FullName.EndsWith(@"\") || folder.Name.StartsWith(@"\")) CopyTo(folder, destination.FullName + folder.Name, true, filter);
                        else CopyTo(folder, destination.FullName + @"\" + folder.Name, recursive, filter);
                    }
                    catch (Exception ex)
                    {
                        bError = true;
                    }

                }
            }
            catch (Exception ex)
            {
                // This catches failures outside the loops, such as being unable to create the
                // destination folder or to list the source folder.
                bError = true;
            }

        }

    }
}
