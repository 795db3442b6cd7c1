using System.Windows;

namespace MideNia.Measurement
{
    public partial class App : Application
    {



    }

}
