/*
 * Holds the what-if settings for a dialog: scalar days, shift and enable values, lists of
 * time-change and volatility-shift lines, and a grid of group columns. LinesSelectedIndex chooses
 * what the add and remove commands act on. The grid's row 0 holds group titles, row 1 one integer
 * cell per group, and each later row, one per month from UpdateMonth, one decimal cell per group;
 * adding and removing groups touches every row so all rows keep the same number of cells. Clone
 * makes an independent deep copy.
 */
using PositionAnalyzer.Model;
using PositionAnalyzer.Utilities;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces.Culture;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PositionAnalyzer.ViewModels
{
    public class WhatIfSettingViewModel : BindableBase
    {
        /// <summary>
        /// Taken from the module's static field when the view model is created; it localizes the
        /// group titles and the day row header.
        /// </summary>
        private readonly ILanguageSupport m_objLanguageSupport = PositionAnalyzerModule.m_objLanguageSupport;

        public WhatIfSettingViewModel()
        {
            m_objAddCommand = new RelayCommand(OnAdd);
            m_objRemoveCommand = new RelayCommand(OnRemove);
        }

        /// <summary>
        /// 0 selects time-change lines, 1 volatility-shift lines, 2 group columns of SettingTable;
        /// any other value makes both commands do nothing.
        /// </summary>
        private int m_iLinesSelectedIndex = 0;
        public int LinesSelectedIndex
        {
            get
            {
                return m_iLinesSelectedIndex;
            }

            set
            {
                if (m_iLinesSelectedIndex != value)
                {
                    m_iLinesSelectedIndex = value;
                    RaisePropertyChanged(nameof(LinesSelectedIndex));
                }
            }
        }

        private int m_iDays = 0;
        public int Days
        {
            get
            {
                return m_iDays;
            }

            set
            {
                if (m_iDays != value)
                {
                    m_iDays = value;
                    RaisePropertyChanged(nameof(Days));
                }
            }
        }

        private decimal m_dShift = 0;
        public decimal Shift
        {
            get
            {
                return m_dShift;
            }

            set
            {
                if (m_dShift != value)
                {
                    m_dShift = value;
                    RaisePropertyChanged(nameof(Shift));
                }
            }
        }
        
        private bool m_bIsEnable = false;
        public bool IsEnable
        {
            get
            {
                return m_bIsEnable;
            }

            set
            {
                if (m_bIsEnable != value)
                {
                    m_bIsEnable = value;
                    RaisePropertyChanged(nameof(IsEnable));
                }
            }
        }

        private ObservableCollection<TimeChangeSettingViewModel> m_arrTimeChangeSetting = new ObservableCollection<TimeChangeSettingViewModel>();
        public ObservableCollection<TimeChangeSettingViewModel> TimeChangeSetting
        {
            get
            {
                return m_arrTimeChangeSetting;
            }

            set
            {
                if (m_arrTimeChangeSetting != value)
                {
                    m_arrTimeChangeSetting = value;
                    RaisePropertyChanged(nameof(TimeChangeSetting));
                }
            }
        }

        private ObservableCollection<VolatilityShiftSettingViewModel> m_arrVolatilityShiftSetting = new ObservableCollection<VolatilityShiftSettingViewModel>();
        public ObservableCollection<VolatilityShiftSettingViewModel> VolatilityShiftSetting
        {
            get
            {
                return m_arrVolatilityShiftSetting;
            }

            set
            {
                if (m_arrVolatilityShiftSetting != value)
                {
                    m_arrVolatilityShiftSetting = value;
                    RaisePropertyChanged(nameof(VolatilityShiftSetting));
                }
            }
        }

        private ObservableCollection<WhatIfRow> m_arrSettingTable = new ObservableCollection<WhatIfRow>();
        public ObservableCollection<WhatIfRow> SettingTable
        {
            get
            {
                return m_arrSettingTable;
            }

            set
            {
                if (m_arrSettingTable != value)
                {
                    m_arrSettingTable = value;
                    RaisePropertyChanged(nameof(SettingTable));
                }
            }
        }

        private readonly RelayCommand m_objAddCommand;
        public ICommand AddCommand
        {
            get
            {
                return m_objAddCommand;
            }
        }

        private readonly RelayCommand m_objRemoveCommand;
        public ICommand RemoveCommand
        {
            get
            {
                return m_objRemoveCommand;
            }
        }

        /// <summary>
        /// Writes the scalar backing fields directly, so no change notifications are raised for
        /// them; the line collections are replaced through their properties so bound views follow.
        /// </summary>
        public void InitialSetting()
        {
            m_iLinesSelectedIndex = 0;
            m_iDays = 0;
            m_dShift = 0;
            TimeChangeSetting = new ObservableCollection<TimeChangeSettingViewModel>();
            VolatilityShiftSetting = new ObservableCollection<VolatilityShiftSettingViewModel>();

            // Both lists were just replaced with empty ones, so each loop adds exactly four
            // default lines. IsEnable and SettingTable are left as they are.
            for (int i = (4 - m_arrTimeChangeSetting.Count); i > 0; i--)
            {
                m_arrTimeChangeSetting.Add(new TimeChangeSettingViewModel());
            }

            for (int i = (4 - m_arrVolatilityShiftSetting.Count); i > 0; i--)
            {
                m_arrVolatilityShiftSetting.Add(new VolatilityShiftSettingViewModel());
            }
        }

        private void OnAdd()
        {
            // Index 2 needs SettingTable's title and day rows, so UpdateMonth must have run first;
            // otherwise SettingTable[0] throws.
            if (LinesSelectedIndex == 0)
            {
                TimeChangeSetting.Add(new TimeChangeSettingViewModel());
            }
            else if (LinesSelectedIndex == 1)
            {
                VolatilityShiftSetting.Add(new VolatilityShiftSettingViewModel());
            }
            else if (LinesSelectedIndex == 2)
            {
                WhatIfRow titleRow = SettingTable[0];
                WhatIfRow groupTotal = SettingTable[1];

                TitleCellViewModel title = new TitleCellViewModel();
                IntegerUpDownCellViewModel content = new IntegerUpDownCellViewModel();

                // Titles are the localized group label followed by the column's 1-based number,
                // e.g. the third column gets the label and 3; OnDeleteGroup finds columns by this
                // text.
                title.Value = $"{m_objLanguageSupport.GetString("PositionAnalyzer.Group")}{titleRow.Content.Count + 1}";
                title.DeleteCommand = new DelegateCommand<string>(OnDeleteGroup);

                titleRow.Content.Add(title);
                content.Value = 0;
                groupTotal.Content.Add(content);

                // Rows from index 2 on are month rows and get a decimal cell each, keeping every
                // row as long as the title row.
                for (int i = 2; i < SettingTable.Count; i++)
                {
                    WhatIfRow row = SettingTable[i];
                    DecimalUpDownCellViewModel rowContent = new DecimalUpDownCellViewModel();
                    rowContent.Value = 0;
                    row.Content.Add(rowContent);
                }
            }
        }

        private void OnRemove()
        {
            // Removing from an empty list does nothing.
            if (LinesSelectedIndex == 0 && TimeChangeSetting.Count != 0)
            {
                TimeChangeSetting.RemoveAt(TimeChangeSetting.Count - 1);
            }
            else if (LinesSelectedIndex == 1 && VolatilityShiftSetting.Count != 0)
            {
                VolatilityShiftSetting.RemoveAt(VolatilityShiftSetting.Count - 1);
            }
            else if (LinesSelectedIndex == 2)
            {
                WhatIfRow titleRow = SettingTable[0];

                // The last group column is removed from the title row and from every other row,
                // which relies on all rows having the same number of cells.
                if (titleRow.Content.Count != 0)
                {
                    titleRow.Content.RemoveAt(titleRow.Content.Count - 1);

                    for (int i = 1; i < SettingTable.Count; i++)
                    {
                        WhatIfRow row = SettingTable[i];
                        row.Content.RemoveAt(row.Content.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid as a title row, a day row and one row per month, all without cells, so
        /// existing group columns are discarded and must be added again through the add command.
        /// </summary>
        public void UpdateMonth(List<string> arrMonth)
        {
            SettingTable.Clear();

            WhatIfRow TitleRow = new WhatIfRow();
            TitleRow.Content = new ObservableCollection<BaseCellViewModel>();
            SettingTable.Add(TitleRow);

            WhatIfRow Day = new WhatIfRow();
            Day.Content = new ObservableCollection<BaseCellViewModel>();
            Day.Header = m_objLanguageSupport.GetString("PositionAnalyzer.Day") ?? "";
            SettingTable.Add(Day);

            for (int i = 0; i < arrMonth.Count; i++)
            {
                WhatIfRow Month = new WhatIfRow();
                Month.Content = new ObservableCollection<BaseCellViewModel>();
                // Each month header drops the first two characters of its string, e.g. a
                // six-character string keeps its last four; a string shorter than two characters
                // throws.
                Month.Header = arrMonth[i].Substring(2);
                SettingTable.Add(Month);
            }
        }

        /// <summary>
        /// Removes the first column whose title equals strName from every row, then renumbers the
        /// remaining titles 1..n so they stay unique and match their positions. An unknown name
        /// changes nothing.
        /// </summary>
        public void OnDeleteGroup(string strName)
        {
            WhatIfRow row = SettingTable[0];
            int iTargetIndex = -1;

            for (int i = 0; i < row.Content.Count; i++)
            {
                // Every cell in row 0 is expected to be a TitleCellViewModel; any other cell type
                // makes the cast yield null and the comparison throw.
                if ((row.Content[i] as TitleCellViewModel).Value == strName)
                {
                    iTargetIndex = i;
                    break;
                }
            }

            if (iTargetIndex != -1)
            {
                row.Content.RemoveAt(iTargetIndex);

                for (int i = 1; i < SettingTable.Count; i++)
                {
                    SettingTable[i].Content.RemoveAt(iTargetIndex);
                }

                for (int i = 0; i < row.Content.Count; i++)
                {
                    (row.Content[i] as TitleCellViewModel).Value = $"{m_objLanguageSupport.GetString("PositionAnalyzer.Group")}{i + 1}";
                }
            }
        }

        /// <summary>
        /// Builds the copy through its public setters and new cell objects, sharing none with this
        /// instance, so editing the copy leaves the original unchanged.
        /// </summary>
        public WhatIfSettingViewModel Clone()
        {
            WhatIfSettingViewModel model = new WhatIfSettingViewModel();
            model.IsEnable = IsEnable;
            model.LinesSelectedIndex = LinesSelectedIndex;
            model.Shift = m_dShift;
            model.Days = m_iDays;
            // The new instance's collections start empty from their field initializers, so these
            // clears find nothing to remove.
            model.TimeChangeSetting.Clear();
            model.VolatilityShiftSetting.Clear();
            model.SettingTable.Clear();

            foreach (var data in TimeChangeSetting)
            {
                TimeChangeSettingViewModel newData = new TimeChangeSettingViewModel();
                newData.IsEnable = data.IsEnable;
                newData.Days = data.Days;
                model.TimeChangeSetting.Add(newData);
            }

            foreach (var data in VolatilityShiftSetting)
            {
                VolatilityShiftSettingViewModel newData = new VolatilityShiftSettingViewModel();
                newData.IsEnable = data.IsEnable;
                newData.Shift = data.Shift;
                model.VolatilityShiftSetting.Add(newData);
            }

            for (int i = 0; i < SettingTable.Count; i++)
            {
                WhatIfRow WhatIfRow = SettingTable[i];
                WhatIfRow newRow = new WhatIfRow();
                newRow.Header = WhatIfRow.Header;
                newRow.Content = new ObservableCollection<BaseCellViewModel>();

                // Cell types follow the grid layout: titles in row 0, integers in row 1, decimals
                // below. Copied delete commands call the copy's OnDeleteGroup, so deleting a group
                // in the copy changes only its own grid.
                if (i == 0)
                {
                    foreach (var cell in WhatIfRow.Content)
                    {
                        TitleCellViewModel title = new TitleCellViewModel();
                        title.Value = (cell as TitleCellViewModel).Value;
                        title.DeleteCommand = new DelegateCommand<string>(model.OnDeleteGroup);
                        newRow.Content.Add(title);
                    }
                }
                else if (i == 1)
                {
                    foreach (var cell in WhatIfRow.Content)
                    {
                        IntegerUpDownCellViewModel content = new IntegerUpDownCellViewModel();
                        content.Value = (cell as IntegerUpDownCellViewModel).Value;
                        newRow.Content.Add(content);
                    }
                }
                else
                {
                    foreach (var cell in WhatIfRow.Content)
                    {
                        DecimalUpDownCellViewModel content = new DecimalUpDownCellViewModel();
                        content.Value = (cell as DecimalUpDownCellViewModel).Value;
                        newRow.Content.Add(content);
                    }
                }

                model.SettingTable.Add(newRow);
            }

            return model;
        }
    }
}
