/*
 * Lets the user choose which top-level folders of the active job's source S3 bucket get backed up:
 * everything, only chosen folders (include), or all but chosen folders (exclude). On construction
 * it lists the bucket's top-level prefixes into the left list box. It then fills the right
 * (target) list from the comma-joined FolderSubset or ExcludeFolders string on the static
 * MainWindow.activeBucket and sets the radio buttons to match. Add and Remove edit theTargetList
 * and write it back, joined, to whichever of those two fields the checked radio names. Save
 * validates the choice and clears the unused fields, runs MainWindow.WizardSave on a
 * BackgroundWorker, and switches the page to read-only when the save succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Telerik.Windows.Controls;
using DalvaZa;

namespace DalvaZa.Pages
{
    /// <summary>
    /// Interaction logic for ConfigureIncludeExclude.xaml
    /// </summary>
    public partial class ConfigureIncludeExclude : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Bound through DataContext = this; passes the main window's page wrapper width straight
        /// through.
        /// </summary>
        public double ScrollViewerWidth1
        {
            get { return mainWindow.PageWrapperWidth; }
        }
        /// <summary>
        /// Same as the width, but adds 100 to the main window's wrapper height.
        /// </summary>
        public double ScrollViewerHeight1
        {
            get { return mainWindow.PageWrapperHeight + 100; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the application's main window
        /// must already be a MainWindow when this page is created; a window of another type makes
        /// this cast throw.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
        /// <summary>
        /// Static, so every instance shares these, and each PopulateBucketFolders call overwrites
        /// them with the alias's credentials.
        /// </summary>
        private static string gAccessKey;
        private static string gSecretKey;
        public static AmazonS3Client _weldatoS3Client;
        GlobalUtilities globalUtil = new GlobalUtilities();
        /// <summary>
        /// Right-hand list bound to listBoxBucketTarget; it holds include folders or exclude
        /// folders depending on the checked radio, and each Populate*Folders call replaces it with
        /// a new list.
        /// </summary>
        private List<string> theTargetList = new List<string>();
        /// <summary>
        /// Names of the bucket's top-level folders shown in listBoxMyFolders; filled by
        /// PopulateBucketFolders and also used by Add to tell "bucket has no folders" apart from
        /// "nothing selected".
        /// </summary>
        private List<string> theFolderList = new List<string>();
        /// <summary>
        /// Set to true only by PopulateExcludeFolders when at least one exclude folder survives
        /// cleansing; no shown code sets it back to false.
        /// </summary>
        private bool bExcludePopulationSkipInclude;

        public ConfigureIncludeExclude()
        {
            // Required to initialize variables

            try
            {
                // Wrapped so that a failure to clear the busy indicator does not stop the page
                // from being built.
                mainWindow.hidebusy();
            }
            catch (Exception)
            {
                
                
            }

            DataContext = this;
            Loaded += new RoutedEventHandler(Base_Loaded);
            Unloaded += new RoutedEventHandler(Base_Unloaded);

            // Must run before GetLoaded, because the named controls it touches are null until the
            // XAML is loaded.
            InitializeComponent();
            

            GetLoaded();

            try
            {
                // Example: ExcludeFolders "a,b" and empty FolderSubset give target list [a,b] with
                // the flag set, so include is skipped; if both strings are saved, GetLoaded checks
                // Include last, so the include list replaces the exclude list here.
                PopulateExcludeFolders();
                // Exclude runs first and sets bExcludePopulationSkipInclude when it finds any
                // folder, so a saved exclude list stays in the target list and is not replaced by
                // the include list, unless GetLoaded checked the Include radio.
                if(!bExcludePopulationSkipInclude || radioInclude.IsChecked == true){PopulateIncludeFolders();}

            }
            catch (Exception)
            {
            }

            finally
            {
                mainWindow.hidebusy();
            }
        }

        #region GetLoaded

        /// <summary>
        /// Loads the page state from MainWindow.activeBucket and is reused by CancelEdit after the
        /// rollback copy is restored. Order matters: folders are listed, the folder panels are
        /// collapsed, edit or read-only is applied, then the exclude check runs and the include
        /// check runs after it, so a job with both fields saved ends with Include checked.
        /// </summary>
        private void GetLoaded()
        {
            try
            {
                try
                {
                    // Access errors are reported inside PopulateBucketFolders; any other failure
                    // is swallowed here, leaving the left list as it was.
                    PopulateBucketFolders();
                }
                catch (Exception)
                {
                    
                }
                
                // Panels start collapsed; only the Include and Exclude Checked handlers reveal
                // them through ShowIncludeExcludeElements.
                HideIncludeExcludeElements();

                if (MainWindow.wizardMode == MainWindow.wizardModeEnum.READONLY)
                {
                    ReadOnlyMode();
                }
                else
                {
                    EditMode();
                }

                try
                {
                    // Trim makes a whitespace-only string count as no exclusions.
                    if (MainWindow.activeBucket.ExcludeFolders != null && MainWindow.activeBucket.ExcludeFolders.Trim().Length > 0)
                    {
                        PopulateExcludeFolders();
                        radioExclude.IsChecked = true;
                        radioInclude.IsChecked = false;
                        radioBackupEverything.IsChecked = false;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (MainWindow.activeBucket.FolderSubset != null && MainWindow.activeBucket.FolderSubset.Trim().Length > 0)
                    {
                        PopulateIncludeFolders();
                        radioInclude.IsChecked = true;
                        
                        // The root-files flag is only loaded here, in the include branch, because
                        // validation clears it for every other mode.
                        chkRootdown.IsChecked = MainWindow.activeBucket.FolderSubsetPlusRootFiles;
                        radioExclude.IsChecked = false;
                        radioBackupEverything.IsChecked = false;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Shows the source bucket name as the heading of the left-hand folder list.
                    lblMyFolders.Text = MainWindow.activeBucket.Source;
                }
                catch (Exception)
                {

                }


            }
            catch (Exception)
            {

                mainWindow.hidebusy();
            }
            finally
            {
                mainWindow.hidebusy();
            }

        }

        #endregion

        #region PopulateIncludeBucketFolders

        /// <summary>
        /// Drops blank entries produced by splitting. Example: "a, ,b,".Split(',') gives ["a","
        /// ","b",""], and RemoveAll leaves [a,b]. An empty string splits to [""], which the first
        /// branch turns into an empty list. Entries are not trimmed, so " c" keeps its leading
        /// space.
        /// </summary>
        internal void CleanseStringList()
        {
            if (theTargetList != null && (theTargetList.Count == 1 && theTargetList.FirstOrDefault() == string.Empty))
            {
                theTargetList.Remove("");
            }
            else
            {
                theTargetList.RemoveAll(sx => sx.Trim().Length < 1 || sx.Trim() == ",");
            }
        }

        /// <summary>
        /// Rebuilds the target list from activeBucket.FolderSubset. theTargetList is reset before
        /// Split, so a null FolderSubset throws into the catch and leaves an empty list with
        /// ItemsSource still null.
        /// </summary>
        internal void PopulateIncludeFolders()
        {
            try
            {

                // Detaches the list box from the old list before that list is replaced.
                listBoxBucketTarget.ItemsSource = null;

                // Load folders from main job file
                string strTargets = MainWindow.activeBucket.FolderSubset;
                string[] arrayOfFileTypes;

                theTargetList = new List<string>();

                arrayOfFileTypes = strTargets.Split(',');
                // Copies the split array into a List so that Add and Remove can change it in
                // place.
                theTargetList = new List<string>(arrayOfFileTypes.Select(sx => sx.ToString()));
                CleanseStringList();

                listBoxBucketTarget.ItemsSource = theTargetList;
                // A plain List raises no change notifications, so the view is refreshed explicitly
                // after every change.
                listBoxBucketTarget.Items.Refresh();
            }
            catch (Exception)
            {
            }

        }

        #endregion

        #region PopulateExcludeBucketFolders

        /// <summary>
        /// Mirror of PopulateIncludeFolders for activeBucket.ExcludeFolders; it also records
        /// whether any exclusions were found.
        /// </summary>
        internal void PopulateExcludeFolders()
        {
            try
            {


                listBoxBucketTarget.ItemsSource = null;

                // Load folders from main job file
                string strTargets = MainWindow.activeBucket.ExcludeFolders;
                string[] arrayOfFileTypes;

                theTargetList = new List<string>();

                arrayOfFileTypes = strTargets.Split(',');
                theTargetList = new List<string>(arrayOfFileTypes.Select(sx => sx.ToString()));
                CleanseStringList();

                listBoxBucketTarget.ItemsSource = theTargetList;

                // Checked after cleansing, so a saved value such as "," yields no entries and
                // leaves the flag as it was.
                if (theTargetList.Count > 0)
                {
                    bExcludePopulationSkipInclude = true;
                }
                listBoxBucketTarget.Items.Refresh();
            }
            catch (Exception)
            {
            }
        }

        #endregion


        #region VisibilityToggles

        /// <summary>
        /// Enables the folder lists, the add and remove buttons and all three radios; visibility is
        /// handled separately by the Show/Hide methods.
        /// </summary>
        internal void EditMode()
        {
            listBoxBucketTarget.IsEnabled = true;
            listBoxMyFolders.IsEnabled = true;
            btnAddFolder.IsEnabled = true;
            btnRemoveFolder.IsEnabled = true;
            radioBackupEverything.IsEnabled = true;
            radioInclude.IsEnabled = true;
            radioExclude.IsEnabled = true;
        }

        /// <summary>
        /// Disables the same seven controls that EditMode enables.
        /// </summary>
        internal void ReadOnlyMode()
        {
            listBoxBucketTarget.IsEnabled = false;
            listBoxMyFolders.IsEnabled = false;
            btnAddFolder.IsEnabled = false;
            btnRemoveFolder.IsEnabled = false;
            radioBackupEverything.IsEnabled = false;
            radioInclude.IsEnabled = false;
            radioExclude.IsEnabled = false;
        }

        #endregion

        #region Base_Unloaded

        private void Base_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region Base_Loaded

        /// <summary>
        /// Runs once the page is in the visual tree: sets the Save/Cancel buttons and status text
        /// for the current wizard mode and shows the help icon.
        /// </summary>
        private void Base_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckWizardModeForStatusBar();
                ShowInfoIcon();

            }
            catch (Exception)
            {


            }

            finally
            {
                mainWindow.hidebusy();
            }


        }

        #endregion

        /// <summary>
        /// Opens the hyperlink's URI through the shell; Handled stops the event routing further.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Converts the system Question icon handle into a WPF BitmapSource; Int32Rect.Empty takes
        /// the whole icon.
        /// </summary>
        private void ShowInfoIcon()
        {
            Icon icon = SystemIcons.Question;
            BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            lnkIncludeExcludeLink.Source = bitmapSource;
            lnkIncludeExcludeLink.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// In read-only mode, Save and Cancel are collapsed and shrunk to the main window's hide
        /// sizes; otherwise they are restored. The static WizardStatus is set first and then copied
        /// to the status label.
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
                MainWindow.WizardStatus = String.Empty;
            }
            lblStatus.Content = MainWindow.WizardStatus;

        }


        #region PopulateBucketFolders
        /// <summary>
        /// Lists the bucket's top-level "folders" by asking for its objects with Delimiter "/", so
        /// the keys grouped under each first path segment come back as CommonPrefixes. Pages are
        /// followed with Marker/NextMarker while IsTruncated is true.
        /// </summary>
        internal void PopulateBucketFolders()
        {
            //get the config settings
           MainWindow main = (MainWindow)System.Windows.Application.Current.MainWindow;
            // Credentials are looked up by the alias text currently in the main window's combo
            // box; item 0 is used as the access key and item 1 as the secret.
            List<string> cred = globalUtil.ReturnAWSCredentialsByAlias(main.comboAliases.Text);
            gAccessKey = cred[0].ToString();
            gSecretKey = cred[1].ToString();


            //get list of buckets
            AmazonS3Config configS3 = new AmazonS3Config();
            // The static client is replaced, and the previous one disposed, every time folders are
            // listed, so all instances of this page share the last one created.
            if (_weldatoS3Client != null) { _weldatoS3Client.Dispose(); }
            _weldatoS3Client = (AmazonS3Client)AWSClientFactory.CreateAmazonS3Client(gAccessKey, gSecretKey);
            
            try
            {
                var finished = false;
                // Bucket name comes from the active job's Source field.
                var s3Request = new ListObjectsRequest { BucketName = MainWindow.activeBucket.Source, Delimiter = "/" };

                do
                {
                    var response = _weldatoS3Client.ListObjects(s3Request);
                    {
                        var folders = response.CommonPrefixes;
                        // Prefixes are handled in parallel, so additions arrive in no fixed order;
                        // the lock guards the shared list, and the Sort afterwards restores order.
                        Parallel.ForEach(folders, (prefix) =>
                        {
                            var folderName = prefix.ToString();
                            // Example: prefix "photos/" has its last '/' at index 6, so
                            // Substring(0, 6) gives "photos".
                            int size = folderName.LastIndexOf('/');
                            folderName = size > -1 ? folderName.Substring(0, size): folderName;
                            if (folderName != null && folderName.Trim().Length > 0)
                            {
                                lock (theFolderList)
                                {
                                    theFolderList.Add(folderName);
                                }
                            }
                        });


                        if (response.IsTruncated)
                        {
                            // With a delimiter set, the response's NextMarker is the point to
                            // resume listing from on the next request.
                            s3Request.Marker = response.NextMarker;
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                } while (!finished);

                // theFolderList is not cleared before appending, so repeated calls from CancelEdit
                // add names again; Distinct after Sort removes those repeats and keeps the sorted
                // order.
                theFolderList.Sort();
                theFolderList = theFolderList.Where(sx => !string.IsNullOrWhiteSpace(sx)).Distinct().ToList();
                listBoxMyFolders.ItemsSource = theFolderList;
            }
            catch (AmazonS3Exception aamazonS3Exception)
            {
                if (aamazonS3Exception.ErrorCode != null &&
                    (aamazonS3Exception.ErrorCode.Equals("InvalidAccessKeyId") ||
                    aamazonS3Exception.ErrorCode.Equals("InvalidSecurity")))
                {
                }
                // Shows the service's own error text to the user.
                mainWindow.ErrorMessage("Could not list folders", aamazonS3Exception.Message);

            }

        }

        #endregion

        #region CancelButton

        /// <summary>
        /// In ADD mode the unsaved new job is dropped: activeBucket and the grid's active job are
        /// cleared, Recno is reset to -1 and the wizard returns to page 1. In other modes the edit
        /// is rolled back through CancelEdit.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.ADD)
            {

                MainWindow.activeBucket = null;
                mainWindow.stateManagerGrid.ActiveJob = null;
                mainWindow.stateManagerGrid.Recno = -1;
                mainWindow.SetWizardReadOnly();
                mainWindow.LoadWizardPage(1);

            }
            else
            {
                // Revert to original page

                //The following actually does nuffin but is needed to run CancelEdit();
                //in the BackGroundWorker..
                BackgroundWorker worker = new BackgroundWorker();
                // The DoWork step does nothing; the worker serves to run CancelEdit from
                // RunWorkerCompleted.
                worker.DoWork += (s, ev) =>
                {
                    DoNuffin();
                };
                // A BackgroundWorker started on the UI thread raises RunWorkerCompleted on the UI
                // thread, so CancelEdit can touch controls, but only after this click handler has
                // returned.
                worker.RunWorkerCompleted += (s, ev) =>
                {

                    CancelEdit();
                };
                worker.RunWorkerAsync();


            }
        }

        /// <summary>
        /// Restores the rollback copy of the job, reloads the page from it, locks the page in
        /// read-only mode and moves to the Override wizard page.
        /// </summary>
        private void CancelEdit()
        {
            MainWindow.activeBucket = mainWindow.rollbackActiveBucket;

            GetLoaded();
            ReadOnlyMode();

            mainWindow.SetWizardReadOnly();
            MainWindow.WizardStatus = string.Empty;
            CheckWizardModeForStatusBar();
            mainWindow.hidebusy();

            mainWindow.LoadWizardPage((int)MainWindow.Wizard_PageGridPage.Override);
        }

        #endregion

        #region WizardNextButton


        private void btnWizNext_Click(object sender, RoutedEventArgs e)
        {
            // Next and Previous pass the same page value and differ only in the direction flag.
            mainWindow.clickWizardButtonsForNextPrev((int)MainWindow.Wizard_PageGridPage.JobScan_PageGrid, true);

        }

        #endregion
        #region WizardPreviousButton

        private void btnWizPrevious_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.clickWizardButtonsForNextPrev((int)MainWindow.Wizard_PageGridPage.JobScan_PageGrid, false);

        }

        #endregion

        #region radioBackupEverything_Checked

        /// <summary>
        /// Only hides the folder controls; the saved include and exclude strings stay on
        /// activeBucket until ValidateIncludeExcludeStatus clears them at save.
        /// </summary>
        private void radioBackupEverything_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideIncludeExcludeElements();

            }
            catch (Exception)
            {

           
            }
            
        }
        #endregion
        #region radioInclude_Checked

        /// <summary>
        /// Reloads the target list from FolderSubset, so switching between Include and Exclude
        /// swaps the right-hand list between the two saved strings without losing either until
        /// save.
        /// </summary>
        private void radioInclude_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowIncludeExcludeElements();
                chkRootdown.Visibility = Visibility.Visible;
                lblTargetFolders.Content = "Only Backup folder(s)";
                PopulateIncludeFolders();

            }
            catch (Exception)
            {
                
            }
            finally
            {
                mainWindow.hidebusy();
            }
        }
        #endregion
        #region radioExclude_Checked

        private void radioExclude_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowIncludeExcludeElements();
                // Hidden rather than Collapsed, so the checkbox keeps its layout space while out
                // of view.
                chkRootdown.Visibility = Visibility.Hidden;
                lblTargetFolders.Content = "Do NOT backup";
                PopulateExcludeFolders();
            }
            catch (Exception)
            {
            }
            finally
            {
                mainWindow.hidebusy();
            }
        }
        #endregion

        /// <summary>
        /// chkRootdown is not touched here; each radio handler sets its visibility itself.
        /// </summary>
        private void ShowIncludeExcludeElements()
        {
            try
            {
                lblMyFolders.Visibility = Visibility.Visible;
                listBoxMyFolders.Visibility = Visibility.Visible;
                btnRemoveFolder.Visibility = Visibility.Visible;
                btnAddFolder.Visibility = Visibility.Visible;
                lblTargetFolders.Visibility = Visibility.Visible;
                listBoxBucketTarget.Visibility = Visibility.Visible;

                mainWindow.hidebusy();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Also collapses chkRootdown, which ShowIncludeExcludeElements leaves alone.
        /// </summary>
        private void HideIncludeExcludeElements()
        {
            try
            {
                lblMyFolders.Visibility = Visibility.Collapsed;
                listBoxMyFolders.Visibility = Visibility.Collapsed;
                btnRemoveFolder.Visibility = Visibility.Collapsed;
                btnAddFolder.Visibility = Visibility.Collapsed;
                lblTargetFolders.Visibility = Visibility.Collapsed;
                listBoxBucketTarget.Visibility = Visibility.Collapsed;
                chkRootdown.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Checks the selection against activeBucket before saving, and clears the fields the
        /// chosen mode does not use. Include and Exclude each need a non-blank list; Backup
        /// Everything clears both lists and the root-files flag.
        /// </summary>
        private bool ValidateIncludeExcludeStatus()
        {
            string messageString = String.Empty;
            bool bStatus = false;

            if (radioExclude.IsChecked == true)
            {
                // Cleared before the emptiness check, so the flag is false even when validation
                // then fails.
                MainWindow.activeBucket.FolderSubsetPlusRootFiles = false;
                if (MainWindow.activeBucket.ExcludeFolders == null ||
                    MainWindow.activeBucket.ExcludeFolders.Trim().Length < 1)
                {
                    messageString = "No folders excluded." +
                                    "\n\n" +
                                    "You have selected the \"Exclude\" option but have not selected any folders to exclude.";
                    mainWindow.ErrorMessage("No folders selected", messageString);
                    return false;
                }
            }

            if (radioInclude.IsChecked == true)
            {
                if (MainWindow.activeBucket.FolderSubset == null ||
                    MainWindow.activeBucket.FolderSubset.Trim().Length < 1)
                {
                    messageString = "No folders included." +
                                    "\n\n" +
                                    "You have selected the \"Include\" option but have not selected any folders to include.";
                    mainWindow.ErrorMessage("No folders included", messageString);
                    return false;
                }
            }

            // Uses Length without Trim, so whitespace counts as present here. Example:
            // FolderSubset "a" and ExcludeFolders "b" with Include checked leave ExcludeFolders as
            // "".
            if ((MainWindow.activeBucket.FolderSubset != null && MainWindow.activeBucket.FolderSubset.Length > 0) && (MainWindow.activeBucket.ExcludeFolders != null && MainWindow.activeBucket.ExcludeFolders.Length > 0))
            {
                if (radioInclude.IsChecked == true)
                {
                    MainWindow.activeBucket.ExcludeFolders = string.Empty;
                }

                if (radioExclude.IsChecked == true)
                {
                    MainWindow.activeBucket.FolderSubsetPlusRootFiles = false;
                    MainWindow.activeBucket.FolderSubset = string.Empty;
                }
            }


            if (radioBackupEverything.IsChecked == true)
            {
                MainWindow.activeBucket.FolderSubsetPlusRootFiles = false;
                MainWindow.activeBucket.ExcludeFolders = string.Empty;
                MainWindow.activeBucket.FolderSubset = string.Empty;
            }
            bStatus = true;

            return bStatus;
        }

        #region btnSave_Click

        /// <summary>
        /// Validation runs on the UI thread before the worker starts; WizardSave then runs on a
        /// worker thread, and the result is handled on completion.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            bool bStatus = ValidateIncludeExcludeStatus();
            if (!bStatus)
            {
                return;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, ev) =>
            {
                DoSaveWork();
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                btnSave_ClickCompleted();
            };
            worker.RunWorkerAsync();
        }

        private void DoNuffin()
        {

        }


        private void DoSaveWork()
        {
            mainWindow.WizardSave();
        }

        /// <summary>
        /// Reads the outcome from the static WizardSaveResult set by WizardSave. On success the
        /// wizard goes read-only and the jobs list selection is reprocessed; on failure the page
        /// stays editable and the stored failure message is shown.
        /// </summary>
        private void btnSave_ClickCompleted()
        {
            if (MainWindow.WizardSaveResult)
            {
                mainWindow.SetWizardReadOnly();
                MainWindow.WizardStatus = string.Empty;

                mainWindow.JobsListSupreme_SelectionChangedCompleted();
                CheckWizardModeForStatusBar();
                ReadOnlyMode();
            }
            else
            {
                mainWindow.ErrorMessage("Save failed", MainWindow.WizardSaveFailMessage);
            
            }
            mainWindow.hidebusy();
        }

        #endregion



        /// <summary>
        /// Joins every selected left-hand folder into one string, e.g. selecting "a" and "b" gives
        /// "a,b,". With nothing selected, the message depends on whether the bucket name is
        /// missing, the bucket has no folders, or a selection is simply needed.
        /// </summary>
        private void btnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            string newFolder = string.Empty;
            int i;

            if (listBoxMyFolders.SelectedItem != null)
            {
                for (i = 0; i < listBoxMyFolders.SelectedItems.Count; i++)
                {
                    newFolder = newFolder + listBoxMyFolders.SelectedItems[i].ToString() + ",";
                }

                if (theTargetList.Contains(newFolder))
                {
                    mainWindow.ErrorMessage("Folder already exists","You have already added folder," +
                                            " \"" + newFolder + "\".\n\nNo duplicates allowed.");
                    return;
                }
            }
            else
            {
                if (theFolderList == null || theFolderList.Count < 1)
                {
                    string sBucketName = MainWindow.activeBucket.Source;
                    if (sBucketName == null || sBucketName == string.Empty)
                    {
                        mainWindow.ErrorMessage(
                            "No source bucket found",
                            "Please specify a bucket to backup on the \"Configure Line Items Details\" page...");
                        return;
                    }
                    mainWindow.ErrorMessage(
                        "No folders found",
                        "Source bucket \"" + sBucketName + "\" contains no folders...");
                    return;

                }

                mainWindow.ErrorMessage(
                    "No folder selected",
                    "This operation requires a folder to be selected...");
                  return;
            }

            // Continue from here to process multiple folders selected concurrently

            string[] newFolders = newFolder.Split(',');

            // Example: "a,b,".Split(',') gives ["a","b",""]; the empty entry and any name already
            // in the target list are skipped without a message.
            for (int i2 = 0; i2 < newFolders.Length; i2++)
            {
                if (newFolders[i2] != null && newFolders[i2].ToString().Length > 0 &&
                    theTargetList.Contains(newFolders[i2].ToString()) == false)
                {
                    theTargetList.Add(newFolders[i2].ToString());
                }
            }

            // ItemsSource is still null only if populating failed earlier; binding it here makes
            // the first added folder appear.
            if (listBoxBucketTarget.ItemsSource == null)
            {
                listBoxBucketTarget.ItemsSource = theTargetList;
            }
            listBoxBucketTarget.Items.Refresh();

            // Writes the edited list back to activeBucket so that validation and save see it.
            UpdateIncludeExcludeCollection();
        }

        /// <summary>
        /// Removes each selected target entry by value; List.Remove drops the first matching entry.
        /// </summary>
        private void btnRemoveFolder_Click(object sender, RoutedEventArgs e)
        {
            string newFolder = string.Empty;

            if (listBoxBucketTarget.SelectedItem != null)
            {
                var x = (string)listBoxBucketTarget.SelectedItem;

                for (int i = 0; i < listBoxBucketTarget.SelectedItems.Count; i++)
                {
                    theTargetList.Remove(listBoxBucketTarget.SelectedItems[i].ToString());
                }
                
                listBoxBucketTarget.Items.Refresh();
                UpdateIncludeExcludeCollection();
                
            }
            else
            {
                mainWindow.ErrorMessage(
                    "No folder selected",
                    "This operation requires a folder to be selected...");
            }
        }

        /// <summary>
        /// Joins the target list with commas into the field matching the checked radio, e.g. [a,b]
        /// becomes "a,b". With Backup Everything checked, neither field is written.
        /// </summary>
        private void UpdateIncludeExcludeCollection()
        {
            if (radioInclude.IsChecked == true)
            {
                string strList;

                strList = String.Join(",", theTargetList.Select(x => x.ToString()).ToArray());
                MainWindow.activeBucket.FolderSubset = strList;
                chkRootdown.Visibility = Visibility.Visible;
            }
            if (radioExclude.IsChecked == true)
            {
                string strList;

                strList = String.Join(",", theTargetList.Select(x => x.ToString()).ToArray());
                MainWindow.activeBucket.ExcludeFolders = strList;
                chkRootdown.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Both checkbox handlers copy the checkbox state into FolderSubsetPlusRootFiles; GetLoaded
        /// reads it back only for Include jobs.
        /// </summary>
        private void chkRootdown_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.activeBucket.FolderSubsetPlusRootFiles = (bool) chkRootdown.IsChecked;
        }

        /// <summary>
        /// Same assignment as the Unchecked handler, so the stored flag follows the checkbox in
        /// both directions.
        /// </summary>
        private void chkRootdown_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.activeBucket.FolderSubsetPlusRootFiles = (bool)chkRootdown.IsChecked;
        }
    }
}
