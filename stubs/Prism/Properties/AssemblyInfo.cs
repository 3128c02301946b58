// Stand-in for Prism: maps the XAML namespace http://prismlibrary.com/ onto the stand-in's namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Interactivity")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Interactivity.InteractionRequest")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
