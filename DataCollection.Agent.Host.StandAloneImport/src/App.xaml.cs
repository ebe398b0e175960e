using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace DataCollection.Agent.Host.StandAloneImport
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static App() 
        {
            // Runs once before any App instance exists, so the dispatcher is captured before any
            // view model is created by bindings.
            DispatcherHelper.Initialize();
        } 
    }
}
