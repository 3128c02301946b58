using System;
using System.Collections.Generic;

namespace OptionsMatrix.Model
{
    /// <summary>
    /// A source of quotes for the matrix: told which symbols to subscribe and drop.
    /// </summary>
    interface IDataProvider : IDisposable
    {
        void QuoteChange(List<string> sub, List<string> unSub);
    }
}
