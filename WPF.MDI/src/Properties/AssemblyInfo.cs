using System.Windows;

// The default MdiChild style is in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
