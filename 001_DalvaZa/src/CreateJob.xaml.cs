using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace DalvaZa
{
    /// <summary>
    /// Interaction logic for CreateJob.xaml
    /// </summary>
    public partial class CreateJob : Window
    {
        /// <summary>
        /// Resolved when the dialog is constructed; the cast throws if the application's main
        /// window is not a MainWindow.
        /// </summary>
        MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;

        public CreateJob(string title)
        {
            InitializeComponent();

            // instantiate the global util class
            GlobalUtilities globalUtil = new GlobalUtilities();

            // initialize component to set up controls
            InitializeComponent();

            // catch the window onload event
            Loaded += new RoutedEventHandler(CreateJob_Loaded);

            Title = title;

            txtJobname.Focus();
        }

        void CreateJob_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the dialog modally. Callers read the outcome from the NewJobName or
        /// CancelCreateNewJob application resources; the returned string is always empty.
        /// </summary>
        public static string Prompt(string title, List<string> theJobs)
        {
            CreateJob d = new CreateJob(title);

            try
            {
                // Setting Owner lets CenterOwner place the dialog over the main window; if it
                // fails, the dialog still opens.
                d.Owner = Application.Current.MainWindow;
            }
            catch (Exception)
            {

            }

            // Blocks until Save or Cancel closes the window.
            d.ShowDialog();

            return String.Empty;

        }

        private void btnSave_Click_1(object sender, RoutedEventArgs e)
        {

			// get and trim the job name
            string jobName = txtJobname.Text.Trim();

            bool boolJobName = false;

            // The name was trimmed, so a name of only spaces counts as blank.
            if (jobName.Length == 0)
            {
                boolJobName = true;
            }

            if (boolJobName)
            {
                string errors = String.Empty;

                if (boolJobName)
                    errors = errors + "\n" + "Job name required";

                MessageBox.Show("Oops... Please address the following issues..." + "\n" + errors, "There seems to be an issue...", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // safety check
            try
            {
                // The duplicate check is scoped to the alias held in the application resources. If
                // the check throws, the error is ignored and the name is accepted.
                bool theJobExists = GlobalUtilities.DoesJobExist(txtJobname.Text.Trim(), System.Windows.Application.Current.Resources["Alias"].ToString());
                if (theJobExists)
                {
                    string sMsg1 = "A job with this name already exists.\n\nIf you wish to edit it please double-click the job from the \"Backup Jobs\" listbox...";

                    string sCaption = "Duplicate job name detected...";

                    MessageBoxButton btnMessageBox = MessageBoxButton.OK;
                    MessageBoxImage icnMessageBox = MessageBoxImage.Hand;

                    MessageBox.Show(sMsg1, sCaption, btnMessageBox, icnMessageBox);
                    // Returning keeps the dialog open so the user can pick another name.
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                string sNewJobName = txtJobname.Text.Trim();

                // cache the job name in Application Resources to be checked out by the calling form w/r/t job name creation
                // value should be acceptable (NOT NULL)
                Application.Current.Resources["NewJobName"] = sNewJobName;
            }
            catch (Exception)
            {
                // oops!
            }

            // The resource is written before closing, so NewJobName is already set when ShowDialog
            // returns.
            Close();
            return;
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            // update Application resources with exception value to be check upon bubbled return value (from lower portion of the CreateNewJob
            Application.Current.Resources["CancelCreateNewJob"] = true;

            // With no saved jobs (null or empty list), the main window shows its new-job balloon
            // again after a cancel.
            if (MainWindow.theJobs == null || MainWindow.theJobs.Count < 1)
            {
                mainWindow.EnterNewJobBalloon();
            }

            Close();

        }


    }

}
