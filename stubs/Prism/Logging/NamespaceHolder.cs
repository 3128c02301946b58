// Stand-in for Prism: the namespace Prism.Logging, which parts import (e.g. 038 EditOrderWindow.xaml.cs) without
// calling any of its members.
namespace Prism.Logging
{
    internal static class NamespaceHolder
    {
    }
}
