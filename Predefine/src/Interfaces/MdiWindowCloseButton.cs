using System.Windows.Controls;
using Puzzle.Predefine.Interfaces;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// The close button of the window that hosts a widget (OptionLottery hooks its PreviewMouseDown to save before closing): the
    /// part "CloseButton" of the MDI window's template, null while that window has no template applied.
    /// </summary>
    public static class MdiWindowCloseButton
    {
        extension(IMdiWindow mdiWindow)
        {
            public Button CloseButton
            {
                get
                {
                    Control window = mdiWindow as Control;
                    return window?.Template?.FindName("CloseButton", window) as Button;
                }
            }
        }
    }
}
