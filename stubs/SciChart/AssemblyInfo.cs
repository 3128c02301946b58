// Stand-in for the SciChart renderer: maps the SciChart XAML namespace onto the stand-in's namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.TradeChart")]
