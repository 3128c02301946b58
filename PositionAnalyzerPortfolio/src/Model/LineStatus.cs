/*
 * Keeps a per-series palette of seven colors and seven line thicknesses and hands them out in
 * rotation to new chart series. The Record methods copy the current stroke and thickness of the
 * bound series back into the slots by position. The Get…List methods turn the slots into
 * comma-separated text, and the Set…List methods parse such text back into the slots. If
 * RenderableSeriesViewModels is unset, the Get…List methods catch the failure and return an empty
 * string.
 */
using System.Collections.Generic;
using System.Windows.Media;
using PositionAnalyzerPortfolio.Interface;
using SciChart.Charting.Model.ChartSeries;

namespace PositionAnalyzerPortfolio.Model
{
    public class LineStatus : ILineStatus
    {
        private List<Color> _colorList = new List<Color>
        {
            Color.FromRgb((byte)228, (byte)135, (byte)001),
            Color.FromRgb((byte)165, (byte)188, (byte)078),
            Color.FromRgb((byte)027, (byte)149, (byte)217),
            Color.FromRgb((byte)202, (byte)202, (byte)158),
            Color.FromRgb((byte)102, (byte)147, (byte)176),
            Color.FromRgb((byte)211, (byte)098, (byte)107),
            Color.FromRgb((byte)132, (byte)000, (byte)255)
        };
        
        private List<int> _arrLineThicknessList = new List<int> { 2, 2, 2, 2, 2, 2, 2 };
        public int CurrentColorIndex { get; set; }
        public int CurrentLineThicknessIndex { get; set; }
        public IEnumerable<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; set; }

        public void RecordColor()
        {
            int index = 0;
            // Series map to slots by position; series past the seventh are ignored, and slots past
            // the last series keep their old color.
            foreach (var series in RenderableSeriesViewModels)
            {
                if (_colorList.Count > index)
                {
                    _colorList[index] = series.Stroke.Value;
                }
                index++;
            }
        }

        public void RecordLineThickness()
        {
            int index = 0;
            foreach (var series in RenderableSeriesViewModels)
            {
                if (_arrLineThicknessList.Count > index)
                {
                    _arrLineThicknessList[index] = series.StrokeThickness;
                }
                index++;
            }
        }
        public Color GetColor()
        {
            // Wraps the index and then post-increments it, so the eighth call returns the first
            // color again.
            if (CurrentColorIndex >= _colorList.Count)
                CurrentColorIndex = 0;
            return _colorList[CurrentColorIndex++];
        }
        
        public string GetColorList()
        {
            try
            {
                var listColorString = new List<string>();
                RecordColor();
                for (int i = 0; i < _colorList.Count; i++)
                {
                    // WPF Color.ToString gives #AARRGGBB text, which ColorConverter in
                    // SetColorList can read back.
                    listColorString.Add(_colorList[i].ToString());
                }
                return string.Join(",", listColorString);
            }
            catch (System.Exception)
            {
                // ignored
            }

            return "";
        }

        public void SetColorList(string strColorList)
        {
            try
            {
                // Entries are applied in slot order. Missing entries leave the remaining slots
                // unchanged and extra entries are ignored. An unreadable entry stops the loop,
                // leaving the earlier slots already replaced.
                if (!string.IsNullOrEmpty(strColorList))
                {
                    var listColorString = strColorList.Split(',');
                    for (int i = 0; i < _colorList.Count; i++)
                    {
                        if (listColorString.Length <= i)
                            break;
                        var color = (Color)ColorConverter.ConvertFromString(listColorString[i]);
                        _colorList[i] = color;
                    }
                }
            }
            catch (System.Exception)
            {
                // ignored
            }
        }
        
        public int GetLineThickness()
        {
            // Same rotation as GetColor, with its own index.
            if (CurrentLineThicknessIndex >= _arrLineThicknessList.Count)
                CurrentLineThicknessIndex = 0;
            return _arrLineThicknessList[CurrentLineThicknessIndex++];
        }

        public string GetLineThicknessList()
        {
            try
            {
                var listStrokeThicknessString = new List<string>();
                // Captures the live thicknesses first, so the saved text reflects any change made
                // on the chart.
                RecordLineThickness();
                for (int i = 0; i < _arrLineThicknessList.Count; i++)
                {
                    listStrokeThicknessString.Add(_arrLineThicknessList[i].ToString());
                }
                return string.Join(",", listStrokeThicknessString);
            }
            catch (System.Exception)
            {
                // ignored
            }

            return "";
        }

        public void SetLineThicknessList(string strLineThicknessList)
        {
            try
            {
                if (!string.IsNullOrEmpty(strLineThicknessList))
                {
                    var listStrokeThicknessString = strLineThicknessList.Split(',');
                    for (int i = 0; i < _colorList.Count; i++)
                    {
                        if (listStrokeThicknessString.Length <= i)
                            break;
                        // int.Parse throws on a non-integer entry such as 2.5; the catch then
                        // leaves the earlier slots updated and the later ones as they were.
                        _arrLineThicknessList[i] = int.Parse(listStrokeThicknessString[i]);
                    }
                }
            }
            catch (System.Exception)
            {
                // ignored
            }
        }
    }
}
