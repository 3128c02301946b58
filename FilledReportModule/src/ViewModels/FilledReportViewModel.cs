/*
 * Holds the choice between a detail view and a summary view. The two localized labels form the
 * switch list, selecting one sets DetailVisible, and only the selection is restored from saved
 * settings. It also supplies the shared DecimalToDisplay formatting used for numeric report
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using CommonServiceLocator;
using System;
using System.Windows;
using Puzzle.Predefine.Enum;
using System.Collections.ObjectModel;

namespace FilledReportModule.ViewModels
{
    public class FilledReportViewModel : BindableBase,
        IMasterWidget
    {
        private ObservableCollection<string> _VisibleOrderIDs;
        private IMdiWindow mdiWindow;
        public IMdiWindow MdiWindow => mdiWindow;

        private bool _detailVisible;
        private string _selectedView;
        private List<string> _switchViewItemList;

        /// <summary>
        /// These are resource keys that the constructor replaces with their localized text; if the
        /// lookup throws, the key text itself stays as the label.
        /// </summary>
        private string _detailString = "FilledReportModule.Detail";
        private string _summaryString = "FilledReportModule.Summary";

        private ICommonLogs _logManager;

        private string _tag;

        public FilledReportViewModel()
        {
            try
            {
                _detailString = Application.Current.FindResource(_detailString) as string;
                _summaryString = Application.Current.FindResource(_summaryString) as string;
            }
            catch
            {

            }

            SwitchViewItemList = new List<string>()
            {
                _detailString,
                _summaryString
            };

            DetailVisible = true;
            // Starts on the detail view, the first list entry, assigned through the field so the
            // setter does not run; DetailVisible is set just above to match.
            _selectedView =  SwitchViewItemList.FirstOrDefault();

            ICommonLogsFactory commonLogsFactory = ServiceLocator.Current.GetInstance<ICommonLogsFactory>();
            _logManager = commonLogsFactory.GetInstance();
        }

        public string Tag
        {
            get => _tag;
            set => SetProperty(ref _tag, value);
        }
        public ObservableCollection<string> VisibleOrderIDs
        {
            get => _VisibleOrderIDs;
            set => SetProperty(ref _VisibleOrderIDs, value);
        }

        public bool DetailVisible
        {
            get => _detailVisible;
            set => SetProperty(ref _detailVisible, value);
        }

        public string SelectedView
        {
            get => _selectedView;
            set
            {
                SetProperty(ref _selectedView, value);

                // Only an exact match with the localized detail label shows the detail view; any
                // other value, including null, shows the summary.
                if(value == _detailString)
                {
                    DetailVisible =  true;
                }
                else
                {
                    DetailVisible = false;
                }
            }
        }

        public List<string> SwitchViewItemList 
        {
            get => _switchViewItemList;
            set => SetProperty(ref _switchViewItemList, value);
        }

        public string GetSettingString()
        {
            try
            {
                // Serializes the whole view model, though SetSettingString reads back only
                // SelectedView; a failure is logged and yields an empty string.
                return Utility.SerializableToJson(this);
            }
            catch (Exception err)
            {
                _logManager.Error($"[{nameof(FilledReportViewModel)}] {err.Message}");
                return string.Empty;
            }
        }

        public void SetSettingString(string setting)
        {
            try
            {
                FilledReportViewModel filledReportViewModel = Utility.DeserializableFromJson<FilledReportViewModel>(setting);
                // Assigning through the property updates DetailVisible too. A setting that cannot
                // be deserialized is logged and leaves the current view unchanged.
                SelectedView = filledReportViewModel.SelectedView;
            }
            catch (Exception err)
            {
                _logManager.Error($"[{nameof(FilledReportViewModel)}] {err.Message}");
            }
        }

        public void SetChannelId(Guid guid)
        {
           
        }

        public Guid GetChannelId()
        {
            return Guid.Empty;
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// When ShortDollarGreeks equals 1, the order service formats the value. Otherwise it is
        /// grouped with the current culture's separators, with no decimals when margins are
        /// integer-typed and two otherwise, so 1234.567 becomes 1,235 or 1,234.57 under an en-US
        /// style culture.
        /// </summary>
        public static string DecimalToDisplay(decimal dval)
        {
            if (FilledReportModuleClass.GobalSetting.ShortDollarGreeks == 1)
            {
                return FilledReportModuleClass.OrderService.ConvertToDollarGreeksString(dval);
            }
            else
            {
                if (FilledReportModuleClass.GobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                {
                    return dval.ToString("N0");
                }
                else
                {
                    return dval.ToString("N2");
                }
            }
        }

    }
}
