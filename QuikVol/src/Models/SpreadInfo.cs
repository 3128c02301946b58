/*
 * Pairs two symbols; ToString joins them with a comma, giving "A,B".
 */
namespace QuikVol.Models
{
    public class SpreadInfo
    {
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public override string ToString()
        {
            return $"{SymbolA},{SymbolB}";
        }
    }
}
