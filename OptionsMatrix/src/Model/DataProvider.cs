/*
 * Implements IDataProvider. As written, the constructor, Dispose and QuoteChange hold no
 * statements, so calling them, including QuoteChange with its subscribe and unsubscribe lists,
 * changes no state.
 */
using OptionsMatrix.Interface;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace OptionsMatrix.Model
{
    class DataProvider : IDataProvider
    {
        public DataProvider()
        {
           

        }

        public void Dispose()
        {
        }

        /// <summary>
        /// quote监听发生变化
        /// </summary>
        public void QuoteChange(List<string> sub, List<string> unSub)
        {
            
        }
    }
}
