/*
 * These tests point Prop.AppManagerPath at a fresh temp folder, where they write the user and
 * default setting files that Util's lookups read. Dispose restores the previous path and deletes
 * the folder. The xUnit collection keeps these tests from running in parallel with the other
 * "TCoreAPI core" tests, which also use Util.
 */
using System;
using System.IO;
using I4Framework;
using TCoreAPI;
using Xunit;

namespace FrontEnd.Tests.TCoreAPI
{
    /// <summary>The order settings the order boxes read through Util, from the files under the app manager's folder.</summary>
    [Collection("TCoreAPI core")]
    public class UtilSettingTests : IDisposable
    {
        /// <summary>
        /// The trailing separator matters because file names are joined with plain string
        /// concatenation, as in dir + "TradePreference.ini".
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "tcoreapi-set-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        /// <summary>
        /// The previous path is captured when the test instance is built so Dispose can put it
        /// back.
        /// </summary>
        private readonly string oldManagerPath = Prop.AppManagerPath;

        public UtilSettingTests()
        {
            Directory.CreateDirectory(dir);
            Prop.AppManagerPath = dir;
        }

        public void Dispose()
        {
            Prop.AppManagerPath = oldManagerPath;
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TradePreferenceTakesTheUsersValueElseTheDefault()
        {
            // The default file gets all three FUTURE values, while the user file overrides only
            // ORDER_QTY.
            string defaults = dir + "TradePreference_default.ini";
            Util.WriteString("FUTURE", "PRICE", "1", defaults);
            Util.WriteString("FUTURE", "ORDER_QTY", "1", defaults);
            Util.WriteString("FUTURE", "CHANGE_QTY", "1", defaults);
            Util.WriteString("FUTURE", "ORDER_QTY", "5", dir + "TradePreference.ini");

            // The TXF future is looked up under FUTURE: ORDER_QTY is 5 from the user file, and
            // CHANGE_QTY and PRICE are 1 from the defaults. POSITION_EFFECT reads "1" although
            // neither file sets it.
            Util.TradePreferenceInfo pref = Util.GetTradePreferenceSetting("TC.F.TWF.TXF.202312");
            Assert.Equal(5, pref.ORDER_QTY);
            Assert.Equal(1, pref.CHANGE_QTY);
            Assert.Equal("1", pref.PRICE);
            Assert.Equal("1", pref.POSITION_EFFECT);

            // A section for the exchange in the default file wins over the product class.
            Util.WriteString("TC.F.TWF", "ORDER_QTY", "2", defaults);
            // The user file's FUTURE value of 5 also loses to the default file's "TC.F.TWF"
            // section, giving 2.
            Assert.Equal(2, Util.GetTradePreferenceSetting("TC.F.TWF.TXF.202312").ORDER_QTY);
            // The option's id does not start with "TC.F.TWF" and no OPTION section was written, so
            // the quantity is 0.
            Assert.Equal(0, Util.GetTradePreferenceSetting("TC.O.TWF.TXO.202312.C.17000").ORDER_QTY);
        }

        [Fact]
        public void SlicedSettingIsLookedUpBySymbolThenProductThenClass()
        {
            string file = dir + "SlicedSetting.ini";
            // The ALL section serves every account: FUTURE is the class fallback, and the
            // "TC.F.TWF.TXF.*" pattern is the product fallback.
            Util.WriteString("ALL", "FUTURE", "TYPE:0,QTY:1", file);
            Util.WriteString("ALL", "TC.F.TWF.TXF.*", "TYPE:0,QTY:2", file);
            // The section name joins broker and account, so only BG1 with A01 sees this entry.
            Util.WriteString("BG1-A01", "TC.F.TWF.TXF.202312", "TYPE:1,QTY:3", file);
            Util.WriteString("ALL", "OPTION", "TYPE:0,QTY:9", dir + "SlicedSetting_default.ini");

            // The exact symbol in BG1-A01's own section wins over both ALL entries.
            Assert.Equal("TYPE:1,QTY:3", Util.GetSlicedSetting("BG1", "A01", "TC.F.TWF.TXF.202312"));
            // A02 has no section, so the TXF wildcard in ALL applies.
            Assert.Equal("TYPE:0,QTY:2", Util.GetSlicedSetting("BG1", "A02", "TC.F.TWF.TXF.202401"));
            // No entry names ES, so the FUTURE class entry applies.
            Assert.Equal("TYPE:0,QTY:1", Util.GetSlicedSetting("BG1", "A02", "TC.F.CME.ES.202312"));
            // The user file has no OPTION entry, so the lookup falls through to
            // SlicedSetting_default.ini.
            Assert.Equal("TYPE:0,QTY:9", Util.GetSlicedSetting("BG1", "A02", "TC.O.TWF.TXO.202312.C.17000"));
            // No iceberg setting was written, so the lookup returns an empty string rather than
            // the sliced value.
            Assert.Equal("", Util.GetIcebergSetting("BG1", "A01", "TC.F.TWF.TXF.202312"));
        }

        [Fact]
        public void ServiceKeyDoesNotDecryptWithoutAnInstalledKey()
        {
            // No key ships: the check that needs it refuses, and the callers keep the stored key.
            Assert.Equal("", Util.RSADecrypt(Convert.ToBase64String(new byte[128])));
        }
    }
}
