// Stand-in for Prism: the namespace Prism.Services.Dialogs, which parts import (046 AdapterForIV.cs, 069
// OpenLotteryView.8.xaml.cs) without calling any of its members.
namespace Prism.Services.Dialogs
{
    internal static class NamespaceHolder
    {
    }
}
