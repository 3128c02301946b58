using FlashOrderBox.DataModels;
using Xunit;

namespace FrontEnd.Tests.FlashOrderBox
{
    /// <summary>
    /// The box's layout as the workspace saves it (GetSettingString: layoutSave.Serializable()) and
    /// restores it (SetSettingString: layoutSave.Deserializable&lt;LayoutSave&gt;(setting)).
    /// </summary>
    public class LayoutSaveTests
    {
        [Fact]
        public void SavedLayoutComesBackAndMissingKeysTakeTheirDefaults()
        {
            var saved = new LayoutSave
            {
                Symbol = "TC.F.TWF.FITX.HOT",
                SyncSymbol = "1",
                NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Add,
                OrderQty = 3,
                MergeTick = 2,
            };

            LayoutSave restored = new LayoutSave().Deserializable<LayoutSave>(saved.Serializable());
            Assert.Equal("TC.F.TWF.FITX.HOT", restored.Symbol);
            Assert.Equal("1", restored.SyncSymbol);
            Assert.Equal(NumberSetterOperatingTypeEnum.Add, restored.NumberSetterOperatingType);
            Assert.Equal(3, restored.OrderQty);
            Assert.Equal(2, restored.MergeTick);

            // A layout saved before these keys existed restores the defaults of a new box.
            LayoutSave old = new LayoutSave().Deserializable<LayoutSave>("{\"Symbol\":\"TC.F.TWF.FITX.HOT\"}");
            Assert.Equal("0", old.SyncSymbol);
            Assert.Equal("1", old.FilterPositionReportByAccount);
            Assert.Equal("4", old.PositionEffect);
            Assert.Equal(1, old.MergeTick);
            Assert.Equal(5, old.ChaseTimes);
        }
    }
}
