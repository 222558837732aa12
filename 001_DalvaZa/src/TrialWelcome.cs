/*
 * Shows the modal trial window, which tells the user how many trial days remain and accepts a full
 * license key. The constructor sets the purchase link and registers the instance with MainWindow.
 * Prompt then fills in the days text, and once MainWindow.iDaysToGo drops below one it removes the
 * Continue button and shows a warning icon. Activation follows the same path as the account
 * window: check the key, store it in a MainWindow static field, call a page script function with
 * the install GUID and MAC address, then close.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Drawing;
using System.Windows.Interop;
using Telerik.Windows;
using Microsoft.Win32;
using System.Reflection;

namespace DalvaZa
{
    /// <summary>
    /// Interaction logic for TrialWelcome.xaml
    /// </summary>
    public partial class TrialWelcome : Window
    {
        GlobalUtilities globalUtil = new GlobalUtilities();

        /// <summary>
        /// Cast when the window is created, so the main window must already be a MainWindow.
        /// </summary>
        MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;

        /// <summary>
        /// Starts empty; RestoreFields copies it into txtJobName.
        /// </summary>
        string sBackupJobname = string.Empty;
        string sOldJobName = string.Empty;


        public TrialWelcome(string title)
        {

            InitializeComponent();


            string sCountryCode = string.Empty;

            sCountryCode = "https://www.backupvendor.example/purchase.html";

            Uri uri = new Uri(sCountryCode);

            hyperAvangate.NavigateUri = uri;


            mainWindow.PassTrialWelcomeReference(this); //Pass this through to the Main form to do visibiliy stuff




        }


        //Procedure for getting Return result from prompt.

        public static string Prompt(string title, string theDays
        )
        {
            // Every step after construction sits in one try block with an empty catch. A failure
            // partway, such as in the icon conversion, skips the later settings, but the dialog is
            // still shown.
            TrialWelcome inst = new TrialWelcome(title);

            try
            {
                inst.txtJobName.Content = theDays;

                inst.Owner = System.Windows.Application.Current.MainWindow;

                // With no trial days left, the Continue button is shrunk to zero and hidden, and
                // IsCancel is cleared so the Esc key no longer activates it.
                if (MainWindow.iDaysToGo < 1)
                {
                    inst.btnContinue.Width = 0;
                    inst.btnContinue.Height = 0;

                    inst.btnContinue.IsCancel = false;
                    inst.btnContinue.Visibility = System.Windows.Visibility.Hidden;

                    // The system exclamation icon is a GDI icon handle.
                    // CreateBitmapSourceFromHIcon turns it into a BitmapSource that the WPF image
                    // can display, and an empty rect means the whole icon is used.
                    System.Drawing.Icon WarningIcon = System.Drawing.SystemIcons.Exclamation;

                    

                    var bs = Imaging.CreateBitmapSourceFromHIcon(
    WarningIcon.Handle,
    System.Windows.Int32Rect.Empty,
    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                    inst.warningIcon.Visibility = System.Windows.Visibility.Visible;
                    inst.warningIcon.Source = bs;

                }
                else
                {
                    // With days remaining, the warning text and icon are collapsed to zero width.
                    inst.lblWarningMessage.Width = 0;
                    inst.warningIcon.Visibility = System.Windows.Visibility.Hidden;
                    inst.warningIcon.Width = 0;
                }
            }
            catch (Exception e) { }

            inst.ShowDialog();
            return "";
        }

        /// <summary>
        /// Resets the job name from sBackupJobname first, then disables the control.
        /// </summary>
        private void MakeFieldsReadOnly()
        {
            RestoreFields();

            //Job Name
            txtJobName.IsEnabled = false;
        }

        private void RestoreFields()
        {
            //Job Name
            txtJobName.Content = sBackupJobname;
        }


        /// <summary>
        /// Shows a blocking box with only an OK button and the error icon.
        /// </summary>
        internal void ErrorMessage(string caption, string msg)
        {
            MessageBoxButton messageBoxButton = MessageBoxButton.OK;
            MessageBoxImage messageBoxImage = MessageBoxImage.Error;
            MessageBox.Show(msg, caption, messageBoxButton, messageBoxImage);
        }

        /// <summary>
        /// Returns true for empty or whitespace-only text; for example "  " trims to length 0. A
        /// null argument throws, because Trim is called on it.
        /// </summary>
        private bool isEmpty(string s)
        {
            bool bBlank = false;
            if (s.Trim().Length < 1)
            {
                bBlank = true;
            }
            return bBlank;
        }


 


        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared activation flag that ActivateLicense sets.
            MainWindow.bLicenseActivationInProgress = false;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link with the shell's default handler; setting Handled stops WPF from also
            // navigating.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            string sTheLicense = txtLicense.Text.Trim().ToLower();
            if (sTheLicense.Length > 0)
            {
                // Keys containing bbemailsub are refused with a message pointing to the My Account
                // window; other non-empty keys, already trimmed and lowercased, go on to
                // ActivateLicense.
                if (sTheLicense.ToLower().IndexOf("bbemailsub") > -1)
                {
                    string sTheMessage = "Email Notification Service license key may only be entered from the \"My Account\" form." + "\n\nPlease enter a valid single machine license. It will start with one of the following alphanumerics: \"0001s3bb\" or \"bbdeluxebundle\"." + "\n\nIf you need help please email us at support@backupvendor.example.";
                    mainWindow.ShowErrorMessage("Improper license type", sTheMessage);
                    return;
                }

                ActivateLicense(sTheLicense);
            }
            else
            {
                // Empty input uses this window's own error box instead of the main window's.
                this.ErrorMessage("Missing license", "Please enter the license key you received to continue...");
            }

        }

        /// <summary>
        /// Doubles backslashes before escaping single quotes so the added escapes are not doubled;
        /// for example a'b\c becomes a\'b\\c.
        /// </summary>
        private static string EscapeForScript(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        internal void ActivateLicense(string theLicense)
        {
            // The busy indicator is shown before the try block, ahead of the MAC lookup.
            mainWindow.showbusy();
            try
            {
                string MACAddress = string.Empty;
                try
                {
                    // A failed MAC lookup leaves the empty string, and activation continues.
                    MACAddress = mainWindow.GetMACAddress();
                }
                catch (Exception ee) { }


                MainWindow.bLicenseActivationInProgress = true;

                //Complex license check for Email Notification Service:
                if (theLicense.ToLower().IndexOf("bbemailsub") > -1)
                {
                    MainWindow.sTheLicenseKeyEmailNotificationService = theLicense;
                mainWindow.CallWebPageJSFunction(

                "UpgradeDalvaZaLicenseWithEmailNotificationService('" + EscapeForScript(theLicense) + "'" +
                ",'" + MainWindow.InstallGUID + "'" +
                ",'" + MACAddress + "');"
                );

                }
                else
                {

                    MainWindow.sTheLicenseKey = theLicense;

                    mainWindow.CallWebPageJSFunction(

                    "ActivateDalvaZaLicense('" + EscapeForScript(theLicense) + "'" +
                    ",'" + MainWindow.InstallGUID + "'" +
                    ",'" + MACAddress + "');"
                    );
                }

 

                // Closing happens only after the script call succeeds; an exception shows its
                // message and leaves the window open.
                Close();

            }
            catch (Exception e)
            {
                string DebugMessage = e.Message;
                MessageBox.Show(DebugMessage);
            }
        }
    }
}
