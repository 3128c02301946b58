/*
 * Checks the INI readers: BrokerList and BrokerList2 fill static tables per group in file order,
 * ReadINIReadOnly looks up single values, and ErrCode.Load builds broker-to-code text tables.
 * Because the tables are static, each load replaces what a previous load left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ReadINI;
using Xunit;

namespace FrontEnd.Tests.ReadINI
{
    public class ReadINITests : IDisposable
    {
        /// <summary>
        /// One temp file per test instance; Write overwrites it and Dispose deletes it.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "readini_" + Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            File.Delete(path);
        }

        private string Write(params string[] lines)
        {
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void LoginWindowGroupsAndConnectionsComeFromTheIniInFileOrder()
        {
            // "K21, K22" is split on commas with the space trimmed, and the certificate list keeps
            // "_" as an ordinary entry.
            new BrokerList(Write(
                "[BrokerList]",
                "G2=Second group",
                "G1=First group",
                "[G2]",
                "SessionKey=K21, K22",
                "SessionName=Day,Night",
                "CertificateUrl=_,https://cert.example/g2",
                "[G1]",
                "SessionKey=K11",
                "SessionName=Main"));

            // Keys follow the [BrokerList] lines, G2 before G1, not sorted.
            Assert.Equal(new[] { "G2", "G1" }, BrokerList.dict_BrokerList.Keys);
            Assert.Equal("Second group", BrokerList.dict_BrokerList["G2"]);
            Assert.Equal(new[] { "K21", "K22" }, BrokerList.dict_BrokerSessionKey["G2"]);
            Assert.Equal(new[] { "Day", "Night" }, BrokerList.dict_BrokerSessionName["G2"]);
            Assert.Equal(new[] { "_", "https://cert.example/g2" }, BrokerList.dict_CertificateUrl["G2"]);
            Assert.Equal(new[] { "K11" }, BrokerList.dict_BrokerSessionKey["G1"]);
            // G1 has no CertificateUrl line, so it gets no entry there, while a missing SessionKey
            // still gives G3 an empty list below.
            Assert.False(BrokerList.dict_CertificateUrl.ContainsKey("G1"));

            // A second window reloads the tables instead of adding to them.
            new BrokerList(Write("[BrokerList]", "G3=Third"));
            Assert.Equal(new[] { "G3" }, BrokerList.dict_BrokerList.Keys);
            Assert.Empty(BrokerList.dict_BrokerSessionKey["G3"]);
        }

        [Fact]
        public void TradeAccountBrokersCarryTheirSessionType()
        {
            new BrokerList2(Write(
                "[BrokerList]",
                "B1=Broker one",
                "B2=Broker two",
                "[B1]",
                "SessionType=SIM",
                "SessionKey=S1",
                "SessionName=Sim",
                "[B2]",
                "SessionType=Production"));

            Assert.Equal(new[] { "B1", "B2" }, BrokerList2.dict_BrokerList.Keys);
            Assert.Equal("SIM", BrokerList2.dict_BrokerSessionType["B1"]);
            Assert.Equal("Production", BrokerList2.dict_BrokerSessionType["B2"]);
            Assert.Equal(new[] { "S1" }, BrokerList2.dict_BrokerSessionKey["B1"]);
            Assert.Empty(BrokerList2.dict_BrokerSessionName["B2"]);
        }

        [Fact]
        public void ReaderMatchesSectionsAndKeysIgnoringCaseAndSkipsComments()
        {
            // Lines starting with ";" or "#" are skipped; spaces around the key and value are
            // trimmed; the first of two matching keys wins, so 3 rather than 4.
            var ini = new ReadINIReadOnly();
            ini.Open(Write(
                "; licence levels",
                "[TAC1]",
                "# Permission_Level=9",
                "Permission_Level = 3 ",
                "Permission_Level=4",
                "[TAC2]",
                "Other=x"));

            Assert.Equal("3", ini.Read("tac1", "PERMISSION_LEVEL"));
            // A missing key or missing section reads as "", not null.
            Assert.Equal("", ini.Read("TAC2", "Permission_Level"));
            Assert.Equal("", ini.Read("TAC3", "Permission_Level"));

            // Opening a missing file drops what the earlier file held, so TAC1 now reads "".
            ini.Open(path + ".missing");
            Assert.Equal("", ini.Read("TAC1", "Permission_Level"));
        }

        [Fact]
        public void ErrorTextsAreKeyedByBrokerThenCode()
        {
            // Codes stay strings, "-7" included, and a section with no lines still gets an empty
            // table.
            Dictionary<string, Dictionary<string, string>> table = ErrCode.Load(Write(
                "[B1]",
                "42=Order rejected",
                "-7=Session closed",
                "[B2]"));

            Assert.Equal("Order rejected", table["B1"]["42"]);
            Assert.Equal("Session closed", table["B1"]["-7"]);
            Assert.Empty(table["B2"]);
            // A missing file gives an empty table, not an exception.
            Assert.Empty(ErrCode.Load(path + ".missing"));
        }
    }
}
