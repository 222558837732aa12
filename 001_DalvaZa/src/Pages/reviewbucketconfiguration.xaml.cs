/*
 * Review step of the line item wizard. On Loaded it fills its labels and radio buttons from
 * MainWindow.activeBucket, then shows or hides Save and Cancel according to MainWindow.wizardMode.
 * Save runs MainWindow.WizardSave on a BackgroundWorker and handles the outcome on the UI thread
 * through the static WizardSaveResult and WizardSaveFailMessage. Cancel either drops a new line
 * item and goes back to wizard page 1, or restores the copy held in rollbackActiveBucket.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

using System.ComponentModel;

namespace DalvaZa.Pages
{
    public partial class ReviewBucketConfiguration : UserControl
    {
        /// <summary>
        /// READONLY mode collapses Save and Cancel and also shrinks them to the hide size. Every other
        /// mode restores them. The status label always mirrors WizardStatus afterwards.
        /// </summary>
        private void CheckWizardModeForStatusBar()
        {
            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.READONLY)
            {
                btnSave.Visibility = Visibility.Collapsed;
                btnSave.Width = MainWindow.buttonWidthHide;
                btnSave.Height = MainWindow.buttonHeightHide;

                btnCancel.Visibility = Visibility.Collapsed;
                btnCancel.Width = MainWindow.buttonWidthHide;
                btnCancel.Height = MainWindow.buttonHeightHide;

                MainWindow.WizardStatus = MainWindow.wizardReadOnly;



            }
            else
            {
                btnSave.Visibility = Visibility.Visible;
                btnSave.Width = MainWindow.buttonWidthNormal;
                btnSave.Height = MainWindow.buttonHeightNormal;

                btnCancel.Visibility = Visibility.Visible;
                btnCancel.Width = MainWindow.buttonWidthNormal;
                btnCancel.Height = MainWindow.buttonHeightNormal;

                MainWindow.WizardStatus = string.Empty;
            }

            lblStatus.Content = MainWindow.WizardStatus;
        }

        public ReviewBucketConfiguration()
        {
            this.Loaded += new RoutedEventHandler(Base_Loaded);
            this.Unloaded += new RoutedEventHandler(Base_Unloaded);

            InitializeComponent();


        }

        void Base_Unloaded(object sender, RoutedEventArgs e)
        {
            mainWindow.showbusy();
        }

        void Base_Loaded(object sender, RoutedEventArgs e)
        {
            ShowActiveBucket();

            CheckWizardModeForStatusBar();
            mainWindow.hidebusy();
        }

        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// Shows the line item under review, with the same values that ConfigureSource and
        /// ConfigureIncludeExclude show.
        /// </summary>
        private void ShowActiveBucket()
        {
            Bucket bucket = MainWindow.activeBucket;

            // With no active line item, every label keeps its previous content.
            if (bucket == null)
            {
                return;
            }

            Source.Content = "Source: " + bucket.Source;
            // Sync is tested before Snapshot, so a bucket with both set shows Synchronized; it
            // shows Cumulative only when both are false.
            BackupType.Content = "Backup Type: " + (bucket.Sync ? "Synchronized" : bucket.Snapshot ? "Snapshot" : "Cumulative");
            TargetFolder.Content = "Target Folder: " + bucket.Destination;

            bool bExclude = bucket.ExcludeFolders != null && bucket.ExcludeFolders.Trim().Length > 0;
            bool bInclude = bucket.FolderSubset != null && bucket.FolderSubset.Trim().Length > 0;

            // Include wins over exclude: with both lists non-empty, radioInclude is checked,
            // radioExclude is not, and the include list is shown. With neither, backup everything
            // is checked and the folder labels are left untouched.
            radioExclude.IsChecked = bExclude && !bInclude;
            radioInclude.IsChecked = bInclude;
            radioBackupEverything.IsChecked = !bExclude && !bInclude;

            if (bInclude)
            {
                ExcludedFolders.Content = bucket.FolderSubsetPlusRootFiles ? "Included Folders (and root files):" : "Included Folders:";
                ExcludeFolders.Content = bucket.FolderSubset;
            }
            else if (bExclude)
            {
                ExcludedFolders.Content = "Excluded Folders:";
                ExcludeFolders.Content = bucket.ExcludeFolders;
            }

            // If the region lookup throws, the region label keeps its previous content.
            try
            {
                SourceRegion.Content = "Source Region: " + MainWindow.GetBucketRegion(bucket.Source);
            }
            catch (System.Exception)
            {
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // An added line item has no earlier state to restore, so it is dropped and the wizard
            // returns to page 1.
            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.ADD)
            {
                // Back to bucket selection
                MainWindow.activeBucket = null;
                mainWindow.SetWizardReadOnly();
                mainWindow.LoadWizardPage(1);

                return;
            }

            // Back to read only, with the line item as it was before the edit
            MainWindow.activeBucket = mainWindow.rollbackActiveBucket;
            // The labels are redrawn with the pre-edit values. WizardStatus is cleared before
            // CheckWizardModeForStatusBar, which sets it again from the current mode.
            ShowActiveBucket();
            mainWindow.SetWizardReadOnly();
            MainWindow.WizardStatus = string.Empty;
            CheckWizardModeForStatusBar();

        }

        private void btnWizNext_Click(object sender, RoutedEventArgs e)
        {
            // The next page's button is disabled while a line item is added or edited.
            if (mainWindow.IsWizardActive())
            {
                return;
            }

            // Next and Previous pass the same value, 3, and differ only in the boolean.
            mainWindow.clickWizardButtonsForNextPrev(3, true);
        }

        private void btnWizPrevious_Click(object sender, RoutedEventArgs e)
        {

            mainWindow.clickWizardButtonsForNextPrev(3, false);

        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Busy stays on until btnSave_ClickCompleted, which hides it after both success and
            // failure.
            mainWindow.showbusy();
            

            BackgroundWorker bg = new BackgroundWorker();

            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread because the worker is created there, and it is raised even if DoWork throws.
            bg.DoWork += (object s, DoWorkEventArgs ev) => {
                DoSaveWork();
            };            

            bg.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs ev) =>
            {
                btnSave_ClickCompleted();
            };

            bg.RunWorkerAsync();

           
        }

        /// <summary>
        /// Runs on the worker thread; its outcome is returned only through MainWindow's static
        /// WizardSaveResult and WizardSaveFailMessage, not through the event arguments.
        /// </summary>
        private void DoSaveWork()
        {
            //DO NOT PUT UI REFERENCES HERE OR A CROSS THREAD ERROR WILL BE REPORTED

            mainWindow.WizardSave(); 
        }

        private void btnSave_ClickCompleted()
        {
            //UI CALLS ARE FINE HERE.
            
            if(MainWindow.WizardSaveResult)
            {         
                // On success the wizard becomes read-only, the jobs list selection completion is
                // run again, and the buttons and status follow the new mode.
                mainWindow.SetWizardReadOnly();
                MainWindow.WizardStatus = string.Empty;
                mainWindow.JobsListSupreme_SelectionChangedCompleted();
                CheckWizardModeForStatusBar();

               
            }
            else
            {
                // On failure the mode and buttons are left unchanged here, so Save and Cancel
                // remain as they were.
                mainWindow.ErrorMessage("Save failed", MainWindow.WizardSaveFailMessage);
            }

            mainWindow.hidebusy();
        }

    }
}
