// Stand-in for the MaterialDesignThemes package, which no registry here serves.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
