using System.Windows;


namespace Utils.Wpf.Ui;

public partial class App : Application
{
}
