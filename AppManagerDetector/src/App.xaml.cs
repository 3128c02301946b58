namespace AppManagerDetector
{
    using System.Windows;

    public partial class App : Application
    {
    }
}
