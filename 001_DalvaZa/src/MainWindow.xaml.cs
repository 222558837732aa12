using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using DalvaZa.Pages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Telerik.Windows.Controls;

namespace DalvaZa
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Set by ShowBalloon and cleared by PopBalloon and HideBalloon.
        /// </summary>
        public static bool balloonVisFlag = false;
        private System.Windows.Threading.DispatcherTimer timerbusykiller = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer dispatcherTimerBalloon = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer dispatcherTimerZ = new System.Windows.Threading.DispatcherTimer();
        private Point location = new Point();

        internal static double newWindowHeight;
        internal static double newWindowWidth;
        internal static double prevWindowHeight;
        internal static double prevWindowWidth;

        internal static int buttonHeightNormal = 45;
        internal static int buttonHeightHide = 0;
        internal static int buttonWidthNormal = 75;
        internal static int buttonWidthHide = 0;

        private static string sWizardStatus = string.Empty;
        internal static string ActiveBackupJob = string.Empty;
        internal static string ActiveBackupJobAlias = string.Empty;
        internal static wizardModeEnum wizardMode = wizardModeEnum.READONLY;
        internal static string wizardReadOnly = "STATUS: Line item wizard is in view-only mode.";
        /// <summary>
        /// Starts false, so the first access-key prompt of a session is always skipped.
        /// </summary>
        internal static bool skipAWSAccessBalloon = false;
        internal static bool skipBackupTypeBalloon = false;
        internal static string InstallGUID = string.Empty;
        internal static string LicenseKey = string.Empty;
        internal static string EmailNotificationServiceSubscriptionExpiration = string.Empty;
        internal static string EmailLicenseKey = string.Empty;
        internal static string EmailLicenseKeyRefunded = string.Empty;
        /// <summary>
        /// Below 1 means the trial has expired.
        /// </summary>
        internal static int iDaysToGo = 0;
        internal static bool bLicenseActivationInProgress = false;
        internal static bool isMainMinimized = false;
        internal static bool bChangingAlias = false;
        internal static bool bValidKeypair = false;
        internal static bool WizardSaveResult = false;
        internal static string WizardSaveFailMessage = string.Empty;
        internal static bool bValidatingCredentials = false;
        internal static bool bValidKeypairValidation = false;

        internal static string sTheLicenseKey;
        internal static string sTheLicenseKeyEmailNotificationService;

        internal static System.Uri myUri;
        internal static External m_external;
        internal static ModifyRegistry m_modifyRegistry;
        private RadBusyIndicator busyIndicator = new RadBusyIndicator();
        internal DalvaZa.APP_CODE.ActiveJobSelectedBucketStateManager stateManagerGrid = new APP_CODE.ActiveJobSelectedBucketStateManager();
        /// <summary>
        /// Static keypair used by every static S3 helper. It is set from the text boxes or from the
        /// loaded alias.
        /// </summary>
        internal static string gAccessKey;
        internal static string gSecretKey;
        /// <summary>
        /// Replaced by each S3 helper that runs, including those running on worker threads.
        /// </summary>
        internal static Amazon.S3.AmazonS3Client _weldatoS3Client;
        internal List<string> theBucketList;
        public static List<string> theJobs;

        internal string alias = string.Empty;
        internal string aliasPassword = string.Empty;
        private string saltyMac = string.Empty;
        internal enum wizardModeEnum
        {
            READONLY,
            EDIT,
            ADD
        };

        /// <summary>
        /// Page numbers for LoadWizardPage and steps for clickWizardButtonsForNextPrev.
        /// </summary>
        internal enum Wizard_PageGridPage
        {
            JobScan_PageGrid = 2,
            Override = 5
        };
        private List<string> theAliases;
        internal List<Bucket> theBuckets;

        internal static Bucket activeBucket;
        internal Bucket rollbackActiveBucket;

        /// <summary>
        /// Blank forces the wizard to the destination page, and this bucket is kept out of the
        /// source list.
        /// </summary>
        internal static string targetBackupBucket;
        internal static string regionNameBackupBucket;
        internal static string locationConstraintBackupBucket;

        internal static BBJSON bbJSON;

        internal TrialWelcome tw;

        private GlobalUtilities globalUtil = new GlobalUtilities();

        /// <summary>
        /// Win32 system-command message and its minimise and restore codes, read by WndProc.
        /// </summary>
        private int SYSCOMMAND = 0x0112;
        private int SC_MINIMIZE = 0xF020;
        private int SC_RESTORE = 0xF120;
        private int WINDOWPOSCHANGING = 70;

        /// <summary>
        /// Height of the wizard dock panel less 60. Example: 600 gives 540. Before the first layout
        /// ActualHeight is 0, so the result is -60.
        /// </summary>
        public double PageWrapperHeightSource
        {
            get
            {
                try
                {
                    return this.dpPageTransitionControl.ActualHeight - 60;
                }
                catch (Exception)
                {

                }

                return 0;
            }
        }

        /// <summary>
        /// Height less 330. Example: 630 gives 300, and UpdateWizard adds 100 for the
        /// include/exclude lists, so each list is 400 tall.
        /// </summary>
        public double PageWrapperHeight
        {
            get
            {
                try
                {
                    return this.dpPageTransitionControl.ActualHeight - 330;
                }
                catch (Exception)
                {

                }

                return 0;
            }
        }

        /// <summary>
        /// Width less 330. Example: 820 gives 490 for the line-item grid.
        /// </summary>
        public double PageWrapperWidth
        {
            get
            {
                try
                {
                    return this.dpPageTransitionControl.ActualWidth - 330;
                }
                catch (Exception)
                {

                }

                return 0;
            }
        }

        /// <summary>
        /// Helper method for buttons
        /// </summary>
        internal void ClickAButton(Button bBut)
        { 
            // The click is raised through the automation peer rather than by calling the handler
            // directly. The button's own Click handler, with its IsWizardActive check and delayed
            // load, then runs exactly as for a user click.
            ButtonAutomationPeer peer = new ButtonAutomationPeer(bBut); 
            IInvokeProvider invokeProv = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider; 
            invokeProv.Invoke();
        }

        /// <summary>
        /// The message is shown only when the day count is below 1; otherwise the prompt gets an
        /// empty string. Unlike ShowTrialWelcome, the app shuts down afterwards for any day count
        /// unless a licence activation is in progress.
        /// </summary>
        internal void ShowTrialWelcomeLicenseMismatch(string theMsg, int iJacko)
        {
            string theExpireDayMessage = string.Empty;

            try
            {
                iDaysToGo = iJacko;

                if (iDaysToGo < 1)
                {
                    theExpireDayMessage = theMsg;
                }
            }
            catch (Exception zz)
            {
                string yy = zz.Message;
                MessageBox.Show(yy);
            }

            TrialWelcome.Prompt("Rock", theExpireDayMessage);

            if (!bLicenseActivationInProgress)
            {
                Shutdown();
            }
        }

        internal void ShowTrialWelcome(string theDays, int iJacko)
        {
            try
            {
                // A count below 1 means the trial is over, and the passed text is replaced with
                // the expiry message.
                iDaysToGo = iJacko;

                if (iDaysToGo < 1)
                {
                    theDays = "Your trial has expired. Please purchase a license to continue.";
                }

            }
            catch (Exception zz)
            {
                string yy = zz.Message;
                MessageBox.Show(yy);
            }

            TrialWelcome.Prompt("Rock", theDays);

            // The activation flag is read after Prompt returns, so a value set while the prompt
            // was open decides which path runs. With an activation in progress, neither login nor
            // shutdown happens, and the busy indicator comes up a second later through
            // SyncOnTimer.
            if (iDaysToGo > 0)
            {
                // express-login
                if (!bLicenseActivationInProgress)
                {
                    ExpressLogin();
                }
            }
            else
            {
                if (!bLicenseActivationInProgress)
                {
                    Shutdown();
                }
            }

            if (bLicenseActivationInProgress)
            {
                SyncOnTimer();
            }
        }

        internal void PassTrialWelcomeReference(TrialWelcome toox)
        {
            tw = toox;
        }

        internal void clickWizardButtonsForNextPrev(int curPage, bool isNext)
        {
            // curPage is the caller's step number, not a LoadWizardPage number. Step 1 goes to
            // include/exclude in either direction, step 2 only goes back to line item details,
            // step 3 goes forward to the schedule or back to include/exclude, and steps 0 and 4 do
            // nothing.
            int activePage = curPage;

            switch (activePage)
            {
                case 0:
                    break;

                case 1:
                    ClickAButton(btnWiz5);
                    break;

                case 2:
                    if (!isNext)
                    {
                        ClickAButton(btnWiz2);
                    }
                    break;

                case 3:
                    if (isNext)
                    {
                        ClickAButton(btnWiz7);
                    }
                    else
                    {
                        ClickAButton(btnWiz5);
                    }
                    break;

                case 4:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Any mode other than READONLY is an unsaved ADD or EDIT. The caller is expected to
        /// abandon its operation when this returns true. It also shows a message box, so call it
        /// only where a refusal should be visible.
        /// </summary>
        internal bool IsWizardActive()
        {
           if (wizardMode != wizardModeEnum.READONLY)
           {
               ErrorMessage("Operation not available", "You are currently in Wizard " + wizardMode + " mode.\n\nPlease SAVE or CANCEL the current line item before attempting any other operations.\n\nTIP: The Save and Cancel buttons are on the next wizard page (Include Exclude Folders).");
               return true;
           }
            
            return false;
        }

        internal static string WizardStatus
        {
          get
          {
            return sWizardStatus;
          }
          set
          {
            sWizardStatus = value;
          }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.showbusy();

                // The worker only sleeps for a second. The busy indicator is therefore visible
                // before the browser setup in MainWindow_LoadedCompleted ties up the UI thread.
                BackgroundWorker worker = new BackgroundWorker();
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

        internal void Shutdown()
        {
            Application.Current.Shutdown();
        }

        private void MainWindow_LoadedCompleted()
        {
            try
            {
                // The page is loaded before the extension handler is attached in
                // InitializeEOWebBrowser. Both run on the UI thread, because a BackgroundWorker
                // started from the UI thread raises RunWorkerCompleted there.
                this.InitializeBrowserControl();
                this.InitializeEOWebBrowser();

                showHyperLink();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Constructor for our main window
        /// </summary>
        public MainWindow()
        {
            try
            {
                this.showbusy();
            }
            catch (Exception)
            {

            }

            try
            {
                // The Telerik theme has to be in place before InitializeComponent creates the
                // Telerik controls, or they keep the default look.
                Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Telerik.Windows.Controls.Windows7Theme();
                
                this.InitializeComponent();

                this.SizeChanged += new SizeChangedEventHandler(this.OnWindowSizeChanged);

                this.Closed += new EventHandler(this.MainWindowClosed);

                // WndProc sees the minimise and restore commands once the window has its handle.
                this.SourceInitialized += (s, ev) => HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(this.WndProc);

                Balloon = new WarningBalloon();

            }
            catch (Exception)
            {

            }

            // Attached outside the try, so the startup sequence in MainWindow_Loaded still runs if
            // the block above throws.
            Loaded += new RoutedEventHandler(this.MainWindow_Loaded);

            try
            {
                lblCurrentWizardPage.Content = string.Empty;
            }
            catch (Exception)
            {

            }

            try
            {
                GlobalUtilities.CreateAppData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                // Assigning true raises Checked, which runs noBalloonsPlease_Checked and writes
                // the setting back. Assigning false to the unchecked box raises nothing.
                noBalloonsPlease.IsChecked = GlobalUtilities.IsBalloonToggleChecked;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                BindComboAliases();
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs even when alias binding fails. No keys are loaded yet at this point, so
                // LoadWizardPage shows Quick Start.
                LoadWizardPage(1);
            }
        }

        /// <summary>
        /// The balloon is hidden at once and redrawn 200 ms later at the new position, unless the
        /// window is minimised.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            this.HideBalloon();

            if (!isMainMinimized)
            {
                this.SyncOnTimerBalloon();
            }

            base.OnLocationChanged(e);
        }

        protected void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ShowBalloon uses these statics to decide where the balloon fits. They stay 0 until
            // the first size change.
            newWindowHeight = e.NewSize.Height;
            newWindowWidth = e.NewSize.Width;

            prevWindowHeight = e.PreviousSize.Height;
            prevWindowWidth = e.PreviousSize.Width;

            this.UpdateWizard();

            HideBalloon();
            SyncOnTimerBalloon();
        }


        /// <summary>
        /// Handles the minimise and restore system commands. Only WM_SYSCOMMAND (0x0112) is
        /// inspected, with wParam compared against SC_MINIMIZE (0xF020) and SC_RESTORE (0xF120).
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // Check for System command Message msg = Windows system message
                if (msg == SYSCOMMAND)
                {
                    // Minimize
                    if (SC_MINIMIZE == wParam.ToInt32()) 
                    { 
                        // While minimised, OnLocationChanged skips re-showing the balloon.
                        isMainMinimized = true;

                        try
                        {
                            this.HideBalloon(); 
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // Restore
                    if (SC_RESTORE == wParam.ToInt32()) 
                    { 
                        isMainMinimized = false;
                    }
                }
            }
            catch (Exception)
            {
                
            }

            // handled is never set, so every message still reaches the default window processing.
            return IntPtr.Zero;
        }


        /// <summary>
        /// Closes the warning balloon window, which is kept alive separately and only hidden
        /// between uses.
        /// </summary>
        public void MainWindowClosed(object sender, System.EventArgs e)
        {
            // When the main window is closed, close the child windows as well.
            Balloon.Close();
        }

        /// <summary>
        /// Initialize our webbrowser control
        /// </summary>
        private void InitializeBrowserControl()
        {
            try
            {
                // This page provides the script functions (startup check and email validation)
                // later called through EvalScript.
                string yy = @"https://www.s3backup-vendor.example/DalvaZaInitialization.html";

                myUri = new Uri(yy);

                wv.Url = yy;
            }
            catch (Exception ex2)
            {
                Console.Write(ex2.Message);
            }
        }

        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeEOWebBrowser();

        }

        private void InitializeEOWebBrowser()
        {
            try
            {

                // m_modifyRegistry is null until this line runs. Every registry helper in this
                // class (RegisterRig, DoesLicenseExist, AuthenticateRig and the others) depends on
                // it. This method runs from the Loaded completion, a second after the window
                // appears.
                m_external = new External(this);
                m_modifyRegistry = new ModifyRegistry(this);


                wv.JSExtInvoke += new EO.WebBrowser.JSExtInvokeHandler(WebView_JSExtInvoke);
            }
            catch (Exception)
            {
            }
        }

        private void WebView_JSExtInvoke(Object sender, EO.WebBrowser.JSExtInvokeArgs e)
        {
            // Every extension call from the page lands here whatever function name it used. It
            // expects at least one argument, and a first argument that is not a string arrives as
            // null.
            string mymachine = ((object[])e.Arguments)[0] as string;
            m_external.UserLoginCallback(mymachine);
        }

        public string GetMACAddress()
        {

            // The first adapter in enumeration order with a non-empty physical address wins.
            // Adapters that report an empty address, such as loopback, fail the empty check and
            // the next one is tried. The result is 12 hex digits with no separators. It is empty
            // when no adapter has an address.
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            String sMacAddress = string.Empty;

            foreach (NetworkInterface adapter in nics)
            {
                if (sMacAddress == String.Empty)// only return MAC Address from first card
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    sMacAddress = adapter.GetPhysicalAddress().ToString();
                }
            }

            return sMacAddress;
        }

        internal void SuccessMessageShow(string caption, string message)
        {
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Asterisk;

            MessageBox.Show(message, caption, button, image);
        }

        /// <summary>
        /// valueExists is set to true before anything can throw, so the result is true on every
        /// path.
        /// </summary>
        internal bool RegisterRig(string theVal)
        {
            bool valueExists = false;

            try
            {
                valueExists = true; // if file does not exist it will be created so we just need to force this

                if (valueExists)
                {
                    if ((GlobalUtilities.MGKey != null) && (GlobalUtilities.MGKey.Length > 0))
                    {
                        // When a stored key exists and differs from theVal, the stored key is
                        // written to the registry and theVal is dropped. Only a matching or
                        // missing stored key goes on to update the app-data keys.
                        if (GlobalUtilities.MGKey != theVal)
                        {
                            m_modifyRegistry.Write("MachineGUI", GlobalUtilities.MGKey);
                        }
                        else
                        {
                            // everything is already updated
                            m_modifyRegistry.Write("MachineGUI", GlobalUtilities.MGKey);
                            GlobalUtilities.UpdateAllUniqueKeysWithMGKey(GlobalUtilities.MGKey);
                        }
                    }
                    else
                    {
                        //global was null. 
                        //Update appdata and registry to proper value!!
                        m_modifyRegistry.Write("MachineGUI", theVal);
                        GlobalUtilities.UpdateAllUniqueKeysWithMGKey(theVal);
                    }

                    this.SuccessMessageShow("Trial installation validated", "Successfully validated trial edition...");
                }
            }
            catch (Exception ex)
            {
                string death = ex.Message;
                this.ShowErrorMessage("Cannot create registry key", "Message: " + death);
            }

            return valueExists;
        }


        /// <summary>
        /// Returns the raw registry value rather than a flag, so callers test it for null or empty
        /// themselves.
        /// </summary>
        internal string DoesEmailSubscriptionLicenseExist()
        {
            string machineGUIValue = m_modifyRegistry.Read("LicenseKeyEmailNotificationService");

            return machineGUIValue;
        }

        internal string DoesLicenseExist()
        {
            string machineGUIValue = m_modifyRegistry.Read("LicenseKey");

            return machineGUIValue;
        }

        internal void WriteLicenseToRegistryLicenseKeyEmailNotificationService(string theLicense)
        {
            try
            {
                m_modifyRegistry.Write("LicenseKeyEmailNotificationService", theLicense);
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Could not write license key to registry", "Error Message: " + ex.Message);
            }
        }

        internal void WriteLicenseToRegistry(string theLicense)
        {
            try
            {
                m_modifyRegistry.Write("LicenseKey", theLicense);
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Could not write license key to registry", "Error Message: " + ex.Message);
            }
        }

        internal string DoesRigRegister()
        {
            string machineGUIValue = m_modifyRegistry.Read("MachineGUI");
            try
            {
                if (machineGUIValue != null)
                {
                    machineGUIValue.Length.ToString();
                }
            }
            catch (Exception zz)
            {
                string yy = zz.Message;
            }

            return machineGUIValue;
        }

        internal string GetAGUI()
        {
            // A new random GUID on each call, in the 36-character hyphenated form.
            return Guid.NewGuid().ToString();
        }

        internal string GetEncryptedMACAddress()
        {
            // An empty MAC (no adapter with an address) is still passed to Encrypt.
            string macAddy = GetMACAddress();
            string salty = GlobalUtilities.Encrypt(macAddy);

            return salty;
        }

        internal void WriteValidatedEmailToAppDataFile()
        {
            string emailAddress = GlobalUtilities.GetNotificationEmailSetting("NotificationEmail");
            string MGkey = m_modifyRegistry.Read("MachineGUI");

            globalUtil.UpdateApprovedEmails(emailAddress, MGkey);
            this.hidebusy();
        }

        internal void NotificationEmailAssertAuthorization()
        {
            string emailAddress = GlobalUtilities.GetNotificationEmailSetting("NotificationEmail");
            string MGkey = m_modifyRegistry.Read("MachineGUI");

            try
            {
                // Both values are escaped so that a quote or backslash in an email address or key
                // cannot end the single-quoted script argument early.
                CallWebPageJSFunctionEmailValidation("DalvaZaEmailValidationFinalStep('" + EscapeForScript(emailAddress) + "','" + EscapeForScript(MGkey) + "');");
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Unknown Exception", ex.Message);
            }
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted script string.
        /// </summary>
        private static string EscapeForScript(string value)
        {
            // A null value becomes an empty script string rather than the text "null".
            if (value == null)
            {
                return string.Empty;
            }

            // Backslashes must be escaped before quotes. Done the other way round, the backslash
            // added for a quote would be doubled and end the literal. Examples: a'b becomes a\'b,
            // and a\b becomes a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Shows the system question icon on the help hyperlinks.
        /// </summary>
        private void showHyperLink()
        {
            try
            {
                System.Drawing.Icon questionIcon = System.Drawing.SystemIcons.Question;
                // Int32Rect.Empty takes the whole icon. The same bitmap is shared by both help
                // images.
                BitmapSource questionBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(questionIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                iconGlobalBucketHelp.Source = questionBitmap;
                iconGlobalBucketHelpJobs.Source = questionBitmap;
            }
            catch (Exception)
            {

            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // A Hyperlink in a plain Window does not navigate by itself. The link is opened in the
            // default browser, and Handled stops the event from going further.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        internal void EmailValidationRequest()
        {
            string emailAddress = GlobalUtilities.GetNotificationEmailSetting("NotificationEmail");
            string MGkey = m_modifyRegistry.Read("MachineGUI");

            try
            {
                CallWebPageJSFunctionEmailValidation("DalvaZaEmailValidation('" + EscapeForScript(emailAddress) + "','" + EscapeForScript(MGkey) + "');");
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage("Unknown Exception", ex.Message);
            }
        }

        internal void AuthenticateRig()
        {
            try
            {
                string MAC = string.Empty;

                try
                {
                    MAC = GetMACAddress();
                }
                catch (Exception)
                {

                }

                // The two blocks make the app-data key and the registry key agree. An install GUID
                // with no stored key is copied into app data, and a stored key with no install
                // GUID is written to the registry. When both are already set, nothing changes.
                if ((InstallGUID != null) && (InstallGUID.Length > 0))
                {
                    //we have a machine gui
                    if ((GlobalUtilities.MGKey == null) || (GlobalUtilities.MGKey.Length < 1))
                    {
                        GlobalUtilities.UpdateAllUniqueKeysWithMGKey(InstallGUID);
                        GlobalUtilities.MGKey = InstallGUID;
                    }
                }

                if ((GlobalUtilities.MGKey != null) && (GlobalUtilities.MGKey.Length > 0))
                {
                    //we have a machine gui
                    if ((InstallGUID == null) || (InstallGUID.Length < 1))
                    {
                        m_modifyRegistry.Write("MachineGUI", GlobalUtilities.MGKey);
                    }
                }

                string XXX = GlobalUtilities.Decrypt(GlobalUtilities.MGKey);

                bool licenseExists = false;

                try
                {
                    using (var client = new WebClient())
                    {
                        // A null InstallGUID throws here. The catch below swallows it and the
                        // method falls through to the web-page startup check.
                        string str = "https://www.license-host.example/DalvaZaJSON/" + InstallGUID.ToString();
                        Uri uri = new Uri(str);
                        System.IO.Stream stream = client.OpenRead(uri);
                        System.IO.StreamReader reader = new System.IO.StreamReader(stream);
                        string json = reader.ReadToEnd();
                        // Close streams
                        stream.Close();
                        reader.Close();

                        // let's convert it to a BB JSON object for usage
                        BBJSON tempJSON = JsonConvert.DeserializeObject<BBJSON>(json);
                        // bbJSON is stored before the GUID comparison, so it holds the server
                        // reply even when the GUID does not match.
                        bbJSON = tempJSON;

                        // Ordinal, case-sensitive comparison. A reply for another GUID skips every
                        // check below and leads to the startup check.
                        if (InstallGUID.Equals(tempJSON.GUID))
                        {
                            //validate our users email for our email notification service
                            if (tempJSON.EmailLicenseUpgradeExpiration != null)
                            {
                                EmailNotificationServiceSubscriptionExpiration = tempJSON.EmailLicenseUpgradeExpiration;
                            }

                            // The three flags use different literal tokens. The refund flags match
                            // "true" in any case, the blacklist flag matches "yes" in any case,
                            // and WasLicenseTransferred further down matches "true" exactly.
                            if ((tempJSON.IsRefundedMainLicense != null) && (tempJSON.IsRefundedMainLicense.ToLower().Equals("true")))
                            {
                                string X = "Order associated with this license key was refunded";
                                string Y = "License key issue: Error Code: 333KRefund\n\nThe order associated with this license key was refunded. This license has been deactivated.\n\nIf you believe this message has reached you in error or have any questions or concerns please contact us at support@s3backup-vendor.example";

                                this.ShowErrorMessage(X, Y);
                                // Application.Shutdown does not stop this method, so the return is
                                // what prevents ExpressLogin from running after the shutdown
                                // request.
                                this.Shutdown();
                                return;
                            }

                            if ((tempJSON.IsRefundedEmailUpgrade != null) && (tempJSON.IsRefundedEmailUpgrade.ToLower().Equals("true")))
                            {
                                EmailLicenseKeyRefunded = "true";
                            }

                            if ((tempJSON.IsBlacklisted != null) && (tempJSON.IsBlacklisted.ToLower().Equals("yes")))
                            {
                                string X = "License key is suspended";
                                string Y = "License key issue: Error Code: 333K\n\nPlease contact customer service at support@s3backup-vendor.example with your license key and the Error Code.\n\nThe license key associated with this computer has been suspended.\n\nPlease note that DalvaZa licenses are single computer licenses.\nThis condition only happens when a license has been activated on multiple computers.\n\nPlease note DalvaZa will be shutdown after you click the OK button.";

                                this.ShowErrorMessage(X, Y);
                                this.Shutdown();
                                return;
                            }

                            // A transferred licence counts as no licence here, even when a licence
                            // value is present, and goes to the startup check.
                            string license = tempJSON.WasLicenseTransferred;

                            if ((license != null) && (license.Equals("true")))
                            {
                                licenseExists = false;
                            }
                            else
                            {
                                license = tempJSON.License;

                                if (license != null)
                                {
                                    // Licences of five characters or fewer are treated as absent.
                                    if (license.Length > 5)
                                    {
                                        //seems like we have the license now..and it is not blacklisted
                                        this.hidebusy();

                                        licenseExists = true;

                                        //exit silent login...
                                        this.ExpressLogin();
                                        // Returning here keeps a licensed start to a single
                                        // ExpressLogin.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                //if we cannot find a license we show trialwelcome
                if (!licenseExists)
                {
                    // Every path without a usable licence ends here: network failure, bad JSON, a
                    // "null" reply, a GUID mismatch or a transferred licence. The page script
                    // takes over from here, and its answer comes back through WebView_JSExtInvoke.
                    this.CallWebPageJSFunction("DalvaZaStartupCheck('" + EscapeForScript(InstallGUID) + "','" + EscapeForScript(GlobalUtilities.MGKey) + "','" + EscapeForScript(LicenseKey) + "','" + EscapeForScript(MAC) + "');");
                }
                else
                {
                    this.ExpressLogin();
                    this.hidebusy();
                }
            }
            catch (Exception ex)
            {
                string thex = ex.Message;
            }
        }

        /// <summary>
        /// Shows the busy indicator because the answer arrives later through WebView_JSExtInvoke.
        /// Exceptions from EvalScript are left to the caller, unlike the email variant below.
        /// </summary>
        internal void CallWebPageJSFunction(string script)
        {
            this.showbusy();
            this.wv.EvalScript(script);
        }

        internal void CallWebPageJSFunctionEmailValidation(string script)
        {
            try
            {
                this.wv.EvalScript(script);
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Unknown Exception", ex.Message);
            }
        }

        /// <summary>
        /// Set a timer to dismiss the busy indicator in case it gets stuck. 
        /// </summary>
        internal void SyncOnTimerBusyKiller()
        {
            try
            {
                // Removing before adding keeps exactly one handler attached, however many times
                // showbusy arms the timer. Removing a handler that was never attached does
                // nothing.
                timerbusykiller.Tick -= new EventHandler(dispatcherTimer_TickerBusyKiller);
            }
            catch (Exception)
            {

            }

            timerbusykiller.Tick += new EventHandler(dispatcherTimer_TickerBusyKiller);
            // Each showbusy arms a 12-second ceiling. hidebusy2 stops the timer, so it fires only
            // when nothing hid the indicator in time.
            timerbusykiller.Interval = TimeSpan.FromMilliseconds(12000);
            timerbusykiller.Start();
        }

        /// <summary>
        /// Callback for timer tick - framework will call this method. We have hard coded the timeout to 12 seconds.
        /// </summary>
        private void dispatcherTimer_TickerBusyKiller(object sender, EventArgs e)
        {
            try
            {
                this.hidebusy2();
            }
            catch (Exception)
            {

            }

            try
            {
                timerbusykiller.Stop();
            }
            catch (Exception)
            {

            }
        }

        internal void SyncOnTimerBalloon()
        {
            try
            {
                // The balloon is drawn from the static balloon fields as they stand when the timer
                // fires, not when it was armed. Several Enter*Balloon calls within 200 ms
                // therefore show only the last one.
                dispatcherTimerBalloon.Tick -= new EventHandler(dispatcherTimer_TickBalloon);
            }
            catch (Exception)
            {

            }

            dispatcherTimerBalloon.Tick += new EventHandler(dispatcherTimer_TickBalloon);

            // The 200 ms delay also lets OnLocationChanged and OnWindowSizeChanged hide the
            // balloon at once and redraw it once the new position has settled.
            dispatcherTimerBalloon.Interval = TimeSpan.FromMilliseconds(200);
            dispatcherTimerBalloon.Start();
        }

        private void dispatcherTimer_TickBalloon(object sender, EventArgs e)
        {
             // PopBalloon clears balloonTarget. A pop issued before this tick cancels the pending
             // show, while HideBalloon keeps the target so a later tick can bring the balloon
             // back.
             if (balloonTarget != null)
             {
                 if ((balloonCaption != null) && (balloonCaption != null))
                 {
                     this.ShowBalloon(arrowTarget, balloonTarget, balloonCaption, balloonDetails);
                 }
             }

             // Stopping here makes each arming a single shot.
             this.dispatcherTimerBalloon.Stop();
        }


        /// <summary>
        /// Sets a one second timer that shows the busy indicator while the license activation is in progress.
        /// </summary>
        private void SyncOnTimer()
        {
            try
            {
                dispatcherTimerZ.Tick -= new EventHandler(dispatcherTimer_Tick);
            }
            catch (Exception)
            {

            }

            dispatcherTimerZ.Tick += new EventHandler(dispatcherTimer_Tick);
            // One second after an activation starts, the busy indicator is shown once, and the
            // tick stops the timer.
            dispatcherTimerZ.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimerZ.Start();
        }

        /// <summary>
        /// When the timer expires show the busy indicator
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.showbusy();
            dispatcherTimerZ.Stop();
        }

        internal void ExpressLogin()
        {
            // Hidden first so the login dialog is not covered by the indicator.
            this.hidebusy();

            // With no aliases there is nothing to log in to, so only the access-key prompt is
            // requested. Its first call in a session shows nothing.
            if (theAliases == null)
            {
                this.EnterAWSAccessKeyBalloon();
            }
            else
            {
                if (theAliases.Count < 1)
                {
                    this.EnterAWSAccessKeyBalloon();
                }
            }

            if (theAliases != null)
            {
                if (theAliases.Count > 0)
                {

                    try
                    {
                        DalvaZa.Login.Prompt("Select a DalvaZa alias", theAliases);
                    }
                    catch (Exception)
                    {

                    }

                    try
                    {
                        try
                        {
                            // The login dialog returns its choice through Application resources
                            // "Alias" and "PW". A missing entry throws on ToString and is caught,
                            // and the previous value of the field is kept.
                            alias = Application.Current.Resources["Alias"].ToString();
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            aliasPassword = Application.Current.Resources["PW"].ToString();
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            if (alias != null)
                            {
                                if (alias.Length > 0)
                                {
                                    SetAliasComboBox();
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            using (WaitCursor wait = new WaitCursor())
                            {
                                // The alias is loaded only after SetAliasComboBox, so the combo
                                // and the loaded keys point at the same alias.
                                PopulateGUIForAlias(alias);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        internal void BindComboAliases()
        {
            try
            {
                theAliases = GlobalUtilities.TestForDefaultAlias();
            }
            catch (Exception)
            {
            }

            try
            {
                comboAliases.ItemsSource = theAliases;

                try
                {
                    // Ordinal, case-sensitive match against the alias field. A null list throws
                    // here and is caught, leaving nothing selected.
                    foreach (string alias in theAliases)
                    {
                        if (alias.Equals(this.alias))
                        {
                            comboAliases.SelectedItem = alias;
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {

            }
        }

        internal void LoadTheJobIntoTheBuckets()
        {
            string jobName = string.Empty;
            string alias = string.Empty;

            try
            {
                // With no job selected this throws before ActiveBackupJob is assigned. The active
                // job keeps its old name, and jobName stays empty for the lookup below.
                jobName = JobsListSupreme.SelectedItem.ToString();
                ActiveBackupJob = jobName;
                lblActiveBackupJob.Content = jobName;
                ActiveBackupJobAlias = comboAliases.Text.Trim();
            }
            catch (Exception)
            {
            }

            try
            {
                alias = comboAliases.Text.ToString();
            }
            catch (Exception)
            {
            }

            theBuckets = GlobalUtilities.PopulateJobBuckets(alias, jobName);

            this.UpdateWizard();
        }

        internal void resetWizardButtons()
        {
            this.btnWiz1.Background = Brushes.Purple;
            this.btnWiz2.Background = Brushes.Purple;
            this.btnWizConfigureGlobalBackupBucket.Background = Brushes.Purple;
            this.btnWiz4.Background = Brushes.Purple;
            this.btnWiz5.Background = Brushes.Purple;
            this.btnWiz7.Background = Brushes.Purple;
        }

        private void BindBucketList()
        {
            try
            {
                // The cast throws when another page is showing, and the catch turns this into a
                // no-op on those pages.
                ConfigureSource page = (ConfigureSource)this.pageTransitionControl.CurrentPage;

                if (page != null)
                {
                    try
                    {
                        page.BucketListSupremeWizard.ItemsSource = theBucketList;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        internal void UpdateWizard()
        {
            if (this.pageTransitionControl.CurrentPage == null)
            {
                return;
            }

            try
            {
                // Pages are recognised by their full type name as a string. Renaming or moving a
                // page class stops its branch from matching, with no error.
                if (this.pageTransitionControl.CurrentPage.ToString() == "DalvaZa.Pages.QuickStart")
                {
                    QuickStart page = (QuickStart)this.pageTransitionControl.CurrentPage;

                    if (page != null)
                    {
                        try
                        {
                            page.lblStatus.Content = string.Empty;
                            page.SetStatus();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (this.pageTransitionControl.CurrentPage.ToString() == "DalvaZa.Pages.BucketListing")
                {
                    BucketListing page = (BucketListing)this.pageTransitionControl.CurrentPage;

                    if (page != null)
                    {
                        try
                        {
                            page.RadGridViewBucketsForJob.ItemsSource = theBuckets;
                            page.RadGridViewBucketsForJob.Width = this.PageWrapperWidth;
                            page.SetStatus();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (this.pageTransitionControl.CurrentPage.ToString() == "DalvaZa.Pages.ConfigureSource")
                {
                    ConfigureSource page = (ConfigureSource)this.pageTransitionControl.CurrentPage;

                    if (page != null)
                    {
                        try
                        {
                            page.BucketListSupremeWizard.Height = this.PageWrapperHeightSource;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (this.pageTransitionControl.CurrentPage.ToString() == "DalvaZa.Pages.ConfigureIncludeExclude")
                {
                    ConfigureIncludeExclude page = (ConfigureIncludeExclude)this.pageTransitionControl.CurrentPage;

                    if (page != null)
                    {
                        try
                        {
                            page.listBoxBucketTarget.Height = this.PageWrapperHeight + 100;
                            page.listBoxMyFolders.Height = this.PageWrapperHeight + 100;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        internal void ActivateWizardButtons()
        {
            btnWiz1.IsEnabled = true;
            btnWiz2.IsEnabled = true;
            btnWizConfigureGlobalBackupBucket.IsEnabled = true;
            btnWiz4.IsEnabled = true;
            btnWiz5.IsEnabled = true;
            btnWiz7.IsEnabled = true;
            btnLaunchTaskScheduler.IsEnabled = true;
            // Help and My Account live in the same border, so they appear with it.
            statusBorder.Visibility = System.Windows.Visibility.Visible;

            btnWiz1.Visibility = System.Windows.Visibility.Visible;
            btnWiz2.Visibility = System.Windows.Visibility.Visible;
            btnWizConfigureGlobalBackupBucket.Visibility = System.Windows.Visibility.Visible;
            btnWiz4.Visibility = System.Windows.Visibility.Visible;
            btnWiz5.Visibility = System.Windows.Visibility.Visible;
            btnWiz7.Visibility = System.Windows.Visibility.Visible;
            btnLaunchTaskScheduler.Visibility = System.Windows.Visibility.Visible;
        }

        internal void DeactivateWizardButtons()
        {
            // Buttons stay enabled while both an access key and an alias are loaded. Only a
            // missing one hides them.
            if (((this.txtAmazonAccessKey.Text != null) && (this.txtAmazonAccessKey.Text.Trim().Length > 0)) && ((this.comboAliases.Text != null) && (this.comboAliases.Text.Trim().Length > 0)))
            {
                return;
            }

            btnWiz1.IsEnabled = false;
            btnWiz2.IsEnabled = false;
            btnWizConfigureGlobalBackupBucket.IsEnabled = false;
            btnWiz4.IsEnabled = false;
            btnWiz5.IsEnabled = false;
            btnWiz7.IsEnabled = false;

            btnLaunchTaskScheduler.IsEnabled = false;
            statusBorder.Visibility = System.Windows.Visibility.Hidden;

            // Hidden rather than Collapsed, so the buttons keep their space and the job list does
            // not shift.
            btnWiz1.Visibility = System.Windows.Visibility.Hidden;
            btnWiz2.Visibility = System.Windows.Visibility.Hidden;
            btnWizConfigureGlobalBackupBucket.Visibility = System.Windows.Visibility.Hidden;
            btnWiz4.Visibility = System.Windows.Visibility.Hidden;
            btnWiz5.Visibility = System.Windows.Visibility.Hidden;
            btnWiz7.Visibility = System.Windows.Visibility.Hidden;
            btnLaunchTaskScheduler.Visibility = System.Windows.Visibility.Hidden;
        }

        public void showbusy2()
        {
            try
            {
                radBusyIndicator.IsBusy = true;
            }
            catch (Exception)
            {
            }

            try
            {
                this.SyncOnTimerBusyKiller();
            }
            catch (Exception)
            {

            }
        }

        public void donuffin()
        {

        }

        public void showbusy()
        {
            try  
            {
                // Because the change is deferred, the constructor can call this before
                // InitializeComponent. By the time the completion runs, radBusyIndicator exists.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, ev) =>
                {
                    donuffin();
                };

                worker.RunWorkerCompleted += (s, ev) =>
                {
                    this.showbusy2();
                };

                worker.RunWorkerAsync();
            }  
            catch (Exception)
            {
            }  
        }

        /// <summary>
        /// Also stops the 12-second fallback so it does not fire after a normal hide.
        /// </summary>
        public void hidebusy2()
        {
            try
            {
                radBusyIndicator.IsBusy = false;
            }
            catch (Exception)
            {
            }

            try
            {
                timerbusykiller.Stop();
            }
            catch (Exception)
            {

            }
        }

        public void hidebusy()
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, ev) =>
                {
                    donuffin();
                };

                worker.RunWorkerCompleted += (s, ev) =>
                {
                    this.hidebusy2();
                };

                worker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }

        internal void NoLineItemSelectedMessage()
        {
            this.ErrorMessage("No line item selected", "This step of the line item wizard requires a selected line item.");

            // The user is sent back to the line-item listing unless already there, so a step that
            // needs a line item is never left open without one.
            if (pageTransitionControl.CurrentPage.ToString() != "DalvaZa.Pages.BucketListing")
            {
                LoadWizardPage(1);
            }
        }

        private void PopulateGUIForAlias(string alias)
        {
            try
            {
                try
                {
                    this.showbusy();
                    List<string> credentials = globalUtil.ReturnAWSCredentialsByAlias(alias);
                    // Index 0 is the access key and index 1 the secret key. A list shorter than
                    // two throws and is caught, leaving the fields untouched.
                    gAccessKey = credentials[0].ToString();
                    gSecretKey = credentials[1].ToString();
                    this.txtAmazonAccessKey.Text = gAccessKey;
                    this.txtAmazonSecretKey.Password = gSecretKey;
                    // Jobs are listed before buckets. Both run on the UI thread, and ListBuckets
                    // makes two S3 requests (the keypair test and the listing), so the window
                    // blocks until both return.
                    this.ListJobs();

                    try
                    {
                        this.ListBuckets();
                    }
                    catch (Exception ex)
                    {
                        this.ErrorMessage("Exception encountered", ex.Message);
                    }
                }
                catch (Exception)
                {

                }

            }
            finally
            {
                // Matches the showbusy at the top whether or not loading succeeded.
                this.hidebusy();
            }
        }

        /// <summary>
        /// Contains no await, so the whole body runs synchronously inside the caller's await.
        /// </summary>
        private async Task PrepAliasAsync()
        {
            // During an unsaved wizard edit the switch is refused. The combo is put back to the
            // alias still held in Application resources.
            if (this.IsWizardActive())
            {
                alias = Application.Current.Resources["Alias"].ToString();
                aliasPassword = Application.Current.Resources["PW"].ToString();

                if (alias != null)
                {
                    if (alias.Length > 0)
                    {
                        SetAliasComboBox();
                    }
                }

                return;
            }

            string rollbackAlias = string.Empty;

            try
            {
                try
                {
                    theAliases = GlobalUtilities.TestForDefaultAlias();

                    if (theAliases.Count < 1)
                    {
                        this.ErrorMessage("There was a slight problem", "No aliases found.\n\nPlease fill in your AWS access and secret keys and then click the \"Create Alias\" button");
                        return;
                    }
                }
                catch (Exception)
                {
                }

                // The loaded alias, taken before the combo's new pick is answered; Cancel goes back
                // to it.
                rollbackAlias = alias;

                // Cleared before the question box so the balloon does not sit over it.
                this.PopBalloon();

                bool isCancelled = true;

                string message = "Would you like to switch your alias to load a new AWS keypair?";
                string caption = "Switch alias?";
                MessageBoxButton buttons = MessageBoxButton.OKCancel;
                MessageBoxImage icon = MessageBoxImage.Question;

                MessageBoxResult result = MessageBox.Show(message, caption, buttons, icon);

                switch (result)
                {
                    case MessageBoxResult.OK:

                        bChangingAlias = true;

                        try
                        {
                            MainWindow.WipeGlobalBucketVariables();
                            txtAmazonSecretKey.Password = string.Empty;
                            txtAmazonAccessKey.Text = string.Empty;
                            this.WipeWizardSource();
                        }
                        catch (Exception)
                        {

                        }

                        isCancelled = false;

                        alias = string.Empty;
                        txtAmazonAccessKey.Text = string.Empty;
                        txtAmazonSecretKey.Password = string.Empty;
                        theJobs = null;
                        theBucketList = null;
                        theBuckets = null;

                        // Cleared in resources as well as in the fields, so a later read of
                        // "Alias" or "PW" cannot bring back the old keypair.
                        Application.Current.Resources["Alias"] = string.Empty;
                        Application.Current.Resources["PW"] = string.Empty;

                        alias = Application.Current.Resources["Alias"].ToString();
                        aliasPassword = Application.Current.Resources["PW"].ToString();

                        LoadWizardPage(1);

                        break;

                    case MessageBoxResult.Cancel:
                        // Cancel with no keys loaded clears the selection, so the combo never
                        // shows an alias whose keys are not loaded.
                        if (txtAmazonAccessKey.Text.Length < 1)
                        {
                            comboAliases.SelectedItem = string.Empty;
                            comboAliases.SelectedIndex = -1;
                        }

                        break;
                }

                if (isCancelled) // cancel gets us here
                {
                    alias = rollbackAlias;

                    if (alias != null)
                    {
                        if (alias.Length > 0)
                        {
                            SetAliasComboBox();
                        }
                    }
                    return;
                }
                else
                {
                    try
                    {
                        Application.Current.Resources["Alias"] = string.Empty;
                        Application.Current.Resources["PW"] = string.Empty;

                        txtAmazonAccessKey.Text = string.Empty;
                        txtAmazonSecretKey.Password = string.Empty;

                        try
                        {
                            NullifyTheBucketList();
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            // Runs with the alias field emptied above, before the new alias is
                            // chosen.
                            ListJobs();
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            this.BindBucketList();
                        }
                        catch (Exception)
                        {

                        }

                        //for toggling aliases
                        Login.PromptToggleAlias("Change active alias", theAliases, comboAliases.Text);

                        alias = Application.Current.Resources["Alias"].ToString();
                        aliasPassword = Application.Current.Resources["PW"].ToString();

                        // On failure the selection is cleared and the method stops, leaving no
                        // alias and no keys loaded.
                        bool isLoggedIn = this.globalUtil.LoginWithAlias(alias, aliasPassword);

                        if (isLoggedIn == false)
                        {
                            //roll back
                            this.comboAliases.SelectedIndex = -1;
                            this.hidebusy();
                            return;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        alias = Application.Current.Resources["Alias"].ToString();
                        aliasPassword = Application.Current.Resources["PW"].ToString();

                        if (alias != null)
                        {
                            if (alias.Length > 0)
                            {
                                SetAliasComboBox();
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                    theBucketList = null;
                    BindBucketList();
                    // Loaded by the combo text set just above.
                    this.PopulateGUIForAlias(comboAliases.Text);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DropDownClosed fires on every close of the list, including when the user picks the same
        /// alias or nothing.
        /// </summary>
        private async void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            this.showbusy();
            await PrepAliasAsync();
            this.hidebusy();
        }

        private void NullifyTheBucketList()
        {
            theBucketList = null;
            this.WipeWizardSource();
        }

        private void SetAliasComboBox()
        {
            try
            {
                comboAliases.SelectedIndex = globalUtil.GetCurrentAliasPosition(this.alias);
            }
            catch (Exception)
            {

            }
        }

        private void SetAccessAndSecretKeyFromAlias()
        {

        }

        /// <summary>
        /// Lists jobs
        /// </summary>
        internal void ListJobs()
        {
            try
            {
                // The current job selection is reset before the job's line items are loaded, so no
                // line item from the previous alias stays active.
                theJobs = globalUtil.returnTheJobs(this.alias);
                this.JobsListSupreme.ItemsSource = theJobs;
                theBuckets = null;
                activeBucket = null;

                LoadTheJobIntoTheBuckets();
                // The wizard buttons are hidden only when either the access key or the alias is
                // blank (see DeactivateWizardButtons).
                this.DeactivateWizardButtons();
            }
            catch (Exception)
            {
            }
        }

        internal static string CreateBucket(string bucketName, string locationConstraint)
        {
            string response = string.Empty;

            AmazonS3Config S3config = new AmazonS3Config();

            // The keypair is tested first, which costs an extra ListBuckets request per creation.
            bool valid = TestForValidAWSKeypair(gAccessKey, gSecretKey);

            if (!valid)
            {
                System.Windows.MessageBox.Show("AWS Credentials Issue\n\nThe AWS Credentials for this alias have been rejected by Amazon's servers.\n\nPlease check your credentials and update them for the active alias.", "There seems to be a slight problem...", MessageBoxButton.OK, MessageBoxImage.Error);
                // Callers tell success from failure by the returned text. This one starts with
                // "Error:", and the others below are plain messages.
                return "Error: AWS Server rejected your credentials. Please check your alias' credentials and ensure they are still valid.";
            }

            _weldatoS3Client = (Amazon.S3.AmazonS3Client)Amazon.AWSClientFactory.CreateAmazonS3Client(gAccessKey, gSecretKey);

            try
            {
                PutBucketRequest putBucketRequest = new PutBucketRequest { BucketName = bucketName, BucketRegionName = locationConstraint };

                _weldatoS3Client.PutBucket(putBucketRequest);

                response = "Success! Your bucket has been created...";
            }
            catch (Exception ex)
            {
                string theExInfo = ex.Message;

                // Matched on the exception text, case-sensitive.
                if (theExInfo.ToString().Contains("Access Denied"))
                {
                    string devMessage = "AWS returned an Access Denied error. This indicates your AWS keypair has insufficient permissions to create a bucket.\n\nPlease ensure your AWS keypair has valid permissions.\n\nIf you are using IAM this may mean your Group policy is not set to allow the creation of buckets on this account.";
                    response = devMessage;
                }
                else
                {
                    response = "Bucket Creation Failed. ErrorMessage: " + theExInfo;
                }
            }

            return response;
        }

        internal List<string> ListBuckets()
        {
            try
            {
                AmazonS3Config S3config = new AmazonS3Config();

                //lets test first so we don't throw ugly error messages to the client
                bool valid = TestForValidAWSKeypair(gAccessKey, gSecretKey);

                if (!valid)
                {
                    System.Windows.MessageBox.Show("AWS Credentials Issue\n\nThe AWS Credentials for this alias have been rejected by Amazon's servers.\n\nPlease check your credentials and update them for the active alias.", "There seems to be a slight problem...", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Null here means rejected credentials. The other failures below return
                    // whatever theBucketList holds by then, which can be a partly filled list.
                    return null;
                }

                _weldatoS3Client = (Amazon.S3.AmazonS3Client)Amazon.AWSClientFactory.CreateAmazonS3Client(gAccessKey, gSecretKey);
                ListBucketsResponse response = _weldatoS3Client.ListBuckets();

                //get it ready
                theBucketList = new List<string>();

                foreach (S3Bucket bucket in response.Buckets)
                {
                    // The central backup bucket is left out so it cannot be chosen as a backup
                    // source.
                    if (!bucket.BucketName.Equals(targetBackupBucket))
                    {
                        theBucketList.Add(bucket.BucketName);
                    }
                }

                try
                {
                    this.BindBucketList();
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {

            }

            return theBucketList;
        }

        private string CreateAlias()
        {
            string glyph = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var random = new Random();

            // Eight symbols from a 36-character set, so 36^8 = 2,821,109,907,456 possible names.
            // new Random() is seeded from the clock, so two calls in quick succession can return
            // the same name.
            var result = new string(Enumerable.Repeat(glyph, 8)
                .Select(s => s[random.Next(s.Length)]).ToArray());

            return result.ToString();
        }

        private static bool TestForValidAWSKeypair(string accesskey, string secretkey)
        {
            // Result and client are static and shared with the other S3 helpers. The last call to
            // finish decides both bValidKeypair and _weldatoS3Client.
            bValidKeypair = false;

            try
            {
                _weldatoS3Client = (Amazon.S3.AmazonS3Client)Amazon.AWSClientFactory.CreateAmazonS3Client(accesskey, secretkey);
                ListBucketsResponse response = _weldatoS3Client.ListBuckets();

                if (response != null)
                {
                    // A keypair counts as valid when ListBuckets succeeds, also on an account
                    // with no buckets yet.
                    if (response.Buckets != null)
                    {
                        bValidKeypair = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return bValidKeypair;
        }

        private void btnWizMyAccount_click(object sender, RoutedEventArgs e)
        {
            CallMyAccountWindow();
        }

        internal void CallMyAccountWindow()
        {
            try
            {
                MyAccount.Prompt("My Account");
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Unknown Exception", ex.Message);
            }
        }

        private void btnAliasCRUD_click(object sender, RoutedEventArgs e)
        {
            if (IsWizardActive())
            {
                return;
            }

            try
            {
                string rollbackAlias = string.Empty;

                try
                {
                    theAliases = GlobalUtilities.TestForDefaultAlias();

                    if (theAliases.Count < 1)
                    {
                        this.ErrorMessage("There was a slight problem", "No aliases found.\n\nPlease fill in your AWS access and secret keys and then click the \"Create Alias\" button");
                        return;
                    }
                }
                catch (Exception)
                {
                }


                try
                {
                    try
                    {
                        rollbackAlias = comboAliases.Text.ToString();
                        Application.Current.Resources["Alias"] = rollbackAlias;
                    }
                    catch (Exception)
                    {

                    }

                    DalvaZa.EditAliases.Prompt("Select a DalvaZa alias", theAliases);

                    string newAlias = Application.Current.Resources["Alias"].ToString();

                    Application.Current.Resources["Alias"] = "";
                    Application.Current.Resources["PW"] = "";

                    txtAmazonAccessKey.Text = string.Empty;
                    txtAmazonSecretKey.Password = string.Empty;

                    theBucketList = null;
                    try
                    {
                        BindBucketList();
                    }
                    catch (Exception)
                    {

                    }

                    try
                    {
                        theAliases = GlobalUtilities.TestForDefaultAlias();
                        comboAliases.ItemsSource = theAliases;

                        if (rollbackAlias != null)
                        {
                            if (rollbackAlias.Length > 0)
                            {
                                this.alias = rollbackAlias;
                                SetAliasComboBox();
                                PopulateGUIForAlias(this.alias);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage("There was a slight problem", ex.Message);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                this.hidebusy();
            }
        }

        internal void SuccessMessage(string caption, string msg)
        {
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Asterisk;
            MessageBox.Show(msg, caption, button, image);
        }

        internal void ShowErrorMessage(string caption, string msg)
        {
            // hidebusy only queues the change. MessageBox.Show runs a nested message loop, so the
            // queued hide takes effect while the box is still open, not after it closes.
            this.hidebusy();
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Error;
            this.hidebusy();
            MessageBox.Show(msg, caption, button, image);
        }

        internal void ErrorMessage(string caption, string msg)
        {
            this.hidebusy();
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Error;
            this.hidebusy();
            MessageBox.Show(msg, caption, button, image);
        }

        private bool TestForValidAWSKeypairCompleted()
        {
            try
            {
                // Runs on the UI thread as the worker's completion, and reads the flag the worker
                // set.
                if (!bValidKeypair)
                {
                    this.hidebusy();
                    this.ShowErrorMessage("Invalid AWS Credentials", "Your credentials were rejected by Amazon's servers.\n\nPlease enter valid credentials.");
                    EnterAWSAccessKeyBalloon();
                    return false;
                }

                HideBalloon();

                showbusy();

                //make sure they don't fill this value in after they create the alias
                Application.Current.Resources["ActiveAccessKey"] = txtAmazonAccessKey.Text;
                PromptDialog.Prompt("Create alias for your AWS Account");


                try
                {
                    this.showbusy();
                }
                catch (Exception)
                {
                }

                // The dialog stores "True" or "False" as text. On cancel nothing is written, and
                // the finally still hides the indicator.
                if ((Convert.ToBoolean(Application.Current.Resources["CancelCreateAlias"].ToString())))
                {
                    return false;
                }

                //wipe global buckets	
                MainWindow.WipeGlobalBucketVariables();

                alias = Application.Current.Resources["Alias"].ToString();
                aliasPassword = Application.Current.Resources["PW"].ToString();

                //create/update
                globalUtil.WriteAliasToXML(gAccessKey, gSecretKey, alias, aliasPassword);

                //get list of jobs
                try
                {
                    this.ListJobs();
                }
                catch (Exception)
                {
                }

                BindBucketList();

                theAliases = GlobalUtilities.TestForDefaultAlias();
                comboAliases.ItemsSource = theAliases;

                this.SetAliasComboBox();

                this.txtAmazonAccessKey.Text = gAccessKey;
                this.txtAmazonSecretKey.Password = gSecretKey;

                this.PopBalloon();
            }
            catch (Exception)
            {
            }
            finally
            {
                this.hidebusy();
            }

            this.hidebusy();
            // Skipped on every earlier return, so the job prompt appears only after an alias has
            // actually been saved.
            this.EnterNewJobBalloon();
            return true;
        }

        private void TestForValidAWSKeypair()
        {
            string accessKey = txtAmazonAccessKey.Text.Trim();
            string secretKey = txtAmazonSecretKey.Password.Trim();
            bool noaccesskey = false;
            bool nosecret = false;

            if (accessKey.Length == 0)
            {
                noaccesskey = true;
            }

            if (secretKey.Length == 0)
            {
                nosecret = true;
            }

            if ((noaccesskey) || (nosecret))
            {
                string msg = "";

                if (noaccesskey)
                {
                    msg += "\nAmazon access key required";
                    this.EnterAWSAccessKeyBalloon();
                }
                if (nosecret)
                {
                    msg += "\nAmazon secret key required";
                    this.EnterAWSSecretKeyBalloon();
                }

                // When both keys are missing, the access-key balloon is requested again last.
                // Because the 200 ms timer shows only the last request, that one wins over the
                // secret-key balloon.
                if (nosecret)
                {
                    if (noaccesskey)
                    {
                        this.EnterAWSAccessKeyBalloon();
                    }
                }
                this.hidebusy();
                MessageBox.Show("Missing information detected...\n" + msg, "There seems to be a slight problem...", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            gAccessKey = accessKey;
            gSecretKey = secretKey;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                TestForValidAWSKeypair(gAccessKey, gSecretKey);
            };

            worker.RunWorkerCompleted += (s, ev) =>
            {
                TestForValidAWSKeypairCompleted();
            };

            worker.RunWorkerAsync();
        }

        private void btnCreateAlias_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.hidebusy();
                if (IsWizardActive())
                {
                    return;
                }

                this.showbusy();

                // Keys are trimmed, so a key made of spaces counts as missing.
                string accessKey = txtAmazonAccessKey.Text.Trim();
                string secretKey = txtAmazonSecretKey.Password.Trim();
                bool noaccesskey = false;
                bool nosecret = false;

                if (accessKey.Length == 0)
                {
                    noaccesskey = true;
                }

                if (secretKey.Length == 0)
                {
                    nosecret = true;
                }

                if ((nosecret) || (noaccesskey))
                {
                    string msg = "";

                    if (noaccesskey)
                    {
                        msg += "\nAmazon access key required";
                        this.EnterAWSAccessKeyBalloon();
                    }
                    if (nosecret)
                    {
                        msg += "\nAmazon secret key required";
                        this.EnterAWSSecretKeyBalloon();
                    }

                    if (nosecret)
                    {
                        if (noaccesskey)
                        {
                            this.EnterAWSAccessKeyBalloon();
                        }
                    }

                    this.hidebusy();
                    MessageBox.Show("Missing information detected...\n" + msg, "There seems to be a slight problem...", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                gAccessKey = accessKey;
                gSecretKey = secretKey;

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, ev) =>
                {
                    TestForValidAWSKeypair(gAccessKey, gSecretKey);
                };

                worker.RunWorkerCompleted += (s, ev) =>
                {
                    this.TestForValidAWSKeypairCompleted();
                };

                worker.RunWorkerAsync();
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs as soon as the worker has started, not when the check ends.
                // TestForValidAWSKeypairCompleted manages the indicator from then on.
                this.hidebusy();
            }
        }



        internal static void WipeGlobalBucketVariables()
        {
            targetBackupBucket = null;
            locationConstraintBackupBucket = null;
            regionNameBackupBucket = null;
        }

        public string GetCurrentAliasForJobs()
        {
            string alias = string.Empty;

            return alias;
        }

        private static void LaunchTaskScheduler()
        {
            // Opened through cmd so the .msc file goes through its shell association.
            System.Diagnostics.Process.Start("cmd", "/C taskschd.msc");
        }

        private void btnLaunchTaskScheduler_Click(object sender, RoutedEventArgs e)
        {
            if (IsWizardActive())
            {
                return;
            }

            MainWindow.LaunchTaskScheduler();
        }

        internal static void ShowProgressEmptyStaticMethodTrick()
        {
            // Blocks the calling thread for a second. Callers run it only inside a worker's
            // DoWork, which delays the completion while the busy indicator shows.
            System.Threading.Thread.Sleep(1000);
        }

        private void btnWiz1_Click(object sender, RoutedEventArgs e)
        {
            if (IsWizardActive())
            {
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                ShowProgressEmptyStaticMethodTrick();
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                btnWiz1_Click_Completed();
            };

            worker.RunWorkerAsync();
        }

        private void btnWiz1_Click_Completed()
        {
            this.LoadWizardPage(1);
            this.HideBalloon();
        }

        private void btnWiz2_Click(object sender, RoutedEventArgs e)
        {
            showbusy();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                ShowProgressEmptyStaticMethodTrick();
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                btnWiz2_Click_Completed();
            };

            worker.RunWorkerAsync();
        }

        private void btnWiz2_Click_Completed()
        {
            // Line item details need a selected line item. Without one the user is returned to the
            // listing.
            if (activeBucket == null)
            {
                NoLineItemSelectedMessage();
                return;
            }

            this.LoadWizardPage(2);
        }

        private void btnWizHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.s3backup-vendor.example/help.html");
        }

        private void btnWizConfigureGlobalBackupBucket_Click(object sender, RoutedEventArgs e)
        {
            showbusy();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                LoadGlobalBucketConfigPageSurrogate();
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                LoadGlobalBucketConfigPageSurrogateCompleted();
            };

            worker.RunWorkerAsync();
        }

        private static void LoadGlobalBucketConfigPageSurrogate()
        {
        }

        private void LoadGlobalBucketConfigPageSurrogateCompleted()
        {
            try
            {
                // Same precondition as LoadWizardPage uses for Quick Start. Here it is reported as
                // an error instead.
                if (((this.txtAmazonAccessKey.Text == null) || (this.txtAmazonAccessKey.Text.Trim().Length < 1)) || ((this.comboAliases.Text == null) || (this.comboAliases.Text.Trim().Length < 1)))
                {
                    this.ErrorMessage("Active Alias Required", "No alias is active. Please create or select an alias to view your assigned backup location.");
                    return;
                }

                this.LoadWizardPage(3);
            }
            catch (Exception)
            {

            }
        }

        internal void LoadWizardPage(int pagex)
        {
            try
            {
                if (pagex == 1)
                {
                    // The scroll viewer is off for the listing page and on for every other page.
                    this.pageTransitionControl.ActivateScrollViewer(false);
                }
                else
                {
                    this.pageTransitionControl.ActivateScrollViewer(true);
                }
            }
            catch (Exception)
            {

            }

            try
            {
                try
                {
                    // Any of these gaps sends the user to Quick Start, whatever page was asked
                    // for: a blank access key, a blank alias, or no job text. The backup-bucket
                    // check below is reached only when all three are filled. So the requested page
                    // number is ignored until an alias with keys is loaded.
                    if (((this.txtAmazonAccessKey.Text == null) || (this.txtAmazonAccessKey.Text.Trim().Length < 1)) || ((this.comboAliases.Text == null) || (this.comboAliases.Text.Trim().Length < 1)) || ((this.JobsListSupreme.Items == null) || (this.JobsListSupreme.Text == null)))
                    {
                        Pages.QuickStart quickStart = new Pages.QuickStart();
                        lblCurrentWizardPage.Content = "Quick Start Instructions";
                        this.pageTransitionControl.ShowPage(quickStart);
                        return;
                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    // A blank target backup bucket always wins over the requested page. The user
                    // lands on the destination page with its button coloured red until a bucket is
                    // set. WipeGlobalBucketVariables is what blanks it when aliases change.
                    if (targetBackupBucket == null || targetBackupBucket.Length < 1)
                    {
                        this.btnWizConfigureGlobalBackupBucket.Background = Brushes.Red;
                        Pages.ConfigureDestination bruiser = new Pages.ConfigureDestination();
                        lblCurrentWizardPage.Content = "Configure a global bucket to store all your backups. All backups will be placed in this bucket as sub-folders.";
                        this.pageTransitionControl.ShowPage(bruiser);
                        return;
                    }
                }
                catch (Exception)
                {

                }

                string wizardpagetxt = "Current Wizard Page: ";

                try
                {
                    // Every button goes back to purple before the requested one turns green. A
                    // page number with no case below is left with all buttons purple.
                    resetWizardButtons();

                    int activePage = pagex;

                    switch (activePage)
                    {
                        case 1: 
                            // The guard runs after resetWizardButtons. A refused switch to page 1
                            // therefore leaves no button highlighted, and the current page stays
                            // on screen.
                            if (this.IsWizardActive())
                            {
                                return;
                            }

                            this.btnWiz1.Background = Brushes.Green;
                            Pages.BucketListing page = new Pages.BucketListing();
                            this.pageTransitionControl.ShowPage(page);
                            lblCurrentWizardPage.Content = wizardpagetxt + "Line Items In Job: Line Item listing";
                            break;                    

                        case 2:
                            this.btnWiz2.Background = Brushes.Green;
                            Pages.ConfigureSource configureSource = new Pages.ConfigureSource();
                            lblCurrentWizardPage.Content = wizardpagetxt + "Configure Line Item Details (bucket source, backup type, etc.) (Step 1)";
                            this.pageTransitionControl.ShowPage(configureSource);
                            break;

                        case 3:
                            this.btnWizConfigureGlobalBackupBucket.Background = Brushes.Green;
                            Pages.ConfigureDestination configureDestination = new Pages.ConfigureDestination();
                            lblCurrentWizardPage.Content = "Configure a global bucket to store all your backups. All backups will be placed in this bucket as sub-folders.";
                            this.pageTransitionControl.ShowPage(configureDestination);
                            break;

                        case 4:
                            this.btnWiz4.Background = Brushes.Green;
                            Pages.ReviewBucketConfiguration reviewBucketConfiguration = new Pages.ReviewBucketConfiguration();
                            lblCurrentWizardPage.Content = wizardpagetxt + "Review Line Item Configuration (Step 3)";
                            this.pageTransitionControl.ShowPage(reviewBucketConfiguration);
                            break;

                        case 5:
                            this.btnWiz5.Background = Brushes.Green;
                            Pages.ConfigureIncludeExclude configureIncludeExclude = new Pages.ConfigureIncludeExclude();
                            lblCurrentWizardPage.Content = wizardpagetxt + "Configure Include/Exclude Folders (Step 2)";
                            this.pageTransitionControl.ShowPage(configureIncludeExclude);
                            break;

                        case 7:
                            this.btnWiz7.Background = Brushes.Green;
                            Pages.ConfigureScheduledBackup configureScheduledBackup = new Pages.ConfigureScheduledBackup();
                            lblCurrentWizardPage.Content = wizardpagetxt + "Configure Scheduled Backup (Step 4)";
                            this.pageTransitionControl.ShowPage(configureScheduledBackup);
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs on every exit from the method, including the early returns to Quick Start
                // or the destination page, so a preceding showbusy is always matched here.
                this.hidebusy();
            }
        }

        private void btnWiz4_Click(object sender, RoutedEventArgs e)
        {
            showbusy();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                ShowProgressEmptyStaticMethodTrick();
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                btnWiz4_Click_Completed();
            };

            worker.RunWorkerAsync();
        }

        private void btnWiz4_Click_Completed()
        {
            if (activeBucket == null)
            {
                NoLineItemSelectedMessage();
                return;
            }

            this.LoadWizardPage(4);
        }

        private void btnWiz5_Click(object sender, RoutedEventArgs e)
        {
            showbusy();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                ShowProgressEmptyStaticMethodTrick();
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                btnWiz5_Click_Completed();
            };

            worker.RunWorkerAsync();
        }

        private void btnWiz5_Click_Completed()
        {
            if (activeBucket == null)
            {
                NoLineItemSelectedMessage();
                return;
            }

            this.LoadWizardPage(5);
        }


        private void btnWiz6_Click(object sender, RoutedEventArgs e)
        {
            showbusy();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                ShowProgressEmptyStaticMethodTrick();
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                btnWiz6_Click_Completed();
            };

            worker.RunWorkerAsync();
        }

        private void btnWiz6_Click_Completed()
        {
            if (activeBucket == null)
            {
                NoLineItemSelectedMessage();
                return;
            }

            this.LoadWizardPage(6);
        }


        private void btnWiz7_Click(object sender, RoutedEventArgs e)
        {
            if (IsWizardActive())
            {
                return;
            }

            this.hidebusy();
            
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                ShowProgressEmptyStaticMethodTrick();
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                btnWiz7_Click_Completed();
            };

            worker.RunWorkerAsync();
        }

        private void btnWiz7_Click_Completed()
        {
            this.hidebusy();

            this.LoadWizardPage(7);
            this.hidebusy();
        }

        internal void btnCreateJob_Click(object sender, RoutedEventArgs e)
        {
            if (IsWizardActive())
            {
                return;
            }

            try
            {
                theAliases = GlobalUtilities.TestForDefaultAlias();

                if (theAliases.Count < 1)
                {
                    this.ErrorMessage("There was a slight problem", "No aliases found.\n\nPlease fill in your AWS access and secret keys and then click the \"Create Alias\" button");
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (txtAmazonAccessKey.Text.Trim().Length < 1)
                {
                    string msg = string.Empty;
                    msg = "No alias selected.\n\nPlease select an alias for this job from the aliases dropdown.\n\nNote: Your backup jobs are mapped to the active alias. Each alias maps to an AWS keypair (Access & Secret Key)\n\nImportant: Should you need to change your AWS keypair simply edit the appropriate alias and all your backup jobs will be automatically updated.";
                    this.ErrorMessage("There was a slight problem", msg);
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // Reset before the dialog, so values left over from a previous run are not taken
                // as this run's answer.
                Application.Current.Resources["CancelCreateNewJob"] = false;
            }
            catch (Exception)
            {
            }

            try
            {
                Application.Current.Resources["NewJobName"] = string.Empty;
            }
            catch (Exception)
            {
            }

            try
            {
                this.PopBalloon();
                CreateJob.Prompt("Create a new job", theJobs);
            }
            catch (Exception)
            {

            }

            try
            {
                // The dialog reports cancel through this resource. An unreadable value throws, is
                // caught, and the job is created anyway.
                if (Convert.ToBoolean(Application.Current.Resources["CancelCreateNewJob"].ToString()))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                string newJobName = Application.Current.Resources["NewJobName"].ToString();

                // The job is stored under the alias field, not the combo text.
                globalUtil.WriteJobToXML(alias, newJobName);
                this.ListJobs();

                try
                {
                    // Selecting the new job raises SelectionChanged, which loads it into the
                    // wizard.
                    JobsListSupreme.SelectedItem = newJobName;
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {

            }

            try
            {
                Application.Current.Resources["CancelCreateNewJob"] = false;
                Application.Current.Resources["NewJobName"] = string.Empty;
            }
            catch (Exception)
            {
            }
        }

        internal void RebindBucketListingGrid()
        {
            try
            {
                // Order: state is wiped, buttons are shown, then the job's line items are loaded
                // and bound.
                this.WipeWizardSource();
                this.ActivateWizardButtons();
                LoadTheJobIntoTheBuckets();
            }
            catch (Exception)
            {

            }
        }

        internal void JobsListSupreme_SelectionChangedCompleted()
        {
            try
            {
                using (WaitCursor wait = new WaitCursor())
                {
                    // Order matters. The page is switched to the listing before
                    // LoadTheJobIntoTheBuckets, which ends in UpdateWizard, so UpdateWizard can
                    // find BucketListing current and bind the job's line items to its grid.
                    WipeWizardSource();
                    LoadWizardPage(1);
                    this.ActivateWizardButtons();
                    LoadTheJobIntoTheBuckets();
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                this.hidebusy();
            }
        }

        internal void SetWizardReadOnly()
        {
            MainWindow.wizardMode = MainWindow.wizardModeEnum.READONLY;
            EnableControlsForWizardMode();
        }

        internal void SetWizardAdd()
        {
            MainWindow.wizardMode = MainWindow.wizardModeEnum.ADD;
            // ADD and EDIT lock alias, job and schedule controls, and leave the line-item steps
            // usable so the user can finish or cancel.
            DisableControlsForWizardMode();
        }

        internal void SetWizardEdit()
        {
            MainWindow.wizardMode = MainWindow.wizardModeEnum.EDIT;
            DisableControlsForWizardMode();
        }

        private void DisableControlsForWizardMode()
        {
            btnCreateJob.IsEnabled = false;
            txtAmazonAccessKey.IsEnabled = false;
            txtAmazonSecretKey.IsEnabled = false;
            JobsListSupreme.IsEnabled = false;
            btnCreateAlias.IsEnabled = false;
            btnEditJobs.IsEnabled = false;
            btnAliasCRUD.IsEnabled = false;
            btnLaunchTaskScheduler.IsEnabled = false;
            comboAliases.IsEnabled = false;
            btnWiz7.IsEnabled = false;
            btnWizConfigureGlobalBackupBucket.IsEnabled = false;
        }

        private void EnableControlsForWizardMode()
        {
            btnCreateJob.IsEnabled = true;
            txtAmazonAccessKey.IsEnabled = true;
            txtAmazonSecretKey.IsEnabled = true;
            JobsListSupreme.IsEnabled = true;
            btnCreateAlias.IsEnabled = true;
            btnEditJobs.IsEnabled = true;
            btnAliasCRUD.IsEnabled = true;
            comboAliases.IsEnabled = true;
            btnLaunchTaskScheduler.IsEnabled = true;
            btnWizConfigureGlobalBackupBucket.IsEnabled = true;
            btnWiz7.IsEnabled = true;
        }
        
        private void JobsListSupreme_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                using (WaitCursor wait = new WaitCursor())
                {
                    try
                    {
                        this.showbusy();
                        this.lblSelectedBackupJob.Visibility = System.Windows.Visibility.Visible;
                        this.PopBalloon();

                        // The finally block below runs after this early return as well, so the
                        // delayed reload is started in every case.
                        if (this.IsWizardActive())
                        {
                            // restore previous state
                            JobsListSupreme.SelectedItem = stateManagerGrid.ActiveJob;
                            // Putting the previous job back raises SelectionChanged again.
                            return;
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += (s, ev) =>
                        {
                            ShowProgressEmptyStaticMethodTrick();
                        };
                        worker.RunWorkerCompleted += (s, ev) =>
                        {
                            JobsListSupreme_SelectionChangedCompleted();
                        };
                        worker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }
        
        internal void WipeWizardSourceForQuickStart()
        {
            try
            {
                activeBucket = null;
                //wipe the state
                stateManagerGrid = new APP_CODE.ActiveJobSelectedBucketStateManager();
                theBuckets = null;
            }
            catch (Exception)
            {
                
            }
        }

        internal void WipeWizardSource()
        {
            try
            {
                activeBucket = null;
                //wipe the state
                stateManagerGrid = new APP_CODE.ActiveJobSelectedBucketStateManager();
                theBuckets = null;

                // Any page other than the listing is left, since it would show a line item that no
                // longer exists.
                if (this.pageTransitionControl.CurrentPage.ToString() != "DalvaZa.Pages.BucketListing")
                {
                    LoadWizardPage(1);
                }
            }
            catch (Exception)
            {
            }
        }

        internal static void StaticErrorMessage(string caption, string msg)
        {
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Error;
            MessageBox.Show(msg, caption, button, image);
        }

        /// <summary>
        /// Returns an empty string for a blank name and after any reported error. It returns null
        /// for rejected credentials, the bucket's location on success, and "AWS Error: " plus the
        /// message when the bucket does not exist. Callers look for "Error" in the text.
        /// </summary>
        internal static string GetBucketRegionTextBoxValidationOneOff(string bucketName)
        {
            if ((bucketName == null) || (bucketName.Length < 1))
            {
                return string.Empty;
            }

            string response = string.Empty;

            try
            {
                AmazonS3Config S3config = new AmazonS3Config();

                //lets test first so we don't throw ugly error messages to the client
                bool valid = TestForValidAWSKeypair(gAccessKey, gSecretKey);

                if (!valid)
                {
                    System.Windows.MessageBox.Show("AWS Credentials Issue\n\nThe AWS Credentials for this alias have been rejected by Amazon's servers.\n\nPlease check your credentials and update them for the active alias.", "There seems to be a slight problem...", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }

                _weldatoS3Client = (Amazon.S3.AmazonS3Client)Amazon.AWSClientFactory.CreateAmazonS3Client(gAccessKey, gSecretKey);

                GetBucketLocationRequest locationRequest = new GetBucketLocationRequest()
                    {
                        BucketName = bucketName
                    };

                GetBucketLocationResponse locationResponse = _weldatoS3Client.GetBucketLocation(locationRequest);

                response = locationResponse.Location;
            }
            catch (Exception ex)
            {
                string actualException = ex.Message;
                
                // Access denied on a bucket the keypair cannot read is reported to the user as the
                // name being taken.
                if (actualException.ToLower().IndexOf("access denied") > -1)
                {
                    StaticErrorMessage("Bucket name is unacceptable", "AWS reported this bucket name is already taken.\n\nPlease rename it.");
                    return string.Empty;
                }

                string regionMessage = "Exception #28: " + actualException;

                // A missing bucket is the one error returned without a dialog, as text such as
                // "AWS Error: The specified bucket does not exist".
                if (!actualException.Contains("specified bucket does not exist"))
                {
                    StaticErrorMessage("Amazon Region Exception", regionMessage);
                    return string.Empty;
                }

                response = "AWS Error: " + actualException;
            }

            return response;
        }

        /// <summary>
        /// Return a region by bucketName. We assume that the global access/secret key is available.
        /// </summary>
        internal static string GetBucketRegion(string bucketName)
        {
            // Unlike the variant above, every exception shows a dialog and also returns "AWS
            // Error: " plus the message.
            if ((bucketName == null) || (bucketName.Length < 1))
            {
                return string.Empty;
            }

            string response = string.Empty;

            try
            {
                AmazonS3Config S3config = new AmazonS3Config();

                //lets test first so we don't throw ugly error messages to the client
                bool valid = TestForValidAWSKeypair(gAccessKey, gSecretKey);

                if (!valid)
                {
                    System.Windows.MessageBox.Show("AWS Credentials Issue\n\nThe AWS Credentials for this alias have been rejected by Amazon's servers.\n\nPlease check your credentials and update them for the active alias.", "There seems to be a slight problem...", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }

                _weldatoS3Client = (Amazon.S3.AmazonS3Client)Amazon.AWSClientFactory.CreateAmazonS3Client(gAccessKey, gSecretKey);

                GetBucketLocationRequest locationRequest = new GetBucketLocationRequest()
                {
                    BucketName = bucketName
                };

                GetBucketLocationResponse locationResponse = _weldatoS3Client.GetBucketLocation(locationRequest);

                response = locationResponse.Location;
            }
            catch (Exception ex)
            {
                string actualException = ex.Message;
                string oldMessage = "Exception #29: " + actualException + "\n\nIt seems that bucket, \"" + MainWindow.targetBackupBucket + "\" does not exist.\n\nYou must specify a valid bucket for your backups.";

                string regionMessage = "Exception #28: " + actualException;

                if (actualException.Contains("specified bucket does not exist"))
                {
                    StaticErrorMessage("Amazon Region Exception", oldMessage);
                }
                else
                {
                    StaticErrorMessage("Amazon Region Exception", regionMessage);
                }

                response = "AWS Error: " + actualException;
            }

            return response;
        }

        private string GetBucketRegionX(string bucketName)
        {
            AmazonS3Config S3config = new AmazonS3Config();
            //lets test first so we don't throw ugly error messages to the client
            string response = string.Empty;
            bool valid = TestForValidAWSKeypair(gAccessKey, gSecretKey);

            if (!valid)
            {
                System.Windows.MessageBox.Show("AWS Credentials Issue\n\nThe AWS Credentials for this alias have been rejected by Amazon's servers.\n\nPlease check your credentials and update them for the active alias.", "There seems to be a slight problem...", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

           _weldatoS3Client = (Amazon.S3.AmazonS3Client)Amazon.AWSClientFactory.CreateAmazonS3Client(gAccessKey, gSecretKey);
           ListBucketsResponse bucketsResponse = _weldatoS3Client.ListBuckets();

            //get it ready
            theBucketList = new List<string>();

            return response;
        }

        private void btnEditJobs_Click(object sender, RoutedEventArgs e)
        {
            if (IsWizardActive())
            {
                return;
            }

            try
            {
                try
                {
                    theAliases = GlobalUtilities.TestForDefaultAlias();

                    if (theAliases.Count < 1)
                    {
                        this.ErrorMessage("There was a slight problem", "No aliases found.\n\nPlease fill in your AWS access and secret keys and then click the \"Create Alias\" button");
                        hidebusy();
                        return;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    string resourceAlias = Application.Current.Resources["Alias"].ToString();
                    if (resourceAlias == null || resourceAlias.Length < 1)
                    {
                        Application.Current.Resources["Alias"] = comboAliases.Text;
                    }                
                }
                catch (Exception)
                {
                }

                try
                {
                    if (txtAmazonAccessKey.Text.Trim().Length < 1)
                    {
                        string msg = string.Empty;
                        msg = "No alias selected.\n\nPlease select an alias for this job from the aliases dropdown.\n\nNote: Your backup jobs are mapped to the active alias. Each alias maps to an AWS keypair (Access & Secret Key)\n\nImportant: Should you need to change your AWS keypair simply edit the appropriate alias and all your backup jobs will be automatically updated.";
                        this.ErrorMessage("There was a slight problem", msg);
                        hidebusy();
                        return;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (JobsListSupreme.SelectedIndex < 0)
                    {
                        string msg = string.Empty;
                        msg = "No job selected.\n\nPlease select a job from the \"Backup Jobs\" list.";
                        this.ErrorMessage("There was a slight problem", msg);
                        hidebusy();
                        return;
                    }
                }
                catch (Exception)
                {
                }

                string jobName = this.JobsListSupreme.Text;

                try
                {
                    EditJobs.Prompt("Edit job", jobName);

                    this.hidebusy();
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {

            }
            finally
            {
                this.hidebusy();
            }
        }

        private void CheckGlobalBackupBucketRegionCompleted()
        {
        }

        /// <summary>
        /// Deletes the line item that is active in the wizard.
        /// </summary>
        internal void WizardDelete()
        {
            // Callers read WizardSaveResult and WizardSaveFailMessage after this returns.
            WizardSaveResult = false;
            WizardSaveFailMessage = string.Empty;
            DeleteWorkForWizard();
        }

        /// <summary>
        /// This method is for deleting work performed in the wizard.
        /// </summary>
        internal static void DeleteWorkForWizard()
        {
            // Starts as success. Each failure below sets the result to false and stores a message.
            WizardSaveResult = true;
            WizardSaveFailMessage = string.Empty;

            try
            {
                // The backup bucket is checked first, so nothing is deleted when it cannot be
                // reached.
                string theRegion = GetBucketRegionTextBoxValidationOneOff(targetBackupBucket);

                // Null means the keypair was rejected, which the lookup has already reported.
                if (theRegion == null)
                {
                    WizardSaveResult = false;
                    WizardSaveFailMessage = "The AWS Credentials for this alias have been rejected by Amazon's servers.";
                    return;
                }

                string regionText = theRegion.ToString();

                if (regionText.Contains("AWS Error: The specified bucket does not exist"))
                {                   
                    WizardSaveResult = false;
                    WizardSaveFailMessage = "AWS Error: The bucket you have specified for backups does not exist";
                    return;
                }

                if (regionText.Contains("Error") || regionText.Contains("error"))
                {
                    WizardSaveResult = false;
                    WizardSaveFailMessage = "AWS Error: The bucket you have specified for backups does not exist";
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {

                // A line item that was never saved has nothing stored, so only a stamped one is
                // removed.
                if ((activeBucket.Saved != null) && (activeBucket.Saved.Length > 0))
                {
                    GlobalUtilities.DeleteLineItem();
                }

                if ((WizardSaveFailMessage != null) && (WizardSaveFailMessage.Trim().Length > 0))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                WizardSaveFailMessage = "Unexpected error #2440: Message: " + ex.Message;
                WizardSaveResult = false;
            }
        }

        /// <summary>
        /// Saves the line item configured in the wizard.
        /// </summary>
        internal void WizardSave()
        {
            WizardSaveResult = false;
            WizardSaveFailMessage = string.Empty;
            SaveWorkForWizard();
        }

        /// <summary>
        /// This method is for saving work performed in the wizard.
        /// </summary>
        internal static void SaveWorkForWizard()
        {
            // Starts as success. A missing backup bucket or an exception turns it into a failure
            // with a message.
            WizardSaveResult = true;
            WizardSaveFailMessage = string.Empty;

            try
            {
                // The backup bucket is checked first, so a missing bucket stops the save before
                // any stored line item changes.
                string theRegion = GetBucketRegionTextBoxValidationOneOff(targetBackupBucket);

                // Null means the keypair was rejected, which the lookup has already reported.
                if (theRegion == null)
                {
                    WizardSaveResult = false;
                    WizardSaveFailMessage = "The AWS Credentials for this alias have been rejected by Amazon's servers.";
                    return;
                }

                string regionText = theRegion.ToString();

                if (regionText.Contains("AWS Error: The specified bucket does not exist"))
                {
                    WizardSaveResult = false;
                    WizardSaveFailMessage = "AWS Error: The bucket you have specified for backups does not exist";
                    return;
                }

                if (regionText.Contains("Error") || regionText.Contains("error"))
                {
                    WizardSaveResult = false;
                    WizardSaveFailMessage = "AWS Error: The bucket you have specified for backups does not exist";
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // A line item that was saved before is removed first, then written again below, so
                // saving replaces rather than duplicates.
                if ((activeBucket.Saved != null) && (activeBucket.Saved.Length > 0))
                {
                    GlobalUtilities.DeleteLineItem();
                }

                // If WizardSaveFailMessage is non-empty at this point, nothing is written.
                if ((WizardSaveFailMessage != null) && (WizardSaveFailMessage.Trim().Length > 0))
                {
                    return;
                }

                // Fourteen digits, year first down to seconds, so the stamps sort in time order as
                // plain text.
                activeBucket.Saved = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                GlobalUtilities.UpdateJobsWithLineItem();
            }
            catch (Exception ex)
            {
                // A null activeBucket ends up here as well, as an unexpected-error message.
                WizardSaveFailMessage = "Unexpected error #240: Message: " + ex.Message;
                WizardSaveResult = false;
            }
        }
        
        internal void PopBalloon()
        {
            // Unlike HideBalloon, this also forgets the target and text, so neither a pending tick
            // nor a later move or resize re-shows this balloon.
            balloonTarget = null;
            arrowTarget = null;
            balloonCaption = "";
            balloonDetails = "";
            Balloon.Hide();
            balloonVisFlag = false;
        }

        internal void HideBalloon()
        {
            // Target and text are kept on purpose, so the next SyncOnTimerBalloon (after a window
            // move or resize) can redraw the same balloon at the new position.
            Balloon.Hide();
            balloonVisFlag = false;
            
        }

        private void HideAllArrows()
        {
            Balloon.RightBottomArrow.Visibility = System.Windows.Visibility.Hidden;
            Balloon.RightTopArrow.Visibility = System.Windows.Visibility.Hidden;

            Balloon.LeftBottomArrow.Visibility = System.Windows.Visibility.Hidden;
            Balloon.LeftTopArrow.Visibility = System.Windows.Visibility.Hidden;

            Balloon.BottomLeftArrow.Visibility = System.Windows.Visibility.Hidden;
            Balloon.BottomRightArrow.Visibility = System.Windows.Visibility.Hidden;

            Balloon.TopLeftArrow.Visibility = System.Windows.Visibility.Hidden;
            Balloon.TopRightArrow.Visibility = System.Windows.Visibility.Hidden;
        }

        internal WarningBalloon Balloon;

        internal static Path arrowTarget;
        internal static Control balloonTarget;

        internal static string balloonCaption;
        internal static string balloonDetails;

        internal void ShowBalloon(Path myArrow, Control myControl, string caption, string details)
        {
            try
            {
                if (GlobalUtilities.IsBalloonToggleChecked)
                {
                    return;
                }
            }
            catch (Exception)
            {

            }

            string startsWith = myControl.GetType().ToString();

            bool isRadListBox = false;

            string placement = string.Empty;

            // List-type Telerik controls get the alternate arrow and offsets below. The bucket
            // list on ConfigureSource is exempt and is placed by its own block further down.
            if (startsWith.IndexOf("Telerik.Windows.Controls.RadListBox") > -1)
            {
                isRadListBox = true;
            }

            try
            {
                if (myControl.Name == "BucketListSupremeWizard")
                {
                    isRadListBox = false;
                }
            }
            catch (Exception)
            {

            }

            try
            {
                location = GetControlPosition(myControl);
                Balloon.Left = location.X;
                Balloon.Top = location.Y;

                double heightOfWindow = MainWindow.newWindowHeight;
                double widthOfWindow = MainWindow.newWindowWidth;

                HideAllArrows();

                // Room to the right and below is measured against the window size saved by
                // OnWindowSizeChanged. Example: height 700, control top 500, control height 30
                // leaves 170. With a balloon taller than 170 the "ABOVE" branch is chosen. The two
                // choices are joined into one key such as "BELOW|LEFT|", and exactly one of the
                // four blocks below matches it.
                double widthBelowControl = widthOfWindow - (location.X + myControl.ActualWidth);
                double heightBelowControl  = heightOfWindow - (location.Y + myControl.ActualHeight);

                Balloon.lblWarningHeader.Content = caption;
                Balloon.txbMessage.Text = details;

                //Where can we show the balloon without making a mess?
                if (heightBelowControl > Balloon.Height) //SHOW BELOW
                {
                    Console.WriteLine("Show below");
                    placement += "BELOW|";
                }
                else //SHOW ABOVE
                {
                    Console.WriteLine("Show above");
                    placement += "ABOVE|";
                }

                if (widthBelowControl > Balloon.Width) //SHOW RIGHT
                {
                    Console.WriteLine("Show to right");
                    placement += "RIGHT|";
                }
                else //SHOW LEFT
                {
                    Console.WriteLine("Show to left");
                    placement += "LEFT|";
                }

                //BELOW LEFT
                if (placement.Equals("BELOW|LEFT|"))
                {
                    Console.WriteLine("BELOW|LEFT|");

                    if (!isRadListBox)
                    {
                        myArrow = Balloon.TopRightArrow;

                        Balloon.Left = location.X - (Balloon.Width - 90);
                        Balloon.Top = location.Y + myControl.Height;
                    }
                    else
                    {
                        myArrow = Balloon.RightTopArrow;

                        Balloon.Left = location.X - (Balloon.Width);
                        Balloon.Top = location.Y - 35;
                    }
                }

                //BELOW RIGHT
                if (placement.Equals("BELOW|RIGHT|"))
                {
                    Console.WriteLine("BELOW|RIGHT|");

                    if (!isRadListBox)
                    {
                        myArrow = Balloon.TopLeftArrow;

                        Balloon.Left = location.X - 50;
                        Balloon.Top = location.Y + myControl.Height;
                    }
                    else
                    {
                        if (myControl.Name == "comboBackupType")
                        {
                            myArrow = Balloon.LeftTopArrow;

                            Balloon.Left = location.X + myControl.Width;
                            Balloon.Top = location.Y - 30;
                        }
                        else
                        {
                            myArrow = Balloon.LeftTopArrow;

                            Balloon.Left = location.X - 50;
                            Balloon.Top = location.Y + myControl.Height;
                        }                        
                    }
                }

                //ABOVE LEFT
                if (placement.Equals("ABOVE|LEFT|"))
                {
                    Console.WriteLine("ABOVE|LEFT|");

                    if (!isRadListBox)
                    {
                        myArrow = Balloon.BottomRightArrow;

                        Balloon.Left = location.X - (Balloon.Width - 90);
                        Balloon.Top = location.Y - 188;
                    }
                    else
                    {
                        myArrow = Balloon.RightTopArrow;

                        Balloon.Left = location.X - (Balloon.Width - 90);
                        Balloon.Top = location.Y - 188;
                    }
                }

                //ABOVE RIGHT
                if (placement.Equals("ABOVE|RIGHT|"))
                {
                    Console.WriteLine("ABOVE|RIGHT|");

                    if (!isRadListBox)
                    {
                        myArrow = Balloon.BottomLeftArrow;

                        Balloon.Left = location.X - 50;
                        Balloon.Top = location.Y - 188;
                    }
                    else
                    {
                        myArrow = Balloon.LeftTopArrow;

                        Balloon.Left = location.X - 50;
                        Balloon.Top = location.Y - 188;
                    }
                }

                // Runs after the four placement blocks, so for this list it overrides whatever
                // position they chose.
                if (myControl.Name == "BucketListSupremeWizard")
                {
                    try
                    {
                        myArrow = Balloon.BottomLeftArrow;

                        Balloon.Left = location.X - 50;
                        Balloon.Top = location.Y - 188;
                    }
                    catch (Exception)
                    {
                        
                    }
                }

                if (myControl.Name == "comboBackupType")
                {
                    try
                    {
                        // The backup-type balloon appears only while adding a line item. In
                        // READONLY or EDIT mode the method returns here and nothing is shown.
                        if (wizardMode != MainWindow.wizardModeEnum.ADD)
                        {
                            return;
                        }

                        this.PopBalloon();
                        HideAllArrows();

                        myArrow = Balloon.LeftTopArrow;
                        balloonCaption = "Select a backup type";
                        balloonDetails = "There are several ways to backup your bucket. Please click the link to learn about the differences between them.";

                        Balloon.Left = location.X + myControl.Width;
                        Balloon.Top = location.Y - 30;

                        myArrow.Visibility = System.Windows.Visibility.Visible;

                        // Owning the balloon by the main window keeps it above that window and
                        // minimises it along with it.
                        Balloon.Owner = Application.Current.MainWindow;

                        Balloon.Show();
                        balloonVisFlag = true;

                        myControl.Focus();
                        return;
                    }
                    catch (Exception)
                    {

                    }
                }

                myArrow.Visibility = System.Windows.Visibility.Visible;

                System.Console.WriteLine(placement);

                Balloon.Owner = Application.Current.MainWindow;

                Balloon.Show();
                balloonVisFlag = true;

                myControl.Focus();
            }
            catch (Exception ex)
            {
                // PointToScreen throws an exception whose message mentions PresentationSource when
                // the control is not yet on screen, for example on a page still being loaded.
                // Those are dropped silently, and any other failure is reported.
                if (ex.Message.IndexOf("PresentationSource") == -1)
                {
                    this.ShowErrorMessage("Show Balloon Exception", ex.Message);
                }
            }
        }

        private Point GetControlPosition(Control myControl)
        {
            Point relativePoint = myControl.PointToScreen(new Point(0, 0));
            PresentationSource ps = PresentationSource.FromVisual(myControl);
            // PointToScreen returns device pixels, and Left and Top expect device-independent
            // units. Example: at 150 % scaling, screen point (300,150) becomes (200,100).
            return ps.CompositionTarget.TransformFromDevice.Transform(relativePoint);
        }
    
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (balloonVisFlag)
            {
                Balloon.Hide();
                HideAllArrows();
                balloonVisFlag = false;
                balloonCaption = null;
                balloonDetails = null;
                balloonTarget = null;
            }
        }

        public void txtAmazonAccessKey_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                MakeCreateAliasButtonGreen();
            }
            catch (Exception)
            {

            }
        }

        internal void EnterCreateAliasBalloon()
        {
            balloonTarget = btnCreateAlias;
            arrowTarget = Balloon.RightTopArrow;
            balloonCaption = "Create an alias for your AWS keypair";
            balloonDetails = "Please click the button and then give your alias a name and a password. You can then create backup jobs.";
            this.SyncOnTimerBalloon();
        }

        internal void EnterAWSSecretKeyBalloon()
        {
            if ((txtAmazonSecretKey.Password != null) && (txtAmazonSecretKey.Password.Trim().Length > 0))
            {
                return;
            }

            balloonTarget = txtAmazonSecretKey;
            arrowTarget = Balloon.RightTopArrow;
            balloonCaption = "Enter your AWS Secret key";
            balloonDetails = "Please enter your AWS Secret key to continue. After you have entered your credentials click the \"Create Alias\" button to continue.";
            this.SyncOnTimerBalloon();
        }

        /// <summary>
        /// With nothing selected and jobs present, the user is asked to pick a job. In every other
        /// case, including a job already selected, the create-job prompt is shown.
        /// </summary>
        internal void EnterNewJobBalloon()
        {
            if ((JobsListSupreme.SelectedItem == null) && (JobsListSupreme.SelectedValue == null))
            {
                if (JobsListSupreme.Items.Count > 0)
                {
                    balloonTarget = JobsListSupreme;
                    arrowTarget = Balloon.RightTopArrow;
                    balloonCaption = "Please select a backup job";
                    balloonDetails = "To continue please select a backup job from the list. Once a backup job is active you can configure it to backup S3 buckets.";
                    this.SyncOnTimerBalloon();
                    return;
                }
            }

            balloonTarget = btnCreateJob;
            arrowTarget = Balloon.RightTopArrow;
            balloonCaption = "Please create a NEW backup job";
            balloonDetails = "You will now create a new backup job. Once you've created a new job we'll show you how to add buckets to it.";
            this.SyncOnTimerBalloon();
        }

        internal void EnterBucketBackupType()
        {
            try
            {
                if (this.pageTransitionControl.CurrentPage.ToString() == "DalvaZa.Pages.ConfigureSource")
                {
                    ConfigureSource page = (ConfigureSource)this.pageTransitionControl.CurrentPage;

                    if (page != null)
                    {
                        balloonTarget = page.comboBackupType;
                        arrowTarget = Balloon.RightTopArrow;
                        balloonCaption = "Select a backup type";
                        balloonDetails = "There are several ways to backup your bucket. Please click the link to learn about the differences between them.";
                        this.SyncOnTimerBalloon();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        internal void EnterBucketListingRadListBalloon()
        {
            try
            {
                if (this.pageTransitionControl.CurrentPage.ToString() == "DalvaZa.Pages.ConfigureSource")
                {
                    ConfigureSource page = (ConfigureSource)this.pageTransitionControl.CurrentPage;

                    if (page != null)
                    {
                        balloonTarget = page.BucketListSupremeWizard;
                        arrowTarget = Balloon.RightTopArrow;
                        balloonCaption = "Select a bucket to backup";
                        balloonDetails = "Each line item backs up one bucket. Just select the bucket you wish to backup from the \"My Buckets\" list.";
                        this.SyncOnTimerBalloon();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        internal void EnterNewLineItemButtonBalloon()
        {
            if (this.pageTransitionControl.CurrentPage.ToString() == "DalvaZa.Pages.BucketListing")
            {
                BucketListing page = (BucketListing)this.pageTransitionControl.CurrentPage;

                if (page != null)
                {
                    // The prompt appears only while the job has no line items.
                    if (theBuckets != null)
                    {
                        if (theBuckets.Count > 0)
                        {
                            return;
                        }
                    }

                    balloonTarget = page.btnNewLineItem;
                    arrowTarget = Balloon.RightTopArrow;
                    balloonCaption = "Create a new line item";
                    balloonDetails = "Each backup job can contain one or more line items. Each line item represents one bucket you wish to include in the backup job.";
                    this.SyncOnTimerBalloon();
                }
            }
        }

        internal void EnterAWSAccessKeyBalloon()
        {
            // The first request in a session only arms skipAWSAccessBalloon and shows nothing.
            // Only the second and later calls reach the balloon code below.
            if (!skipAWSAccessBalloon)
            {
                skipAWSAccessBalloon = true;
                return;
            }

            // Once a keypair has passed the balloon validation and an access key is present, no
            // access-key prompt is shown.
            if ((bValidKeypairValidation) && ((txtAmazonAccessKey.Text != null) && (txtAmazonAccessKey.Text.Trim().Length > 0)))
            {
                return;
            }

            balloonTarget = txtAmazonAccessKey;
            arrowTarget = Balloon.RightTopArrow;
            balloonCaption = "Enter your AWS Access key";
            balloonDetails = "Please enter your AWS Access key to continue. After you have entered your credentials click the \"Create Alias\" button to continue.";
            this.SyncOnTimerBalloon();
        }

        internal void EnterAWSLineItemsBalloon()
        {
            balloonTarget = this.btnWiz1;
            arrowTarget = Balloon.RightTopArrow;
            balloonCaption = "Enter Line Item(s)";
            // A null selection adds nothing to the text.
            balloonDetails = "Add buckets to your backup job: \"" + JobsListSupreme.SelectedItem + "\". Each line item represents one bucket the job will backup.";
            this.SyncOnTimerBalloon();
        }

        public void btnCreateAlias_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        public void txtAmazonSecretKey_LostFocus(object sender, RoutedEventArgs e)
        {
            this.MakeCreateAliasButtonGreen();

            if (((txtAmazonAccessKey.Text != null) && (txtAmazonAccessKey.Text.Trim().Length > 0)) && ((txtAmazonSecretKey.Password != null) && (txtAmazonSecretKey.Password.Trim().Length > 0)))
            {
                EnterCreateAliasBalloon();
            }
        }

        internal void MakeCreateAliasButtonNormal()
        {
            this.btnCreateAlias.Background = Brushes.Purple;
            this.btnCreateAlias.Foreground = Brushes.White;
            btnCreateAlias.FontWeight = FontWeights.Normal;
        }

        private void MakeCreateAliasButtonGreen()
        {
            BrushConverter conv = new BrushConverter();
            Brush greenBrush = (Brush)conv.ConvertFrom("#27e833");
            // A frozen brush cannot change afterwards, and WPF can share it without tracking
            // changes.
            greenBrush.Freeze();
            this.btnCreateAlias.Background = greenBrush;
            this.btnCreateAlias.Foreground = Brushes.Black;
            btnCreateAlias.FontWeight = FontWeights.Normal;
        }

        private void ProperAWSCredentialSanityTest()
        {
            // Reset here because TestForValidAWSKeypairBalloonValidation only ever sets the flag
            // to true.
            bValidKeypairValidation = false;
            if (((this.txtAmazonAccessKey.Text != null) && (this.txtAmazonAccessKey.Text.Trim().Length > 0)) && ((this.txtAmazonSecretKey.Password != null) && (this.txtAmazonSecretKey.Password.Trim().Length > 0)))
            {
                this.showbusy();
                this.PopBalloon();
                this.TestForValidAWSKeypairValidation();
            }
        }

        private bool TestForValidAWSKeypairCompletedValidation()
        {
            this.hidebusy();
            bValidatingCredentials = false;
            this.PopBalloon();

            if (!bValidKeypairValidation)
            {
                // Both fields are cleared on failure, since the failed call cannot tell which key
                // was wrong.
                this.txtAmazonSecretKey.Password = string.Empty;
                this.txtAmazonAccessKey.Text = string.Empty;

                this.ShowErrorMessage("Invalid AWS Credentials", "You credentials were rejected by Amazon's servers.\n\nPlease enter a valid access key and secret key.\n\nNote: We have no way of telling if the issue is with your access key, secret key or both.\n\nIf you cannot figure out the issue please try to log directly into your AWS console and then copy and paste those credentials back into DalvaZa.");
                this.hidebusy();
                this.EnterAWSAccessKeyBalloon();
                return false;
            }

            this.hidebusy();

            // Enabled only after a keypair passed this check.
            this.btnCreateAlias.IsEnabled = true;
            return true;
        }

        private void TestForValidAWSKeypairValidation()
        {
            string accessKey = txtAmazonAccessKey.Text.Trim();
            string secretKey = txtAmazonSecretKey.Password.Trim();
            bool noaccesskey = false;
            bool nosecret = false;

            if (accessKey.Length == 0)
            {
                noaccesskey = true;
            }

            if (secretKey.Length == 0)
            {
                nosecret = true;
            }

            if ((noaccesskey) || (nosecret))
            {
                string msg = "";

                if (noaccesskey)
                {
                    msg += "\nAmazon access key required";
                    this.EnterAWSAccessKeyBalloon();
                }
                if (nosecret)
                {
                    msg += "\nAmazon secret key required";
                    this.EnterAWSSecretKeyBalloon();
                }

                if (nosecret)
                {
                    if (noaccesskey)
                    {
                        this.EnterAWSAccessKeyBalloon();
                    }
                }
                this.hidebusy();
                MessageBox.Show("Missing information detected...\n" + msg, "There seems to be a slight problem...", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            gAccessKey = accessKey;
            gSecretKey = secretKey;

            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += (s, ev) =>
            {
                TestForValidAWSKeypairBalloonValidation(gAccessKey, gSecretKey);
            };

            worker.RunWorkerCompleted += (s, ev) =>
            {
                TestForValidAWSKeypairCompletedValidation();
            };

            worker.RunWorkerAsync();
        }

        private static bool TestForValidAWSKeypairBalloonValidation(string accesskey, string secretkey)
        {
            try
            {
                _weldatoS3Client = (Amazon.S3.AmazonS3Client)Amazon.AWSClientFactory.CreateAmazonS3Client(accesskey, secretkey);
                ListBucketsResponse response = _weldatoS3Client.ListBuckets();

                if (response != null)
                {
                    if (response.Buckets != null)
                    {
                        bValidKeypairValidation = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return bValidKeypairValidation;
        }

        public void txtAmazonAccessKey_LostFocus(object sender, RoutedEventArgs e)
        {
            this.MakeCreateAliasButtonGreen();

            try
            {
                if ((this.txtAmazonAccessKey.Text != null) && (this.txtAmazonAccessKey.Text.Trim().Length > 0))
                {
                    // The old balloon is dropped before asking for the secret key. That prompt is
                    // skipped when a secret is already present.
                    this.PopBalloon();
                    this.EnterAWSSecretKeyBalloon();
                }
            }
            catch (Exception)
            {

            }
        }

        internal void noBalloonsPlease_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new setting is saved together with the app's other unique keys.
                GlobalUtilities.IsBalloonToggleChecked = Convert.ToBoolean(noBalloonsPlease.IsChecked);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                GlobalUtilities.UpdateAllUniqueKeysWithBalloonToggle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        internal void noBalloonsPlease_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any balloon on screen goes away as soon as the user turns balloons off.
                PopBalloon();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                // IsChecked is nullable, and a null value converts to false.
                GlobalUtilities.IsBalloonToggleChecked = Convert.ToBoolean(this.noBalloonsPlease.IsChecked);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                GlobalUtilities.UpdateAllUniqueKeysWithBalloonToggle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
