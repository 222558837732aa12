using System;
using System.Windows;
using EO.WebBrowser;
using System.Threading;

namespace SolveRa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Mutex myMutex;

        public App()
        {
            try
            {
                // A failure to register the license is swallowed, so startup continues either way.
                EO.WebBrowser.Runtime.AddLicense(
              "YOUR-EO-WEBBROWSER-LICENSE-KEY");
            }
            catch (Exception tEx)
            {
                string tMsg = tEx.Message;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool result;
            // Only one notifier for completed logs runs at a time.
            myMutex = new Mutex(true, "SolveRa", out result);

            if (!result)
            {
                App.Current.Shutdown();
            }
        }
    }
}
