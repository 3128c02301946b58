/*
 * Sets up a chart indicator view model that shows its values as percentages and offers color and
 * thickness style settings. The constructor runs renderable and annotation setup before building
 * the settings, whose reset action restores the default style.
 */
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using System.Windows;
using SciChart.Charting.Model.ChartSeries;
using Puzzle.Predefine.Command;

namespace SpreadTechChart.ViewModels.Indicators
{
    class OIPCRatioIndicatorViewModel : FittableIndicatorViewModel
    {
        public override IndicatorType IndicatorType => IndicatorType.OI_PC_Ratio;

        #region CONSTRUTOR
        public OIPCRatioIndicatorViewModel(PeriodType periodType) : base(GlobalDefine.TITLE_OI_PC_RATIO, periodType)
        {
            // The standard "P" format multiplies by 100 and adds a percent sign, so 0.85 displays
            // as about 85 %.
            ValueFormat = "P";
            InitializeRenderable();
            InitializeAnnotation();
            InitializeSettingManager();
        }
        #endregion

        #region METHODS
        protected override void InitializeSettingManager()
        {
            try
            {
                StyleSettingManager = new IndicatorSettingManager();

                StyleSettingManager.AddRow("color", GlobalDefine.STYLE_OI_PC_RATIO);
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS);

                // Each column key matches a row key added above, with initial values from
                // DefaultColor and DefaultThickness.
                StyleSettingManager.AddColumn("color", new ColorSettingModel("color", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so construction still finishes, possibly
                // with a partly built settings manager.
                WriteLog($"{ex}", true);
            }
        }
        #endregion
    }
}
