using System.Windows;

// The default styles of ClearButtonTextBox and CustomAddressTextbox are in Themes/Generic.xaml of
// this assembly; there are no theme-specific dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
