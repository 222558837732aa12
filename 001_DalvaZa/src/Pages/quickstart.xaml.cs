/*
 * Shows a status message on the quick start page naming the first missing setup step, checked in a
 * fixed order: alias, backup job, global backup bucket, then selected line item. The constructor
 * clears the main window's wizard source and sets the status once, ignoring failures in either so
 * the page still builds. Unloaded turns the main window's busy indicator on, and Loaded turns it
 * off when an alias exists or when one of two one-shot flags in application resources is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DalvaZa.Pages
{
    /// <summary>
    /// Interaction logic for QuickStart.xaml
    /// </summary>
    public partial class QuickStart : UserControl
    {
        Bucket activeBucket;

        public QuickStart()
        {
            // Handlers are attached before InitializeComponent, and the mainWindow field is
            // already usable here because field initializers run before the constructor body.
            this.Loaded += new RoutedEventHandler(Base_Loaded);
            this.Unloaded += new RoutedEventHandler(Base_Unloaded);
    
            InitializeComponent();

            try
            {
                mainWindow.WipeWizardSourceForQuickStart();
            }
            catch (Exception)
            {
                
                
            }
           
            try
            {
            SetStatus();
            }
            catch (Exception)
            {


            }
            
            
        }

        void Base_Unloaded(object sender, RoutedEventArgs e)
        {
            mainWindow.showbusy();
        }

        void Base_Loaded(object sender, RoutedEventArgs e)
        {
            // Busy is hidden only when both the access key and the alias are non-empty; unlike
            // SetStatus this test does not trim, so whitespace-only text counts as present.
            if(mainWindow.txtAmazonAccessKey.Text != null && mainWindow.txtAmazonAccessKey.Text.Length > 0 && mainWindow.alias !=null && mainWindow.alias.Length > 0)
            {
                mainWindow.hidebusy();
            }

            try
            {
                // DeleteActiveLogin is consumed once: when its text converts to true it is reset
                // to false and busy is hidden. Text that is not a boolean makes Convert.ToBoolean
                // throw, and the catch ignores it.
                if (Application.Current.Resources["DeleteActiveLogin"] != null && Convert.ToBoolean(Application.Current.Resources["DeleteActiveLogin"].ToString()))
                {
                    Application.Current.Resources["DeleteActiveLogin"] = false;
                    mainWindow.hidebusy();

                }
            }
            catch (Exception)
            {
                                
            }

            try
            {
                // Same one-shot handling for CancelEditAliasLogin, in its own try so a bad value
                // in one flag does not stop the other from being handled.
                if (Application.Current.Resources["CancelEditAliasLogin"] != null && Convert.ToBoolean(Application.Current.Resources["CancelEditAliasLogin"].ToString()))
                {
                    Application.Current.Resources["CancelEditAliasLogin"] = false;
                    mainWindow.hidebusy();

                }
            }
            catch (Exception)
            {
                             
            }
            
        }


        /// <summary>
        /// Taken from the application's main window once per page instance; every method here reads
        /// and drives that window.
        /// </summary>
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        internal void SetStatus()
        {

            string noLineItemSelected = "STATUS: No line item selected. Please select or create a line item to access the line item wizard.";

            string noGlobalBucketForBackups = "STATUS: No global backup bucket assigned for backups.\nEach alias requires a dedicated bucket for storing backups.";

            string noActiveBackupJob = "STATUS: No active backup job. Please create or select a backup job.";            
            string noActiveAlias = "STATUS: No active alias.\n\nYou must select or create an alias before continuing.\n\nAn alias represents an AWS Keypair (Access & Secret Key)\n\nTo create an alias is as easy as 1-2-3\n\n1. Enter your AWS Access key\n2. Enter your AWS Secret key\n3. Give your alias a name and a password\n\nDalvaZa supports multiple AWS accounts.\nFor each AWS account you wish to create backup jobs for you will need\nto create an alias.\n\nIf you have only one AWS account you will only need one alias.\n\nNote: Your credentials are stored in encrypted format on your computer and not our servers.";
            string wizardReadOnly = "STATUS: Line item wizard is in view-only mode. To create or edit a line item please use the \"New\" or \"Edit\" line items buttons.";

            // Each check returns after setting the label, so only the first unmet step is shown: a
            // blank access key or alias name wins even when a job is already filled in.
            if(mainWindow.txtAmazonAccessKey.Text == null || mainWindow.txtAmazonAccessKey.Text.Trim().Length < 1 || mainWindow.comboAliases.Text == null || mainWindow.comboAliases.Text.Trim().Length<1)
            {
                lblStatus.Foreground = System.Windows.Media.Brushes.Purple;
                lblStatus.Content = noActiveAlias;

                // The access-key balloon is held back while MainWindow.bChangingAlias is set.
                if(!MainWindow.bChangingAlias)
                {
                    mainWindow.EnterAWSAccessKeyBalloon();
                }


                return;
            }
           
            //ok they have an alias but no job. nuh uh
           if (mainWindow.lblActiveBackupJob.Content == null || mainWindow.lblActiveBackupJob.Content.ToString().Trim().Length < 1)

            {
                // Alias present but no job: this is the only status shown in red, and it also
                // raises the new-job balloon.
                lblStatus.Foreground = System.Windows.Media.Brushes.Red;
                lblStatus.Content = noActiveBackupJob;
                mainWindow.EnterNewJobBalloon();

                return;
            }

            if (MainWindow.targetBackupBucket == null)
            {
                lblStatus.Foreground = System.Windows.Media.Brushes.Purple;
                lblStatus.Content = noGlobalBucketForBackups;

                return;
            }
            if (MainWindow.activeBucket == null)
            {
                lblStatus.Foreground = System.Windows.Media.Brushes.Purple;
                lblStatus.Content = noLineItemSelected;

                 return;
            }
               
                
            // Reached only when alias, job, backup bucket and line item are all set.
            lblStatus.Foreground = System.Windows.Media.Brushes.Purple;
            lblStatus.Content = wizardReadOnly;

        }
    }
}
