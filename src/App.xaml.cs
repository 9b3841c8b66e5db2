using System.Windows;

namespace FenraTro
{
    public partial class App : Application
    {
    }
}
