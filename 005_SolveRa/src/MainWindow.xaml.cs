/*
 * Sets up a window that takes its job settings from positional command-line arguments and keeps
 * them in static fields. These fields are shared by the browser callbacks and the notification
 * methods. When the window loads, a background worker waits one second and then, back on the UI
 * thread, connects the web page's external calls to an External object and opens the
 * completed-notification page. For a finished job, ActivateEmailCallCompleted checks that the
 * encrypted email is approved, turns the XML log into HTML with a remote XSLT stylesheet, and
 * wraps the HTML lines into a paragraph. It then queues that result as a notification.
 * PostCompletedNotifications and RequestSQSProcessing send data to the page by evaluating
 * JavaScript calls built with EscapeJsString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;


using System.Security.Principal;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Media;

using System.IO;

using System.Net.NetworkInformation;
using System.Windows.Threading;


using System.Xml.Serialization;
using System.Xml.Xsl;

using System.Windows.Interop;

using EO.WebBrowser;

using System.Threading;

using System.Security.Cryptography;
using CyteBex;
using GlobalUtilities = DalvaZa.GlobalUtilities;

namespace SolveRa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Filled from command-line index 6 in the constructor and embedded in the SQS request
        /// strings.
        /// </summary>
        internal static string TheUserLicenseInfo = string.Empty;

        /// <summary>
        /// email, machineGUI and jName come from indexes 1, 4 and 5, and they are copied into every
        /// queued completed notification.
        /// </summary>
        internal static string email = string.Empty;
        internal static string machineGUI = string.Empty;
        internal static string jName = string.Empty;

        /// <summary>
        /// Queue of completed notifications. It stays null until the constructor creates it, and
        /// PostCompletedNotifications only reads its first entry.
        /// </summary>
        internal static List<bbnotification> notificationstackcompleted = null;
        internal static List<bbnotification> notificationstackerrors = null;


        internal static string errorPath = string.Empty;
        internal static string completedPath = string.Empty;
        /// <summary>
        /// Set to true, together with theCompletedNotificationID, by PostCompletedNotifications
        /// just before it evaluates its script.
        /// </summary>
        internal static bool bCompletedNotificationsProcessing = false;
        internal static string theCompletedNotificationID;
        internal static int iMsgCount = 0;


        /// <summary>
        /// Created in InitializeEOWebBrowser and receives the page's external calls through
        /// WebView_JSExtInvoke.
        /// </summary>
        internal static External m_external;

        /// <summary>
        /// Its tick handler stops it and then shuts the application down.
        /// </summary>
        DispatcherTimer dispatcherTimerBalloon = new DispatcherTimer();


        public MainWindow()
        {
            InitializeComponent();
            try
            {
                // The lists are created before any method can queue a notification into them.
                notificationstackcompleted = new List<bbnotification>();
                notificationstackerrors = new List<bbnotification>();
            }
            catch (Exception)
            {

            }
            try
            {
                // A failure here is shown in a message box, but construction continues.
                GlobalUtilities.CreateAppData();
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message);
            }


          


            // Index 0 is the executable path. Indexes 1 to 5 are positional; with fewer arguments
            // the missing values stay empty.
            string[] arguments = Environment.GetCommandLineArgs();
            // Assignment stops at the first missing index, so the earlier fields keep their
            // values. For example, with three arguments in total, email and errorPath are set and
            // reading index 3 throws.
            try
            {
                email = arguments[1];//theEmail
                errorPath = arguments[2];
                completedPath = arguments[3];

                machineGUI = arguments[4];

                jName = arguments[5];
            }
            catch (Exception)
            {

            }

            // Kept in a separate try so that a missing license does not affect the five fields
            // above.
            try
            {
                MainWindow.TheUserLicenseInfo = arguments[6];
            }
            catch (Exception)
            {

            }

            string theDisplay = "Email: " + email + "\n\n" + "ErrorPath: " + errorPath + "\n\n" + "CompletedPath: " + completedPath;


            SyncOnTimerBalloon();
            // Browser setup waits until Loaded, so the window is shown before the delay starts.
            Loaded += MainWindow_Loaded;
        }



        private void SyncOnTimerBalloonProduction()
        {
        }
        private void SyncOnTimerBalloon()
        {
        }
        void dispatcherTimer_TickBalloon(object sender, EventArgs e)
        {

            // Stopping first keeps the tick from firing again while shutdown runs.
            dispatcherTimerBalloon.Stop();
            ShutItDown();
        }       
        private void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // DoWork runs on a pool thread, and RunWorkerCompleted comes back to the UI thread
                // that started the worker. This gives a one-second delay without freezing the
                // window before the browser is set up.
                var worker = new BackgroundWorker();
                worker.DoWork += (s, ev) =>
                {
                    ShowProgressEmptyStaticMethodTrick();
                };

                worker.RunWorkerCompleted += (s, ev) =>
                {
                    MainWindow_LoadedCompleted();
                };

                worker.RunWorkerAsync();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Its only effect is to block the calling worker thread for one second.
        /// </summary>
        internal static void ShowProgressEmptyStaticMethodTrick()
        {
            System.Threading.Thread.Sleep(1000);
        }
        /// <summary>
        /// Blocks the worker thread for ten seconds before RequestSQSProcessing runs.
        /// </summary>
        internal static void ShowProgressEmptyStaticMethodTrickPost()
        {
            System.Threading.Thread.Sleep(10000);
        }


        private void InitializeBrowserControlCompleted()
        {
            try
            {
                // Setting Url starts navigation, and any exception is only written to the console.
                string webpage = "https://www.notifier.example/NotifyUserCompleted.html";


                wv.Url = webpage;

            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }

        }
        /// <summary>
        /// The external-call handler is attached before the page is navigated, so calls the page
        /// makes after loading are not missed.
        /// </summary>
        private void MainWindow_LoadedCompleted()
        {
            try
            {
                InitializeEOWebBrowser();

                InitializeBrowserControlCompleted();

            }
            catch (Exception)
            {

            }
        }
        private void AllowedURI()
        {
        }
        #region Setting Up EO WebBrowser
        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeEOWebBrowser();
        }
        private void InitializeEOWebBrowser()
        {
            try
            {

                m_external = new External(this);

                //This function is called when the page calls the external object
                wv.JSExtInvoke += new EO.WebBrowser.JSExtInvokeHandler(WebView_JSExtInvoke);


            }
            catch (Exception)
            {
            }
        }
        private void WebView_JSExtInvoke(object sender, EO.WebBrowser.JSExtInvokeArgs e)
        {
            // Only the first argument is used. If it is not a string, the callback receives null.
            string jsonString = ((object[])e.Arguments)[0] as string;

            /* here we take care of User Login Call back from JavaScript */
            m_external.UserLoginCallback(jsonString);
        }
        /// <summary>
        /// The stylesheet is loaded again from the network on every call. Errors are shown and then
        /// swallowed, so the caller continues even when no HTML file was written.
        /// </summary>
        public void TransformXMLToHTML(string completedPath)
        {
            try
            {

                XslCompiledTransform xslTransform;
                xslTransform = new XslCompiledTransform();
                xslTransform.Load("https://www.notifier.example/xslt/completedlog.xslt");
                // Every ".xml" in the path is replaced. For example, C:\logs\job.xml becomes
                // C:\logs\job.html next to the source.
                string strNewPath = completedPath.Replace(".xml", ".html");



                xslTransform.Transform(completedPath, strNewPath);


            }
            catch (Exception ex)
            {
                string message = ex.Message;
                Console.Write(message);
                MessageBox.Show(message);
            }
        }
        /// <summary>
        /// Paths without the case-sensitive text "ErrorLog" are switched to the .html file written
        /// by TransformXMLToHTML, and error logs are read as given. Each line is followed by a br
        /// tag. Lines "a" and "b" give "&lt;p&gt;a&lt;br /&gt;b&lt;br /&gt;&lt;/p&gt;", and an
        /// empty file gives "&lt;p&gt;&lt;/p&gt;".
        /// </summary>
        private string ParseLog(string sPath)
        {

            //Path of the file to open
            if (sPath.IndexOf("ErrorLog") == -1)
            {
                sPath = sPath.Replace(".xml", ".html");
            }
            

            string results = string.Empty;
            results = "<p>";


            // Set a variable for the line count
            int i = 0;

            // Declare a variable to read each line
            string strInput;

            // Create an instance of StreamReader for the file
            StreamReader reader = new StreamReader(sPath);

            // Read each line
            while ((strInput = reader.ReadLine()) != null)
            {
                results += strInput + "<br />";

                i++;
            }


            results += "</p>";


            //close the file
            reader.Close();

            return results;
        }
        /// <summary>
        /// Only checks that the file exists and does not open it.
        /// </summary>
        private bool DoesLogFileExist(string sPath)
        {
            bool bret = false;

            bret = System.IO.File.Exists(sPath);

            return bret;
        }
        #endregion

        #region "WPF Logo Click - Subscribe/Activate"


        /// <summary>
        /// Runs the given script inside the loaded page.
        /// </summary>
        internal void CallWebPageJSFunctionCompleted(string script)
        {
            wv.EvalScript(script);
        }
        internal void ShowErrorMessage(string caption, string msg)
        {

        }
        #endregion



        #region Getting MACAddress
        /// <summary>
        /// Takes the first interface in enumeration order and ends the loop after it. The result is
        /// the hex digits of that address without separators, or an empty string when there are no
        /// interfaces.
        /// </summary>
        public string GetMACAddress()
        {

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            String sMacAddress = string.Empty;
            foreach (NetworkInterface adapter in nics)
            {
                if (sMacAddress == String.Empty)// only return MAC Address from first card  
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties(); //  IP
                    sMacAddress = adapter.GetPhysicalAddress().ToString();
                    break;
                }
            }
            return sMacAddress;
        }
        #endregion

        private static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '<': sb.Append("\\u003c"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Passes three escaped arguments to the page: the license and machine name joined by "|",
        /// the machine name alone, and a readable line with the machine name, local time, machine
        /// ID and license.
        /// </summary>
        internal void RequestSQSProcessing()
        {
            string pcname = System.Environment.MachineName;
            string datetimestamp = " MachineName: " + pcname + " | DateTime: " + DateTime.Now.ToLocalTime().ToString() + " | MachineGUI: " + MainWindow.machineGUI + " | License: " + MainWindow.TheUserLicenseInfo;

            string sJavaScriptStrErrorCompleted = "RequestSQSProcessing('" + EscapeJsString(MainWindow.TheUserLicenseInfo + "|" + pcname) + "','" + EscapeJsString(pcname) + "','" + EscapeJsString(datetimestamp) + "');";

            CallWebPageJSFunctionCompleted(sJavaScriptStrErrorCompleted);
        }

        #region Email to Convert if found on server
        /// <summary>
        /// Callers pass the already encrypted email, and the approval lookup is done on that value.
        /// </summary>
        private bool isEmailApprovedCheckClient(string theEmail)
        {
            bool bret = false;


            GlobalUtilities globalUtil = new GlobalUtilities();

            if (globalUtil.DoesApprovedEmailExist(theEmail))
            {
                bret = true;
            }

            return bret;

        }
        /// <summary>
        /// Only the first notification is posted, and this method does not remove it from the list.
        /// Its Idme is recorded before the script runs.
        /// </summary>
        internal void PostCompletedNotifications()
        {
            if (notificationstackcompleted != null && notificationstackcompleted.Count > 0)
            {
                //POST HERE
                bbnotification aNotificationCompleted = notificationstackcompleted.First();

                MainWindow.bCompletedNotificationsProcessing = true;
                MainWindow.theCompletedNotificationID = aNotificationCompleted.Idme;


                string sJavaScriptStrErrorCompleted = "NotifyUserX('" + EscapeJsString(aNotificationCompleted.Email) + "','" + EscapeJsString(aNotificationCompleted.Subject) + "','" + EscapeJsString(aNotificationCompleted.HTMLBody) + "','" + EscapeJsString(aNotificationCompleted.MachineGUI) + "','" + EscapeJsString(aNotificationCompleted.JName) + "');";
                CallWebPageJSFunctionCompleted(sJavaScriptStrErrorCompleted);

            }
        }
        /// <summary>
        /// Unapproved emails return without any message. For approved ones the steps must run in
        /// order, because ParseLog reads the HTML that the transform writes. This method only
        /// queues the notification, and PostCompletedNotifications sends it.
        /// </summary>
        internal void ActivateEmailCallCompleted(string completedPath, string email, string machineGUI, string jName)
        {
            try
            {
                bool bEmailValid = isEmailApprovedCheckClient(GlobalUtilities.Encrypt(email));
                if (bEmailValid == false)
                {
                    return;//exit quietly
                }
                bool doesLogExist = DoesLogFileExist(completedPath);

                if (doesLogExist == false)
                {
                    ShowErrorMessage("No logs detected", "No logs were generated for this job.");
                    return;
                }

                if (doesLogExist == true)
                {
                    theStatus.Content = "Preparing completed log...";


                    TransformXMLToHTML(completedPath);
                    string results = ParseLog(completedPath);




                    try
                    {
                        string uuid = System.Guid.NewGuid().ToString();
                        // The subject is "Completed_" followed by a new GUID and a trailing
                        // underscore, so each queued notification has a different subject.
                        string theSubject = @"Completed_" + uuid + "_";
                        string HTMLBody = results;


                        bbnotification aNotificationCompleted = new bbnotification();

                        aNotificationCompleted.Email = MainWindow.email;
                        aNotificationCompleted.MachineGUI = MainWindow.machineGUI;
                        aNotificationCompleted.JName = MainWindow.jName;
                        // Filename keeps the original .xml path, while HTMLBody holds the parsed
                        // HTML version.
                        aNotificationCompleted.Filename = completedPath;
                        aNotificationCompleted.Subject = theSubject;
                        aNotificationCompleted.HTMLBody = HTMLBody;
                        MainWindow.notificationstackcompleted.Add(aNotificationCompleted);
                    }
                    catch (Exception)
                    {
                    }

                }
            }
            catch (Exception ex)
            {
                theStatus.Content = "Unexpected error. Message: " + ex.Message;
            }

        }
        /// <summary>
        /// Uses the static email from the command line. An unapproved email shuts the application
        /// down, and an approved one leads to nothing further here.
        /// </summary>
        internal void ActivateEmailCallError()
        {
            try
            {

                bool bEmailValid = isEmailApprovedCheckClient(GlobalUtilities.Encrypt(MainWindow.email));

                if (bEmailValid == false)
                {

                    try
                    {
                        ShutItDown();
                    }
                    catch (Exception)
                    {
                    }


                }

            }
            catch (Exception ex)
            {
                theStatus.Content = "Unexpected error. Message: " + ex.Message;
            }

        }
        /// <summary>
        /// Ends the whole application, not just this window.
        /// </summary>
        private static void ShutItDown()
        {
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Waits ten seconds on a worker thread. RequestSQSProcessing then runs on the thread that
        /// started the worker, which is where the page script is evaluated.
        /// </summary>
        internal void RequestEmailProcessing()
        {
            try
            {
                var worker = new BackgroundWorker();
                worker.DoWork += (s, ev) =>
                {
                    ShowProgressEmptyStaticMethodTrickPost();
                };

                worker.RunWorkerCompleted += (s, ev) =>
                {
                    RequestSQSProcessing();
                };

                worker.RunWorkerAsync();
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
