using System.Windows;

namespace RalveNia
{
    public partial class App : Application
    {
    }
}
