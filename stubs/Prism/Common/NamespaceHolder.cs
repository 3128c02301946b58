// Stand-in for Prism: the namespace Prism.Common, which parts import (038 EditOrderWindow.xaml.cs, 030, 081) without
// calling any of its members.
namespace Prism.Common
{
    internal static class NamespaceHolder
    {
    }
}
