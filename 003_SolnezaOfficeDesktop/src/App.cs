using System.Windows;

namespace Solneza.Office.Desktop;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
