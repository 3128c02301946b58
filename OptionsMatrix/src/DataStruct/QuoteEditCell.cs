/*
 * A QuoteCell with one added IsEdit flag that raises an "IsEdit" notification through SetProperty;
 * the constructor only passes its arguments on to QuoteCell.
 */
using OptionsMatrix.Interface;
using OptionsMatrix.ViewModels;

namespace OptionsMatrix.DataStruct
{
    class QuoteEditCell: QuoteCell
    {
        private bool isEdit;
        public bool IsEdit
        {
            get { return isEdit; }
            set { SetProperty(ref isEdit, value, "IsEdit"); }
        }

        public QuoteEditCell(IColumn column, OptionsMatrixViewModel _OptionsMatrixViewModel)
            : base(column, _OptionsMatrixViewModel)
        {
        }
    }
}
