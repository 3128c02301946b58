using System.Collections.Generic;
using System.Windows;
using ChartSetting;
using Xunit;

namespace FrontEnd.Tests.ChartSetting
{
    /// <summary>The rows of the editor: a template's session rows and the product-to-template grid.</summary>
    public class RowModelTests
    {
        [Fact]
        public void ASessionRowShowsAddOnlyWhenFirstAndTellsItsButtonsWhenMoved()
        {
            TimeItemData row = new TimeItemData();
            List<string> told = new List<string>();
            row.PropertyChanged += (s, e) => told.Add(e.PropertyName);

            Assert.Equal(Visibility.Visible, row.DeleteButtonVisibility);
            Assert.Equal(Visibility.Hidden, row.AddButtonVisibility);

            row.Index = 0;
            Assert.Equal(Visibility.Hidden, row.DeleteButtonVisibility);
            Assert.Equal(Visibility.Visible, row.AddButtonVisibility);
            Assert.Equal(new[] { "Index", "DeleteButtonVisibility", "AddButtonVisibility" }, told);

            row.Index = 0;
            row.Hour1 = 8;
            row.Hour1 = 8;
            Assert.Equal(new[] { "Index", "DeleteButtonVisibility", "AddButtonVisibility", "Hour1" }, told);
        }

        [Fact]
        public void AProductRowTellsTheGridOnlyOfRealChanges()
        {
            ChartSettingData row = new ChartSettingData();
            List<string> told = new List<string>();
            row.PropertyChanged += (s, e) => told.Add(e.PropertyName);

            row.Product = "TWF Taifex - Futures - TX";
            row.Product = "TWF Taifex - Futures - TX";
            row.TemplateName = "Day";
            row.TemplateName = "Day";

            Assert.Equal(new[] { "Product", "TemplateName" }, told);
            Assert.Same(row, row.dataobj);
        }
    }
}
