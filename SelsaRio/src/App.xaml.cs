using System.Windows;

namespace SelsaRio
{
    public partial class App : Application
    {
    }
}
