// Assembly attributes of the stand-ins for MahApps.Metro and HelixToolkit.Wpf (the registry serves neither):
// they map the XAML namespaces the programs use onto the stand-in CLR namespaces, and let WPF find the default
// styles of the stand-in controls in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
