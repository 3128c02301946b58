using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// The option trader's page, which the shell hosts by app id inside its Page (Prop.MainPage). The parts look each
    /// other up with Prop.MainPage.FindName, so the page takes this control's names once it is placed in it.
    /// </summary>
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
            // The order tickets the page opens (NewOrderBox) work on the trade hub's API and account maps, as on Order's page.
            NewOrderBox.MutilControl.TradeAPI = Order.ToggleButtons.TradeAPI;
            NewOrderBox.MutilControl.accountMap = Order.Common.accountMap;
            NewOrderBox.MutilControl.accountGroupMap = Order.Common.accountGroupMap;
            NewOrderBox.MutilControl.accountGroupDetail = Order.Common.accountGroupDetail;
            // The tickets read the app's quote API from the global data under "QuoteAPI": the page connects one for them.
            TCQuoteWrapperAPILib.TCQuoteAPIEx quoteAPI = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
            TCoreAPI.Quote.Connect(quoteAPI, 0);
            I4Framework.Func.SetGlobalData("QuoteAPI", quoteAPI);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            FrameworkElement page = Parent as FrameworkElement;
            if (page != null && NameScope.GetNameScope(page) == null)
                NameScope.SetNameScope(page, NameScope.GetNameScope(this));
        }
    }
}
