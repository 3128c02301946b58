/*
 * A DefaultColumn that adds itself once to the view model's list_defaultCol, so source changes on
 * other registered columns reach it, and that offers a command to change its own source.
 */
using OptionsMatrix.ViewModels;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using System;
using System.Linq;
using System.Windows.Input;

namespace OptionsMatrix.DataStruct
{
    class ValueSourceChangeColumn : DefaultColumn
    {
        public ValueSourceChangeColumn(ColumnValueSourceTypeEnum columnValueSourceType, OptionsMatrixViewModel _optionsMatrixViewModel =null)
            : base(columnValueSourceType)
        {
            // Assigned after the base constructor has set the initial source, so that initial
            // source is not spread to other columns.
            this.optionsMatrixViewModel = _optionsMatrixViewModel;
            if (optionsMatrixViewModel != null)
            {
                if (!optionsMatrixViewModel.list_defaultCol.Contains(this))
                {
                    optionsMatrixViewModel.list_defaultCol.Add(this);
                }
            }

        }

        public ICommand ChangeColumnValueSourceTypeCommand
        {
            // A new RelayCommand is built on each get; its parameter is the enum member to switch
            // to.
            get { return new RelayCommand<ColumnValueSourceTypeEnum>(ChangeColumnValueSourceTypeCommandExcute); }
        }

       

        private void ChangeColumnValueSourceTypeCommandExcute(ColumnValueSourceTypeEnum columnValueSourceTypeEnum)
        {
            ChangeColumnValueSourceType(columnValueSourceTypeEnum);
        }


    }
}
