/*
 * Describes a matrix column as rows see it. A column has a source type, which decides the cell
 * class a row creates, along with a header, sizing and notifications for removal, source-type
 * change and width change.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using OptionsMatrix.DataStruct;
using System;

namespace OptionsMatrix.Interface
{
    public interface IColumn : IDisposable
    {
        event Action<IColumn> Removed;
        event Action<IColumn> ColumnValueSourceTypeChanged;
        event Action<IColumn> WidthChanged;
        ColumnValueSourceTypeEnum ColumnValueSourceType { get; }
        string ColumnSharedSizeGroup { get; set; }
        string Header { get; }
        double MinWidth { get; set; }
        double Width { get; set; }
    }
}
