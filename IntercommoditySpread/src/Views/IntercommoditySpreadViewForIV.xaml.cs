/*
 * Hosts an IntercommoditySpreadView built by CreateViewForIV as this widget's content and passes
 * the widget's host calls on to it: the MDI window once the control has loaded, and the channel
 * id, saved settings and new-tab parameters as the host sets them.
 */
using System.Windows;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;

namespace IntercommoditySpread.Views;

/// <summary>
/// IntercommoditySpreadViewForIV.xaml 的交互逻辑
/// </summary>
public partial class IntercommoditySpreadViewForIV : SimpleSymbolWidget
{
    private readonly IntercommoditySpreadView view;

    public IntercommoditySpreadViewForIV()
    {
        Loaded += IntercommoditySpreadViewForIV_Loaded;
        InitializeComponent();
        view = IntercommoditySpreadView.CreateViewForIV(this);
        Content = view;
    }

    private void IntercommoditySpreadViewForIV_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs on each Loaded event, so the inner view gets the inherited mdiWindow value as it
        // stands at load time rather than at construction.
        view?.SetMdiWindow(mdiWindow);
    }

    public override void SetChannelId(System.Guid guid)
    {
        base.SetChannelId(guid);
        // The window's picks come on this widget's channel; the inner view hears them there.
        view?.SetChannelId(guid);
    }

    public override string GetSettingString()
    {
        // Returns an empty string when the view is null or reports null.
        return view?.GetSettingString() ?? "";
    }

    public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
    {
        view?.SetNewTabParameter(mdiWindow, parameter);
    }

    public override void SetSettingString(string setting)
    {
        view?.SetSettingString(setting);
    }
}
