/*
 * Pairs a symbol string with one parameter string, with no behavior.
 */
namespace OptionSkew.Models
{
    class UserDefineInfo
    {
        public string Symbol { get; set; }
        public string Param { get; set; }
    }
}
