using System.Windows;
using Puzzle.Predefine.Domains.Menu;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// A view the workspace shows as a dialog.
    /// </summary>
    public interface IDialogView
    {
    }

    /// <summary>
    /// A placeholder tab that stands for a widget not built yet; the real content is built on
    /// first show.
    /// </summary>
    public interface ITempWidget
    {
        FrameworkElement RealContent { get; }
        MenuContext RealMenuContext { get; }
        object WidgetArgs { get; }
        string TabTitle { get; }
        void SetNewTabParameterToContent();
        string GetSettingString();
        void SetSettingString(string setting);
    }
}
