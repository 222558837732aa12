/*
 * Collects an alias name and a password entered twice, checks them, and passes the result back
 * through application resources instead of a return value. btnSave_Click stores Alias and PW and
 * sets bSaved before it closes the window. The Closing handler then turns bSaved into
 * CancelCreateAlias, so every way out, the window's own close button included, records whether the
 * user saved.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace DalvaZa
{
    /// <summary>
    /// Interaction logic for PromptDialog.xaml: the Create Alias dialog.
    /// </summary>
    public partial class PromptDialog : Window
    {
        /// <summary>
        /// Only a save that passes every check sets this, and Closing reads it.
        /// </summary>
        private bool bSaved = false;

        public PromptDialog(string title)
        {
            InitializeComponent();

            Title = title;

            // Every way of closing leaves CancelCreateAlias set for the caller.
            Closing += new CancelEventHandler(PromptDialog_Closing);

            txtAlias.Focus();
        }

        /// <summary>
        /// Shows the dialog modally. Callers read the outcome from the Alias, PW and
        /// CancelCreateAlias application resources; the returned string is always empty.
        /// </summary>
        public static string Prompt(string title)
        {
            PromptDialog d = new PromptDialog(title);

            try
            {
                // An owned window stays above its owner. Any exception while setting the owner is
                // ignored, and the dialog then shows with no owner.
                d.Owner = Application.Current.MainWindow;
            }
            catch (Exception)
            {

            }

            d.ShowDialog();

            return String.Empty;
        }

        private void PromptDialog_Closing(object sender, CancelEventArgs e)
        {
            // The value is stored as the text "True" or "False", not as a bool, so callers must
            // compare strings.
            Application.Current.Resources["CancelCreateAlias"] = bSaved ? "False" : "True";
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string errors = String.Empty;

            // The checks build up one list, so the user sees every problem at once. A password of
            // only spaces counts as blank. The match check compares the untrimmed text, so "a" and
            // "a " are rejected as different.
            if (txtAlias.Text.Trim().Length == 0)
                errors = errors + "\n" + "Alias name required";

            if (txtPassword.Password.Trim().Length == 0)
                errors = errors + "\n" + "Password cannot be blank.";

            if (txtPassword.Password != txtPassword2.Password)
                errors = errors + "\n" + "Passwords do not match.";

            if (errors.Length > 0)
            {
                MessageBox.Show("Oops... Please address the following issues..." + "\n" + errors, "There seems to be an issue...", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Application.Current.Resources["Alias"] = txtAlias.Text.Trim();
            // The password is stored trimmed, so spaces typed around it in both boxes are dropped.
            Application.Current.Resources["PW"] = txtPassword.Password.Trim();
            bSaved = true;

            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
