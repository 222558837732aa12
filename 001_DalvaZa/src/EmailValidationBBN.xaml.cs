/*
 * Runs a modal two-step email validation dialog. Request asks the main window to send a validation
 * mail, then Authorize asks it to confirm the address.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;

namespace DalvaZa
{
    /// <summary>
    /// Interaction logic for EmailValidationBBN.xaml
    /// </summary>
    public partial class EmailValidationBBN : Window
    {
        /// <summary>
        /// The cast runs when the dialog is built and throws if the application's main window is
        /// not a MainWindow.
        /// </summary>
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        public EmailValidationBBN()
        {
            InitializeComponent();
            this.Loaded += EmailValidationBBN_Loaded;
        }

        private void EmailValidationBBN_Loaded(object sender, RoutedEventArgs e)
        {
        }
        
       public static string Prompt()
        {
            EmailValidationBBN emailValidationBBN = new EmailValidationBBN();
            emailValidationBBN.Owner = Application.Current.MainWindow;
            // Any failure while reading the setting is swallowed, and the label keeps its XAML
            // default.
            try
            {
                emailValidationBBN.lblEmailToValidate.Content = GlobalUtilities.GetNotificationEmailSetting("NotificationEmail");
            } catch (Exception)
            {

            } 
            
            // This call blocks until the dialog closes; the method then always returns an empty
            // string.
            emailValidationBBN.ShowDialog();
            
            return "";
        }

        private void btnRequest_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.EmailValidationRequest();
            // Hiding and disabling Request means Authorize can only be reached after a request has
            // been sent from this dialog.
            btnRequest.Visibility = Visibility.Hidden;
            btnRequest.IsEnabled = false;
            btnAuthorize.Visibility = Visibility.Visible;
            btnAuthorize.IsEnabled = true;
            mainWindow.SuccessMessageShow("Please check your inbox", "We have sent an email to you containing a validation link.\n\nPlease return here after successfully validating your email to complete the process.");
        }

        private void btnAuthorize_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NotificationEmailAssertAuthorization();
        }
    }
}
