/*
 * Backs a line style settings dialog whose bindable properties read and write a private
 * StyleSetting model, raising PropertyChanged only on a real change. Assigning
 * ParentChartViewModel adjusts which parts of the dialog show: the parameter tab appears for
 * CC_Chart and IVChart, and the Y-axis display choice is hidden for CC_Chart and the CPSkew chart
 * types. The confirm and cancel commands end the dialog by raising CloseWindow with true or false.
 * The colour command opens a SmallColorDialog and writes the choice back into LineColor and
 * LineThickness. YAxisDisplayType is derived on each read from ShowLineMarker and the selected
 * list index.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VolatilityTrend2.Charts;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Models;
using ColorDialog;
using M2UIControl.Views;

namespace VolatilityTrend2.ViewModels
{
    /// <summary>
    /// CC 設定檔案的 ViewModel：VolatilityTrend2.ViewModels.StyleSettingViewModel
    /// </summary>
    internal class StyleSettingViewModel : BindableBase
    {
        /// <summary>
        /// All bound setting values live in this model; the properties keep no storage of their
        /// own, so the model holds the dialog's whole editable state.
        /// </summary>
        private readonly StyleSetting m_objModel = new StyleSetting();

        /// <summary>
        /// 取得/設定 Iv 去噪變數
        /// </summary>
        public NoiseClearingModel IVNoiseClearingModel
        {
            get => m_objModel.IVNoiseClearingModel;
            set
            {
                if (m_objModel.IVNoiseClearingModel == value)
                {
                    return;
                }

                m_objModel.IVNoiseClearingModel = value;
                this.RaisePropertyChanged(nameof(IVNoiseClearingModel));
            }
        }

        /// <summary>
        /// 取得/設定 CC 變數
        /// </summary>
        public CC_ChartParamModel CC_ChartParamModel
        {
            get => m_objModel.CC_ChartParamModel;
            set
            {
                if (m_objModel.CC_ChartParamModel == value)
                {
                    return;
                }

                m_objModel.CC_ChartParamModel = value;
                this.RaisePropertyChanged(nameof(CC_ChartParamModel));
            }
        }

        /// <summary>
        /// 取得/設定 線條顏色
        /// </summary>
        public SolidColorBrush LineColor
        {
            get => m_objModel.LineColor;
            set
            {
                if (m_objModel.LineColor == value)
                {
                    return;
                }

                m_objModel.LineColor = value;
                this.RaisePropertyChanged(nameof(LineColor));
            }
        }

        /// <summary>
        /// 取得/設定 父圖
        /// </summary>
        public TechnicalChartViewModel ParentChartViewModel
        {
            get => m_objModel.ParentChartViewModel;
            set
            {
                if (m_objModel.ParentChartViewModel == value)
                {
                    return;
                }

                m_objModel.ParentChartViewModel = value;
                this.RaisePropertyChanged(nameof(ParentChartViewModel));

                // Nothing in this setter sets the parameter tab back to Collapsed, so chart types
                // other than these two keep the Collapsed default set in the constructor.
                if (value is CC_Chart || value is IVChart)
                {
                    this.ParamTabVisibility = Visibility.Visible;
                }

                // CC_Chart is in both checks, so it both gains the parameter tab and loses the
                // Y-axis display choice; the three CPSkew types only lose the Y-axis choice.
                if (value is CC_Chart || value is CPSkewChart || value is CPSkewDifferenceChart || value is CPSkewDifferenceChart2)
                {
                    this.YAxisDisplayTypeVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 取得/設定 參數分頁可見
        /// </summary>
        public Visibility ParamTabVisibility
        {
            get => m_objModel.ParamTabVisibility;
            set
            {
                if (m_objModel.ParamTabVisibility == value)
                {
                    return;
                }

                m_objModel.ParamTabVisibility = value;
                this.RaisePropertyChanged(nameof(ParamTabVisibility));
            }
        }

        /// <summary>
        /// 取得/設定 Y 軸顯示可見性
        /// </summary>
        public Visibility YAxisDisplayTypeVisibility
        {
            get => m_objModel.YAxisDisplayTypeVisibility;
            set
            {
                if (m_objModel.YAxisDisplayTypeVisibility == value)
                {
                    return;
                }

                m_objModel.YAxisDisplayTypeVisibility = value;
                this.RaisePropertyChanged(nameof(YAxisDisplayTypeVisibility));
            }
        }

        /// <summary>
        /// 線段可見性
        /// </summary>
        public bool LineVisible
        {
            get => m_objModel.LineVisible;
            set
            {
                if (m_objModel.LineVisible == value)
                {
                    return;
                }

                m_objModel.LineVisible = value;
                this.RaisePropertyChanged(nameof(LineVisible));
            }
        }

        /// <summary>
        /// 是否顯示行情標記
        /// </summary>
        public bool ShowLineMarker
        {
            get => m_objModel.ShowLineMarker;
            set
            {
                if (m_objModel.ShowLineMarker == value)
                {
                    return;
                }

                m_objModel.ShowLineMarker = value;
                this.RaisePropertyChanged(nameof(ShowLineMarker));
            }
        }

        /// <summary>
        /// 取得/設定 線粗細
        /// </summary>
        public int LineThickness
        {
            get => m_objModel.LineThickness;
            set
            {
                if (m_objModel.LineThickness == value)
                {
                    return;
                }

                m_objModel.LineThickness = value;
                this.RaisePropertyChanged(nameof(LineThickness));
            }
        }

        /// <summary>
        /// Y 軸顯示列表的已選擇的項目的索引
        /// </summary> 
        public int YAxisDisplaySelectedIndex
        {
            get => m_objModel.YAxisDisplaySelectedIndex;
            set
            {
                if (m_objModel.YAxisDisplaySelectedIndex == value)
                {
                    return;
                }

                m_objModel.YAxisDisplaySelectedIndex = value;
                this.RaisePropertyChanged(nameof(YAxisDisplaySelectedIndex));
            }
        }

        /// <summary>
        /// 線標題
        /// </summary>
        public string Title
        {
            get => m_objModel.Title;
            set
            {
                if (m_objModel.Title == value)
                {
                    return;
                }

                m_objModel.Title = value;
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// 進行中線型態
        /// </summary>
        public LineType LineTypeSelected
        {
            get => m_objModel.LineTypeSelected;
            set
            {
                if (m_objModel.LineTypeSelected == value)
                {
                    return;
                }

                m_objModel.LineTypeSelected = value;
                this.RaisePropertyChanged(nameof(LineTypeSelected));
            }
        }

        /// <summary>
        /// Tick 更新型態
        /// </summary>
        public LineUpdateType LineUpdateTypeSelected
        {
            get => m_objModel.LineUpdateTypeSelected;
            set
            {
                if (m_objModel.LineUpdateTypeSelected == value)
                {
                    return;
                }

                m_objModel.LineUpdateTypeSelected = value;
                this.RaisePropertyChanged(nameof(LineUpdateTypeSelected));
            }
        }

        /// <summary>
        /// 取得 Y 軸顯示型態之實體
        /// </summary>
        public YAxisDisplayType YAxisDisplayType
        {
            get
            {
                // With markers turned off, no Y-axis label type applies, whatever index is
                // selected in the list.
                if (this.ShowLineMarker == false)
                {
                    return YAxisDisplayType.None;
                }

                // Maps the list position to the enum: 0 gives Price, 1 gives PriceAndPercentage, 2
                // gives PriceAndCountDown. Any other value, such as -1 when nothing is selected,
                // falls back to Price, so the list's item order must match these indexes. Because
                // the value is computed, it raises no change notification of its own when
                // ShowLineMarker or the index changes.
                switch (this.YAxisDisplaySelectedIndex)
                {
                    case 0:
                        return YAxisDisplayType.Price;
                    case 1:
                        return YAxisDisplayType.PriceAndPercentage;
                    case 2:
                        return YAxisDisplayType.PriceAndCountDown;
                    default:
                        return YAxisDisplayType.Price;
                }
            }
        }

        /// <summary>
        /// 按下確認按鈕時的設置
        /// </summary>
        public ICommand DetermineCommand
        {
            get
            {
                // Returns the single command instance built in the constructor, so a binding
                // always sees the same object.
                return this.m_objDetermineCommand;
            }
        }

        /// <summary>
        /// 按下關閉按鈕時的設置
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return this.m_objCancelCommand;
            }
        }

        /// <summary>
        /// 取得/設定 變更顏色的按鈕
        /// </summary>
        public ICommand ChangeColorCommand
        {
            get
            {
                return this.m_objChangeColorCommand;
            }
        }

        /// <summary>
        /// 決定設定時的動作行為(參數, 是否關閉)
        /// </summary>
        public event Action<bool> CloseWindow;


        /// <summary>
        /// 決定設定時的動作行為命令
        /// </summary>
        private readonly RelayCommand m_objDetermineCommand;

        /// <summary>
        /// 取消設定時的動作行為命令
        /// </summary>
        private readonly RelayCommand m_objCancelCommand;

        /// <summary>
        /// 變更顏色命令
        /// </summary>
        private readonly RelayCommand m_objChangeColorCommand;

        /// <summary>
        /// 建構函數：VolatilityTrend2.ViewModels.StyleSettingViewModel 類型的新執行個體
        /// </summary>
        public StyleSettingViewModel()
        {
            // The commands are created here and held in readonly fields, so once construction
            // finishes the three command properties always return non-null instances.
            this.m_objDetermineCommand = new RelayCommand(this.OnDetermine);
            this.m_objCancelCommand = new RelayCommand(this.OnCancel);
            this.m_objChangeColorCommand = new RelayCommand(this.OnChangeColor);
            // Default visibilities are the parameter tab hidden and the Y-axis choice shown.
            // Assigning ParentChartViewModel afterwards changes them for specific chart types.
            this.ParamTabVisibility = Visibility.Collapsed;
            this.YAxisDisplayTypeVisibility = Visibility.Visible;
        }

        /// <summary>
        /// 按下確認按鈕時的設置。
        /// </summary>
        private void OnDetermine()
        {
            // Passes true to tell the subscriber the user confirmed. A handler must be attached to
            // CloseWindow before this command runs, since Invoke on an event with no subscribers
            // throws NullReferenceException.
            this.CloseWindow.Invoke(true);
        }

        /// <summary>
        /// 取消設定時的動作行為
        /// </summary>
        private void OnCancel()
        {
            // Passes false to mark cancel. This method itself restores none of the properties
            // already changed through bindings.
            this.CloseWindow.Invoke(false);
        }

        /// <summary>
        /// 顏色設置
        /// </summary>
        private void OnChangeColor()
        {
            // Hands the current colour and thickness to the dialog. LineColor must be non-null
            // here, because its Color is read.
            SmallColorDialog objSmallColorDialog = new SmallColorDialog(this.LineColor.Color, this.LineThickness);

            // ShowDialog returns bool?, so comparing with true treats both false and null as
            // cancelled and leaves colour and thickness untouched.
            if (objSmallColorDialog.ShowDialog() == true)
            {
                // A new brush is created each time. Because SolidColorBrush == compares
                // references, the setter raises LineColor even if the same colour was picked.
                this.LineColor = new SolidColorBrush(objSmallColorDialog.SelectedColor);
                this.LineThickness = objSmallColorDialog.SelectedThickness;
            }
        }

    }
}
