/*
 * Holds the display fields of one symbol entry for binding, raising change notifications through
 * Prism's BindableBase, with a Header derived from Symbol.
 */
using System.Runtime.CompilerServices;
using Prism.Commands;
using Prism.Mvvm;
 
namespace PositionTracker.ViewModels
{
    public class SymbolItemViewModel : BindableBase
    {

        private string _Symbol;

        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                SetProperty(ref _Symbol, value);
                // Header has no backing field, so it is announced as changed here each time Symbol
                // is set.
                RaisePropertyChanged("Header");
            }
        }


        private string _Name;

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                SetProperty(ref _Name, value);
            }
        }

        /// <summary>
        /// Drops the first two dot-separated parts of Symbol and rejoins the rest with dots:
        /// A.B.C.D gives C.D, A.B.C gives C, and two or fewer parts give "".
        /// </summary>
        public string Header
        {

            get
            {
                if(string.IsNullOrEmpty(Symbol))
                {
                    return "";
                }
                string[] sym = Symbol.Split('.');
                string header = "";
                for(int i=2; i < sym.Length; i++)
                {
                    if (header.Length > 0)
                        header += ".";

                    header += sym[i];
                }

                return header;
            }
            // Assigned values are discarded, so a two-way binding can write here without effect.
            set
            {

            }
        }

        private string _SymbolName;

        public string SymbolName
        {
            get
            {
                return _SymbolName;
            }
            set
            {
                SetProperty(ref _SymbolName, value);
            }
        }

        private string _ShortName;

        public string ShortName
        {
            get
            {
                return _ShortName;
            }
            set
            {
                SetProperty(ref _ShortName, value);
            }
        }

        private string _TradeSymbol;

        public string TradeSymbol
        {
            get
            {
                return _TradeSymbol;
            }
            set
            {
                SetProperty(ref _TradeSymbol, value);
            }
        }

    }
}
