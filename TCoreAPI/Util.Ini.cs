using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TCoreAPI
{
    /// <summary>
    /// INI file access in the manner of the Windows profile API (GetPrivateProfileString /
    /// WritePrivateProfileString), parsed in C# so that it runs the same everywhere:
    /// sections and keys match without regard to case, values are trimmed, a null key deletes
    /// the section and a null value deletes the key. Files are read and written in the encoding
    /// the caller names ("utf-8"); without one, files are written in the system's ANSI code page, as
    /// by the profile API, and read as UTF-8 when they are valid UTF-8, else in that code page.
    /// </summary>
    public static partial class Util
    {
        private static readonly object iniLock = new object();

        public static string ReadString(string Section, string Key, string Default, string Path)
        {
            return ReadString(Section, Key, Default, Path, null, 0);
        }

        public static string ReadString(string Section, string Key, string Default, string Path, string Encoding)
        {
            return ReadString(Section, Key, Default, Path, Encoding, 0);
        }

        /// <summary>The same with the parameter names some callers give by name (encode:, size:).</summary>
        public static string ReadString(string section, string key, string defaultValue, string path, string encode, int size)
        {
            return ReadString(section, key, defaultValue, path, encode, (uint)Math.Max(size, 0));
        }

        /// <summary>Value of Key in Section, or Default when the file, section or key is missing; with a Size, at most Size - 1 characters, as the profile API's buffer.</summary>
        public static string ReadString(string Section, string Key, string Default, string Path, string Encoding, uint Size)
        {
            string value = null;
            if (Section != null && Key != null)
            {
                var lines = ReadIniLines(Path, Encoding);
                int index = FindKey(lines, FindSection(lines, Section), Key);
                if (index >= 0)
                {
                    value = ValueOf(lines[index]);
                }
            }
            if (value == null)
            {
                value = Default ?? "";
            }
            if (Size > 0 && value.Length > Size - 1)
            {
                value = value.Substring(0, (int)Size - 1);
            }
            return value;
        }

        /// <summary>Same as ReadString, with the file before the default.</summary>
        public static string ReadValue(string section, string key, string path, string defaultValue)
        {
            return ReadString(section, key, defaultValue, path, null, 0);
        }

        public static bool WriteString(string section, string key, string value, string path)
        {
            return WriteString(section, key, value, path, null);
        }

        /// <summary>Sets key in section (adding the section and the file if missing); a null key deletes the section, a null value the key.</summary>
        public static bool WriteString(string section, string key, string value, string path, string encoding)
        {
            if (section == null || string.IsNullOrEmpty(path))
            {
                return false;
            }
            lock (iniLock)
            {
                try
                {
                    var lines = ReadIniLines(path, encoding);
                    int start = FindSection(lines, section);
                    if (key == null)
                    {
                        if (start >= 0)
                        {
                            lines.RemoveRange(start, SectionEnd(lines, start) - start);
                        }
                    }
                    else if (value == null)
                    {
                        int index = FindKey(lines, start, key);
                        if (index >= 0)
                        {
                            lines.RemoveAt(index);
                        }
                    }
                    else
                    {
                        string line = key + "=" + value;
                        int index = FindKey(lines, start, key);
                        if (index >= 0)
                        {
                            lines[index] = line;
                        }
                        else if (start >= 0)
                        {
                            // After the section's last non-blank line.
                            int end = SectionEnd(lines, start);
                            while (end - 1 > start && lines[end - 1].Trim().Length == 0)
                            {
                                end--;
                            }
                            lines.Insert(end, line);
                        }
                        else
                        {
                            lines.Add("[" + section + "]");
                            lines.Add(line);
                        }
                    }
                    using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    using (var writer = new StreamWriter(stream, GetIniEncoding(encoding)))
                    {
                        foreach (var l in lines)
                        {
                            writer.WriteLine(l);
                        }
                    }
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        /// <summary>Sets key in the "Global" section of the program-wide settings file.</summary>
        public static bool WriteString(IniSet file, string key, string value)
        {
            return WriteString(file.ToString(), key, value, I4Framework.Prop.AppGlobalRootPath + file + ".ini", "utf-8");
        }

        /// <summary>Names of all sections of the file, in file order (empty when the file is missing).</summary>
        public static string[] ReadSections(string path)
        {
            return ReadIniLines(path, null).Select(SectionName).Where(s => s != null).ToArray();
        }

        /// <summary>Keys of a section, in file order.</summary>
        public static string[] ReadKeys(string section, string path)
        {
            return SectionEntries(section, path).Select(l => l.Substring(0, l.IndexOf('=')).Trim()).ToArray();
        }

        /// <summary>Entries of a section as "key=value" strings, in file order.</summary>
        public static string[] ReadKeyValuePairs(string section, string path)
        {
            return SectionEntries(section, path).Select(l => l.Substring(0, l.IndexOf('=')).Trim() + "=" + ValueOf(l)).ToArray();
        }

        private static IEnumerable<string> SectionEntries(string section, string path)
        {
            var lines = ReadIniLines(path, null);
            int start = FindSection(lines, section);
            if (start < 0)
            {
                return new string[0];
            }
            return lines.Skip(start + 1).Take(SectionEnd(lines, start) - start - 1).Where(IsEntry).ToList();
        }

        private static Encoding GetIniEncoding(string encoding)
        {
            if (string.IsNullOrEmpty(encoding))
            {
                return Encoding.Default;
            }
            var named = Encoding.GetEncoding(encoding);
            // UTF-8 is written without a byte order mark, as the other readers of these files expect.
            return named is UTF8Encoding ? new UTF8Encoding(false) : named;
        }

        private static List<string> ReadIniLines(string path, string encoding)
        {
            var lines = new List<string>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return lines;
            }
            lock (iniLock)
            {
                byte[] bytes;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    bytes = new byte[stream.Length];
                    int read = 0;
                    while (read < bytes.Length)
                    {
                        read += stream.Read(bytes, read, bytes.Length - read);
                    }
                }
                Encoding enc;
                if (!string.IsNullOrEmpty(encoding))
                {
                    enc = GetIniEncoding(encoding);
                }
                else
                {
                    // No encoding named: UTF-8 when the bytes are valid UTF-8, else the ANSI code page.
                    enc = new UTF8Encoding(false, true);
                    try { enc.GetString(bytes); } catch (DecoderFallbackException) { enc = Encoding.Default; }
                }
                using (var reader = new StreamReader(new MemoryStream(bytes), enc, true))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
            }
            return lines;
        }

        private static string SectionName(string line)
        {
            string t = line.Trim();
            if (t.StartsWith("[") && t.IndexOf(']') > 0)
            {
                return t.Substring(1, t.IndexOf(']') - 1).Trim();
            }
            return null;
        }

        private static bool IsEntry(string line)
        {
            string t = line.TrimStart();
            return t.Length > 0 && t[0] != ';' && t.IndexOf('=') > 0;
        }

        private static string ValueOf(string line)
        {
            string value = line.Substring(line.IndexOf('=') + 1).Trim();
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
            {
                value = value.Substring(1, value.Length - 2);
            }
            return value;
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(l => string.Equals(SectionName(l), section.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static int SectionEnd(List<string> lines, int start)
        {
            int end = start + 1;
            while (end < lines.Count && SectionName(lines[end]) == null)
            {
                end++;
            }
            return end;
        }

        private static int FindKey(List<string> lines, int start, string key)
        {
            if (start < 0)
            {
                return -1;
            }
            int end = SectionEnd(lines, start);
            for (int i = start + 1; i < end; i++)
            {
                if (IsEntry(lines[i]) && string.Equals(lines[i].Substring(0, lines[i].IndexOf('=')).Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
