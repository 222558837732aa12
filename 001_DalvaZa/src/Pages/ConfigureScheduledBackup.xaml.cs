/*
 * Builds the batch file for the active backup job and registers it as a Windows scheduled task; it
 * also shows the license state and the email-report upsell. The constructor fills the log path,
 * notification email and storage checkbox from GlobalUtilities, then sets the license labels from
 * the key read through ModifyRegistry. Every action that needs the batch file goes through
 * CreateFreshBatchFileForJob. That method validates the email, gathers the job path, stored
 * credentials, target bucket and log paths, and writes the text returned by
 * GlobalUtilities.CreateJobBatchFile into the batchFile box. Later steps read the command back
 * from that box, so it is the hand-off between building, running and scheduling. The run and
 * schedule buttons first pass IsEmailAuthorized, which checks the address against a local approved
 * list.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace DalvaZa.Pages
{
    /// <summary>
    /// Interaction logic for ConfigureScheduledBackup.xaml
    /// </summary>
    public partial class ConfigureScheduledBackup : UserControl
    {
        #region "globals"

        /// <summary>
        /// Initialised before the constructor body runs: a main window that is not a MainWindow
        /// makes the cast throw, and a null main window leaves this null.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
        private GlobalUtilities globalUtil = new GlobalUtilities();
        /// <summary>
        /// These are static, so the last page instance to run CalculateEmailSituation sets them for
        /// every instance; sLicenseType is only ever assigned "Licensed" here and is not reset on
        /// the trial path.
        /// </summary>
        internal static ModifyRegistry m_modifyRegistry;
        internal static string sLicenseType, sDaysToGo;
        #endregion

        
        #region " ctor "
        public ConfigureScheduledBackup()
        {
            // An exception from hiding the busy indicator is swallowed so construction still
            // finishes; Base_Loaded calls it again, unguarded, once the page is loaded.
            try { this.mainWindow.hidebusy(); } catch (Exception) { }
            this.Loaded += Base_Loaded;
            this.Unloaded += Base_Unloaded;
            InitializeComponent();
            // Must run after InitializeComponent because it assigns images to named XAML elements,
            // which do not exist before that call.
            showHyperLink();
            //create the log path display:
            string sLoggy = (GlobalUtilities.logsPathCompletedJobs.ToLower().Trim()).Replace("completed", "");
            // The path is lower-cased and every "completed" is removed, e.g.
            // "C:\Data\Logs\Completed" becomes "c:\data\logs\"; btnViewLogs_Click applies the same
            // steps and also trims the trailing backslash.
            this.txtLogPath.Text = sLoggy;
            this.textBoxEmail.Text = GlobalUtilities.GetNotificationEmailSetting("NotificationEmail");
            this.chkRRS.IsChecked = GlobalUtilities.IsStorageTypeRRS();
            CalculateEmailSituation();
        }




        /// <summary>
        /// Sets the license and email-service labels, then hides or fills the upsell area based on
        /// the email label, which ends up as "Free Trial", "License Active", "Upgrade" or whatever
        /// the XAML set.
        /// </summary>
        private void CalculateEmailSituation() // aka "Email Notification Service"
        {
            string avangateUrl = string.Empty;
            avangateUrl = "https://www.vendor-store.example/purchase.html";
            Uri uri = new Uri(avangateUrl);
            // Assigned in code, so it replaces any NavigateUri the XAML gave this hyperlink.
            this.hyperAvangate.NavigateUri = uri;
           
            string fullLicense = MainWindow.sTheLicenseKey;
            m_modifyRegistry = new ModifyRegistry(this.mainWindow);
            // The registry value decides the branch; only null selects the trial path, so an empty
            // string is handled as a licensed key with no markers.
            fullLicense = m_modifyRegistry.Read("LicenseKey");

            if (fullLicense == null)
            {
                TheLicense.Content = "Free Trial";
                TheEmailLicense.Content = "Free Trial";
            }
            else
            {
                sLicenseType = "Licensed";
                TheLicense.Content = fullLicense;

                if (fullLicense.IndexOf("0001s3bb") > -1)  //pro or email sub
                {
                    // With the first marker, the email service counts as active only if an email
                    // key is present and not flagged as refunded.
                    if (MainWindow.EmailLicenseKey != null && MainWindow.EmailLicenseKey.Length > 0)
                    {
                        TheEmailLicense.Content = "License Active";

                        try
                        {
                            if (MainWindow.EmailLicenseKey != null && MainWindow.EmailLicenseKey.ToLower().IndexOf("bbemaillifetimesub") > -1)
                            {
                                TheEmailLicense.Content = "License Active";
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // A refunded flag of "true", in any case, puts the label back to Upgrade
                        // even though a key is present.
                        if(MainWindow.EmailLicenseKeyRefunded.ToLower().Equals("true"))
                        {
                            TheEmailLicense.Content = "Upgrade";
                        }
                    }
                    else
                    {
                        TheEmailLicense.Content = "Upgrade";
                    }
                }
                // Checked after the first block, so a key containing this marker shows License
                // Active whatever the email key or refund flag say.
                if (fullLicense.IndexOf("bbdeluxe") > -1)
                {
                    TheEmailLicense.Content = "License Active";
                }

            }

            string upsell = string.Empty;
            // Content is compared by exact, case-sensitive string equality with the three label
            // texts set above.
            if (TheEmailLicense.Content.Equals("Free Trial"))
            {
                upsell = "DalvaZa can deliver detailed job completion and error reports right to your inbox.\nReports are emailed everytime a job completes &\\or encounters errors.\nPlease note: This is a premium subscription service included in your free trial.";
            }

            if (TheEmailLicense.Content.Equals("License Active"))
            {
                upsell = "";

                // Visibility.Hidden alone still reserves layout space, so zero heights and
                // negative margins are also used to pull these elements out and move the sections
                // below upward.
                UpsellLinkage.Visibility = Visibility.Hidden;
                UpsellLinkage.Height = 0;
                UpsellLinkage.Margin = new Thickness(-121);

                iconEmailService.Visibility = Visibility.Hidden;
                iconEmailService.Margin = new Thickness(-50);
                iconEmailService.Height = 0;

                UpsellShpiel.Visibility = Visibility.Hidden;
                UpsellShpiel.Height = 0;
                UpsellShpiel.Margin = new Thickness(-121);

                UpsellSection.Margin = new Thickness(-121);
                HelpSection.Margin = new Thickness(-121);
                // Returns early, so UpsellSection.Text is not written in this case and keeps its
                // XAML value.
                return;
            }

            if (TheEmailLicense.Content.Equals("Upgrade"))
            {
                upsell = "DalvaZa can deliver detailed job completion and error reports right to your inbox.\nReports are emailed everytime a job completes &\\or encounters errors.\nTo obtain your email notification service subscription key please click the link below";
            }
            // When the label matches none of the three states, e.g. a key with neither marker,
            // upsell is still empty and the section text is cleared.
            UpsellSection.Text = upsell;


        }
        #endregion







        
        #region " Base_Unloaded "
        // when this wizard is Unloaded ~ loaded page is accessed
        private void Base_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        
        #region " Base_Loaded "
        // when this wizard is Loaded ~ loaded page is accessed
        private void Base_Loaded(object sender, RoutedEventArgs e)
        {
            // Second attempt at hiding the busy indicator, now that the page is in the visual
            // tree.
            this.mainWindow.hidebusy();
        }
        #endregion

        
        #region " btnCancel_Click "
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //This window no longer has a cancel button
        }
        #endregion

        
        #region " btnWizPrevious_Click "
        private void btnWizPrevious_Click(object sender, RoutedEventArgs e)
        {
            //this window no longer has a go back button
        }
        #endregion

        
        #region " btnSave_Click "
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //this button has been merged with Experiment
        }
        #endregion





        /// <summary>
        /// The entered text is encrypted as typed, without trimming, and the encrypted form is what
        /// DoesApprovedEmailExist receives; the file check runs first and short-circuits the lookup
        /// when the file is missing.
        /// </summary>
        private bool isEmailApprovedCheckClient()
        {
            bool approved = false;
            string userEmail = this.textBoxEmail.Text;
            userEmail = GlobalUtilities.Encrypt(userEmail);

            if (GlobalUtilities.DoesApprovedEmailFileExist() && globalUtil.DoesApprovedEmailExist(userEmail))
            {
                approved = true;
            }

            return approved;
        }

        /// <summary>
        /// An empty notification email is always accepted; otherwise the email must be
        /// in the local approved list, and if it is not, the validation prompt is shown.
        /// </summary>
        /// <returns></returns>
        private bool IsEmailAuthorized()
        {
            bool approved = false;
            string userEmail = this.textBoxEmail.Text;

            // Only a truly empty box skips the check; "  " has length 2 and is looked up in the
            // approved list.
            if (userEmail == null || userEmail.Length < 1)
            {
                approved = true;
                return approved;
            }

            approved = isEmailApprovedCheckClient();

            if (approved == false)
            {
                // A failing prompt is ignored; the method still returns false, so the calling
                // button aborts.
                try { EmailValidationBBN.Prompt(); } catch (Exception) { }
                return approved;
            }
            
            return approved;
        }


        /// <summary>
        /// Order matters: authorisation, then a fresh batch file, then execution of the text just
        /// written into batchFile; the using block restores the cursor on every exit.
        /// </summary>
        private void btnExperiment_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEmailAuthorized())
            {
                return;
            }
            using (WaitCursor cursor = new WaitCursor())
            {
                // take batch file and run it... first we would create it..
                bool batchFileReady = CreateFreshBatchFileForJob();

                if (!batchFileReady)
                {
                    return;
                }

                // Reads the command back from the box that CreateFreshBatchFileForJob has just
                // filled, not from a return value.
                ExecuteCommand(this.batchFile.Text.ToString());
            }

        }




        /// <summary>
        /// Returns false only when the email fails validation; the static email setting is updated
        /// before the arguments are gathered, so both use the same trimmed address.
        /// </summary>
        private bool CreateFreshBatchFileForJob()
        {
            using (WaitCursor cursor = new WaitCursor())
            {
                bool emailValid = this.ValidateEmailAddress();

                if (!emailValid)
                {
                    return false;
                }

                GlobalUtilities.NotificationEmail = this.textBoxEmail.Text.Trim();
                GlobalUtilities.UpdateAllUniqueKeysWithBalloonToggle();

                // No separator is added after jobsPath, so it must already end with one, e.g.
                // "C:\Jobs\" + "home" + "\" + "docs" + ".xml" gives "C:\Jobs\home\docs.xml".
                string sJobFileName = GlobalUtilities.jobsPath +
                    (MainWindow.ActiveBackupJobAlias) + @"\" +
                    (MainWindow.ActiveBackupJob) + @".xml";
                string activeAlias = (MainWindow.ActiveBackupJobAlias);

                string keyPath = GlobalUtilities.encryptionKeyPath;

                // retrieve the AWS credentials stored for the alias
                List<string> credentials = this.globalUtil.ReturnAWSCredentialsByAliasEncrypted(activeAlias);

                // Assumes at least two entries, access key first and secret second; a shorter list
                // makes the indexer throw ArgumentOutOfRangeException.
                string sAccessKey = credentials[0].ToString();
                string sPass = credentials[1].ToString();

                string sTarget = MainWindow.targetBackupBucket;
                string sBBPath = AppDomain.CurrentDomain.BaseDirectory;

                string errorPath = GlobalUtilities.logsPathErrors;
                string completedPath = GlobalUtilities.logsPathCompletedJobs;
                string emailPath = this.textBoxEmail.Text.Trim();
                // IsChecked.Value throws when the checkbox is indeterminate; otherwise "True" or
                // "False" is lower-cased to "true" or "false".
                string reducedRedundancy = this.chkRRS.IsChecked.Value.ToString();
                reducedRedundancy = reducedRedundancy.ToLower();

                // Positional arguments for CreateJobBatchFile; reordering them changes what each
                // value means to the batch file.
                string[] args = new string[] { sJobFileName, keyPath, sAccessKey, sPass, sTarget, sBBPath, errorPath, completedPath, emailPath, reducedRedundancy };

                string batchText = GlobalUtilities.CreateJobBatchFile(activeAlias, MainWindow.ActiveBackupJob, args);

                // The box is the shared hand-off read by ExecuteCommand and by the scheduled
                // task's action.
                this.batchFile.Text = batchText;

                return true;
            }
        }




        /// <summary>
        /// A blank command does nothing; shell execution lets Windows start the batch file through
        /// its file association.
        /// </summary>
        private static void ExecuteCommand(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                return;
            }
            System.Diagnostics.Process.Start(new ProcessStartInfo(command) { UseShellExecute = true });
        }

        /// <summary>
        /// The same system question icon is converted twice, once for each image element.
        /// </summary>
        private void showHyperLink()
        {
            //set question icon
            Icon sysIcon = System.Drawing.SystemIcons.Question;
            var icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                sysIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            iconGlobalBucketHelp.Source = icon;

            Icon sysIcon1 = System.Drawing.SystemIcons.Question;
            var icon1 = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                sysIcon1.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            iconEmailService.Source = icon1;
        }

        private void hyperAvangateHelpENS_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops further navigation handling of this hyperlink.
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Same handling as the other hyperlink: open the address externally and stop further
            // navigation.
            e.Handled = true;
        }

        /// <summary>
        /// A blank or whitespace-only box is accepted; on a failed match the text is selected and
        /// focused so the user can retype it.
        /// </summary>
        private bool ValidateEmailAddress()
        {
            bool ready = true;
            if (this.textBoxEmail.Text.Trim().Length > 0)
            {
                if (!Regex.IsMatch(this.textBoxEmail.Text, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$"))
                {
                    this.mainWindow.ErrorMessage("Error encountered", "Enter a valid email...");
                    this.textBoxEmail.Select(0, this.textBoxEmail.Text.Length);
                    this.textBoxEmail.Focus();

                    ready = false;
                }
            }
            return ready;
        }


        private static void LaunchTaskScheduler()
        {
            // The argument is the same name under which btnCreateScheduledTask_Click registers the
            // task.
            System.Diagnostics.Process.Start("taskschd.msc", "DalvaZa-" + MainWindow.ActiveBackupJob);
        }


        /// <summary>
        /// Asks for confirmation, checks the email, rebuilds the batch file, then registers the
        /// task in the "DalvaZa" folder. Triggers are left for the user to set.
        /// </summary>
        private void btnCreateScheduledTask_Click(object sender, RoutedEventArgs e)
        {
            string messageBoxText = "Are you sure you wish to create/overwrite scheduled task?";
            string caption = "Confirmation Required";
            MessageBoxButton button = MessageBoxButton.OKCancel;
            MessageBoxImage icon = MessageBoxImage.Question;
            MessageBoxResult result = MessageBoxResult.None;
            result = MessageBox.Show(messageBoxText, caption, button, icon);
            bool sayYes = false;
            // Only OK sets sayYes; any other result, such as closing the box, leaves it false and
            // nothing is created.
            switch (result)
            {
                case MessageBoxResult.OK:
                    // User pressed OK
                    sayYes = true;
                    break;
                case MessageBoxResult.Cancel:
                    // User pressed Cancel
                    sayYes = false;
                    break;
            }

            if (!sayYes)
            {
                return;
            }

            if (!IsEmailAuthorized())
            {
                return;
            }

            // Rebuilt here so the task action uses the current email and storage settings.
            bool newBatch = CreateFreshBatchFileForJob();

            if (!newBatch)
            {
                return;
            }

            // Disposed in the finally block, including on the early return after a registration
            // error.
            var scheduleService = new Microsoft.Win32.TaskScheduler.TaskService();
            try
            {
                // Create a new task definition from template.  
                var taskDefinition = scheduleService.NewTask();
                // The registered name, "DalvaZa-" plus the job, is the same string passed by
                // LaunchTaskScheduler.
                taskDefinition.RegistrationInfo.Description = "DalvaZa-JobName-" + MainWindow.ActiveBackupJob;
                // The action runs the batch text as its path, with no arguments and no working
                // directory.
                taskDefinition.Actions.Add(new Microsoft.Win32.TaskScheduler.ExecAction(this.batchFile.Text, null, null));
                try
                {
                    // Any exception is ignored; if the folder truly could not be created,
                    // GetFolder below throws inside the registration try and the error is shown.
                    scheduleService.RootFolder.CreateFolder("DalvaZa", (System.Security.AccessControl.GenericSecurityDescriptor)null);
                }
                catch (Exception)
                {
                }

                //fails if folder already exists so we just immediately attempt
                try
                {
                    // Register the task definition in the DalvaZa folder.  
                    scheduleService.GetFolder("DalvaZa").RegisterTaskDefinition(@"DalvaZa-" + MainWindow.ActiveBackupJob, taskDefinition);
                }
                catch (Exception ex)
                {
                    // Returning here skips the success message.
                    this.mainWindow.ErrorMessage("Scheduled task not created", ex.Message);
                    return;
                }
            }
            finally
            {
                if (scheduleService != null) scheduleService.Dispose();
            }

            try
            {
                //Dump Tasks In Root Folder
                bool dumpSchedulerTasks = false;
                if (dumpSchedulerTasks == true)
                {
                    TaskScheduler.TaskSchedulerClass service = new TaskScheduler.TaskSchedulerClass();
                    service.Connect(Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    List<TaskScheduler.IRegisteredTask> tasks = new List<TaskScheduler.IRegisteredTask>();
                    GetData(service.GetFolder(@"\"), tasks);
                }
            }
            catch (Exception)
            {
            }

            // The displayed name comes from the main window's job label, while the registered name
            // above uses ActiveBackupJob.
            string messaggio = "Please launch the Windows Task Scheduler to finish configuring your job.\n\n"
                + "IMPORTANT: You can find your job in the, \"DalvaZa\" subfolder of the, \"Task Scheduler Library\" folder.\n\n"
                + "It has been named, \"DalvaZa-" + mainWindow.lblActiveBackupJob.Content.ToString() + "\".\n\n"
                + "While we have created the job you MUST still right-click the task and select \"Properties\" from the shortcut menu to configure when it will run under the \"Trigger\" tab.\n\n"
                + "IMPORTANT- If you are anything less than an expert with the Windows Task Scheduler please click the help link for EASY integration instructions!";

            this.mainWindow.SuccessMessageShow("Success!", messaggio);
        }


        /// <summary>
        /// Collects the registered tasks of a folder and its subfolders.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="tasks"></param>
        void GetData(TaskScheduler.ITaskFolder folder, List<TaskScheduler.IRegisteredTask> tasks)
        {
            // Each task is added to the list and then released.
            foreach (TaskScheduler.IRegisteredTask task in folder.GetTasks(1))
            {
                tasks.Add(task);

                Marshal.ReleaseComObject(task);
            }

            foreach (TaskScheduler.ITaskFolder subfolder in folder.GetFolders(1))
            {
                // Recurses depth-first into every subfolder before the current folder is released.
                GetData(subfolder, tasks);
            }
            // Releases the folder passed in, including the caller's root folder, so the caller
            // must not use it after this call.
            Marshal.ReleaseComObject(folder);
        }

        private void btnTaskScheduler_Click(object sender, RoutedEventArgs e)
        {
            LaunchTaskScheduler();
        }

        private void btnViewLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same transform as in the constructor plus TrimEnd, e.g. "C:\Logs\Completed\"
                // becomes "c:\logs"; the quotes keep paths with spaces as one argument.
                string logsFolder = (GlobalUtilities.logsPathCompletedJobs.ToLower().Trim()).Replace("completed", "").TrimEnd('\\');
                ProcessStartInfo explorerStartInfo = new ProcessStartInfo();
                explorerStartInfo.FileName = "explorer.exe";
                explorerStartInfo.Arguments = "\"" + logsFolder + "\"";
                System.Diagnostics.Process.Start(explorerStartInfo);
            }
            catch (Exception)
            {
                // Any failure to start Explorer ends up here.
                this.mainWindow.ShowErrorMessage("Cannot launch windows explorer", "An exception was encountered. It is possible that your anti-virus or security software has blocked DalvaZa from opening the windows explorer. If this is the case you will need to create an unblock rule.");
            }
        }

        private void textBoxEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            // Stores the raw text, while CreateFreshBatchFileForJob later stores the trimmed
            // value.
            GlobalUtilities.NotificationEmail = this.textBoxEmail.Text;
            GlobalUtilities.UpdateAllUniqueKeysWithBalloonToggle();
        }

        private void chkRRS_Checked(object sender, RoutedEventArgs e)
        {
            // Rebuilds the batch so the new storage choice reaches it; the result is discarded,
            // and an invalid email shows its error here.
            bool refreshBatchFile = CreateFreshBatchFileForJob();
        }

        private void chkRRS_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same rebuild as on checking, so clearing the box is written into the batch file too.
            bool refreshBatchFile = CreateFreshBatchFileForJob();
        }

        
    }
}
