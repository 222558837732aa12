/*
 * Lets the user pick the source bucket and the backup type for the wizard's active bucket, and
 * derives the target folder name from both. Construction calls GetLoaded, which reads
 * MainWindow.activeBucket into the page and sets enabled state by wizard mode. Loaded then binds
 * the bucket list once a BackgroundWorker completes, and starts a one-second balloon timer.
 * Choosing a bucket or a type writes into the static MainWindow.activeBucket, rebuilding
 * Destination and the Sync and Snapshot flags. Next checks type, source and target; Save runs
 * MainWindow.WizardSave on a worker thread; Cancel discards or rolls back the bucket depending on
 * ADD mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32.TaskScheduler;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Navigation;
using Telerik.Windows.Controls;
using System.Diagnostics;


namespace DalvaZa.Pages
{
    public partial class ConfigureSource : UserControl
    {
        /// <summary>
        /// Both sizes come straight from the main window's page wrapper; the constructor uses
        /// ScrollViewerHeightSource to size the bucket list.
        /// </summary>
        public double ScrollViewerWidth1
        {
            get { return mainWindow.PageWrapperWidth; }
        }
        public double ScrollViewerHeightSource
        {
            get { return mainWindow.PageWrapperHeightSource; }
        }

        private GlobalUtilities globalUtil = new GlobalUtilities();
        /// <summary>
        /// The cast runs when the control is constructed, so Application.Current.MainWindow must
        /// already be a MainWindow by then or construction throws InvalidCastException.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
        /// <summary>
        /// Driven only by SyncOnTimer, so the list selection is re-synced once, one second after
        /// the list loads.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Balloon timer, created lazily in Base_LoadedCompleted and stopped in Base_Unloaded.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Refreshed from MainWindow.activeBucket by updateActiveBucket; it backs the DataContext,
        /// the combo and the target box, while several handlers write to MainWindow.activeBucket
        /// directly.
        /// </summary>
        private Bucket activeBucket;
        // True while SetBackupType selects the stored type, so the selection does not rebuild the
        // stored target folder.
        private bool bSettingBackupType;

        public ConfigureSource()
        {
            // Any failure to hide the busy indicator is ignored so construction continues.
            try { mainWindow.hidebusy(); } catch (Exception) { }
            Loaded += Base_Loaded;
            Unloaded += Base_Unloaded;
            // Must run before the next line and GetLoaded, since both touch controls that are
            // declared in XAML.
            InitializeComponent();
            this.BucketListSupremeWizard.Height = ScrollViewerHeightSource;
            GetLoaded();
        }

        /// <summary>
        /// The bucket must be read first, because SetBackupType and SetBackupTarget dereference the
        /// field. SetBackupTarget has no guard, so this path needs MainWindow.activeBucket to be
        /// set. btnCancel_Click calls it again after a rollback.
        /// </summary>
        private void GetLoaded()
        {
            updateActiveBucket();
            // XAML bindings on this page resolve against the active bucket.
            this.DataContext = activeBucket;
            showHyperLink();
            // SetBackupType runs with bSettingBackupType set, so its combo change does not call
            // UpdateTarget. SetBackupTarget then shows the stored Destination unchanged.
            SetBackupType();
            SetBackupTarget();
            // READONLY mode is read-only. Every other wizard mode makes the type and target
            // editable.
            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.READONLY) { ReadOnlyMode(); } else { EditMode(); }
            CheckWizardModeForStatusBar();
        }

        /// <summary>
        /// Selects the list row equal to the bucket's Source, then sets the index and scrolls it
        /// into view. Failures while setting the index report Error #39. A null
        /// MainWindow.activeBucket throws at the first check and is silently ignored.
        /// </summary>
        private void SynchronizeListWithObjectSourceBucket()
        {
            try
            {
                if (MainWindow.activeBucket.Source != null)
                {
                    this.BucketListSupremeWizard.SelectedItem = MainWindow.activeBucket.Source;
                    try
                    {
                        // IndexOf returns -1 when Source is not among the items, and assigning -1
                        // leaves no row selected.
                        int indx = this.BucketListSupremeWizard.Items.IndexOf(MainWindow.activeBucket.Source);
                        this.BucketListSupremeWizard.SelectedIndex = indx;
                        this.BucketListSupremeWizard.ScrollIntoView(MainWindow.activeBucket.Source);
                    }
                    catch (Exception ex)
                    {
                        mainWindow.ErrorMessage("Exception encountered", "Error #39: " + ex.Message);
                    }
                }
            }
            catch (Exception) { }
        }

        private void CheckWizardModeForStatusBar()
        {
            // READONLY mode hides and shrinks Save and Cancel and disables the bucket list. Other
            // modes show Cancel but leave Save as it is.
            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.READONLY)
            {
                btnSave.Visibility = System.Windows.Visibility.Hidden;
                // Hidden still reserves layout space, so the buttons are also shrunk to the hide
                // sizes.
                btnSave.Width = MainWindow.buttonWidthHide;
                btnSave.Height = MainWindow.buttonHeightHide;
                btnCancel.Visibility = System.Windows.Visibility.Hidden;
                btnCancel.Width = MainWindow.buttonWidthHide;
                btnCancel.Height = MainWindow.buttonHeightHide;
                MainWindow.WizardStatus = MainWindow.wizardReadOnly;
                this.BucketListSupremeWizard.IsEnabled = false;
            }
            else
            {
                btnCancel.Visibility = System.Windows.Visibility.Visible;
                btnCancel.Width = MainWindow.buttonWidthNormal;
                btnCancel.Height = MainWindow.buttonHeightNormal;
                MainWindow.WizardStatus = string.Empty;
                this.BucketListSupremeWizard.IsEnabled = true;
            }
            // WizardStatus is static, so the label shows either wizardReadOnly or an empty string,
            // as set above.
            lblStatus.Content = MainWindow.WizardStatus;
        }

        private void SetBackupTarget()
        {
            this.BucketTargetFolder.Text = activeBucket.Destination;
        }

        /// <summary>
        /// Sync is checked before Snapshot, so a bucket with both flags shows index 1. With neither
        /// flag set, ADD mode leaves the combo empty at -1, which btnWizNext_Click later rejects.
        /// Every other mode selects index 0.
        /// </summary>
        private void SetBackupType()
        {
            bSettingBackupType = true;
            try
            {
                if (activeBucket.Sync == true)
                {
                    comboBackupType.SelectedIndex = 1;
                    return;
                }
                if (activeBucket.Snapshot == true)
                {
                    comboBackupType.SelectedIndex = 2;
                    return;
                }
                if (MainWindow.wizardMode == MainWindow.wizardModeEnum.ADD)
                {
                    if (MainWindow.skipBackupTypeBalloon == false)
                    {
                        comboBackupType.SelectedIndex = -1;
                        comboBackupType.SelectedItem = string.Empty;
                        return;
                    }
                    comboBackupType.SelectedIndex = -1;
                    comboBackupType.SelectedItem = string.Empty;
                    return;
                }
                comboBackupType.SelectedIndex = 0;
                return;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown; the finally block still clears
                // the flag on every return path.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                bSettingBackupType = false;
            }
        }     
        
        /// <summary>
        /// Only the type combo and the target box are toggled; the bucket list's enabled state is
        /// set in CheckWizardModeForStatusBar.
        /// </summary>
        internal void EditMode()
        {
            this.comboBackupType.IsEnabled = true;
            this.BucketTargetFolder.IsEnabled = true;
        }

        internal void ReadOnlyMode()
        {
            this.comboBackupType.IsEnabled = false;
            this.BucketTargetFolder.IsEnabled = false;
        }

        private void showHyperLink()
        {
            System.Drawing.Icon icon = System.Drawing.SystemIcons.Question;
            // Converts the system question icon into a WPF BitmapSource through its handle;
            // Int32Rect.Empty takes the whole icon.
            BitmapSource icoSrc = Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            linkBackupTypes.Source = icoSrc;
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Opens the link's absolute URI as a new process, and Handled stops further navigation
			// handling of the event.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}

        private void Base_Unloaded(object sender, RoutedEventArgs e)
        {
            // Base_LoadedCompleted starts the balloon timer again on the next Loaded.
            if (timer != null) { timer.Stop(); }
        }

        /// <summary>
        /// The empty body exists only so a BackgroundWorker has work to finish. Its completion then
        /// runs the loading steps after Loaded returns.
        /// </summary>
        private static void ShowProgressEmptyStaticMethodTrick()
        {
        }

        private void Base_Loaded(object sender, RoutedEventArgs e)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, ev) => { ShowProgressEmptyStaticMethodTrick(); };
            // A worker started on the UI thread raises RunWorkerCompleted on that thread's
            // context, so Base_LoadedCompleted can touch controls.
            bw.RunWorkerCompleted += (s, ev) => { Base_LoadedCompleted(); };
            bw.RunWorkerAsync();
        }

        private void Base_LoadedCompleted()
        {
            // Binding comes first so that the region, status and source text apply to a populated
            // list.
            BindBucketList();
            UpdateBucketSourceRegion();
            CheckWizardModeForStatusBar();
            try { BucketSource.Text = MainWindow.activeBucket.Source; } catch (Exception) { }
            
            mainWindow.hidebusy();

            #region Balloon
            if (timer == null) { timer = new DispatcherTimer(); }
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.IsEnabled = true;
            // Removing before adding keeps repeated Loaded events from stacking handlers; removing
            // a handler that was never attached does not throw.
            try { timer.Tick -= Timer_TickBalloonBucketList; } catch (Exception) { }
            timer.Tick += Timer_TickBalloonBucketList;            
            #endregion
        }

        /// <summary>
        /// Runs each second. If the source text has more than one character, the tick returns and
        /// the timer keeps running. Otherwise the balloon shows once and the timer stops: text ""
        /// gives length 0, which shows the balloon; "ab" skips it.
        /// </summary>
        private void Timer_TickBalloonBucketList(object sender, EventArgs e)
        {
            if (BucketSource.Text != null && BucketSource.Text.ToString().Length > 1) { return; }
            mainWindow.EnterBucketListingRadListBalloon(); timer.Stop();
        }

        #region Misc

        /// <summary>
        /// The region label is looked up by bucket name through MainWindow.GetBucketRegion. On any
        /// exception the label keeps its previous content.
        /// </summary>
        private void UpdateBucketSourceRegion()
        {
            try
            {
                if (activeBucket.Source != null)
                {
                    string bucketName = activeBucket.Source.ToString();
                    this.BucketSourceRegion.Content = MainWindow.GetBucketRegion(bucketName);
                }
            }
            catch (Exception) { }
        }

        internal void updateActiveBucket()
        {
            this.activeBucket = MainWindow.activeBucket;
        }

        /// <summary>
        /// The bucket list is fetched only if MainWindow has none yet; RefreshBucketList always
        /// fetches it again. The local mainWindow shadows the field but is taken from the same
        /// source.
        /// </summary>
        private void BindBucketList()
        {
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            if (mainWindow.theBucketList == null) { mainWindow.ListBuckets(); }
            this.BucketListSupremeWizard.ItemsSource = mainWindow.theBucketList;
        }

        private void RefreshBucketList()
        {
            try
            {
                MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
                mainWindow.ListBuckets();
                this.BucketListSupremeWizard.ItemsSource = mainWindow.theBucketList;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Local error box; the rest of this page uses mainWindow.ErrorMessage.
        /// </summary>
        private void ErrorMessage(string caption, string msg)
        {
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Error;
            MessageBox.Show(msg, caption, button, icon);
        }
        #endregion

        #region BucketList

        /// <summary>
        /// A null field sends the wizard back to page 1 with an error. The WaitCursor is disposed
        /// by the using block, so the cursor is restored even if the work throws.
        /// </summary>
        internal void BucketListSupremeWizard_SelectionChangedWizard(object sender, SelectionChangedEventArgs e)
        {
            if (activeBucket == null)
            {
                mainWindow.ErrorMessage("No active bucket", "No bucket selected.");
                mainWindow.LoadWizardPage(1);
                return;
            }
            // Selection changes are ignored in READONLY mode, where the list is also disabled.
            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.READONLY) { return; }
            using (new WaitCursor())
            {
                this.SelectionChangedBucketListPartII();
            }
        }

        private void listBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Selection is re-synced one second later through dispatcherTimer, not immediately.
            this.SyncOnTimer();
        }

        /// <summary>
        /// First asks for confirmation when an existing source changes while folder filters are
        /// set. It then updates the source text, Source, Destination and region, and reselects the
        /// list row. Each step has its own try, so one failure does not skip the later ones.
        /// </summary>
        private void SelectionChangedBucketListPartII()
        {            
            bool EntererInfo = true;
            string Selection = string.Empty;
            try
            {
                #region Have active bucket been selected
                try
                {
                    // A null SelectedItem throws here, and the empty catch below then skips the
                    // prompt.
                    Selection = this.BucketListSupremeWizard.SelectedItem.ToString();
                    // The prompt applies only when both the new selection and the old Source are
                    // non-empty and they differ.
                    if(Selection!=null && Selection.Length>0 && MainWindow.activeBucket.Source!=null && MainWindow.activeBucket.Source.Length>0 && Selection != MainWindow.activeBucket.Source)
                    {
                        //if previously ecluded or included folders are no longer valid as the bucket just changed, warn let the user know of this fact and disable the excluded and included folders.
                        if ((MainWindow.activeBucket.ExcludeFolders != null && MainWindow.activeBucket.ExcludeFolders.Length>0) || (MainWindow.activeBucket.FolderSubset != null && MainWindow.activeBucket.FolderSubset.Length > 0))
                        {
                            string msg = string.Empty;
                            if (MainWindow.activeBucket.ExcludeFolders != null && MainWindow.activeBucket.ExcludeFolders.Trim().Length > 0)
                            {
                                List<string> lst = new List<string>();
                                string exludeFolders = MainWindow.activeBucket.ExcludeFolders;
                                // The count is the number of comma-separated entries: "a,b,c"
                                // gives 3 and the plural message.
                                lst = new List<string>(exludeFolders.Split(',').Select(fieldname => fieldname.ToString()));
                                int count = lst.Count;
                                if (count > 1)
                                {
                                    msg = "If you change the source bucket the " + count.ToString() + " folders you chose to EXCLUDE will no longer apply. The line item will be set to \"Backup Everything\".\n\nYou can select folders to INCLUDE or EXCLUDE on the next page of the wizard.";
                                }
                                else { msg = "If you change the source bucket the " + count.ToString() + " folder you chose to EXCLUDE will no longer apply. The line item will be set to \"Backup Everything\".\n\nYou can select folders to INCLUDE or EXCLUDE on the next page of the wizard."; }
                            }
                            // When both filters are set, this include message replaces the exclude
                            // message built above.
                            if (MainWindow.activeBucket.FolderSubset != null && MainWindow.activeBucket.FolderSubset.Trim().Length > 0)
                            {
                                List<string> lstSubset = new List<string>();
                                string inludeFolders = MainWindow.activeBucket.FolderSubset;
                                lstSubset = new List<string>(inludeFolders.Split(',').Select(fieldname => fieldname.ToString()));
                                int countSubset = lstSubset.Count;
                                if (countSubset > 1)
                                {
                                    msg = "If you change the source bucket the " + countSubset.ToString() + " folders you chose to INCLUDE will no longer apply. The line item will be set to \"Backup Everything\".\n\nYou can select folders to INCLUDE or EXCLUDE on the next page of the wizard.";
                                }
                                else { msg = "If you change the source bucket the " + countSubset.ToString() + " folder you chose to INCLUDE will no longer apply. The line item will be set to \"Backup Everything\".\n\nYou can select folders to INCLUDE or EXCLUDE on the next page of the wizard."; }
                            }
                            string caption = "Confirmation Required";
                            MessageBoxButton button = MessageBoxButton.OKCancel;
                            MessageBoxImage icon = MessageBoxImage.Question;
                            MessageBoxResult result;
                            result = MessageBox.Show(msg, caption, button, icon);
                            bool proceed = false;
                            switch (result)
                            {
                                case MessageBoxResult.OK:
                                    proceed = true;
                                    break;
                                case MessageBoxResult.Cancel:
                                    proceed = false;
                                    // Cancel puts the list back on the old Source. The return
                                    // below still passes through the outer finally, so hidebusy
                                    // and EnterBucketBackupType run anyway.
                                    this.BucketListSupremeWizard.SelectedItem = MainWindow.activeBucket.Source;
                                    break;
                            }
                            if (proceed == false) { return; }
                            // On OK both filters are cleared before the new source is applied.
                            MainWindow.activeBucket.ExcludeFolders = string.Empty;
                            MainWindow.activeBucket.FolderSubset = string.Empty;
                        }
                    }
                }
                catch (Exception)
                {
                }

               
               


                try
                {
                    this.BucketSource.Text = this.BucketListSupremeWizard.SelectedItem.ToString();
                    mainWindow.PopBalloon();
                    EntererInfo = true;
                }
                catch (Exception)
                {
                }

                try
                {
                    // UpdateTarget runs after Source is set and rebuilds Destination from
                    // MainWindow.activeBucket.Source.
                    activeBucket.Source = this.BucketListSupremeWizard.SelectedItem.ToString();
                    UpdateTarget();
                }
                catch (Exception)
                {
                }
                try
                {
                    UpdateBucketSourceRegion();
                }
                catch (Exception)
                {
                }

                try
                {
                    SynchronizeListWithObjectSourceBucket();
                }
                catch (Exception) { }
                #endregion
            }
            catch (Exception) { }
            finally
            {
                // EntererInfo starts true and is never set false, so the balloon flow advances to
                // the backup type after every selection change.
                mainWindow.hidebusy();
                if (EntererInfo) { mainWindow.EnterBucketBackupType(); }
            }
        }

        /// <summary>
        /// The handler is removed before it is added so it is attached at most once. The timer is
        /// then started with a one-second interval.
        /// </summary>
        private void SyncOnTimer()
        {
            try { this.dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick); }
            catch (Exception) { }
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            SynchronizeListWithObjectSourceBucket();
            // Stopping after the first tick makes the sync a one-shot.
            dispatcherTimer.Stop();
        }
        #endregion

        /// <summary>
        /// In ADD mode the new bucket is discarded and the wizard returns to page 1. Otherwise the
        /// rollback copy becomes active and the page reloads from it. GetLoaded picks edit or
        /// read-only mode before SetWizardReadOnly runs, and the status bar is refreshed after it.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.PopBalloon();
            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.ADD)
            {
                MainWindow.activeBucket = null;
                mainWindow.SetWizardReadOnly();
                mainWindow.LoadWizardPage(1);
                return;
            }
            MainWindow.activeBucket = mainWindow.rollbackActiveBucket;
            GetLoaded();
            mainWindow.SetWizardReadOnly();
            MainWindow.WizardStatus = string.Empty;
            CheckWizardModeForStatusBar();
        }

        /// <summary>
        /// Checks run in order: a backup type is chosen, then the source is non-empty, then a
        /// target exists. Non-blank target text, trimmed, overrides Destination; "  photos-snapshot
        /// " becomes "photos-snapshot". A blank box keeps the earlier Destination, and an error
        /// appears only if that is empty too.
        /// </summary>
        private void btnWizNext_Click(object sender, RoutedEventArgs e)
        {
            if (comboBackupType.SelectedIndex == -1) { mainWindow.ShowErrorMessage("No backup type selected", "Please select a backup type from the dropdown."); comboBackupType.Focus(); return; }
            mainWindow.PopBalloon();
            if (MainWindow.activeBucket.Source == null || MainWindow.activeBucket.Source.Length < 1) { mainWindow.ErrorMessage("Source is required", "Please select a source bucket from the \"My Buckets\" list on your left.\n\nA source bucket is the bucket you wish to backup."); return; }
            if (BucketTargetFolder.Text != null && BucketTargetFolder.Text.ToString().Trim().Length>0)
            {
                MainWindow.activeBucket.Destination = BucketTargetFolder.Text.ToString().Trim();
            }
            if (MainWindow.activeBucket.Destination == null || MainWindow.activeBucket.Destination.Length < 1) { mainWindow.ErrorMessage("Target folder is required", "Please specify a target folder.\n\nA target folder will contain your backed up files. Your target folder will be placed in the following bucket: " + MainWindow.targetBackupBucket); return; }
            mainWindow.clickWizardButtonsForNextPrev(1, false);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // DoSaveWork runs on a thread-pool thread, so MainWindow.WizardSave executes off the
            // UI thread. The result is read back from static fields on completion.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, ev) => { DoSaveWork(); };
            bw.RunWorkerCompleted += (s, ev) => { btnSave_ClickCompleted(); };
            bw.RunWorkerAsync();
        }

        private void DoSaveWork()
        {
            mainWindow.WizardSave();
        }

        private void btnSave_ClickCompleted()
        {
            // On success the wizard goes read-only, the status clears, the jobs selection is
            // refreshed and the buttons follow the new mode. On failure the stored fail message is
            // shown. The busy indicator is hidden in both cases.
            if(MainWindow.WizardSaveResult)
            {
            mainWindow.SetWizardReadOnly();
                MainWindow.WizardStatus = string.Empty;
                mainWindow.JobsListSupreme_SelectionChangedCompleted();
                CheckWizardModeForStatusBar();
            }
            else
            {
                mainWindow.ErrorMessage("Save failed", MainWindow.WizardSaveFailMessage);
            }
            mainWindow.hidebusy();
        }

        private void comboBackupType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Programmatic selection from SetBackupType does not rebuild the target. The balloon
            // flag below is still set for every change, including that one.
            if (!bSettingBackupType) { UpdateTarget(); }
            MainWindow.skipBackupTypeBalloon = true;
            mainWindow.PopBalloon();
        }

        /// <summary>
        /// Returns when there is no source. Otherwise Destination becomes Source, then "-", then
        /// the trimmed, lower-cased type name. For Source "photos" and item "Snapshot" this gives
        /// "photos-snapshot", with Snapshot true and Sync false. Any type text other than the three
        /// cases still sets Destination but leaves both flags unchanged.
        /// </summary>
        private void UpdateTarget()
        {
            if (MainWindow.activeBucket.Source == null || MainWindow.activeBucket.Source.Trim().Length<1){ return; }
            // Inside SelectionChanged the combo's Text may still hold the previous item, so the
            // type is read from the selected item.
            string backupType = comboBackupType.SelectedItem is ContentControl ? ((ContentControl)comboBackupType.SelectedItem).Content.ToString() : comboBackupType.Text;
            MainWindow.activeBucket.Destination = MainWindow.activeBucket.Source + "-" + backupType.Trim().ToLower().ToString();
            BucketTargetFolder.Text = MainWindow.activeBucket.Destination;
            switch (backupType.Trim().ToLower().ToString())
            {
                case "synchronized":
                    MainWindow.activeBucket.Sync = true;
                    MainWindow.activeBucket.Snapshot = false;                    
                    break;
                case "cumulative":
                    MainWindow.activeBucket.Sync = false;
                    MainWindow.activeBucket.Snapshot = false;
                    break;
                case "snapshot":
                    MainWindow.activeBucket.Snapshot = true;
                    MainWindow.activeBucket.Sync = false;
                    break;
            }
        }

        private void btnWizPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Only re-syncs the list selection to the bucket's Source; this handler does not
            // navigate.
            SynchronizeListWithObjectSourceBucket();
        }

        private void btnBucketRefresher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Fetches the bucket list again and rebinds the list; any exception is swallowed.
                RefreshBucketList();
            }
            catch (Exception) { }
        }
    }
}
