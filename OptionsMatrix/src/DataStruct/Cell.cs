/*
 * Holds one grid cell's text and foreground brush, raising property-change notifications through
 * SetProperty from SharedSizeGroupModel. Two setters change the brush. When
 * EnableValueChangeString is on, Value compares each new text with the one before it through
 * TCoreAPI.Util.GetPriceChangeStringAndColor. ValueChange picks a brush from the sign of its text.
 * Whichever of the two ran last decides ForegroundColor.
 */
using OptionsMatrix.Views;

namespace OptionsMatrix.DataStruct
{
    public class Cell : SharedSizeGroupModel
    {
        protected string _Value;
        protected string _ValueChange;
        protected string _ValueChangeString;
        /// <summary>
        /// When true, the Value setter also fills ValueChangeString and recolors the cell; when
        /// false, Value only stores the text.
        /// </summary>
        public bool EnableValueChangeString;
        protected System.Windows.Media.Brush _ForegroundColor = OptionsMatrixView.brush_white;//默认前景色
        /// <summary>
        /// 0 selects the up/down brushes in the ValueChange setter; any other number selects the
        /// buy/sell brushes.
        /// </summary>
        public int ValueChangeType;
        /// <summary>
        /// Previous text fed to the comparison in the Value setter; while it is empty, the next
        /// value only becomes the baseline, with no change string or color.
        /// </summary>
        string old_value = "";

        public Cell()
        {
        }

        /// <summary>
        /// 当 调用RaisePropertyChanged（“Value”）后，将更新绑定单元格的值
        /// </summary>
        public virtual string Value
        {
            get { return _Value; }
            set { 
                // The comparison runs only when SetProperty reports a change, so setting the same
                // text twice leaves the change string and color as they are.
                if (SetProperty(ref _Value, value, "Value")) {
                    if (EnableValueChangeString) {
                        if (string.IsNullOrEmpty(old_value))
                        {
                            old_value = _Value;
                        }
                        else {
                            var tmp = _Value;
                            var tmp_old = old_value;
                            int result = 0;
                            string tmp2 = "";
                            // Fills tmp2 with the change text and result with a code: 0 picks the
                            // par brush, 1 up and 2 down. A negative result leaves the change
                            // string and color untouched, yet the baseline still moves on below.
                            TCoreAPI.Util.GetPriceChangeStringAndColor(tmp_old, tmp, ref tmp2, ref result);
                            if (result >= 0)
                            {
                                ValueChangeString = tmp2;
                                if (result == 0)
                                {
                                    ForegroundColor = OptionsMatrixView.brush_par;
                                }
                                else if (result == 1)
                                {
                                    ForegroundColor = OptionsMatrixView.brush_up;
                                }
                                else if (result == 2)
                                {
                                    ForegroundColor = OptionsMatrixView.brush_down;
                                }
                            }

                            old_value = _Value;
                        
                        }
                    
                    }
                }
            }
        }

        public virtual string ValueChangeString
        {
            get { return _ValueChangeString; }
            set { SetProperty(ref _ValueChangeString, value, "ValueChangeString"); }
        }

        /// <summary>
        /// 当 调用RaisePropertyChanged（“ValueChange”）后，将更新绑定单元格的值
        /// </summary>
        public virtual string ValueChange
        {
            get { return _ValueChange; }
            set
            {
                // Unlike Value, the coloring below runs on every set, even when SetProperty finds
                // the text unchanged.
                SetProperty(ref _ValueChange, value, "ValueChange");
                if (ValueChangeType == 0)
                {
                    // Only an empty string or the exact text "0" counts as unchanged. "0.00" has
                    // no leading minus, so it takes the up or buy brush, and "-1.5" takes down or
                    // sell.
                    if (string.IsNullOrEmpty(_ValueChange) || _ValueChange == "0")
                    {
                        ForegroundColor = OptionsMatrixView.brush_par;
                    }
                    else
                    {
                        if (_ValueChange.StartsWith("-"))
                        {
                            ForegroundColor = OptionsMatrixView.brush_down;
                        }
                        else
                        {
                            ForegroundColor = OptionsMatrixView.brush_up;
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(_ValueChange) || _ValueChange == "0")
                    {
                        ForegroundColor = OptionsMatrixView.brush_par;
                    }
                    else
                    {
                        if (_ValueChange.StartsWith("-"))
                        {
                            ForegroundColor = OptionsMatrixView.brush_sell;
                        }
                        else
                        {
                            ForegroundColor = OptionsMatrixView.brush_buy;
                        }
                    }                
                }
            }
        }

        /// <summary>
        /// 当 调用RaisePropertyChanged（“ForegroundColor”）后，将更新绑定单元格的值
        /// </summary>
        public virtual System.Windows.Media.Brush ForegroundColor
        {
            get { return _ForegroundColor; }
            private set { SetProperty(ref _ForegroundColor, value, "ForegroundColor"); }
        }

        protected virtual void OnValueChanging(string oldValue, string newValue)
        {
           
        }
    }
}
