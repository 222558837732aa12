/*
 * Code-behind for a page that lists a backup job's line items (Bucket objects from
 * mainWindow.theBuckets) in a grid and drives the main window's line-item wizard. Selecting a row
 * deep-copies the Bucket into MainWindow.activeBucket and into a separate rollback copy. It also
 * records the job name and row index in stateManagerGrid, so DataLoaded can reselect that row when
 * the grid reloads for the same job. The New, Edit and Delete buttons switch the wizard mode, and
 * Delete runs mainWindow.WizardDelete on a background thread before rebinding the grid. SetStatus
 * recomputes the status label after each of these actions.
 */
using Amazon;
using Amazon.IdentityManagement;
using Amazon.IdentityManagement.Model;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DalvaZa.Pages
{
    /// <summary>
    /// Interaction logic for BucketListing.xaml
    /// </summary>
    public partial class BucketListing : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Read live from the main window on every get, so bindings through DataContext = this see
        /// its current PageWrapperWidth.
        /// </summary>
        public double ScrollViewerWidth1
        {
            get
            {
                return mainWindow.PageWrapperWidth;
            }
        }

        /// <summary>
        /// Initialized during construction by casting the application's main window, so the page
        /// can only be built while that window is a MainWindow; any other window type makes the
        /// cast throw.
        /// </summary>
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// Created lazily by SetStatus and reused across calls, so at most one timer exists per
        /// page instance.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer = null;

        public BucketListing()
        {
            // DataContext must point to ourselves to allow our dependency properties
            // to get throught to our own UI
            //
            this.DataContext = this;

            // hidebusy is wrapped because the main window may no longer be usable at this point,
            // and the page should still build.
            try
            {
                mainWindow.hidebusy();
            }
            catch (Exception)
            {
                //we're probably shutting down
            }

            this.Loaded += new RoutedEventHandler(Base_Loaded);
            this.Unloaded += Base_Unloaded;
            
            InitializeComponent();

            // SetStatus writes to lblStatus, which only exists after InitializeComponent, so this
            // call must stay below it.
            SetStatus();

            showHyperLink();
        }

        /// <summary>
        /// Converts the Windows question-mark system icon from a GDI icon handle into a WPF
        /// BitmapSource for the help image next to the link.
        /// </summary>
        private void showHyperLink()
        {
            System.Drawing.Icon hyperlinkicon = System.Drawing.SystemIcons.Question;
            BitmapSource imgSrcHand = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(hyperlinkicon.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            iconGlobalBucketHelp.Source = imgSrcHand;
        }

        /// <summary>
        /// Opens the link's URI with the shell's default handler, and marks the event handled so
        /// the hosting navigation doesn't also try to navigate to it.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Checks run in order of precedence and the first match returns: a missing key or alias,
        /// then a missing active job, then no selected line item, then ADD, then EDIT, else
        /// read-only. The ADD and EDIT branches change only the text, so the label keeps whatever
        /// Foreground an earlier call set.
        /// </summary>
        internal void SetStatus()
        {
            string statusNewLine = @"STATUS: Line item wizard is in ADD MODE";
            string statusEditLine = @"STATUS: Line item wizard is in EDIT MODE";
            string statusNoLineItem = @"STATUS: No line item selected. Please select or create a line item to access the line item wizard.";
            string statusNoActiveBackupJob = @"STATUS: No active backup job. Please create or select a backup job.";
            string statusMissingActiveAlias = "STATUS: No active alias.\nYou must select or create an alias before continuing.\nAn alias represents an AWS Keypair (Access & Secret Key)";
            string statusReadOnly = @"STATUS: Line item wizard is in view-only mode. To create or edit a line item please use the ""New"" or ""Edit"" line items buttons.";

            // A key or alias that is null, empty or only whitespace counts as missing; for
            // example, an alias of "  " trims to length 0 and shows the red message.
            if (
                mainWindow.txtAmazonAccessKey.Text == null
                ||
                mainWindow.txtAmazonAccessKey.Text.Trim().Length < 1
                ||
                mainWindow.comboAliases.Text == null
                ||
                mainWindow.comboAliases.Text.Trim().Length < 1
                )
            {
                lblStatus.Foreground = Brushes.Red;
                lblStatus.Content = statusMissingActiveAlias;
                mainWindow.EnterAWSAccessKeyBalloon();
                return;
            }

            if (
                    mainWindow.lblActiveBackupJob.Content == null
                    ||
                    mainWindow.lblActiveBackupJob.Content.ToString().Trim().Length < 1
                )
            {
                lblStatus.Foreground = Brushes.Red;
                lblStatus.Content = statusNoActiveBackupJob;
                return;
            }
            
            // With a job but no selected bucket, a one-second timer is armed that shows the "new
            // line item" balloon once.
            if (MainWindow.activeBucket == null)
            {
                lblStatus.Foreground = Brushes.Purple;
                lblStatus.Content = statusNoLineItem;
                if (timer == null)
                {
                    timer = new System.Windows.Threading.DispatcherTimer();
                }
                timer.Interval = System.TimeSpan.FromMilliseconds(1000);
                    timer.IsEnabled = true;
                    // Removing before adding keeps exactly one Tick handler on the reused timer,
                    // however many times SetStatus runs; removing a handler that was never
                    // attached does nothing.
                    try
                    {
                        timer.Tick -= new EventHandler(Timer_TickNewLineItem);
                    }
                    catch (Exception)
                    {
                        //release from the stack
                    }
                    timer.Tick += new EventHandler(Timer_TickNewLineItem);

                return;
            }

            // wizardMode is static on MainWindow, so it reflects whatever mode the wizard was last
            // switched to, from any page.
            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.ADD)
            {
                lblStatus.Content = statusNewLine;
                return;
            }

            if (MainWindow.wizardMode == MainWindow.wizardModeEnum.EDIT)
            {
                lblStatus.Content = statusEditLine;
                return;
            }

            // Reached for any wizard mode other than ADD or EDIT.
            lblStatus.Foreground = Brushes.Purple;
            lblStatus.Content = statusReadOnly;

            return;
        }

        /// <summary>
        /// Dismisses any balloon this page raised, so it doesn't stay over the next page.
        /// </summary>
        private void Base_Unloaded(object sender, RoutedEventArgs e)
        {
            mainWindow.PopBalloon();
        }

        /// <summary>
        /// Stops after the first tick, so the balloon appears once per SetStatus call that
        /// re-enables the timer.
        /// </summary>
        private void Timer_TickNewLineItem(object sender, EventArgs e)
        {
            mainWindow.EnterNewLineItemButtonBalloon();
            timer.Stop();
        }

        /// <summary>
        /// Rebinds the grid to the shared collection each time the page is loaded, so it shows the
        /// current job's items.
        /// </summary>
        private void Base_Loaded(object sender, RoutedEventArgs e)
        {
            RadGridViewBucketsForJob.ItemsSource = mainWindow.theBuckets;

            try
            {
                mainWindow.pageTransitionControl.ActivateScrollViewer(true);
            }
            catch (Exception)
            {
                //release from the stack
            }            
            mainWindow.hidebusy();         
        }

        /// <summary>
        /// Round-trips the object through BinaryFormatter in memory, which yields a new object
        /// graph with no references shared with the input; T must be serializable, otherwise
        /// Serialize throws.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                ms.Position = 0;

                return (T)formatter.Deserialize(ms);
            }
        }

        private void RadGridViewBucketsForJob_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            try
            {
                if (RadGridViewBucketsForJob.SelectedItem != null)
                {
                    Bucket selectedBucket = (Bucket)RadGridViewBucketsForJob.SelectedItem;
                    // Two separate copies: the wizard works on activeBucket, while
                    // rollbackActiveBucket keeps the values as selected, and neither is the grid's
                    // own row object.
                    MainWindow.activeBucket = DeepClone(selectedBucket);
                    mainWindow.rollbackActiveBucket = DeepClone<Bucket>(selectedBucket);

                    mainWindow.stateManagerGrid.ActiveJob = mainWindow.lblActiveBackupJob.Content.ToString();
                    // Recno is the row's position in the grid's Items; selecting the third row
                    // stores 2.
                    mainWindow.stateManagerGrid.Recno = RadGridViewBucketsForJob.Items.IndexOf(RadGridViewBucketsForJob.SelectedItem);
                }
                else if (MainWindow.activeBucket == null || MainWindow.activeBucket.Source == null)
                {
                    // When the selection is cleared and no real bucket is active, an empty Bucket
                    // and a reset state (no job, Recno -1) take its place. A cleared selection
                    // while an active bucket with a Source exists leaves that bucket alone.
                    MainWindow.activeBucket = new Bucket();
                    mainWindow.stateManagerGrid.ActiveJob = string.Empty;
                    mainWindow.stateManagerGrid.Recno = -1;
                }
            }
            catch (Exception ex)
            {
                mainWindow.ErrorMessage("Unexpected error encountered", "Error message: " + ex.Message);  
            }
            finally
            {
                // Runs even after an error, so the status label always matches the new selection
                // state.
                SetStatus();
            }
        }

        private void RadGridViewBucketsForJob_DataLoaded(object sender, EventArgs e)
        {
            try
            {
                if (mainWindow.stateManagerGrid != null)
                {
                    String myJob = mainWindow.lblActiveBackupJob.Content.ToString();

                    // Restoration happens only when the grid reloads for the job that was active
                    // at selection time; for any other job the grid keeps its default selection.
                    if (myJob == mainWindow.stateManagerGrid.ActiveJob)
                    {
                        try
                        {
                            RadGridViewBucketsForJob.SelectedItem = MainWindow.activeBucket;
                            RadGridViewBucketsForJob.CurrentItem = MainWindow.activeBucket;
                            RadGridViewBucketsForJob.ScrollIntoView(RadGridViewBucketsForJob.SelectedItem);
                            // Besides selecting the active bucket, the saved row index is scrolled
                            // into view; failures here are ignored so a reload never raises an
                            // error.
                            RadGridViewBucketsForJob.BringIndexIntoView(mainWindow.stateManagerGrid.Recno);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnNewLineItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int itemCount = RadGridViewBucketsForJob.Items.ItemCount;

                // With 25 items already present the add is refused; with 24 it proceeds and
                // creates the 25th.
                if (itemCount >= 25)
                {
                    mainWindow.ShowErrorMessage("Line item limit reached", "Backup jobs may only contain 25 line items.\n\nPlease create a new backup job to add more line items.");
                    mainWindow.EnterNewJobBalloon();
                    return;
                }

            }
            catch (Exception)
            {
            }

            try
            {
                MainWindow.WizardStatus = String.Empty;
                mainWindow.SetWizardAdd();

                MainWindow.activeBucket = new Bucket();

                try
                {
                    RadGridViewBucketsForJob.UnselectAll();
                    // activeBucket is set again and the grid state cleared after UnselectAll, so
                    // the wizard starts from an empty Bucket with no remembered row.
                    MainWindow.activeBucket = new Bucket();
                    mainWindow.stateManagerGrid.ActiveJob = string.Empty;
                    mainWindow.stateManagerGrid.Recno = -1;
                }
                catch (Exception)
                {
                    //no selected line item
                } 
                
                mainWindow.PopBalloon();
                SetStatus();
                mainWindow.LoadWizardPage(2);
            }
            catch (Exception ex)
            {
                mainWindow.ErrorMessage("Exception encountered","An unexpected error occurred. Message: " + ex.Message);
            }
        }

        private void btnEditLineItem_Click(object sender, RoutedEventArgs e)
        {
            Bucket selectedBucket = (Bucket)RadGridViewBucketsForJob.SelectedItem;

            // Edit needs both a selected row with a Source and an active bucket; the wizard then
            // edits the clone made when the row was selected.
            if (MainWindow.activeBucket == null || selectedBucket == null || selectedBucket.Source == null)
            {
                mainWindow.ErrorMessage("No line item selected", "No line item selected.\n\nIf you wish to edit a line item please select it from the list first..");
                return;
            }

            // The key boxes are locked while the wizard works on the selected line item.
            mainWindow.txtAmazonAccessKey.IsEnabled = false;
            mainWindow.txtAmazonSecretKey.IsEnabled = false;

            MainWindow.WizardStatus = String.Empty;

            mainWindow.SetWizardEdit();

            SetStatus();

            mainWindow.LoadWizardPage(2);
        }

        private void btnDeleteLineItem_Click(object sender, RoutedEventArgs e)
        {
            string messageBoxText = "Are you sure you wish to delete this line item from the backup job?";
            string caption = "Confirmation Required";

            MessageBoxButton button = MessageBoxButton.OKCancel;
            MessageBoxImage icon = MessageBoxImage.Question;

            MessageBoxResult result;
            bool deleteit = false;

            // Only OK sets deleteit; any other result leaves it false, and the method returns
            // without deleting.
            result = MessageBox.Show(messageBoxText, caption, button, icon);

            switch (result)
            {
                case MessageBoxResult.OK:
                    deleteit = true;
                    break;
                case MessageBoxResult.Cancel:
                    deleteit = false;
                    break;
            }

            if (deleteit == false)
            {
                return;
            }

            // The selection is checked only after the user confirms, so the dialog appears even
            // when nothing is selected.
            Bucket selectedBucket = (Bucket)RadGridViewBucketsForJob.SelectedItem;

            if (MainWindow.activeBucket == null || selectedBucket == null || selectedBucket.Source == null)
            {
                mainWindow.ErrorMessage("No line item selected", "No line item selected.\n\nIf you wish to delete a line item please select it from the list first..");
                return;
            }

            mainWindow.txtAmazonAccessKey.IsEnabled = false;
            mainWindow.txtAmazonSecretKey.IsEnabled = false;

            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread because the worker is started from it, so the completion handler can touch
            // controls.
            BackgroundWorker bw = new BackgroundWorker();

            // what to do in the background thread
            bw.DoWork += new DoWorkEventHandler(delegate(object s, DoWorkEventArgs ev)
            {
                DoDeleteWork();
            });

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object s, RunWorkerCompletedEventArgs ev)
            {
                btnDelete_ClickCompleted();
            });

            // kick off asynchronous operation
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Runs off the UI thread; WizardDelete reports its outcome through
        /// MainWindow.WizardSaveResult and WizardSaveFailMessage, which the completion handler
        /// reads.
        /// </summary>
        private void DoDeleteWork()
        {
            mainWindow.WizardDelete();
        }

        private void btnDelete_ClickCompleted()
        {
            try
            {
                // On success the wizard returns to read-only mode and the grid is rebound to
                // reflect the removal; on failure the stored failure message is shown.
                if (MainWindow.WizardSaveResult)
                {
                    mainWindow.SetWizardReadOnly();
                    MainWindow.WizardStatus = String.Empty;
                    mainWindow.RebindBucketListingGrid();
                }
                else
                {
                    mainWindow.ErrorMessage("Delete failed", MainWindow.WizardSaveFailMessage);
                }
            }
            catch (Exception)
            {
                //release from the stack
            }

            // Placed after the try/catch so the busy indicator is hidden whether the delete
            // succeeded, failed or threw.
            mainWindow.hidebusy();
        }

        /// <summary>
        /// Opens wizard page 7 directly, with no checks on the selection or the wizard mode.
        /// </summary>
        private void btnScheduleJob_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.LoadWizardPage(7);
        }
    }
}
