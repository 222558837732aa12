/*
 * On startup the app registers a license key with the EO.WebBrowser runtime and subscribes to the
 * dispatcher's unhandled exception event. When an exception reaches that event, the handler builds
 * a report with the inner and outer exception messages and up to four stack trace lines from each.
 * It shows the report in a blocking dialog, requests shutdown, and marks the exception handled.
 */
using System;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.IO;
namespace DalvaZa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // A failed license registration is swallowed so construction continues.
            try {
                EO.WebBrowser.Runtime.AddLicense("YOUR_EO_WEBBROWSER_LICENSE_KEY");
            }
            catch (Exception) {

            }
            try
            {

                // Exceptions thrown on the UI dispatcher thread now reach the handler below.
                this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            }
            catch (Exception) { }

        }
        internal string GetExePath()
        {
            

            // Returns the folder holding the running assembly's file.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("We seem to have encountered an unhandled exception. DalvaZa will be automatically shutdown when you close this message.\n\nIf the problem persists please send a screenshot of this message to support@cloud-archive-tool.example\n\n");
            sb.AppendLine("InnerException");
            // With no inner exception, only the heading is written.
            if (e.Exception.InnerException != null)
            {
                sb.AppendLine(e.Exception.InnerException.Message);
                if (!string.IsNullOrEmpty(e.Exception.InnerException.StackTrace))
                {
                    // The counter is checked after each line is appended, so at most four lines
                    // are kept; a ten-line trace yields lines one to four.
                    int up = 0;
                    foreach (string s in e.Exception.InnerException.StackTrace.Split('\n'))
                    {
                        sb.AppendLine(s.Trim());
                        up = up + 1;
                        if (up > 3)
                        {
                            break;
                        }

                    }
                }

            }

            sb.AppendLine("OuterException");
            sb.AppendLine(e.Exception.Message);

               if (!string.IsNullOrEmpty(e.Exception.StackTrace))
               {
                   int down = 0;
                   foreach (string s in e.Exception.StackTrace.Split('\n'))
                   {
                       sb.AppendLine(s.Trim());
                       down = down + 1;
                       if (down > 3)
                       {
                           break;
                       }

                   }

            }


               // The dialog blocks until closed, so shutdown is requested only after the user
               // dismisses it.
               MessageBox.Show("Unknown exception #333: " + sb.ToString() + "\n\nDalvaZa will shutdown now.", "Exception Encountered");
           
           
                App.Current.Shutdown();

            


            // Marking the exception handled stops WPF's default crash path; the exit comes from
            // the Shutdown call above.
            e.Handled = true;
        }
    }
}
