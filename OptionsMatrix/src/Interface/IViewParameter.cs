/*
 * Gives rows the view settings they need, currently the row height.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using OptionsMatrix.DataStruct;

namespace OptionsMatrix.Interface
{
    public interface IViewParameter
    {
        double RowHeight { get; }
    }
}
