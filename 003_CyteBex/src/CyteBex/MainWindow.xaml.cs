/*
 * Runs a window that hosts an EO WebView and passes job log results into a web page as script
 * calls. The constructor reads five positional command-line values into static fields. Once the
 * window is loaded, a background worker waits one second and then wires the view's JavaScript
 * extension callback to an External object and navigates to the notification page.
 * ActivateEmailCallCompleted checks that the encrypted email is approved, converts the XML log to
 * HTML, reads that HTML into a paragraph string and queues a bbnotification, which
 * PostCompletedErrorNotifications later sends to the page. ActivateEmailCallError reads the error
 * log and sends it to the page at once, or shuts the application down when the email is not
 * approved. Every value placed into a script literal passes through JsString first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EO.WebBrowser;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Windows.Threading;

using GlobalUtilities = DalvaZa.GlobalUtilities;

namespace CyteBex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Armed only by SyncOnTimerBalloonProduction; its first tick ends the application.
        /// </summary>
        private DispatcherTimer dispatcherTimerBalloon = new DispatcherTimer();

        public MainWindow()
        {
            // Must run before anything touches wv or theStatus, which come from the XAML.
            InitializeComponent();

            try
            {
                // The list is static, so constructing a second window replaces any queued
                // notifications.
                notificationstackerrors = new List<bbnotification>();
                notificationstackerrors = new List<bbnotification>();
            }
            catch (Exception)
            {
            }
          
            try
            {
                // A failure here is reported in a message box, but construction carries on.
                GlobalUtilities.CreateAppData();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            // args[0] is the program path and the five values after it are positional. With fewer
            // than six entries the missing values stay empty.
            string[] args = Environment.GetCommandLineArgs();
            // Parsing stops at the first missing index, so earlier fields keep their values: with
            // arguments "prog a b", email is "a", errorPath is "b", and the other three stay
            // empty.
            try
            {
                email = args[1];
                errorPath = args[2];
                completedPath = args[3];
                machineGUI = args[4];
                jName = args[5];
            }
            catch (Exception)
            {
            }

            SyncOnTimerBalloon();
            // Browser setup waits for Loaded so that wv exists when it is configured.
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Removing the handler first means repeated calls leave exactly one subscription, so each
        /// tick causes one shutdown. Removing a handler that was never added does not throw. The
        /// application exits 10000 ms (10 seconds) after the start.
        /// </summary>
        private void SyncOnTimerBalloonProduction()
        {

            try
            {
                dispatcherTimerBalloon.Tick -= dispatcherTimer_TickBalloon;
            }
            catch (Exception)
            {
            }
            dispatcherTimerBalloon.Tick += dispatcherTimer_TickBalloon;
            dispatcherTimerBalloon.Interval = TimeSpan.FromMilliseconds(10000);
            dispatcherTimerBalloon.Start();
        }

        private void SyncOnTimerBalloon()
        {
        }

        /// <summary>
        /// This is your callback that gets called once your dispatcher timer expires.
        /// All you have to do is stop your time and then do your work.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatcherTimer_TickBalloon(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from firing again while shutdown proceeds.
            dispatcherTimerBalloon.Stop();
            ShutItDown();
        }
        /// <summary>
        /// A BackgroundWorker created on the UI thread raises RunWorkerCompleted back on that
        /// thread, which the browser setup needs because it touches wv.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Init and configure the BackgroundWorker object
                var worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += (s, ev) => ShowProgressEmptyStaticMethodTrick();
                worker.RunWorkerCompleted += (s, ev) => MainWindow_LoadedCompleted();

                // Start the operation
                worker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The blocking sleep runs on the worker's thread, so the window stays responsive during
        /// the one-second delay.
        /// </summary>
        internal static void ShowProgressEmptyStaticMethodTrick()
        {
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Provides the ten-second delay used by RequestEmailProcessing.
        /// </summary>
        internal static void ShowProgressEmptyStaticMethodTrickPost()
        {
            System.Threading.Thread.Sleep(10000);
        }
        /// <summary>
        /// Setting Url starts navigation. Errors go only to the console.
        /// </summary>
        private void InitializeBrowserControlErrors()
        {
            try
            {
                string PREVIEW = "https://www.errornotify.example/NotifyUserErrors.html";
                this.wv.Url = PREVIEW;
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message);

            }
        }
       

        /// <summary>
        /// The extension handler is attached before navigation starts, so calls from the page can
        /// reach it once the page loads.
        /// </summary>
        private void MainWindow_LoadedCompleted()
        {
            try
            {
                InitializeEOWebBrowser();
                InitializeBrowserControlErrors();
            }
            catch (Exception)
            {
            }
        }
        private void AllowedURI()
        {
        }
        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeEOWebBrowser();
        }

        /// <summary>
        /// These statics are shared by every instance and are filled from the command line in the
        /// constructor.
        /// </summary>
        internal static string email = String.Empty;
        internal static string machineGUI = String.Empty;
        internal static string jName = String.Empty;
        internal static string errorPath = String.Empty;
        internal static string completedPath = String.Empty;
        /// <summary>
        /// Set once a queued notification is handed to the page and never reset in this class.
        /// </summary>
        internal static bool bCompletedErrorNotificationsProcessing = false;
        internal static int iMsgCount = 0;
        /// <summary>
        /// Items are appended by ActivateEmailCallCompleted, and PostCompletedErrorNotifications
        /// reads the first one. Nothing here removes items.
        /// </summary>
        internal static List<bbnotification> notificationstackerrors;
        /// <summary>
        /// Holds the Idme of the notification most recently sent to the page.
        /// </summary>
        internal static string theErrorNotificationID;
        internal static External m_external;

        /// <summary>
        /// Each call replaces the shared m_external and adds one more JSExtInvoke subscription. It
        /// is reached from both MainWindow_LoadedCompleted and Browser_Loaded.
        /// </summary>
        private void InitializeEOWebBrowser()
        {

                try
                {
                    m_external = new External(this);
                    this.wv.JSExtInvoke += WebView_JSExtInvoke;
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// Because of the as cast, a first argument that is not a string arrives in
        /// UserLoginCallback as null. An empty argument array throws here.
        /// </summary>
        private void WebView_JSExtInvoke(object sender, JSExtInvokeArgs e)
        {
            string value = (e.Arguments[0] as string);

            m_external.UserLoginCallback(value);
        }

        /// <summary>
        /// The stylesheet is loaded from a remote address on every call. The output path replaces
        /// every ".xml" in the input path, so C:\logs\job.xml becomes C:\logs\job.html. Errors are
        /// shown and not rethrown, so the caller continues.
        /// </summary>
        public void TransformXMLToHTML(string completedPath)
        {
            try
            {
                XslCompiledTransform transform = new XslCompiledTransform();
                // Load the stylesheet.
                string XSLT = "https://www.errornotify.example/xslt/errorlog.xslt";
                transform.Load(XSLT);

                // Execute the transform and output the results to a file.
                string newFileName = completedPath.Replace(".xml", ".html");
                transform.Transform(completedPath, newFileName);
            }
            catch (Exception exception)
            {
                string message = exception.Message;
                System.Console.Write(message);
                System.Windows.MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Reads the HTML file that TransformXMLToHTML wrote, using the same ".xml" to ".html"
        /// mapping. Single quotes become double quotes, each line is followed by &lt;br /&gt;, and
        /// the whole text is wrapped in &lt;p&gt;. For example, the lines a'b and c give
        /// &lt;p&gt;a"b&lt;br /&gt;c&lt;br /&gt;&lt;/p&gt;. A missing file makes StreamReader throw
        /// to the caller.
        /// </summary>
        private string ParseLog(string sPath)
        {

            try
            {
                sPath = sPath.Replace(".xml", ".html");
            }
            catch (Exception)
            {
            }
            string theJS = String.Empty;
            theJS = "<p>";
            int iLine = 0;

            string line;

            // Read the file and display it line by line.  
            System.IO.StreamReader file = new System.IO.StreamReader(sPath);
            while ((line = file.ReadLine()) != null)
            {
                line = line.Replace("'", @"""");
                theJS = theJS + line + @"<br />";
                iLine++;
            }
            theJS = theJS + @"</p>";
            file.Close();

            return theJS;
        }

        /// <summary>
        /// File.Exists returns false rather than throwing for a null, empty or malformed path.
        /// </summary>
        private bool DoesLogFileExist(string sPath)
        {
            bool bReturn = false;
            bReturn = System.IO.File.Exists(sPath);
            return bReturn;
        }

        internal void CallWebPageJSFunctionErrors(string script)
        {
            this.wv.EvalScript(script);
        }

        private static string JsString(string value)
        {
            if (value == null)
            {
                return String.Empty;
            }
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        internal void ShowErrorMessage(string caption, string msg)
        {
        }

        /// <summary>
        /// Calls the page function of that name, with no arguments, through EvalScript.
        /// </summary>
        internal void RequestSQSProcessing()
        {
            CallWebPageJSFunctionErrors("RequestSQSProcessing();");
        }

        /// <summary>
        /// Callers pass the encrypted email, which is the form this lookup compares.
        /// </summary>
        private bool isEmailApprovedCheckClient(string theEmail)
        {
            bool bReturn = false;
            GlobalUtilities globalUtil = new GlobalUtilities();
            if( globalUtil.DoesApprovedEmailExist(theEmail) )
            {
                bReturn = true;
            }
            return bReturn;
        }

       /// <summary>
       /// Only the first queued notification is sent, and the list is not shortened here, so
       /// repeated calls resend the same item. A null or empty list sends nothing.
       /// </summary>
       internal void PostCompletedErrorNotifications()
        {
            if (notificationstackerrors != null)
            {
                if (notificationstackerrors.Count > 0)
                {
                    bbnotification notification = notificationstackerrors.First();
                    bCompletedErrorNotificationsProcessing = true;
                    theErrorNotificationID = notification.Idme;
                    string js = "NotifyUserOfErrors('" + JsString(notification.Email) + "','" + JsString(notification.Subject) + "','" + JsString(notification.HTMLBody) + "','" + JsString(notification.MachineGUI) + "','" + JsString(notification.JName) + "');";
                    CallWebPageJSFunctionErrors(js);
                }
            }
        }

       /// <summary>
       /// Steps run in order: approval, log existence, transform, parse, then queue. This method
       /// posts nothing to the page; that happens in PostCompletedErrorNotifications.
       /// </summary>
       internal void ActivateEmailCallCompleted(string completedPath, string email, string machineGUI, string jName)
        {
            try
            {
                bool bAllowedEmail = isEmailApprovedCheckClient(GlobalUtilities.Encrypt(email));
                if (!bAllowedEmail)
                {
                  
                    return;
                }

                bool bCompletedLogFileExists = DoesLogFileExist(completedPath);
                if (!bCompletedLogFileExists)
                {
                    ShowErrorMessage("No logs detected", "No logs were generated for this job.");
                    return;
                }

                if (bCompletedLogFileExists)
                {
                    theStatus.Content = "Preparing error log...";
                    TransformXMLToHTML(completedPath);
                    // Reads the .html file written by the transform, not the XML at completedPath.
                    string htmlbody = ParseLog(completedPath);

                    try
                    {
                        string tmpguid = Guid.NewGuid().ToString();
                        // The subject has the form "Error_" + a new GUID + "_", so each note gets
                        // a distinct subject.
                        string subject = "Error_" + tmpguid + "_";
                        bbnotification bbnote = new bbnotification();
                        // Email, MachineGUI and JName come from the command-line statics rather
                        // than from this method's parameters, while Filename uses the
                        // completedPath parameter.
                        bbnote.Email = MainWindow.email;
                        bbnote.MachineGUI = MainWindow.machineGUI;
                        bbnote.JName = MainWindow.jName;
                        bbnote.Filename = completedPath;
                        bbnote.Subject = subject;
                        bbnote.HTMLBody = htmlbody;
                        MainWindow.notificationstackerrors.Add(bbnote);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                theStatus.Content = "Unexpected error. Message: " + e.Message;
            }
        }

        internal void ActivateEmailCallError()
        {
            try
            {
                bool bAllowedEmail = isEmailApprovedCheckClient(GlobalUtilities.Encrypt( email ));
                if (!bAllowedEmail)
                {
                    try
                    {
                        // The return stops the log from being processed after shutdown has been
                        // requested.
                        ShutItDown();
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }

                bool bErrorLogFileExists = DoesLogFileExist(errorPath);
                if (!bErrorLogFileExists)
                {
                    return;
                }

                if (bErrorLogFileExists)
                {
                    theStatus.Content = "Checking for errors...";
                    // No transform runs on this path, so the .html form of errorPath must already
                    // exist for ParseLog to read it.
                    string js = ParseLog(errorPath);
                    string tmpguid = Guid.NewGuid().ToString();
                    string subject = "Error_" + tmpguid + "_";
                    // Unlike the completed path, this log goes straight to the page instead of
                    // being queued.
                    CallWebPageJSFunctionErrors("NotifyUserErrorX('" + JsString(email) + "','" + JsString(subject) + "','" + JsString(js) + "','" + JsString(machineGUI) + "','" + JsString(jName) + "');");
                }
            }
            catch (Exception e)
            {
                theStatus.Content = "Unexpected error. Message: " + e.Message;
            }
        }

        /// <summary>
        /// Used by the timer tick and by the unapproved-email branch of ActivateEmailCallError.
        /// </summary>
        private static void ShutItDown()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Waits ten seconds on a worker thread. The completion then runs on the UI thread and asks
        /// the page to run RequestSQSProcessing.
        /// </summary>
        internal void RequestEmailProcessing()
        {
            try
            {
                // Init and configure the BackgroundWorker object
                var worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += (s, ev) => ShowProgressEmptyStaticMethodTrickPost();
                worker.RunWorkerCompleted += (s, ev) => RequestSQSProcessing();

                // Start the operation
                worker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }
    }
}
