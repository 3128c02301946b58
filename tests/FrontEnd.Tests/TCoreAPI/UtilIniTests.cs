/*
 * These tests exercise the Util INI helpers on a SpreadSetting.ini path inside a fresh temp folder
 * for each test instance; Dispose deletes the folder. Values are written with WriteString and read
 * back through ReadString, ReadValue, ReadSections, ReadKeys and ReadKeyValuePairs, optionally
 * passing an encoding name and a buffer size. The file does not exist until the first write, so
 * each test starts from an empty state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TCoreAPI;
using Xunit;

namespace FrontEnd.Tests.TCoreAPI
{
    /// <summary>The INI helpers, called as the parts call them on their settings files.</summary>
    public class UtilIniTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test instance its own folder, so parallel runs never share a
        /// file.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "tcoreapi-ini-" + Guid.NewGuid().ToString("N"));
        private readonly string file;

        public UtilIniTests()
        {
            Directory.CreateDirectory(dir);
            // Only the path is set here and the file is not created, which lets a test read before
            // any write and get the default.
            file = Path.Combine(dir, "SpreadSetting.ini");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WrittenValueIsReadBackInUtf8()
        {
            string guid = Guid.NewGuid().ToString();
            // The section is a fresh GUID, and the value is non-ASCII text, so the round trip only
            // passes if the utf-8 encoding is kept on both write and read.
            Assert.True(Util.WriteString(guid, "Name", "價差一", file, "utf-8"));
            Util.WriteString(guid, "SpreadSymbol", "TC.F.TWF.TXF.202312^TC.F.TWF.TXF.202401", file, "utf-8");

            Assert.Equal("價差一", Util.ReadString(guid, "Name", "", file, "utf-8", 1024));
            Assert.Equal("TC.F.TWF.TXF.202312^TC.F.TWF.TXF.202401", Util.ReadString(guid, "SpreadSymbol", "", file, "utf-8", 1024));
            // The raw file is decoded as UTF-8 to confirm the bytes on disk, not just the reader's
            // view of them.
            Assert.Contains("Name=價差一", File.ReadAllText(file, Encoding.UTF8));
        }

        [Fact]
        public void MissingFileSectionOrKeyGivesTheDefault()
        {
            // The file does not exist yet, so the default "1" comes back.
            Assert.Equal("1", Util.ReadString(Section: "OptionChains", Key: "ShowSetPRIADJ", Default: "1", Path: file, Encoding: "utf-8", Size: 1024));
            Util.WriteString("OptionChains", "Other", "0", file, "utf-8");
            // The section now exists but lacks the key, which still yields the default.
            Assert.Equal("1", Util.ReadString("OptionChains", "ShowSetPRIADJ", "1", file, "utf-8", 1024));
            Assert.Equal("", Util.ReadString("NoSuchSection", "Other", "", file));
            Assert.Equal("", Util.ReadValue("NoSuchSection", "Other", file, ""));
        }

        [Fact]
        public void RewritingAKeyReplacesItAndNullsDelete()
        {
            Util.WriteString("A", "Key", "1", file);
            Util.WriteString("B", "Key", "2", file);
            Util.WriteString("A", "Key", "3", file);
            // Section and key names match without regard to case, and the third write replaced the
            // first, so section A holds a single value, 3.
            Assert.Equal("3", Util.ReadString("a", "KEY", "", file));
            // Sections are listed in the order they were first written, and rewriting A added no
            // second A.
            Assert.Equal(new[] { "A", "B" }, Util.ReadSections(file));

            // A null value deletes the key, a null key the whole section (SpreadManager's delete).
            Util.WriteString("B", "Key", null, file);
            // After the key is deleted, the reader falls back to the given default "none".
            Assert.Equal("none", Util.ReadString("B", "Key", "none", file));
            // Deleting a whole section still reports success.
            Assert.True(Util.WriteString("A", null, null, file, "utf-8"));
            Assert.DoesNotContain("A", Util.ReadSections(file));
        }

        [Fact]
        public void WindowPositionsAreListedBySectionKeyAndPair()
        {
            // One section per process id, one "hash=top,bottom,left,right" entry per window.
            Util.WriteString("1200", "5501", "10,300,20,400", file);
            Util.WriteString("1200", "5502", "0,100,0,200", file);
            Util.WriteString("1300", "7701", "5,50,5,50", file);

            // Each process id written becomes one section, listed in write order.
            Assert.Equal(new[] { "1200", "1300" }, Util.ReadSections(file));
            Assert.Equal(new[] { "5501", "5502" }, Util.ReadKeys("1200", file));
            string[] pairs = Util.ReadKeyValuePairs("1200", file);
            // Each entry comes back as "key=value" text in file order.
            Assert.Equal(new[] { "5501=10,300,20,400", "5502=0,100,0,200" }, pairs);
            // The value splits as top,bottom,left,right, so index 1 is the bottom edge, 300.
            Assert.Equal("300", pairs[0].Split('=')[1].Split(',')[1]);
            // An unknown section gives an empty array rather than null.
            Assert.Empty(Util.ReadKeys("9999", file));
        }

        [Fact]
        public void SizeCutsTheValueAsTheProfileBufferDoes()
        {
            Util.WriteString("User", "Layout", "abcdef", file, "utf-8");
            // A size of 4 leaves room for three characters and a terminator, so "abcdef" is cut to
            // "abc".
            Assert.Equal("abc", Util.ReadString("User", "Layout", "", file, "utf-8", 4));
            // Without a size, the whole six-character value is returned.
            Assert.Equal("abcdef", Util.ReadString("User", "Layout", "", file, "utf-8"));
        }
    }
}
