/*
 * A WPF launcher window that waits one second after loading and then compares the file versions of
 * the .exe files beside the running assembly with a remote XML manifest, chosen by the major
 * version of the local DalvaZa.exe. Depending on the comparison it offers the purchase page for a
 * new major version, offers to start DalvaZaUpdater.exe, or simply starts DalvaZa.exe. The static
 * helpers supply message boxes, version strings and the install directory, while the instance
 * methods drive the window's progress panel, status text and marquee. CheckForUpdates ends by
 * shutting the application down, either at once from its finally block or after a ten-second
 * delay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DalvaZaLauncher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //Expectations
        internal static string email = string.Empty;
        internal static string machineGUI = string.Empty;
        internal static string jName = string.Empty;

        
        internal System.Windows.Threading.DispatcherTimer dispatcherTimerX = new System.Windows.Threading.DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();
            // The update check is started from Loaded rather than here, so the window and its
            // named controls exist and are shown before any work begins.
            this.Loaded += MainWindow_Loaded;
        }

    #region Methods
      //BEGIN
      internal static bool MessageBoxFancy(string caption, string msg)
      {
         // Only OK yields true; Cancel, and closing the box (which an OKCancel box reports as
         // Cancel), leave the default false.
         bool result = false;

         MessageBoxImage theImage = new MessageBoxImage();
         theImage = MessageBoxImage.Question;

         MessageBoxButton theButton = new MessageBoxButton();
         theButton = MessageBoxButton.OKCancel;

         MessageBoxResult msgboxResult = MessageBox.Show(msg, caption, theButton, theImage);

         switch (msgboxResult)
         {
            case MessageBoxResult.OK:
               result = true;
               break;
            case MessageBoxResult.Cancel:
               result = false;
               break;
         }

         return result;
      }
        
      /// <summary>
      /// For a root path GetParent returns null, and the FullName access then throws
      /// NullReferenceException, which is not caught here.
      /// </summary>
      internal static string GetParentOfPath(string p)
      {
         string result = string.Empty;

         result = Directory.GetParent(p).FullName;

         return result;
      }

      /// <summary>
      /// FileVersion comes from the file's version resource and can be null when the file has none;
      /// a missing file makes GetVersionInfo throw.
      /// </summary>
      internal  static string GetVersionNumber(string exfile)
      {
         FileVersionInfo ver = FileVersionInfo.GetVersionInfo(exfile);
         string result = ver.FileVersion;

         return result;
      }

      internal static string GetMajorVersion()
      {
         string result = string.Empty;

         string overlayDir;
         List<string> exelist;
         string[] items;

         try
         {
            overlayDir = GetOverlayDirectory();
            exelist = new List<string>();
            items = Directory.GetFiles(overlayDir);

            string version = string.Empty;
            foreach (string item in items)
            {
               string ext = Path.GetExtension(item);

               // Lower-casing lets ".EXE" match, but the file-name test below is exact and
               // case-sensitive.
               if (ext.ToLower().Equals(".exe"))
               {
                  try
                  {
                     string fullpath = item;
                     // The version is read for every .exe before the name test; a failure on one
                     // file, or a null version hitting Split, is swallowed by the inner catch and
                     // the scan moves on.
                     version = GetVersionNumber(fullpath);
                     string fName = Path.GetFileName(item);

                     if (fName.Equals(@"DalvaZa.exe"))
                     {
                        string[] ver = version.Split('.');
                        result = ver[0];
                        break;

                     }


                  }
                  catch (Exception)
                  {
                  }
               }

            }
         }
         catch (Exception error)
         {
            // A failure to list the directory is shown in an error box, and the empty result is
            // returned.
            PassException(error);
         }

         return result;
      }

      internal static void PassException(System.Exception e)
      {
         // ToString includes the exception type and stack trace, so the full details reach the
         // user.
         ShowErrorMessage2("Unexpected exception", (e.ToString()));
      }

      internal static void ShowErrorMessage2(string caption, string msg)
      {
         MessageBoxButton theButton = new MessageBoxButton();
         theButton = MessageBoxButton.OK;

         MessageBoxImage theImage = new MessageBoxImage();
         theImage = MessageBoxImage.Hand;

         MessageBox.Show(msg, caption, theButton, theImage);
      }

      /// <summary>
      /// Runs on the UI thread because BackgroundWorker raises RunWorkerCompleted on the WPF
      /// dispatcher that started it, which is why it can set control properties directly.
      /// </summary>
      internal void CheckForUpdates()
      {
         // Set once the up-to-date branch arms its delayed close, which then shuts down instead.
         bool bDelayedClose = false;
         try
         {
            //Manifest for version control/updates
            List<exeversions> theReturn = new List<exeversions>();


            try
            {
               theReturn = GetDalvaZaManifest();
               // The finally block still runs after this return, so ShutItDown is reached again
               // there.
               if (theReturn == null || theReturn.Count < 1)
               {
                  //No manifest (e.g. offline): just launch DalvaZa and exit
                  try
                  {
                     // The bare file name is passed to Process.Start and is not joined with
                     // overlayDirectory, so it is not looked up in the assembly's folder.
                     System.Diagnostics.Process.Start("DalvaZa.exe");
                  }
                  catch (Exception) { }
                  ShutItDown(); return;
               }
            }
            catch (System.Exception e)
            {
               // If the call threw, theReturn keeps its empty list; the loop below then matches
               // nothing and the method falls into the direct-launch branch.
               PassException(e);
            }

            string overlayDirectory = GetOverlayDirectory();


            List<string> exelist = new List<string>();
            string[] items = Directory.GetFiles(overlayDirectory);

            bool runUpdater = false;

            string msg = string.Empty;

            foreach (string item in items)
            {
               string ext = Path.GetExtension(item);

               if (ext.ToLower().Equals(".exe"))
               {
                  try
                  {
                     string fullpath = item;
                     string version = GetVersionNumber(fullpath);
                     string fName = Path.GetFileName(item);

                     // Collects a summary per executable in msg.
                     msg = msg + fName + " Version: " + version + "\n\n";

                     // Entries are matched by exact file name; local executables not in the
                     // manifest are ignored, and manifest entries with no local file never set
                     // runUpdater.
                     foreach (exeversions exe in theReturn)
                     {
                        if (exe.Name.Equals(fName))
                        {
                           exe.Localversion = version;

                           if (exe.Fileversion != version)
                           {
                              runUpdater = true;
                           }
                           break;
                        }
                     }
                  }
                  catch (Exception error)
                  {
                     PassException(error);
                  }
               }
            }


            // The flag must equal the exact string "true"; "True" is not recognised. If starting
            // DalvaZa.exe throws here, control falls through to the prompts below.
            if (!runUpdater && !theReturn.Any(exe => exe.IsNextVersionAvailable.Equals("true")))
            {
               //Just Launch DalvaZa and exit
               try
               {
                  System.Diagnostics.Process.Start("DalvaZa.exe");
                  // Returning inside the try still runs the finally block, which shuts down
                  // immediately.
                  return;
               }
               catch (Exception) { }
            }


            ////check whether there's a major version update available...
            foreach (exeversions exe in theReturn)
            {
               // Only the first flagged entry prompts because of the break; choosing OK opens the
               // URL in the default browser via the shell, and the version check below continues
               // either way.
               if (exe.IsNextVersionAvailable.Equals("true"))
               {
                  this.progressPanel.Visibility = System.Windows.Visibility.Hidden;
                  this.progressPanel.Height = 25;

                  string marqueeText = "A new DalvaZa version is now available...";                        
                  this.WhatsGoingOn.Text = string.Empty;
                  this.Marquee.Content = marqueeText;

                  bool result = MessageBoxFancy("New version available",
                     "A new major version of DalvaZa is available for purchase.\n\nWould you like to learn more?\n\nNote: If you select OK we will automatically navigate your default browser to our upgrade page on product-site.example");

                  if (result)
                  {
                     System.Diagnostics.Process.Start("https://www.product-site.example/purchase.html");
                  }
                  break;
               }
            }

            this.progressPanel.Visibility = System.Windows.Visibility.Hidden;
            this.progressPanel.Height = 25;

            // Every branch of this block ends with the finally block shutting down at once,
            // because bDelayedClose stays false.
            if (runUpdater)
            {
               string marqueeText = "Your version of DalvaZa is out of date.";
               this.WhatsGoingOn.Text = "Update(s) found...";
               this.Marquee.Content = marqueeText;

               bool result = MessageBoxFancy("Updates are available",
                   "Your version of DalvaZa is out of date.\n\nInstall updates now?\n\nPlease note: You will most likely be prompted to give the updater app elevated privileges so that we can download the updates to the DalvaZa installation directory.");

               if (result)
               {
                  try
                  {
                     // If the updater cannot be started, DalvaZa.exe is started instead so the
                     // user still gets the program.
                     System.Diagnostics.Process.Start(@"DalvaZaUpdater.exe");
                  }
                  catch (Exception)
                  {
                     try
                     {
                        System.Diagnostics.Process.Start("DalvaZa.exe");
                     }
                     catch (Exception)
                     { }
                  }

               }
               else //User does not want to update, just run BB, go on your merry way
               {
                  try
                  {
                     System.Diagnostics.Process.Start("DalvaZa.exe");
                  }
                  catch (Exception) { }
               }



            }
            else
            {
               //no updates to run, launch the app!!

               string marqueeText = "Your version of DalvaZa is up to date.";

               // Also reached when every version matched but an entry flagged a next version,
               // after the purchase prompt above.
               this.WhatsGoingOn.Text = "This window will close momentarily...";
               this.Marquee.Content = marqueeText;

               try
               {
                  System.Diagnostics.Process.Start("DalvaZa.exe");                   
               }
               catch (Exception) { }

               try
               {
                  // The worker sleeps ten seconds on a pool thread, then its completion handler
                  // closes the app on the UI thread; bDelayedClose is only set once RunWorkerAsync
                  // has succeeded, so a failure here still closes at once.
                  System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                  worker.DoWork += (object s, System.ComponentModel.DoWorkEventArgs ev) => MainWindow.ShowProgressEmptyStaticMethodTrick(10000); //1000 = 1 sec
                  worker.RunWorkerCompleted += (object s, System.ComponentModel.RunWorkerCompletedEventArgs ev) => ShutItDown();
                  worker.RunWorkerAsync();
                  bDelayedClose = true;
               }
               catch (Exception error)
               { PassException(error); }
            }

         }
         catch (System.Exception e3)
         {
            // The finally block runs after this, so an error shown here is followed by shutdown
            // unless the delayed close was armed.
            PassException(e3);
         }
         finally
         {
            if (!bDelayedClose)
            {
               ShutItDown();
            }
         }
      }

      internal void SuccessMessage(string caption, string msg)
      {
         MessageBoxButton theButton = new MessageBoxButton();
         theButton = MessageBoxButton.OK;

         MessageBoxImage theImage = new MessageBoxImage();
         // Asterisk shows the information icon.
         theImage = MessageBoxImage.Asterisk;

         MessageBox.Show(msg, caption, theButton, theImage);
      }

      internal static void ShowErrorMessage(string caption, string msg)
      {
         MessageBoxButton theButton = new MessageBoxButton();
         theButton = MessageBoxButton.OK;

         MessageBoxImage theImage = new MessageBoxImage();
         // Hand shows the error (stop) icon.
         theImage = MessageBoxImage.Hand;

         MessageBox.Show(msg, caption, theButton, theImage);
      }

      /// <summary>
      /// Blocks the calling thread while it downloads exename from the updates folder into
      /// localFilename, which is expected to have no trailing separator, e.g. "C:\DalvaZa" and
      /// "a.exe" give "C:\DalvaZa\a.exe".
      /// </summary>
      internal void OverlayUpdate(string exename, string localFilename)
      {
         bool success = true;
         try
         {

            this.progressPanel.Visibility = System.Windows.Visibility.Visible;
            this.progressPanel.Height = 100;
            string marqueeText = "Installing update...";

            this.WhatsGoingOn.Text = String.Empty;
            this.Marquee.Content = marqueeText;

            using (var client = new System.Net.WebClient())
            {
               string remoteFile = "https://www.product-site.example/updates/" + exename;
               string localFile = localFilename + @"\" + exename;

               try
               {
                  client.DownloadFile(remoteFile, localFile);
                  success = true;
               }
               catch (Exception e)
               {
                  success = false;
                  // Tests the ToString text, so both an UnauthorizedAccessException from writing
                  // into a protected folder and a WebException reading "(401) Unauthorized" take
                  // this branch.
                  if(e.ToString().ToLower().IndexOf(@"unauthorized") > -1)
                  {
                     ShowErrorMessage("Unauthorized Exception", "You must run the updater with admin privileges or it cannot download to the installation directory.\n\nApp will now exit. Updates were not installed");                     
                     // This return skips the success box; success is already false.
                     return;
                  }

                  PassException(e);
               }
            }

         }
         catch (Exception error)
         {
            ShowErrorMessage("Could not update app", "Exception encountered: " + error.Message);
            success = false;
         }

         if (success)
         {
            // Used only to inform the user: the OK/Cancel result is discarded.
            MessageBoxFancy("Successful update",
                  "Component " + exename + " updated successfully.");
         }
      }

      internal static bool CheckIfProcessRunning(string sProcName)
      {
         bool result = false;

         // GetProcessesByName expects the name without the extension, e.g. "DalvaZa.exe" becomes
         // "DalvaZa"; Replace is case-sensitive, so ".EXE" would stay.
         string modName = sProcName.Replace(".exe", "");

         Process[] processes = Process.GetProcessesByName(modName);

         // True means at least one matching process exists, and the user has already been told to
         // close it.
         if (processes.Length > 0)
         {
            ShowErrorMessage("Update failed. Process open exception.", modName + " is already open.\n\nPlease close " + modName + " and then re-run DalvaZa Updater Service.");
            result = true;
         }

         return result;
      }

        //END
    #endregion

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The one-second sleep below runs on a pool thread, leaving the dispatcher free to
                // render this text before CheckForUpdates takes over the UI thread.
                this.WhatsGoingOn.Text = "Checking for updates...";

                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += (object s, System.ComponentModel.DoWorkEventArgs ev) => MainWindow.ShowProgressEmptyStaticMethodTrick(1000); //1000 = 1 sec
                worker.RunWorkerCompleted += (object s, System.ComponentModel.RunWorkerCompletedEventArgs ev) => this.CheckForUpdates();
                worker.RunWorkerAsync();
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Strips the assembly's file name from its location while keeping the trailing separator,
        /// e.g. "C:\Apps\Launcher.exe" gives "C:\Apps\", so callers can list files directly.
        /// </summary>
        internal static string GetOverlayDirectory()
        {
            string execLocation = string.Empty;

            try
            {
                execLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
            catch (Exception error)
            {
               // After a failure execLocation stays empty.
               PassException(error);
            }

            string fileName = Path.GetFileName(execLocation);
            string overlayDirectory = execLocation.Replace(fileName, "");

            return overlayDirectory;
        }

        /// <summary>
        /// Builds the manifest URL from the local major version, e.g. "2" gives
        /// Version2Manifest.xml, and returns one exeversions per child of the root element, each
        /// carrying the overlay directory as LocalPath.
        /// </summary>
        internal static List<exeversions> GetDalvaZaManifest()
        {
            string currentMajorVersion = GetMajorVersion();

            // An empty or zero major version falls back to "1"; non-numeric text or a value
            // outside Int16 makes Convert.ToInt16 throw outside the try, so the exception reaches
            // the caller.
            if (string.IsNullOrEmpty(currentMajorVersion) || Convert.ToInt16(currentMajorVersion) < 1)
            {
                currentMajorVersion = "1";
            }

            string overlayDirectory = GetOverlayDirectory();
            string xmlPath = "https://www.product-site.example/updates/Version" + currentMajorVersion + "Manifest.xml";

            List<exeversions> versions = new List<exeversions>();
            
            try
            {
                try
                {
                    System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                    // DTDs are rejected, so a manifest containing a DOCTYPE fails to load and
                    // yields an empty list.
                    settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;

                    System.Xml.Linq.XDocument doc;
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(xmlPath, settings))
                    {
                        doc = System.Xml.Linq.XDocument.Load(reader);
                    }
                    
                    // Every child node must be an element with name, fileversion and
                    // IsNextVersionAvailable attributes; a comment node or a missing attribute
                    // throws, and the catch below returns the entries parsed before it.
                    foreach (System.Xml.Linq.XElement c in doc.Root.Nodes())
                    {
                        string name = c.Attribute("name").Value;
                        string fileversion = c.Attribute("fileversion").Value;
                        string nextversionavailable = c.Attribute("IsNextVersionAvailable").Value;

                        exeversions e = new exeversions();
                        e.LocalPath = overlayDirectory;
                        e.Name = name;
                        e.Fileversion = fileversion;
                        e.IsNextVersionAvailable = nextversionavailable;

                        versions.Add(e);
                    }
                }
                catch (Exception error)
                {
                    string msg = error.Message;
                    // Load or parse errors go only to the console, so callers see just a short or
                    // empty list, which CheckForUpdates treats as "no manifest".
                    Console.Write(msg);
                }
            }
            catch (Exception error)
            {
                string msg = error.Message;
                Console.WriteLine(msg);
            }

               return versions;
        }

        /// <summary>
        /// Blocks whichever thread calls it; both shown callers run it inside
        /// BackgroundWorker.DoWork, so the pause happens off the UI thread.
        /// </summary>
        internal static void ShowProgressEmptyStaticMethodTrick(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }

        private void MainWindow_LoadedCompleted()
        {

        }

        private void AllowedURI()
        {
           
        }

        static void ShutItDown()
        {
            // Ends the WPF application; it is called from the UI thread in every shown path.
            Application.Current.Shutdown();
        }
    }
}
