// Build-only stand-in for MahApps.Metro, which is not served here: the one type and the XAML
// namespace that part 003 names, so that it builds. On Windows 003 references the real package.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
