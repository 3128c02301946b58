/*
 * A QuoteCell that turns on EnableValueChangeString, so each Value change also sets
 * ValueChangeString and the brush.
 */
using OptionsMatrix.Interface;
using OptionsMatrix.ViewModels;

namespace OptionsMatrix.DataStruct
{
    class QuoteCell2: QuoteCell
    {
        public QuoteCell2(IColumn column, OptionsMatrixViewModel _OptionsMatrixViewModel)
         : base(column, _OptionsMatrixViewModel)
        {
            EnableValueChangeString = true;
        }
    }
}
