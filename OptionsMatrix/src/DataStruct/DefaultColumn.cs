/*
 * Describes one matrix column: its header, its width and the ColumnValueSourceTypeEnum member it
 * shows, with events for removal, width and source changes. The header is a localized string keyed
 * by the enum's full type name plus the member name. Changing the source of a column that is
 * linked to a view model spreads the change to every other column in list_defaultCol. Put columns
 * get PIV in place of CIV, and Call columns get CIV in place of PIV.
 */
using System;
using System.Text;
using OptionsMatrix.DataStruct;
using OptionsMatrix.Interface;
using OptionsMatrix.ViewModels;
using Puzzle.Predefine.Interfaces.Culture;

namespace OptionsMatrix.DataStruct
{
    public class DefaultColumn : SharedSizeGroupModel, IColumn
    {
        private static ILanguageSupport languageSupport = OptionsMatrixModule.LanguageSupport;
        /// <summary>
        /// Holds "OptionsMatrix.DataStruct.ColumnValueSourceTypeEnum", so the Delta header is
        /// looked up under "OptionsMatrix.DataStruct.ColumnValueSourceTypeEnum.Delta".
        /// </summary>
        private static string columnValueSourceTypeEnumTypeNameString = string.Empty;

        static DefaultColumn()
        {
            columnValueSourceTypeEnumTypeNameString = typeof(ColumnValueSourceTypeEnum).FullName;
        }

        public event Action<IColumn> Removed;
        public event Action<IColumn> WidthChanged;
        public event Action<IColumn> ColumnValueSourceTypeChanged;

        public OptionsMatrixViewModel optionsMatrixViewModel { get; set; }
        /// <summary>
        /// Compared with "Put" and "Call" during propagation; a column left with the default empty
        /// text receives the same source as the changed column.
        /// </summary>
        public string CP { get; set; } = "";

        private string header = string.Empty;
        public string Header
        {
            get { return header; }
            set { SetProperty(ref header, value, "Header"); }
        }

        public double MinWidth { get; set; } = 60;

        double width = 60;
        public double Width
        {
            get { return width; }
            set
            {
                if (SetProperty(ref width, value, "Width"))
                {
                    if (WidthChanged != null)
                    {
                        WidthChanged.Invoke(this);
                    }
                }
            }
        }

        private ColumnValueSourceTypeEnum columnValueSourceType;
        public ColumnValueSourceTypeEnum ColumnValueSourceType
        {
            get { return columnValueSourceType; }
            set
            {
                // ChangeColumnValueSourceType also raises "ColumnValueSourceType", so a real
                // change through this setter notifies twice.
                if (columnValueSourceType == value)
                {
                    return;
                }
                ChangeColumnValueSourceType(value);
                RaisePropertyChanged("ColumnValueSourceType");
            }
        }

        public DefaultColumn(ColumnValueSourceTypeEnum columnValueSourceType)
        {
            ChangeColumnValueSourceType(columnValueSourceType);
            // Needed because a constructor argument equal to the field's default (MidPrice, the
            // first member) makes ChangeColumnValueSourceType return early and leaves Header
            // empty.
            Header = GetHeader(this.columnValueSourceType);
        }

        private static string GetHeader(ColumnValueSourceTypeEnum columnValueSourceType)
        {
            return languageSupport.GetString(columnValueSourceTypeEnumTypeNameString + "." + columnValueSourceType.ToString());
        }

        protected void ChangeColumnValueSourceType(ColumnValueSourceTypeEnum columnValueSourceType)
        {
            // This early return also ends the propagation. Each column the loop changes walks the
            // list again and calls back into columns that already hold the target source. Example:
            // a Call column set to CIV changes a Put column to PIV; the Put column's loop maps the
            // Call column back to CIV, and that call stops here.
            if (ColumnValueSourceType == columnValueSourceType)
            {
                return;
            }
            this.columnValueSourceType = columnValueSourceType;
            RaisePropertyChanged("ColumnValueSourceType");
            Header = GetHeader(ColumnValueSourceType);
            if (ColumnValueSourceTypeChanged != null)
            {
                ColumnValueSourceTypeChanged.Invoke(this);
            }

            if (optionsMatrixViewModel != null)
            {
                foreach (DefaultColumn tcol in optionsMatrixViewModel.list_defaultCol)
                {
                    if (tcol != this)
                    {
                        if (columnValueSourceType == ColumnValueSourceTypeEnum.CIV && tcol.CP == "Put")
                        {
                            tcol.ChangeColumnValueSourceType(ColumnValueSourceTypeEnum.PIV);
                        }
                        else if (columnValueSourceType == ColumnValueSourceTypeEnum.PIV && tcol.CP == "Call")
                        {
                            tcol.ChangeColumnValueSourceType(ColumnValueSourceTypeEnum.CIV);
                        }
                        else
                        {
                            tcol.ChangeColumnValueSourceType(columnValueSourceType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only raises Removed; it releases nothing itself.
        /// </summary>
        public void Dispose()
        {
            if (Removed != null)
            {
                Removed.Invoke(this);
            }
        }
    }
}
