/*
 * Plain holder for the parts of a dot-separated symbol that GlobalFunction.ParseTCoreSymbol fills
 * in; each property stays null when the symbol has too few parts.
 */
using System;

namespace OptionsMatrix.DataStruct
{
    public class TCoreSymbolInfo
    {
        public string Month
        {
            get;
            set;

        }

        public string Strike
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public string Exchange
        {
            get;
            set;
        }

        public string Variety
        {
            get;
            set;
        }

        public string CallPut
        {
            get;
            set;
        }
    }
}
