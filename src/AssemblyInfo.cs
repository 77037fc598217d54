using System.Windows;

// NumericUpDown, SearchTextBox and PathIcon take their default styles from this assembly's
// themes/generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
