using System.Windows;

namespace ToPC
{
    /// <summary>
    /// Interação lógica para App.xaml
    /// </summary>
    public partial class App : Application
    {

        public App() {
        }
    }
}
