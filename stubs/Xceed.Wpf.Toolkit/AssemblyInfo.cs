// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit): maps the toolkit's XML namespace, as 002_EvreVik's
// XAML names it (xmlns:xctk="http://schemas.xceed.com/wpf/xaml/toolkit"), to the stand-in's CLR namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]
