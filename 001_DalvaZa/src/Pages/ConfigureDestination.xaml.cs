/*
 * Lets the user view or change the global backup bucket for the alias selected in the main window,
 * and keeps a region combo box in step with the region AWS reports for a named bucket. When the
 * control loads with a bucket already recorded in MainWindow's static fields, a BackgroundWorker
 * looks up its region and the completion handler fills the controls; otherwise the control opens
 * straight in edit mode. Saving validates the inputs, creates the bucket on a worker thread, and
 * on success rewrites the alias's bucket assignment through GlobalUtilities and MainWindow's
 * statics. Results pass from worker threads to their completion handlers through the static fields
 * errorMessages and sRetVal. The editMode flag decides, through SetMode, which buttons show and
 * whether the inputs can be edited.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brushes = System.Windows.Media.Brushes;

namespace DalvaZa.Pages
{
    /// <summary>
    /// Interaction logic for ConfigureDestination.xaml
    /// </summary>
    public partial class ConfigureDestination : UserControl
    {
        /// <summary>
        /// Helper instance used to read the jobs for an alias and to delete and write its
        /// global-bucket assignment.
        /// </summary>
        GlobalUtilities globalUtil = new GlobalUtilities();

        /// <summary>
        /// Sizes applied to buttons when shown; the zero values shrink hidden buttons so they take
        /// no layout space.
        /// </summary>
        static int buttonHeightNormal = 45;
        static int buttonHeightHide = 0;

        static int buttonWidthNormal = 75;
        static int buttonWidthHide = 0;

        /// <summary>
        /// False shows only the New button with inputs disabled; true shows Save and Bail with
        /// inputs enabled. It changes only through SetMode's callers.
        /// </summary>
        bool editMode = false;
        /// <summary>
        /// Static so the worker thread in CheckBucketDetails can hand its result to
        /// CheckBucketDetailsCompleted on the UI thread.
        /// </summary>
        internal static string errorMessages = string.Empty;

        /// <summary>
        /// Taken once when the control is built, so every later call uses the window that was main
        /// at construction.
        /// </summary>
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
        List<APP_CODE.AWSRegion> theRegions = new List<APP_CODE.AWSRegion>();
        /// <summary>
        /// Raw result text from MainWindow.CreateBucket, written on the worker thread and
        /// classified by createBucketCompleted.
        /// </summary>
        private static string sRetVal = string.Empty;
        /// <summary>
        /// Last region code returned by a bucket lookup, after "US" is mapped to "us-east-1".
        /// </summary>
        private static string sAWSRegion = string.Empty;
        Bucket activeBucket;

        /// <summary>
        /// The busy indicator is hidden at several points, each inside try blocks, so a failure in
        /// any step still leaves the window usable.
        /// </summary>
        public ConfigureDestination()
        {
            try
            {
                mainWindow.hidebusy();

            }
            catch (Exception)
            {

            }


            this.Loaded += Base_Loaded;
            this.Unloaded += Base_Unloaded;
            // The active bucket is fetched and made the DataContext before InitializeComponent, so
            // XAML bindings find it when the controls are created.
            updateActiveBucket();
            this.DataContext = activeBucket;
            InitializeComponent();

            try
            {
                theRegions = GlobalUtilities.PopulateRegionsList();
                comboRegions.ItemsSource = theRegions;
                // The combo shows RegionName, so comboRegions.Text is the display name, while
                // SelectedValue yields the Region code; later code relies on both, comparing
                // display names against the stored region name and codes against lookup results.
                comboRegions.DisplayMemberPath = "RegionName";
                comboRegions.SelectedValuePath = "Region";
            }
            catch (Exception)
            {
                mainWindow.hidebusy();
            }

            try
            {
                HandleCapsLock2();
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
        /// <summary>
        /// Re-evaluates the Caps Lock warning on each key press this handler receives.
        /// </summary>
        private void ConfigureDestinationTestForCapsLockOnKeypress(object sender, KeyEventArgs e)
        {
            HandleCapsLock2();
        }
        /// <summary>
        /// Converts the system question icon from its GDI handle to a WPF BitmapSource and uses it
        /// for both help images.
        /// </summary>
        private void showHyperLink()
        {
            Icon questionIcon = SystemIcons.Question;
            BitmapSource yourImageSource = Imaging.CreateBitmapSourceFromHIcon(
                  questionIcon.Handle,
                  Int32Rect.Empty,
                  BitmapSizeOptions.FromEmptyOptions());

            this.AWSLink.Source = yourImageSource;
            this.iconGlobalBucketHelp.Source = yourImageSource;
        }
        /// <summary>
        /// Both warning controls are hidden first, so when Caps Lock is off the warning disappears
        /// even if an earlier call showed it.
        /// </summary>
        private void HandleCapsLock2()
        {

            CapsLockWarningImage.Visibility = System.Windows.Visibility.Hidden;
            CapsLockWarningLabel.Visibility = System.Windows.Visibility.Hidden;
            Icon icon;
            icon = SystemIcons.Information;
            BitmapSource infoSource = Imaging.CreateBitmapSourceFromHIcon(
                  icon.Handle,
                  Int32Rect.Empty,
                  BitmapSizeOptions.FromEmptyOptions());

            if (Console.CapsLock == true)
            {
                CapsLockWarningImage.Visibility = System.Windows.Visibility.Visible;
                CapsLockWarningLabel.Visibility = System.Windows.Visibility.Visible;
                this.CapsLockWarningImage.Source = infoSource;
            }
        }
        internal void SetStatus()
        {
            mainWindow.hidebusy();
        }
        /// <summary>
        /// Records the chosen Region code, then asks AWS where the typed bucket already lives; the
        /// sync moves the combo to that region, so a changed combo text means the user picked a
        /// different region from an existing bucket's. Example: the user picks one region while the
        /// bucket exists in us-east-1, the sync selects the us-east-1 entry, the texts differ and
        /// the error box names both. If no region entry matches the lookup, the selection stays and
        /// no message appears.
        /// </summary>
        private void comboRegions_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                this.comboValue.Content = this.comboRegions.SelectedValue;
                string selectedRegion = this.comboRegions.Text;
                string bucketName = this.BucketTarget.Text;
                string regionName = string.Empty;
                string locationConstraint = string.Empty;
                string activeAlias = string.Empty;
                SyncGUIWithPreExistingBucketTextBoxValidationOnly(bucketName, ref regionName, ref locationConstraint, ref activeAlias);
                string actualRegion = this.comboRegions.Text;
                if (selectedRegion != actualRegion)
                {
                    ValidationErrorMessage("Illegal Region For Bucket", "You cannot set region to " + selectedRegion + " because bucket, \"" + bucketName + "\" already exists in " + this.comboRegions.Text);
                }
            }
            catch (Exception)
            {


            }
        }
        private void Base_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// On load: show help icons, clear the busy indicator, consume the CancelEditAliasLogin
        /// flag, set the button layout, then either load the saved bucket in the background or
        /// start editing when none is recorded.
        /// </summary>
        private void Base_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                showHyperLink();
                if (mainWindow.txtAmazonAccessKey.Text != null && mainWindow.txtAmazonAccessKey.Text.Length > 0 && mainWindow.Alias != null && mainWindow.alias.Length > 0)
                {
                    mainWindow.hidebusy();
                }



                try
                {
                    // The application-wide flag is reset to false after it is read, so it is acted
                    // on once per setting.
                    if (Application.Current.Resources["CancelEditAliasLogin"] != null && Convert.ToBoolean(Application.Current.Resources["CancelEditAliasLogin"].ToString()))
                    {
                        Application.Current.Resources["CancelEditAliasLogin"] = false;
                        mainWindow.hidebusy();

                    }


                }
                catch (Exception)
                {
                    mainWindow.hidebusy();

                }

                SetMode();

                // With a recorded bucket the region lookup runs on a worker thread to keep the UI
                // responsive; RunWorkerCompleted runs on the UI thread, which is why
                // CheckBucketDetailsCompleted may touch controls directly.
                if (MainWindow.targetBackupBucket != null && MainWindow.targetBackupBucket.Length > 0)
                {
                    System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                    bw.DoWork += (object s, System.ComponentModel.DoWorkEventArgs ev) =>
                    {
                        CheckBucketDetails();
                    };

                    bw.RunWorkerCompleted += (object s, System.ComponentModel.RunWorkerCompletedEventArgs ev) =>
                    {
                        CheckBucketDetailsCompleted();
                    };


                    bw.RunWorkerAsync();
                }
                else
                {
                    // With no recorded bucket, the user is put straight into editing so one can be
                    // entered.
                    EditBucketMode();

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
        /// <summary>
        /// Runs on the worker thread. It only records the lookup result in the static
        /// errorMessages, cleared first so an exception never leaves the previous value in place.
        /// </summary>
        private void CheckBucketDetails()
        {

            string targetBucket = MainWindow.targetBackupBucket;
            errorMessages = string.Empty;

            try
            {
                string regionName = MainWindow.GetBucketRegion(targetBucket);
                // If the lookup returns null, ToString throws, the catch swallows it, and
                // errorMessages keeps the empty value set above.
                string sErr = regionName.ToString();
                errorMessages = sErr;

            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Fills the controls from MainWindow's stored bucket, region name and location constraint;
        /// each step has its own try so one failure does not stop the others.
        /// </summary>
        private void CheckBucketDetailsCompleted()
        {
            try
            {
                try
                {
                    this.BucketTarget.Text = MainWindow.targetBackupBucket;

                }
                catch (Exception)
                {

                }

                try
                {
                    if (theRegions != null)
                    {
                        // Matches on the display name; there is no break, so if several entries
                        // share a name the last wins, and with no match the selection is
                        // unchanged.
                        foreach (DalvaZa.APP_CODE.AWSRegion region in theRegions)
                        {
                            if (region.RegionName == MainWindow.regionNameBackupBucket)
                            {
                                this.comboRegions.SelectedItem = region;
                            }
                        }
                    }

                }
                catch (Exception)
                {

                }

                try
                {
                    this.comboValue.Content = MainWindow.locationConstraintBackupBucket;

                }
                catch (Exception)
                {

                }

                // Only lookup text containing "AWS Error" is shown; an ordinary region string
                // stored by the worker is ignored here.
                if (errorMessages != null && errorMessages.Contains("AWS Error"))
                {
                    lblStatus.Text = "";
                    lblStatus.Text = errorMessages;
                    lblStatus.Foreground = Brushes.Red;
                    ShowErrorIcon();
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                mainWindow.hidebusy();
            }
        }
    
        /// <summary>
        /// Puts the system error icon into ErrorImage and makes it visible; ShowInfoIcon reuses the
        /// same image control for success.
        /// </summary>
        private void ShowErrorIcon()
        {

            Icon icon;
            icon = SystemIcons.Error;
            BitmapSource infoSource = Imaging.CreateBitmapSourceFromHIcon(
                  icon.Handle,
                  Int32Rect.Empty,
                  BitmapSizeOptions.FromEmptyOptions());

            this.ErrorImage.Source = infoSource;
            this.ErrorImage.Visibility = Visibility.Visible;

        }
        /// <summary>
        /// Focus goes to the bucket box first; in view mode that box is then disabled by
        /// HideEditRecordButtons.
        /// </summary>
        internal void SetMode()
        {
            BucketTarget.Focus();

            if (editMode)
            {
                HideDefaultButtons();
                ShowEditRecordButtons();
            }
            else
            {
                HideEditRecordButtons();
                ShowDefaultButtons();
            }
        }
        internal void updateActiveBucket()
        {
            MainWindow mainwindow = ((MainWindow)Application.Current.MainWindow);
            this.activeBucket = MainWindow.activeBucket;

        }
        private void HideEditRecordButtons()
        {
            this.btnSave.Visibility = System.Windows.Visibility.Hidden;
            // Hidden still reserves layout space in WPF, so height and width are set to zero to
            // collapse the button as well.
            this.btnSave.Height = buttonHeightHide;
            this.btnSave.Width = buttonWidthHide;

            this.btnBail.Visibility = System.Windows.Visibility.Hidden;
            this.btnBail.Height = buttonHeightHide;
            this.btnBail.Width = buttonWidthHide;
            // Leaving edit mode locks both the bucket name and region so the saved values cannot
            // be changed without New.
            this.BucketTarget.IsEnabled = false;

            this.comboRegions.IsEnabled = false;





        }
        private void ShowEditRecordButtons()
        {
            this.btnSave.Visibility = System.Windows.Visibility.Visible;
            this.btnSave.Height = buttonHeightNormal;
            this.btnSave.Width = buttonWidthNormal;

            this.btnBail.Visibility = System.Windows.Visibility.Visible;
            this.btnBail.Height = buttonHeightNormal;
            this.btnBail.Width = buttonWidthNormal;
            this.BucketTarget.IsEnabled = true;


            this.comboRegions.IsEnabled = true;



        }
        private void HideDefaultButtons()
        {
            this.btnNew.Visibility = System.Windows.Visibility.Hidden;
            this.btnNew.Height = buttonHeightHide;
            this.btnNew.Width = buttonWidthHide;


        }
        private void ShowDefaultButtons()
        {
            this.btnNew.Visibility = System.Windows.Visibility.Visible;
            this.btnNew.Height = buttonHeightNormal;
            this.btnNew.Width = buttonWidthNormal;




        }
        /// <summary>
        /// New enters edit mode only if EditGlobalBucket allows it, that is, no jobs use the alias
        /// or the user confirms.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {

            bool allowed = EditGlobalBucket();


            if (allowed)
            {
                EditBucketMode();

            }




        }
        /// <summary>
        /// Returns true at once when the alias has no configured jobs. Otherwise shows an OK/Cancel
        /// warning with the job count, e.g. 3 jobs gives "There are 3 jobs configured…" and "all 3
        /// jobs will now backup…". Any exception leaves the result false.
        /// </summary>
        internal bool EditGlobalBucket()
        {
            // Displays a MessageBox using the Question image and the OKCancel buttons.
            bool allowed=false;

            try
            {

                string selectedAlias = mainWindow.comboAliases.Text;

                List<string> theJobs = globalUtil.returnTheJobs(selectedAlias);
                


                string warningMessage = string.Empty;
                MessageBoxImage icon = MessageBoxImage.Question;
                if (theJobs !=null && theJobs.Count>0)
                {
                    warningMessage = "WARNING: There are " + theJobs.Count + " jobs configured to backup to bucket: " + MainWindow.targetBackupBucket + ".\n\nIf you change the global backup bucket all " + theJobs.Count + " jobs will now backup to the new bucket you specify.\n\nAre you sure you wish to change the global backup bucket?";
                    icon = MessageBoxImage.Warning;
                }
                else
                {
                    allowed = true;
                    return allowed;

                }

                MessageBoxButton button = MessageBoxButton.OKCancel;
                MessageBoxResult result = MessageBox.Show(warningMessage, "Confirmation Required", button, icon);

                // Process message box results
                switch (result)
                {
                    case MessageBoxResult.OK:
                        
                        allowed = true;
                        break;
                    case MessageBoxResult.Cancel:
                        allowed = false;
                        break;
                }

               
            }
            catch (Exception)
            {

              
            }

            return allowed;
        }

        /// <summary>
        /// Bail restores the recorded bucket, so when none exists there is nothing to go back to
        /// and Bail is hidden; only its visibility changes, not its size.
        /// </summary>
        private void EditBucketMode()
        {
            editMode = true;
            SetMode();
            if (MainWindow.targetBackupBucket == null || MainWindow.targetBackupBucket.Length <= 0)
            {

                this.btnBail.Visibility = System.Windows.Visibility.Hidden;
               
            }

            BucketTarget.Focus();
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            editMode = true;
            SetMode();
        }
        /// <summary>
        /// Runs on the worker thread; the result is left in the static sRetVal rather than
        /// returned.
        /// </summary>
        private void CreateBucket(string bucketName,string locationConstraint)
        {
            sRetVal = MainWindow.CreateBucket(bucketName, locationConstraint);
           
         
        }
        /// <summary>
        /// Normalises the typed name to trimmed lower case and moves the region combo to where that
        /// bucket already exists; the returned values are discarded.
        /// </summary>
        private void BucketTarget_LostFocus(object sender, RoutedEventArgs e)
        {

            string bucketName = this.BucketTarget.Text.Trim().ToLower();
            string regionName = string.Empty;
            string locationConstraint = string.Empty;
            string activeAlias = string.Empty;
            SyncGUIWithPreExistingBucketTextBoxValidationOnly(bucketName, ref regionName, ref locationConstraint, ref activeAlias);
            return;

        }

        /// <summary>
        /// Classifies sRetVal by substring: "Access Denied" gives a permissions message, "Success"
        /// or the already-owned text counts as success, anything else is shown as a failure. Every
        /// failure returns before editMode is reset, so Save and Bail stay visible for another try.
        /// </summary>
        private bool createBucketCompleted()
        {
            bool retVal = false;


          using (WaitCursor wait = new WaitCursor())
            {
                try
                {
                    mainWindow.hidebusy();
                    lblStatus.Text = sRetVal;

                    if (lblStatus.Text.ToString().Contains("Access Denied"))
                    {
                        lblStatus.Text = "Error message, \"Access Denied\" indicates your AWS keypair has insufficient permissions to create a bucket.";
                        lblStatus.Foreground = Brushes.Red;
                        ShowErrorIcon();
                        // Returning inside the using block still disposes the WaitCursor.
                        return retVal;
                    }
                    string sSuppl = "Your previous request to create the named bucket succeeded and you already own it";
                    if (lblStatus.Text.ToString().Contains("Success") || lblStatus.Text.ToString().Contains(sSuppl))
                    {

                        retVal = true;
                        lblStatus.Foreground = Brushes.Green;
                        ShowInfoIcon();



                        string bucketName = this.BucketTarget.Text.Trim().ToLower();
                        string regionName = string.Empty;
                        string locationConstraint = string.Empty;
                        string activeAlias = string.Empty;
               
                        
                        // For a newly created bucket the user's choices are used; for one already
                        // owned the actual region is fetched again, so the stored region matches
                        // the existing bucket rather than the combo.
                        if (!lblStatus.Text.ToString().Contains(sSuppl))
                        {
                            regionName = this.comboRegions.Text.Trim();
                            locationConstraint = this.comboValue.Content.ToString().Trim();
                            activeAlias = mainWindow.comboAliases.Text.Trim();
                        }
                        else
                        {
                            SyncGUIWithPreExistingBucket(bucketName, ref regionName, ref locationConstraint, ref activeAlias);
                        
                        }



                        // The alias's current assignment is removed before the new bucket, region
                        // and keys are written for it.
                        globalUtil.DeleteAliasForGlobalBucketAssignment(activeAlias);

                        globalUtil.UpdateAliasWithGlobalBucket(
                            mainWindow.txtAmazonAccessKey.Text.Trim(), 
                            mainWindow.txtAmazonSecretKey.Password.Trim(), 
                            activeAlias.Trim(), 
                            mainWindow.aliasPassword, 
                            bucketName, 
                            regionName, 
                            locationConstraint);

                        try
                        {
                            // Rebinding refreshes the main window's alias list after the
                            // assignment changed; a failure here does not undo the save.
                            mainWindow.BindComboAliases();


                        }
                        catch (Exception)
                        {


                        }





                        // These statics are what CheckBucketDetailsCompleted and Bail read the
                        // next time the control loads or editing is cancelled.
                        MainWindow.targetBackupBucket = bucketName;
                        MainWindow.regionNameBackupBucket = regionName;
                        MainWindow.locationConstraintBackupBucket = locationConstraint;


                        string sShow = "All backups for alias, \"" + activeAlias + "\" will be placed in bucket " + bucketName + " in " + regionName + ".";
                        lblStatus.Text = sShow;
                        mainWindow.SuccessMessage("Success!", sShow);
                        mainWindow.btnWizConfigureGlobalBackupBucket.Background = System.Windows.Media.Brushes.Purple;




                        mainWindow.EnterAWSLineItemsBalloon();





                    }
                    else
                    {
                        this.lblStatus.Foreground = Brushes.Red;
                        mainWindow.ErrorMessage("Bucket Creation Failed", sRetVal);
                        lblStatus.Text = "Error Message: " + sRetVal;
                        ShowErrorIcon();
                        retVal = false;
                        return retVal;

                    }
                    this.editMode = false;
                    this.SetMode();

                }
                catch (Exception ex)
                {

                    retVal = false;
                    string sMsg = ex.Message;
                    mainWindow.ErrorMessage("Unexpected Error", "Error Message: " + sMsg);
                    lblStatus.Text = "Error Message: " + sMsg;

                    ShowErrorIcon();
                }
            }
            return retVal;

        }


        /// <summary>
        /// Looks up the bucket's region through the one-off lookup, maps "US" to "us-east-1",
        /// selects the region entry whose Region code matches and shows its LocationConstraint,
        /// except for us-east-1 where the code itself is shown. Example: a lookup of "US" selects
        /// the us-east-1 entry with "us-east-1" in comboValue.
        /// </summary>
        private void SyncGUIWithPreExistingBucketTextBoxValidationOnly(string bucketName, ref string regionName, ref string locationConstraint, ref string activeAlias)
        {
            sAWSRegion = MainWindow.GetBucketRegionTextBoxValidationOneOff(bucketName);



            if (sAWSRegion == "US")
            {
                sAWSRegion = "us-east-1";

            }

            if (theRegions != null)
            {
                foreach (DalvaZa.APP_CODE.AWSRegion region in theRegions)
                {

                    if (region.Region == sAWSRegion)
                    {
                        this.comboRegions.SelectedItem = region;
                        this.comboValue.Content = region.LocationConstraint;

                        if (sAWSRegion == "us-east-1")
                        {
                            this.comboValue.Content = sAWSRegion;

                        }







                    }

                }
            }


            // Outputs are read back from the controls, so when nothing matched they hold whatever
            // the controls showed before.
            regionName = this.comboRegions.Text.Trim();
            locationConstraint = this.comboValue.Content.ToString().Trim();
            activeAlias = mainWindow.comboAliases.Text.Trim();



        }

        /// <summary>
        /// Same syncing as the validation variant but uses GetBucketRegion; createBucketCompleted
        /// uses it for a bucket the user already owns.
        /// </summary>
        private void SyncGUIWithPreExistingBucket(string bucketName, ref string regionName, ref string locationConstraint, ref string activeAlias)
        {
            sAWSRegion = MainWindow.GetBucketRegion(bucketName);



            if (sAWSRegion == "US")
            {
                sAWSRegion = "us-east-1";

            }

            if (theRegions != null)
            {
                foreach (DalvaZa.APP_CODE.AWSRegion region in theRegions)
                {

                    if (region.Region == sAWSRegion)
                    {
                        this.comboRegions.SelectedItem = region;
                        this.comboValue.Content = region.LocationConstraint;

                        if (sAWSRegion == "us-east-1")
                        {
                            this.comboValue.Content = sAWSRegion;

                        }


                    }

                }
            }


            regionName = this.comboRegions.Text.Trim();
            locationConstraint = this.comboValue.Content.ToString().Trim();
            activeAlias = mainWindow.comboAliases.Text.Trim();



        }
        /// <summary>
        /// Hands the link's absolute URI to the operating system to open, and marks the event
        /// handled so the control does no navigation of its own.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void ShowInfoIcon()
        {


            Icon icon;
            icon = SystemIcons.Information;
            BitmapSource infoSource = Imaging.CreateBitmapSourceFromHIcon(
                  icon.Handle,
                  Int32Rect.Empty,
                  BitmapSizeOptions.FromEmptyOptions());

            this.ErrorImage.Source = infoSource;
            this.ErrorImage.Visibility = Visibility.Visible;

        }
        /// <summary>
        /// Saves the assignment straight from the current controls, with no bucket creation or AWS
        /// check, following the same delete, write and static-update steps as a successful create.
        /// </summary>
        private void btnSave_ClickTestOnly(object sender, RoutedEventArgs e)
        {
            lblStatus.Foreground = Brushes.Green;


            string bucketName = this.BucketTarget.Text.Trim().ToLower();


            string regionName = this.comboRegions.Text.Trim();
            string locationConstraint = this.comboValue.Content.ToString().Trim();
            string activeAlias = mainWindow.comboAliases.Text.Trim();

            globalUtil.DeleteAliasForGlobalBucketAssignment(activeAlias);
            globalUtil.UpdateAliasWithGlobalBucket(
                mainWindow.txtAmazonAccessKey.Text.Trim(), 
                mainWindow.txtAmazonSecretKey.Password.Trim(), 
                activeAlias.Trim(), 
                mainWindow.aliasPassword, bucketName, 
                regionName, 
                locationConstraint);



            MainWindow.targetBackupBucket = bucketName;
            MainWindow.regionNameBackupBucket = regionName;
            MainWindow.locationConstraintBackupBucket = locationConstraint;




            string sShow = "All backups for alias, \"" + activeAlias + "\" will be placed in bucket " +bucketName + " in " + regionName + ".";
            mainWindow.SuccessMessage("Success!", sShow);
            lblStatus.Text = sShow;
            ShowInfoIcon();

            this.editMode = false;
            this.SetMode();

        }

        /// <summary>
        /// Validates name and region, syncs the region combo with any existing bucket, then creates
        /// the bucket on a worker thread while the WaitCursor is shown.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            using (WaitCursor wait = new WaitCursor())
            {
                string bucketName = this.BucketTarget.Text.Trim().ToLower();
                // The location constraint is captured here, before comboValue is updated below,
                // and this value is what CreateBucket receives.
                string locationConstraint = this.comboValue.Content.ToString().Trim();
                if (bucketName == null || bucketName.Length < 1)
                {

                    mainWindow.ErrorMessage("Bucket name is required", "Please supply a bucket name...");
                    this.BucketTarget.Select(0, BucketTarget.Text.Length);
                    BucketTarget.Focus();
                    return;

                }
                string regionName = this.comboRegions.Text;
                if (regionName == null || regionName.Length < 1)
                {

                    mainWindow.ErrorMessage("Bucket region is required", "Please select a region from the dropdown...");
                    comboRegions.Focus();
                    return;

                }

                // SelectedValue is the Region code because SelectedValuePath is "Region".
                this.comboValue.Content = this.comboRegions.SelectedValue;
                regionName = this.comboRegions.Text;
                // activeAlias here holds the bucket name, which SyncUIWithAWS takes as its
                // bucketName argument.
                string activeAlias = bucketName;
                try
                {

                    SyncUIWithAWS(activeAlias);
                }
                catch (Exception)
                {


                }

                mainWindow.hidebusy();


                // The create call runs off the UI thread; createBucketCompleted runs on the UI
                // thread afterwards to report the result and save the assignment.
                System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                bw.DoWork += (object s, System.ComponentModel.DoWorkEventArgs ev) =>
                {
                    CreateBucket(bucketName, locationConstraint);
                };
                bw.RunWorkerCompleted += (object s, System.ComponentModel.RunWorkerCompletedEventArgs ev) =>
                {

                    createBucketCompleted();
                };
                bw.RunWorkerAsync();
            }


        }
        /// <summary>
        /// Moves the region combo to the existing bucket's region; the values it collects are not
        /// returned.
        /// </summary>
        private void SyncUIWithAWS(string bucketName)
        {

            string regionName = string.Empty;
            string locationConstraint = string.Empty;
            string activeAlias = string.Empty;
            SyncGUIWithPreExistingBucketTextBoxValidationOnly(bucketName, ref regionName, ref locationConstraint, ref activeAlias);
            regionName = this.comboRegions.Text;


        }
        /// <summary>
        /// Leaves edit mode and restores the text box to the recorded bucket, discarding any typed
        /// name.
        /// </summary>
        private void btnBail_Click(object sender, RoutedEventArgs e)
        {


            this.editMode = false;
            SetMode();

            try
            {
                this.BucketTarget.Text = MainWindow.targetBackupBucket;
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Modal error box with a single OK button; the caller continues once it is closed.
        /// </summary>
        private void ValidationErrorMessage(string caption, string sMsg)
        {

            string messageBoxText = sMsg;

            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Error;
            MessageBox.Show(messageBoxText, caption, button, icon);

        }



    }
}
