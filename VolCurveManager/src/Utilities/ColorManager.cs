/*
 * Keeps an indexed palette of line colours. It starts with 14 built-in colours and grows on
 * demand. GetColor and SetColor address entries by index, and GetColorList and SetColorList turn
 * the whole palette into a comma-separated string and back, so it can be saved and restored.
 * CalculateForegroundColor picks black or white text for a given background.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace VolCurveManager.Utilities
{
    /// <summary>
    /// Color 管理者，主要負責用來取得各種商品要用來顯示的色碼，如果有變更也會再統一處理
    /// </summary>
    public class ColorManager
    {
        public ColorManager()
        {
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF2196f3"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff3a00"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff6d00"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF26c6da"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFfbc02d"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF673ab7"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFaa00ff"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF4caf50"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF00bfa5"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff5252"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFf48fb1"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF82b1ff"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF902525"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF0B7BAF"));

            // This records the size of the built-in palette, 14. It is never updated, even when
            // the list grows, so entries past the end always cycle over the first 14 positions.
            m_iDefaultColor = m_arrColor.Count;
        }

        /// <summary>
        /// 取得指定的顏色
        /// </summary>
        /// <param name="iIndex">顏色的Index</param>
        public Color GetColor(int iIndex)
        {
            // Indexes inside the list return directly. A negative index fails this test, falls
            // through, and throws when the list is indexed.
            if (m_arrColor.Count > iIndex)
            {
                return m_arrColor[iIndex];
            }

            // The list is extended one entry at a time up to iIndex. Each new entry copies the
            // colour at (current count mod 14). With 14 entries and index 16, it appends copies of
            // positions 0, 1 and 2. These are the current values, so colours changed through
            // SetColor or SetColorList are repeated too.
            for (int i = iIndex - m_arrColor.Count; i > -1; i--)
            {
                m_arrColor.Add(m_arrColor[m_arrColor.Count % m_iDefaultColor]);
            }

            return m_arrColor[iIndex];
        }

        /// <summary>
        /// 設定指定的顏色
        /// </summary>
        /// <param name="iIndex">位置的Index</param>
        /// <param name="color">欲改變的顏色</param>
        public void SetColor(int iIndex, Color color)
        {
            // Gaps are padded with red, not with the cycled palette. With 14 entries and index 16,
            // three reds are appended, then position 16 is overwritten, so positions 14 and 15
            // stay red.
            if (m_arrColor.Count <= iIndex)
            {
                for (int i = (iIndex - m_arrColor.Count) + 1; i > 0; i--)
                {
                    m_arrColor.Add(Colors.Red);
                }
            }

            m_arrColor[iIndex] = color;
        }

        /// <summary>
        /// 取得序列化後的顏色清單
        /// </summary>
        public string GetColorList()
        {
            try
            {
                List<string> objList = new List<string>();
                for (int i = 0; i < m_arrColor.Count; i++)
                {
                    // WPF Color.ToString gives "#AARRGGBB" text, which ColorConverter can parse
                    // back, so this output round-trips through SetColorList.
                    objList.Add(m_arrColor[i].ToString());
                }
                return string.Join(",", objList);
            }
            catch (System.Exception) { }

            // An empty string is returned only if an exception occurs while building the list.
            return "";
        }

        /// <summary>
        /// 更改顏色列表
        /// </summary>
        /// <param name="strColorList">色碼字串，用逗號隔開</param>
        public void SetColorList(string strColorList)
        {
            try
            {
                if (!string.IsNullOrEmpty(strColorList))
                {
                    // Entries are matched by position: existing slots are overwritten, extra
                    // entries are appended, and slots beyond the string's length keep their
                    // colours. A malformed entry throws and stops the loop, so the entries before
                    // it stay applied and the rest are ignored.
                    string[] arrColors = strColorList.Split(',');
                    for (int i = 0; i < arrColors.Length; i++)
                    {
                        if (m_arrColor.Count > i)
                        {
                            m_arrColor[i] = (Color)ColorConverter.ConvertFromString(arrColors[i]);
                        }
                        else
                        {
                            m_arrColor.Add((Color)ColorConverter.ConvertFromString(arrColors[i]));
                        }
                    }
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// 根據背景顏色來計算要使用的顏色
        /// </summary>
        public Color CalculateForegroundColor(Color daBackground)
        {
            // Relative luminance uses the Rec. 709 weights on the linear scRGB channels. White
            // gives 1.0, at or above 0.45, so the text is black. Pure blue gives 0.0722, below
            // 0.45, so the text is white.
            if ((0.2126 * daBackground.ScR + 0.7152 * daBackground.ScG + 0.0722 * daBackground.ScB) >= 0.45)
            {
                return Colors.Black;
            }

            return Colors.White;
        }
        #region Variables

        /// <summary>
        /// 顏色的清單
        /// </summary>
        private List<Color> m_arrColor = new List<Color>();

        /// <summary>
        /// 初始顏色個數
        /// </summary>
        private readonly int m_iDefaultColor;

        #endregion
    }
}
