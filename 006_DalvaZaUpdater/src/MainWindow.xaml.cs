/*
 * Checks the executables in the updater's own folder against a server manifest and downloads any
 * whose version differs, then starts DalvaZa.exe and shuts the application down. When the window
 * loads, a BackgroundWorker waits one second and then runs CheckForUpdates on the UI thread.
 * CheckForUpdates gets the manifest from GetDalvaZaManifest, which picks the manifest URL from
 * DalvaZa.exe's major version. It then fills each entry's local version and calls OverlayUpdate
 * for every entry that differs. The static latestUpdate field is written by OverlayUpdate and read
 * later by updateUpdater. The finally block of CheckForUpdates decides whether DalvaZa.exe is
 * started and whether the application is shut down at once or after a delay.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Reflection;
using System.Net.NetworkInformation;

namespace DalvaZaUpdater
{
    public partial class MainWindow : Window
    {
        #region "Variables"
        internal static string email = string.Empty;
        internal static string machineGUI = string.Empty;
        internal static string jName = string.Empty;
        internal DispatcherTimer dispatcherTimerX = new DispatcherTimer();
        /// <summary>
        /// Status text set by OverlayUpdate after a successful download and shown by updateUpdater
        /// once its delayed completion handler runs.
        /// </summary>
        private static string latestUpdate = string.Empty;

        #endregion

        #region "Constructors"
        public MainWindow()
        {
            InitializeComponent();
            // The update check is started from Loaded rather than from the constructor, so the
            // named controls (WhatsGoingOn, Marquee, progressPanel) are ready before
            // CheckForUpdates writes to them.
            this.Loaded += MainWindow_Loaded;

        }
        #endregion
        #region "MessageBox junk"
        /// <summary>
        /// Shows an information box with only an OK button and returns true only when the result is
        /// OK; any other result leaves the value false.
        /// </summary>
        internal static bool MessageBoxFancySuccess(string caption, string msg)
        {
            var messageValue = false;
            MessageBoxImage icon = MessageBoxImage.Asterisk;
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxResult result = MessageBox.Show(msg, caption, button, icon);
            switch (result)
            {
                case MessageBoxResult.OK:
                    // User pressed yes
                    messageValue = true;
                    break;
                case MessageBoxResult.Cancel:
                    // User pressed no                 
                    messageValue = false;
                    break;
            }
            return messageValue;
        }
        /// <summary>
        /// Asks an OK/Cancel question and returns true only for OK; Cancel, or any other result,
        /// gives false. CheckForUpdates uses this to decide whether to open the purchase page.
        /// </summary>
        internal static bool MessageBoxFancy(string caption, string msg)
        {
            var messageValue = false;
            MessageBoxImage icon = MessageBoxImage.Question;
            MessageBoxButton button = MessageBoxButton.OKCancel;
            MessageBoxResult result = MessageBox.Show(msg, caption,button, icon);
            switch (result)
            {
                case MessageBoxResult.OK:
                    // User pressed yes
                    messageValue = true;
                    break;
                case MessageBoxResult.Cancel:
                    // User pressed no                 
                    messageValue = false;
                    break;
            }
            return messageValue;

        }
        #endregion
        #region "System Helpers"
        internal static string GetParentOfPath(string p)
        {
            var returnValue = string.Empty;
            returnValue = Directory.GetParent(p).FullName;
            return returnValue;
        }
        internal static string GetVersionNumber(string exfile)
        {
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(exfile);
            var versionNumber = myFileVersionInfo.FileVersion;
            return versionNumber;
        }
        internal static string GetMajorVersion()
        {
            var returnValue = string.Empty;
            try
            {
                string overlaypath = GetOverlayDirectory();
                var applicationFiles = new List<string>();

                string[] files = Directory.GetFiles(overlaypath);
                foreach (string file in files)
                {
                    string ext = System.IO.Path.GetExtension(file);
                    // The extension test is made case-insensitive by lowercasing, but the file
                    // name test below is an exact, case-sensitive match.
                    if (ext.ToLower().Equals(".exe"))
                    {
                        try
                        {
                            var fileVersion = GetVersionNumber(file);
                            var name = System.IO.Path.GetFileName(file);
                            if (name.Equals("DalvaZa.exe"))
                            {
                                string[] findMajorVersion = fileVersion.Split('.');
                                var majorVersion = findMajorVersion[0];
                                return majorVersion;
                            }
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PassException(ex);
            }
            return returnValue;
        }
        /// <summary>
        /// Shows the whole exception text, including its type and stack trace, in an error box.
        /// </summary>
        internal static void PassException(Exception e)
        {
            ShowErrorMessage2("Unexpected exception", e.ToString());
        }
        #endregion
        #region "MessageBox Functions"
        internal static void ShowErrorMessage2(string caption,string msg)
        {
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Error;
            MessageBox.Show(msg, caption, button, icon);
        }
        #endregion
        #region "Check for Updates"
        /// <summary>
        /// Runs on the UI thread from the Loaded worker's completion handler, so it can update
        /// controls directly, but downloads and message boxes block the window while they run.
        /// </summary>
        internal void CheckForUpdates()
        {
            // isOpen stops the launch of a second DalvaZa; closeLater leaves the close to the
            // delayed one.
            var isOpen = false;
            var closeLater = false;

            try
            {
                try
                {

                    #region REACH OUT FOR MANIFEST
                    var currentManifest = new List<exeversions>();

                    try
                    {
                        currentManifest = GetDalvaZaManifest();
                        // The return still passes through the finally block below, so DalvaZa.exe
                        // is started there and shutdown is requested again.
                        if (currentManifest == null || currentManifest.Count < 1)
                        {
                            //bad request...Updater will exit gracefully.
                            ShutItDown();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If loading throws, currentManifest keeps the empty list created above,
                        // so the loops below do nothing and the up-to-date path is taken.
                        PassException(ex);
                    }

                    #endregion
                    #region THIS_EXE_OVERLAY

                    var overlaypath = GetOverlayDirectory();
                    #endregion
                    #region IteratetoSeeLocalDistro

                    var applicationFiles = new List<string>();
                    string[] files = Directory.GetFiles(overlaypath);
                    var updateNeeded = false;
                    foreach (string file in files)
                    {
                        string ext = System.IO.Path.GetExtension(file);
                        if (ext.ToLower().Equals(".exe"))
                        {

                            try
                            {
                                var fileVersion = GetVersionNumber(file);
                                var name = System.IO.Path.GetFileName(file);
                                // Entries are matched by exact file name. Only the first match is
                                // used, and the local version is recorded on that entry so the
                                // update loop can compare it later.
                                foreach (var fileitem in currentManifest)
                                {
                                    if (fileitem.Name.Equals(name))
                                    {
                                        fileitem.Localversion = fileVersion;
                                        if(!fileitem.Fileversion.Equals(fileVersion))
                                        {
                                            updateNeeded = true;
                                        }
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                PassException(ex);
                            }
                        }
                    }


                    #endregion
                    #region CHECK_FOR_NEXT_VERSION_OF_SOFTWARE
                    Console.WriteLine("Check TheManifesto!");
                    foreach (var entry in currentManifest)
                    {
                        // The flag must be exactly the string "true". Both branches break, so at
                        // most one prompt is shown even if several entries carry the flag.
                        if (entry.IsNextVersionAvailable.Equals("true"))
                        {
                            progressPanel.Visibility = System.Windows.Visibility.Hidden;
                            progressPanel.Height = 25;
                            var updateProcessing = "A new DalvaZa version is now available...";
                            WhatsGoingOn.Text = string.Empty;
                            Marquee.Content = updateProcessing;
                            var tryToFindOutMore = MessageBoxFancy("New version available", "A new major version of DalvaZa is available for purchase.\n\nWould you like to learn more?\n\nNote: If you select OK we will automatically navigate your default browser to our upgrade page on product-vendor.example");
                            if (!tryToFindOutMore)
                            {
                                break;
                            }
                            else
                            {
                                System.Diagnostics.Process.Start("https://www.product-vendor.example/purchase.html");

                            }
                            break;
                        }
                    }
                    #endregion

                    #region DO_UPDATES_IF_FOUND
                    progressPanel.Visibility = System.Windows.Visibility.Hidden;
                    progressPanel.Height = 25;

                    if (updateNeeded)
                    {
                        var updateProcessing = "Updates processing...";
                        WhatsGoingOn.Text = "Update(s) found...";
                        Marquee.Content = updateProcessing;
                        var performUpdates = true;
                        if (performUpdates)
                        {

                            foreach (var check in currentManifest)
                            {
                                // Only entries whose recorded local version differs from the
                                // manifest are downloaded, one after another, in manifest order.
                                if (!check.Localversion.Equals(check.Fileversion))
                                {
                                    //process isn't open
                                    isOpen = CheckIfProcessRunning(check.Name);
                                    if(isOpen)
                                    {
                                        ShutItDown();
                                        return;
                                    }

                                    // If a download fails, later entries are skipped. isOpen is
                                    // still false here, so the finally block still starts
                                    // DalvaZa.exe.
                                    if (!OverlayUpdate(check.Name, check.LocalPath))
                                    {
                                        ShutItDown();
                                        return;
                                    }
                                }
                            }
                            progressPanel.Visibility = System.Windows.Visibility.Hidden;
                            MessageBoxFancySuccess("Success!", "Updates were installed.\n\nPress OK to launch DalvaZa");
                        }
                        else
                        {
                            ShutItDown();
                            //Ah okay. We are done.
                        }
                    }
                    else
                    {
                        // Up to date: the shutdown is left to a worker that sleeps ten seconds off
                        // the UI thread, so the message stays readable.
                        WhatsGoingOn.Text = "This window will close momentarily...";
                        Marquee.Content = "Your version of DalvaZa is up to date.";

                        try
                        {
                            BackgroundWorker bg = new BackgroundWorker();
                            bg.DoWork += (s, ev) =>
                            {
                                ShowProgressEmptyStaticMethodTrick(10000);
                            };
                            bg.RunWorkerCompleted += (s, ev) =>
                            {
                                ShutItDown();
                            };
                            bg.RunWorkerAsync();
                            // Tells the finally block not to shut down now, because the worker's
                            // completion handler will do it.
                            closeLater = true;

                        }
                        catch (Exception e)
                        {
                            PassException(e);
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    PassException(e);
                }
            }
            catch (Exception ex)
            {
                PassException(ex);
            }
            finally
            {
                try
                {
                    // DalvaZa.exe is started on every exit path except when a running copy was
                    // found. Any failure to start it is ignored.
                    if (!isOpen)
                    {
                        Process.Start("DalvaZa.exe");
                    }
                }
                catch (Exception)
                {
                    //it's all over.
                }
                // Every path except the delayed-close one requests shutdown here, even if it
                // already did so before returning.
                if (!closeLater)
                {
                    ShutItDown();
                }
            }

        }
        internal void SuccessMessage(string caption, string msg)
        {
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Information;
            MessageBox.Show(msg, caption, button, icon);
        }
        internal static void ShowErrorMessage(string caption, string msg)
        {
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Error;
            MessageBox.Show(msg, caption, button, icon);
        }

        /// <summary>
        /// Downloads one file from the update site over the copy in localFilename and returns
        /// whether it succeeded. On failure it has already shown a message, so CheckForUpdates only
        /// needs to shut down.
        /// </summary>
        internal bool OverlayUpdate(string exename,string localFilename)
        {
            var doContinue = true;
            try
            {
                //show progress bar
                progressPanel.Visibility = System.Windows.Visibility.Visible;
                // The panel is enlarged and shown while the download runs. CheckForUpdates hides
                // it again after all entries are done.
                progressPanel.Height = 100;
                var updateProcessing = "Updates processing...";
                WhatsGoingOn.Text = string.Empty;
                Marquee.Content = updateProcessing;
            


                //do update


                using (var client = new WebClient())
                {   
                    var webfile = "https://www.product-vendor.example/updates/" + exename;

                    // The target is the directory joined to the file name with a backslash, so the
                    // download overwrites the installed executable in place.
                    var localfile = localFilename + "\\" + exename;
                    try
                    {
                        client.DownloadFile(webfile, localfile);
                        doContinue = true;
                    }
                    catch (Exception ex)
                    {
                        doContinue = false;
                        // An access failure is found by searching the lowercased exception text
                        // for "unauthorized". It gets its own admin-rights message and returns at
                        // once, skipping the generic error box.
                        if(ex.ToString().ToLower().IndexOf("unauthorized")> -1)
                        {
                            ShowErrorMessage("Unauthorized Exception", "You must run the updater with admin privileges or it cannot download to the installation directory.\n\nApp will now exit. Updates were not installed");
                            return false;
                            
                        }
                        PassException(ex);
                        doContinue = false;
                    }
                   
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Could not update app", "Exception encountered: " + ex.Message);
                doContinue = false;
            }
            // On success the status text is stored, and a worker waits 200 ms and then calls
            // updateUpdater to show it.
            if (doContinue)
            {
                var completionMessage = "DalvaZa Updated successfully.";
                latestUpdate = completionMessage;
                try
                {
                    BackgroundWorker bg = new BackgroundWorker();
                    bg.DoWork += (s, ev) =>
                    {
                        ShowProgressEmptyStaticMethodTrick(200);
                    };
                    bg.RunWorkerCompleted += (s, ev) =>
                    {
                        updateUpdater();
                    };
                    bg.RunWorkerAsync();

                }
                catch (Exception)
                {
                }

                // This sleep blocks the UI thread for 1.5 seconds per updated file. The worker's
                // completion handler can run only after the thread is free to process its queue
                // again.
                Thread.Sleep(1500);
            }
            return doContinue;
        }
        /// <summary>
        /// Runs from a worker's completion handler and shows the text stored by OverlayUpdate. Any
        /// failure while setting the controls is ignored.
        /// </summary>
        internal void updateUpdater()
        {
            try
            {
                WhatsGoingOn.Text = latestUpdate;
                Marquee.Content = "Operation completed successfully";
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns true when at least one process with the given name is running, and shows an
        /// error telling the user to close it first.
        /// </summary>
        internal static bool CheckIfProcessRunning(string sProcName)
        {
            var hasNotFoundRunningProcess = false;
            // GetProcessesByName expects names without the extension, so "DalvaZa.exe" becomes
            // "DalvaZa". The replace is case-sensitive and removes every ".exe" in the text.
            var tagName = sProcName.Replace(".exe", "");
            Process[] name = Process.GetProcessesByName(tagName);
            if (name.Length > 0)
            {
                ShowErrorMessage("Update failed. Process open exception.", tagName + " is already open.\n\nPlease close " + tagName + " and then re-run DalvaZa Updater Service.");
                hasNotFoundRunningProcess = true;
            }
            return hasNotFoundRunningProcess;
        }
        #endregion
        #region "Event Handlers"
        /// <summary>
        /// The one-second delay runs on a worker thread. CheckForUpdates then runs from the
        /// completion handler, which comes back on the UI thread that started the worker.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                WhatsGoingOn.Text = "Updates processing...";
                BackgroundWorker bg = new BackgroundWorker();
                bg.DoWork += (s, ev) =>
                {
                    ShowProgressEmptyStaticMethodTrick(1000);
                };
                bg.RunWorkerCompleted += (s, ev) =>
                {
                    CheckForUpdates();
                };
                bg.RunWorkerAsync();

            }
            catch (Exception)
            {

            }

        }
        #endregion
        #region "Updater space"
        /// <summary>
        /// Returns the folder of the running assembly with its trailing separator, so
        /// "C:\Apps\DalvaZa\Updater.exe" gives "C:\Apps\DalvaZa\".
        /// </summary>
        internal static string GetOverlayDirectory()
        {
            string returnValue = string.Empty;
            try
            { returnValue = Assembly.GetExecutingAssembly().Location; }
            catch (Exception ex)
            {
                PassException(ex);
            }

            var fileName = System.IO.Path.GetFileName(returnValue);
            return returnValue.Replace(fileName, "");
        }
        /// <summary>
        /// Builds the manifest URL from the major version and turns each child element of the root
        /// into an exeversions entry whose LocalPath is the overlay directory.
        /// </summary>
        internal static List<exeversions> GetDalvaZaManifest()
        {
            var majorversion = GetMajorVersion();
            // An empty or zero/negative major version falls back to "1", so a missing DalvaZa.exe
            // still loads Version1Manifest.xml. A non-numeric value makes Convert.ToInt16 throw
            // here, outside the try, back to the caller.
            if (string.IsNullOrEmpty(majorversion))
            {
                //this shouldn't happen.. just do major version 1
                majorversion = "1";
            }
            if (Convert.ToInt16(majorversion) < 1)
            {
                majorversion = "1";
            }
            string manifest_xml = "https://www.product-vendor.example/updates/Version" + majorversion + "Manifest.xml";
            var returnValue = new List<exeversions>();
            string localDir = GetOverlayDirectory();
            try
            {
                var doc = XDocument.Load(manifest_xml);
                // Each node is cast to XElement and must carry name, fileversion and
                // IsNextVersionAvailable attributes. A node that fails this ends the loop in the
                // catch below.
                foreach (var file in doc.Root.Nodes())
                {
                    var name = ((System.Xml.Linq.XElement)file).Attribute("name").Value;
                    var fileversion = ((System.Xml.Linq.XElement)file).Attribute("fileversion").Value;
                    var nextversion = ((System.Xml.Linq.XElement)file).Attribute("IsNextVersionAvailable").Value;

                    exeversions exeversions = new exeversions();
                    exeversions.LocalPath = localDir;
                    exeversions.Name = name;
                    exeversions.Fileversion = fileversion;
                    exeversions.IsNextVersionAvailable = nextversion;
                    returnValue.Add(exeversions);
                }
            }
            catch (Exception ex)
            {
                // Load or parse errors are only written to the console. Entries added before the
                // failure are kept, so the caller may receive a partial or empty list.
                var message = ex.Message;
                Console.Write(message);
            }
            return returnValue;
        }

        /// <summary>
        /// Blocks the calling thread. It is only called from BackgroundWorker DoWork handlers, so
        /// the delays run off the UI thread and the following step runs in the completion handler.
        /// </summary>
        internal static void ShowProgressEmptyStaticMethodTrick(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
        #endregion
        #region "not implemented"
        private void MainWindow_LoadedCompleted()
        {
           
        }
        #endregion
        #region "Extra protection against wild browsing"
        private void AllowedURI()
        {

        }
        private static void ShutItDown()
        {
            // Shutdown only asks the application to close. The code after the call keeps running,
            // which is why callers return right after calling it.
            Application.Current.Shutdown();
        }
        #endregion
    }
}
