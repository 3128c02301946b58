// Stand-in for WPFToolkit.Extended (the older assembly name of the Extended WPF Toolkit): the types XAML asks of
// this assembly live in the Xceed.Wpf.Toolkit stand-in.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Xceed.Wpf.Toolkit.IntegerUpDown))]
[assembly: TypeForwardedTo(typeof(Xceed.Wpf.Toolkit.DecimalUpDown))]
