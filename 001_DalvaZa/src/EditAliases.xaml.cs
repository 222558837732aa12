/*
 * Lets the user pick a stored alias, unlock it through a login prompt, and then view, edit or
 * delete its S3 access key, secret key and password. Closing the combo drop-down runs the login
 * prompt, and a successful login fills the fields and records the alias in the static
 * lastGoodLogin, which every later save depends on. Edit copies the current field values into
 * backup fields and swaps the Edit/Delete/Cancel buttons for Save/Bail. Save validates, tests the
 * keypair against S3, rewrites the alias and returns to read-only mode, which restores the fields
 * from those backups. Application.Current.Resources carries the active alias, password and flags
 * between this window, the login prompt and the main window.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;

namespace DalvaZa
{
    /// <summary>
    /// Interaction logic for EditAliases.xaml
    /// </summary>
    public partial class EditAliases : Window
    {
        /// <summary>
        /// Buttons are hidden and also shrunk to zero size, so they take no layout space; these are
        /// the sizes they get back when shown.
        /// </summary>
        static int buttonHeightNormal = 45;
        static int buttonHeightHide = 0;

        static int buttonWidthNormal = 75;
        static int buttonWidthHide = 0;

        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// Static, so the value outlives any one window instance. It is set only after
        /// LoginWithAlias succeeds in ComboBox_DropDownClosed, and btnSave_Click refuses to save
        /// while it is empty.
        /// </summary>
        static string lastGoodLogin = String.Empty;

        /// <summary>
        /// Set to true just before the code itself changes comboAliases.SelectedIndex.
        /// </summary>
        private bool bAutoComboTweak;

        GlobalUtilities globalUtil = new GlobalUtilities();

        // hold values
        private string sBackupPassword = String.Empty;
        /// <summary>
        /// Snapshot of the editable fields, taken when editing begins and after a successful save.
        /// RestoreFields writes them back whenever the form returns to read-only.
        /// </summary>
        private string sBackupAccessKey = String.Empty;
        private string sBackupSecretKey = String.Empty;

        /// <summary>
        /// Starts in browsing mode: Edit, Delete and Cancel are visible, while Save and Bail are
        /// hidden and zero-sized.
        /// </summary>
        public EditAliases(string title)
        {

            InitializeComponent();
            // The caps-lock warning is checked once on load and again on each key press through
            // TestForCapsLockOnKeypress.
            Loaded += new RoutedEventHandler(EditAliases_Loaded);

            Title = title;

            ShowDefaultButtons();
            HideEditRecordButtons();
        }

        // class level reference
        public static Amazon.S3.AmazonS3Client _weldatoS3Client;

        void EditAliases_Loaded(object sender, RoutedEventArgs e)
        {
            HandleCapsLock();
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows the window modally, with the given aliases as the combo source. The return value
        /// is always an empty string; effects reach the caller through
        /// Application.Current.Resources and the main window.
        /// </summary>
        public static string Prompt(string title, List<string> theAliases)
        {
            EditAliases d = new EditAliases(title);
            // Must be a List<string>, because ComboBox_DropDownClosed casts ItemsSource back to
            // that type.
            d.comboAliases.ItemsSource = theAliases;
            d.Owner = Application.Current.MainWindow;
            d.ShowDialog();

            return String.Empty;

        }

        /// <summary>
        /// Whitespace-only input counts as empty: "  " trims to length 0 and returns true.
        /// </summary>
        private bool isEmpty(string s)
        {
            bool isEmpty = false;
            if (s.Trim().Length < 1)
            {
                isEmpty = true;
            }
            return isEmpty;
        }

        /// <summary>
        /// Every save-validation failure shares this caption; only the body text varies.
        /// </summary>
        private void ValidationErrorMessage(string sMsg)
        {
            string sMsg1 = sMsg;

            string sCaption = "Validation exception. We could not update this alias.";

            MessageBoxButton btnMessageBox = MessageBoxButton.OK;
            MessageBoxImage icnMessageBox = MessageBoxImage.Hand;

            MessageBox.Show(sMsg1, sCaption, btnMessageBox, icnMessageBox);
        }

        private void ErrorMessage(string caption, string msg)
        {
            MessageBoxButton btnMessageBox = MessageBoxButton.OK;
            MessageBoxImage icnMessageBox = MessageBoxImage.Hand;

            MessageBox.Show(msg, caption, btnMessageBox, icnMessageBox);
        }

        /// <summary>
        /// Deletes the alias shown in the combo after a confirmation. If the alias is the active
        /// login, it first clears the main window's access key box and the Alias/PW resources. It
        /// then deletes the alias, reloads the main job list and closes the window.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // check for combo box selected index
            string alias = comboAliases.Text;
            // The combo's Text is used, not its selected index, so whatever string is displayed is
            // taken as the alias.
            if (alias == null || alias.Length == 0)
            {
                string sErrorCaption = "No alias selected...";
                string sMsg = "You must first select an alias and supply your password...";

                ErrorMessage(sErrorCaption, sMsg);
                return;
            }

            // let's be sure the user means to delete this...
            string sMsg1 = "Delete alias: " + alias + "?";

            // check jobs table for any jobs belonging to this alias
            var theJobs = globalUtil.returnTheJobs(alias);

            string sCaption = String.Empty;

            MessageBoxImage icnMessageBox = MessageBoxImage.Question;

            // With jobs present the prompt turns into a warning. For example, 3 jobs gives a
            // message naming the count twice and an exclamation icon instead of a question mark.
            if (theJobs != null && theJobs.Count > 0)
            {
                sCaption = "WARNING: There are " + theJobs.Count + " jobs associated with this alias." + "\n\n" + "If you delete the alias you will also DELETE ALL CORRESPONDING BACKUP JOBS." + "\n\n" + "Are you absolutely sure you wish to delete alias " + alias + " and its " + theJobs.Count + " backup jobs?";

                icnMessageBox = MessageBoxImage.Exclamation;
            }
            else
            {
                sCaption = "Are you sure you wish to delete alias " + alias + "?";
            }

            // go ahead and delete the alias, we have come this far
            MessageBoxButton btnMessageBox = MessageBoxButton.OKCancel;
            // MessageBox.Show takes the text before the caption, so sCaption becomes the dialog
            // body and sMsg1 becomes its title.
            MessageBoxResult rsltMessageBox = MessageBox.Show(sCaption, sMsg1, btnMessageBox, icnMessageBox);
            // Only OK continues; Cancel, or closing the dialog, leaves everything untouched.
            switch (rsltMessageBox)
            {
                case MessageBoxResult.OK:
                    break;
                case MessageBoxResult.Cancel:
                    return;
                default:
                    return;
            }



            // This is the busy indicator on this window, not the main window's.
            showbusy();

            // Deleting the alias that is currently logged in also blanks the stored Alias and PW
            // resources, and raises DeleteActiveLogin for other code to check.
            string currentAlias = Application.Current.Resources["Alias"].ToString();
            if (currentAlias == alias)
            {
                mainWindow.txtAmazonAccessKey.Text = String.Empty;
                Application.Current.Resources["Alias"] = String.Empty;
                Application.Current.Resources["PW"] = String.Empty;

                Application.Current.Resources["DeleteActiveLogin"] = true;
            }

            globalUtil.DeleteAlias(alias);

            // Reloads the main window's job list once the alias is gone.
            UpdateJobsListMainWindow();

            hidebusy();

            Close();

        }

        /// <summary>
        /// Looks the main window up again because a static method cannot reach the instance field.
        /// </summary>
        private static void UpdateJobsListMainWindow()
        {
           MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.ListJobs();
        }

        /// <summary>
        /// MakeFieldsReadOnly also restores the fields from the backups, so the backups must
        /// already hold the saved values before this runs, as btnSave_Click ensures.
        /// </summary>
        private void SaveSuccessMessage()
        {
            string sMsg1 = "Alias: " + lastGoodLogin + " updated successfully!";

            string sCaption = "Alias updated!";

            MessageBoxButton btnMessageBox = MessageBoxButton.OK;
            MessageBoxImage icnMessageBox = MessageBoxImage.Asterisk;

            MessageBox.Show(sMsg1, sCaption, btnMessageBox, icnMessageBox);

            MakeFieldsReadOnly();

        }

        // ok, user told us he wants to save who he thinks he is...
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {

            // Order matters here. First the lastGoodLogin guard, then field checks collected into
            // one message, then a live keypair test, and only then the delete-and-rewrite of the
            // alias record. Any failure before the rewrite returns with the window still in edit
            // mode.
            using (new WaitCursor())
            {

                try
                {

                mainWindow.showbusy();

                // last second set...
                if (lastGoodLogin == null || lastGoodLogin.Length < 1)
                {
                    // lastGoodLogin is empty until an alias has been unlocked through the
                    // drop-down, so a save with no unlocked alias closes the window.
                    this.ValidationErrorMessage("Fatal Exception Code 0234: Referential integrity prevention engaged." + "\n\n" + "Please log back in to continue. This window will now close. No further information is available. We apologize for this inconvenience.");
                    this.Close();
                    return;
                }


                // Each failed check appends a blank-line-separated entry. For example, a blank
                // secret key plus mismatched passwords yields two entries in one dialog.
                string validationMsg = string.Empty;

                bool bAccessKey = isEmpty(txtAWSAccessKey.Text);
                if (bAccessKey)
                {
                    validationMsg = validationMsg + "\n\n" + "AWS Access Key cannot be blank.";
                }

                bool badSecretKey = isEmpty(txtAmazonSecretKey.Password);

                if (badSecretKey)
                {
                    validationMsg = validationMsg + "\n\n" + "AWS Secret Key cannot be blank.";
                }

                bool bPassword = isEmpty(txtPassword.Password);
                if (bPassword)
                {
                    validationMsg = validationMsg + "\n\n" + "Password cannot be blank.";
                }

                bool bPassword2 = isEmpty(txtPassword2.Password);
                if (bPassword2)
                {
                    validationMsg = validationMsg + "\n\n" + "Re-enter password cannot be blank.";
                }

                // Compared untrimmed, while the emptiness checks and the save use trimmed values,
                // so "pw " and "pw" fail this match.
                bool passwordMatch = txtPassword.Password == txtPassword2.Password;
                if (!passwordMatch)
                {
                    validationMsg = validationMsg + "\n\n" + "Passwords do not match.";
                }

                // stop right here, but window should remain open
                if (badSecretKey || bAccessKey || bPassword || bPassword2 || !passwordMatch)
                {
                    // Returns without leaving edit mode, so the user can correct the fields.
                    this.ValidationErrorMessage(validationMsg);

                    return;
                }

                // check for valid AWS keypair
                bool IsValidKeypair = this.TestForValidAWSKeypair(txtAWSAccessKey.Text.Trim(), txtAmazonSecretKey.Password.Trim());
                // A rejected keypair, or any network failure during the test, also keeps the
                // window in edit mode.
                if (!IsValidKeypair)
                {
                    this.ValidationErrorMessage("AWS server rejected your keypair." + "\n\n" + "Please ensure you have entered a valid access key and a valid secret key...");
                    return;
                }

                // good to go... eh???
                try
                {
                    // delete this record
                    globalUtil.DeleteAliasForGlobalBucketAssignment(lastGoodLogin);

                    // write the alias to dalvaza config file
                    if (MainWindow.targetBackupBucket != null && MainWindow.targetBackupBucket.Length > 0
                       && MainWindow.regionNameBackupBucket != null && MainWindow.regionNameBackupBucket.Length > 0
                       && MainWindow.locationConstraintBackupBucket != null)
                    {
                        // The global-bucket writer is used only when target bucket and region are
                        // non-empty and a location constraint is known (US Standard's is empty).
                        // Otherwise the alias is written without them.
                        globalUtil.UpdateAliasWithGlobalBucket(txtAWSAccessKey.Text.Trim(), txtAmazonSecretKey.Password.Trim(), lastGoodLogin.Trim(), txtPassword.Password.Trim(), MainWindow.targetBackupBucket, MainWindow.regionNameBackupBucket, MainWindow.locationConstraintBackupBucket);
                    }
                    else
                    {
                        // The record is written under lastGoodLogin, not the combo text, so the
                        // name saved is the alias that was last unlocked.
                        globalUtil.WriteEditedAliasToXML(txtAWSAccessKey.Text.Trim(), txtAmazonSecretKey.Password.Trim(), lastGoodLogin.Trim(), txtPassword.Password.Trim());
                    }

                  

                    // store backups
                    this.sBackupPassword = txtPassword.Password;
                    // The new values become the backups, so the read-only switch in
                    // SaveSuccessMessage keeps them instead of reverting to the old ones.
                    this.sBackupAccessKey = txtAWSAccessKey.Text;
                    this.sBackupSecretKey = txtAmazonSecretKey.Password;

                    try
                    {
                        // A failed rebind of the main window's alias combo is ignored, so the save
                        // is still reported as successful.
                        mainWindow.BindComboAliases();
                    }
                    catch (Exception)
                    {

                    }
                    this.SaveSuccessMessage();


                }
                catch (Exception ex)
                {
                    // Exceptions from the delete, write or success steps are shown with their
                    // message and the window stays open.
                    this.ErrorMessage("Alias not saved", ex.Message);
                }
                 }
                catch (Exception)
                {

                }
                finally
                {

                // Runs on every exit path, including the early returns, so the main window's busy
                // state is always cleared.
                mainWindow.hidebusy();

                }
                
                
            }
        }

        /// <summary>
        /// Toggles this window's busy indicator; btnDelete_Click brackets the deletion with
        /// showbusy and hidebusy.
        /// </summary>
        public void showbusy()
        {
            this.radBusyIndicator.IsBusy = true;
        }
        public void hidebusy()
        {
            this.radBusyIndicator.IsBusy = false;
        }

        /// <summary>
        /// Replaces the static client on every call, disposing the previous one. Returns true when
        /// ListBuckets answers, also with no buckets. Any exception, whether from a rejected key
        /// or a network failure, yields false.
        /// </summary>
        private bool TestForValidAWSKeypair(string accesskey, string secretkey)
        {
             bool IsValidKeypair = false;

             try
             {

                var opportunisticConfig = new Amazon.S3.AmazonS3Config();
                if (_weldatoS3Client != null) { _weldatoS3Client.Dispose(); }
                // Each call replaces the static client shared by all instances of this window.
                _weldatoS3Client = (Amazon.S3.AmazonS3Client)Amazon.AWSClientFactory.CreateAmazonS3Client(accesskey, secretkey);

                // The ListBuckets call itself is the test; a key the service rejects surfaces as
                // an exception caught below.
                Amazon.S3.Model.ListBucketsResponse response = _weldatoS3Client.ListBuckets();

                if (response != null && response.Buckets != null)
                {
                  IsValidKeypair = true;
                }

                return IsValidKeypair;

             }
             catch (Exception)
             {

             }
            return IsValidKeypair;
        }

        /// <summary>
        /// Discards edits: MakeFieldsReadOnly restores the backups taken when Edit was pressed and
        /// swaps the buttons back.
        /// </summary>
        private void btnBail_Click(object sender, RoutedEventArgs e)
        {
            this.MakeFieldsReadOnly();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The access key box is filled only after a successful unlock, so an empty box means
            // there is nothing to edit.
            if (txtAWSAccessKey.Text.Trim().Length < 1)
            {

                string sMsg1 = "Nothing to edit. Please use the dropdown to select an alias.";
                string sCaption = "Nothing to edit...";

                MessageBoxButton btnMessageBox = MessageBoxButton.OK;
                MessageBoxImage icnMessageBox = MessageBoxImage.Warning;

                MessageBox.Show(sMsg1, sCaption, btnMessageBox, icnMessageBox);
                return;

            }

            this.EditFields();
        }

        /// <summary>
        /// Save and Bail are both hidden and zero-sized, so they take no layout space.
        /// </summary>
        private void HideEditRecordButtons()
        {
            btnSave.Visibility = Visibility.Hidden;
            btnSave.Height = buttonHeightHide;
            btnSave.Width = buttonWidthHide;

            btnBail.Visibility = Visibility.Hidden;
            btnBail.Height = buttonHeightHide;
            btnBail.Width = buttonWidthHide;
        }

        private void ShowEditRecordButtons()
        {
            btnSave.Visibility = Visibility.Visible;
            btnSave.Height = buttonHeightNormal;
            btnSave.Width = buttonWidthNormal;


            btnBail.Visibility = Visibility.Visible;
            btnBail.Height = buttonHeightNormal;
            btnBail.Width = buttonWidthNormal;
        }

        private void HideDefaultButtons()
        {
            btnEdit.Visibility = Visibility.Hidden;
            btnEdit.Height = buttonHeightHide;
            btnEdit.Width = buttonWidthHide;

            btnDelete.Visibility = Visibility.Hidden;
            btnDelete.Height = buttonHeightHide;
            btnDelete.Width = buttonWidthHide;

            btnCancel.Visibility = Visibility.Hidden;
            btnCancel.Height = buttonHeightHide;
            btnCancel.Width = buttonWidthHide;

        }

        /// <summary>
        /// Shows Edit, Delete and Cancel at the normal 75 by 45 size.
        /// </summary>
        private void ShowDefaultButtons()
        {
            btnEdit.Visibility = Visibility.Visible;
            btnEdit.Height = buttonHeightNormal;
            btnEdit.Width = buttonWidthNormal;


            btnDelete.Visibility = Visibility.Visible;
            btnDelete.Height = buttonHeightNormal;
            btnDelete.Width = buttonWidthNormal;

            btnCancel.Visibility = Visibility.Visible;
            btnCancel.Height = buttonHeightNormal;
            btnCancel.Width = buttonWidthNormal;
        }


        /// <summary>
        /// The confirm-password box has no backup and is always emptied here.
        /// </summary>
        private void RestoreFields()
        {
            // restore backup values
            txtPassword.Password = this.sBackupPassword;
            txtAWSAccessKey.Text = this.sBackupAccessKey;
            txtAmazonSecretKey.Password = this.sBackupSecretKey;

            // swap
            txtPassword2.Password = "";
        }

        /// <summary>
        /// Backups are taken before the fields are enabled, so Bail returns to exactly the values
        /// shown now.
        /// </summary>
        private void EditFields()
        {
            // store backups
            this.sBackupPassword = txtPassword.Password;
            this.sBackupAccessKey = txtAWSAccessKey.Text;
            this.sBackupSecretKey = txtAmazonSecretKey.Password;

            txtAWSAccessKey.IsEnabled = true;
            txtAmazonSecretKey.IsEnabled = true;
            txtPassword.IsEnabled = true;
            txtPassword2.IsEnabled = true;

            HideDefaultButtons();
            ShowEditRecordButtons();
        }

        /// <summary>
        /// Disables the fields and clears the confirm box, swaps back to the browsing buttons, and
        /// finally overwrites the fields from the backups.
        /// </summary>
        private void MakeFieldsReadOnly()
        {
            txtAWSAccessKey.IsEnabled = false;
            txtAmazonSecretKey.IsEnabled = false;
            txtPassword.IsEnabled = false;
            txtPassword2.Password = "";
            txtPassword2.IsEnabled = false;

            ShowDefaultButtons();
            HideEditRecordButtons();

            this.RestoreFields();

        }

        private void TestForCapsLockOnKeypress(object sender, KeyEventArgs e)
        {
            HandleCapsLock();
        }

        /// <summary>
        /// Both warnings are first hidden and then shown together when Caps Lock is on. The system
        /// exclamation icon is converted to a WPF image on every call.
        /// </summary>
        private void HandleCapsLock()
        {
            CapsLockWarningImage.Visibility = Visibility.Hidden;
            CapsLockWarningLabel.Visibility = Visibility.Hidden;

            CapsLockWarningImage2.Visibility = Visibility.Hidden;
            CapsLockWarningLabel2.Visibility = Visibility.Hidden;
            System.Drawing.Icon icon = System.Drawing.SystemIcons.Exclamation;

            var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            if (Console.CapsLock)
            {
                CapsLockWarningImage.Visibility = Visibility.Visible;
                CapsLockWarningLabel.Visibility = Visibility.Visible;

                CapsLockWarningImage2.Visibility = Visibility.Visible;
                CapsLockWarningLabel2.Visibility = Visibility.Visible;
                CapsLockWarningImage.Source = bitmapSource;
                CapsLockWarningImage2.Source = bitmapSource;
            }
        }

        /// <summary>
        /// Closing the drop-down unlocks the chosen alias. The form is first reset to read-only,
        /// and the login prompt is then expected to set either CancelEditAliasLogin or the Alias/PW
        /// resources. A cancel or a failed login reselects the last good alias in the combo; a
        /// success fills the fields.
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {

            string alias = comboAliases.Text;
            if (alias == null || alias.Length < 1)
            {
                return;
            }

            // Resetting first also restores the previous backups, so the earlier values stay on
            // screen until the new login succeeds.
            this.MakeFieldsReadOnly();

            // instantiate holder object
            string newLogin = String.Empty;

            List<string> allAliases = new List<string>();

            // get the list of logins
            try
            {
                // The cast requires ItemsSource to be a List<string>; a failure is rethrown and
                // not swallowed.
                allAliases = (List<string>)comboAliases.ItemsSource;
            }
            catch (Exception)
            {
                throw;
            }

            // ask user what they want to do - answer should include Alias and PW
            try
            {
                //get new alias
                newLogin = comboAliases.Text;

                // Cleared before the prompt so that a true left over from an earlier cancel is not
                // read as this one.
                Application.Current.Resources["CancelEditAliasLogin"] = false;

                Login.PromptToggleAlias("Change active alias", allAliases, newLogin);

                // did the user hit Cancel on the previous prompt???
                bool ebail = false;

                try
                {
                    // Convert.ToBoolean returns false for a missing (null) resource, which is
                    // treated as "not cancelled".
                    ebail = Convert.ToBoolean(Application.Current.Resources["CancelEditAliasLogin"]);

                    if (ebail)
                    {

                        try
                        {
                            if (EditAliases.lastGoodLogin != null)
                            {
                                int iItemIndex = globalUtil.GetCurrentAliasPosition(EditAliases.lastGoodLogin);

                                this.bAutoComboTweak = true;

                                comboAliases.SelectedIndex = iItemIndex;

                                // The early return leaves the fields read-only, still showing the
                                // previous backups.
                                return;
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                }
                catch (Exception)
                {
                }


                // pull down values from global resources:
                string theValidatedAlias = Application.Current.Resources["Alias"].ToString();
                // These resources are read as the login prompt left them.
                string theValidatedPassword = Application.Current.Resources["PW"].ToString();

                // now test to be sure the alias & pw string pair is valid
                bool LoginWithAliasWasSuccessful = globalUtil.LoginWithAlias(theValidatedAlias, theValidatedPassword);

                if (LoginWithAliasWasSuccessful == false)
                {
                    // it was not good, so we need to set the combobox focus back to the last known good login

                    try
                    {
                        if (EditAliases.lastGoodLogin != null)
                        {
                            
                            // Puts the active alias back to the last one that logged in
                            // successfully.
                            Application.Current.Resources["Alias"] = EditAliases.lastGoodLogin;

                            int iItemIndex = globalUtil.GetCurrentAliasPosition(EditAliases.lastGoodLogin);

                            this.bAutoComboTweak = true;

                            comboAliases.SelectedIndex = iItemIndex;

                            // we don't want to go on...
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        // we don't really care
                    }

                    // Also reached when no alias has ever logged in, leaving the combo as it is.
                    return;
                }
                else
                {
                    // trust it, and store it at the class level
                    EditAliases.lastGoodLogin = theValidatedAlias;

                    List<string> theCredentialsList = new List<string>();

                    theCredentialsList = globalUtil.ReturnAWSCredentialsByAlias(theValidatedAlias);

                    // Entry 0 of the credentials list fills the access key box and entry 1 fills
                    // the secret key box.
                    this.txtAWSAccessKey.Text = theCredentialsList[0].ToString();

                    this.txtAmazonSecretKey.Password = theCredentialsList[1].ToString();

                    this.txtPassword.Password = theValidatedPassword;

                }

            }
            catch (Exception)
            {

            }



        }


    }

   

}
