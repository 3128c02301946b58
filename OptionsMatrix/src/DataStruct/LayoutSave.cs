/*
 * Two settable strings, ClassTypeInfoCode and StartMonth, with no behavior.
 */
namespace OptionsMatrix.DataStruct
{
    class LayoutSave
    {
        public string ClassTypeInfoCode { get; set; }
        public string StartMonth { get; set; }
    }
}
