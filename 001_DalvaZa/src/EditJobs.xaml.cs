using EO.WebBrowser;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Telerik.Windows.Controls;


namespace DalvaZa
{
	/// <summary>
	/// Interaction logic for EditJobs.xaml
	/// </summary>
	public partial class EditJobs : Window
	{
		// Set button heights for widgets on this view
		static int buttonHeightNormal = 45;
		static int buttonHeightHide = 0;

		static int buttonWidthNormal = 85;
		static int buttonWidthHide = 0;

		GlobalUtilities globalUtil = new GlobalUtilities();

		string sBackupJobname = String.Empty;
		string sOldJobName = String.Empty;

		public EditJobs(string title)
		{
			InitializeComponent();
			Title = title;
		}

		/// <summary>
		/// Static method to call this dialog box
		/// </summary>
		/// <param name="title"></param>
		/// <param name="jobname"></param>
		/// <returns></returns>
		public static string Prompt(string title, string jobname)
		{
			EditJobs inst = new EditJobs(title);

			try
			{
				inst.txtJobName.Text = jobname;				
				inst.Owner = Application.Current.MainWindow;
			}
			catch (Exception) { }

			inst.ShowDialog();

			return ("");

		}//PUBLIC STATIC STRING PROMPT

		/// <summary>
		/// Recover Labels and Textfields to pre-edit state
		/// </summary>
		private void MakeFieldsReadOnly()
		{
			RestoreFields();
			txtJobName.IsEnabled = false;			
			HideEditRecordButtons();
			ShowDefaultButtons();
		}

		/// <summary>
		/// Setup the 3 buttons on the top right hand side of the form (default)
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
		/// Hide 3 buttons on the top right hand side of the form (default)
		/// </summary>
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
		/// Hide the Save and Bail buttons on the bottom right hand side of the form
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

		/// <summary>
		/// Show the save and bail buttons
		/// </summary>
		private void ShowEditRecordButtons()
		{
			btnSave.Visibility = Visibility.Visible;
			btnSave.Height = buttonHeightNormal;
			btnSave.Width = buttonWidthNormal;

			btnBail.Visibility = Visibility.Visible;
			btnBail.Height = buttonHeightNormal;
			btnBail.Width = buttonWidthNormal;
		}

		/// <summary>
		/// Restores the job name field to its pre-edit value
		/// </summary>
		private void RestoreFields()
		{						
			txtJobName.Text = sBackupJobname;
		}

		/// <summary>
		/// Prepare fields for admin edits
		/// </summary>
		private void EditFields()
		{
			sBackupJobname = txtJobName.Text;

			txtJobName.IsEnabled = true;			
			
			HideDefaultButtons();
			ShowEditRecordButtons();
		}

		/// <summary>
		/// Set widgets to edit mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			sOldJobName = txtJobName.Text;
			EditFields();
			txtJobName.Focus();
		}

		/// <summary>
		/// Revert to default readonly after clicking "Bail" button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnBail_Click(object sender, RoutedEventArgs e)
		{
			MakeFieldsReadOnly();
		}

		/// <summary>
		/// Centralized error message handling module
		/// </summary>
		/// <param name="caption"></param>
		/// <param name="msg"></param>
		internal void ErrorMessage(string caption, string msg)
		{
			MessageBoxButton buttons = MessageBoxButton.OK;
			MessageBoxImage icon = MessageBoxImage.Error;

			MessageBox.Show(msg, caption, buttons, icon);
		}

		/// <summary>
		/// Cause deletion of an job
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{

			string caption = "Delete job: " + txtJobName.Text + "?";

			string msg = "Are you sure you wish to delete job " + txtJobName.Text + "?";

			MessageBoxButton buttons = MessageBoxButton.OKCancel;
			MessageBoxImage icon = MessageBoxImage.Question;

			MessageBoxResult result = MessageBox.Show(msg, caption, buttons, icon);

			switch (result)
			{
				case MessageBoxResult.OK:
					string sConnectToAlias = Application.Current.Resources["Alias"].ToString();

					if (sConnectToAlias == null || sConnectToAlias.Length < 1)
					{
						ErrorMessage("Exception Encountered", "Unknown exception #444: Alias not initialized properly.");
						return;
					}

					bool deleted = globalUtil.DeleteJob(txtJobName.Text, sConnectToAlias);

					if (deleted == true)
					{
						try
						{
							UpdateJobsListMainWindow();
						}
						catch (Exception ex)
						{
							ErrorMessage("Exception Encountered", "Unknown exception #333: " + ex + "\n\nDalvaZa will shutdown now.");
							Application.Current.Shutdown();
						}
					}

					Close();

					break;
				case MessageBoxResult.Cancel:
					break;
			}//END switch (result)
		}//END private void btnDelete_Click(object sender, RoutedEventArgs e)

		/// <summary>
		/// Set the Active job by using the backup job name
		/// </summary>
		/// <param name="txtJobName"></param>
		private static void SetActiveJob(string txtJobName)
		{
			MainWindow win = (MainWindow)Application.Current.MainWindow;
			win.JobsListSupreme.SelectedItem = txtJobName;
		}

		/// <summary>
		/// Update Jobs List in main window
		/// </summary>
		static void UpdateJobsListMainWindow()
		{
			MainWindow win = (MainWindow)Application.Current.MainWindow;
			win.ListJobs();			
		}

		/// <summary>
		/// Show success message after a successful rename of a Jobname
		/// </summary>
		private void SaveSuccessMessage()
		{
			string strMessage = "Job name updated successfully!";
			string strTitle = "Job name updated!";

			MessageBoxButton buttons = MessageBoxButton.OK;
			MessageBoxImage icon = MessageBoxImage.Information;

			MessageBox.Show(strMessage, strTitle, buttons, icon);
			MakeFieldsReadOnly();
		}

		/// <summary>
		/// Validate textbox input is not wholey empty
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private bool isEmpty(String s)
		{
			bool b = false;

			if (s.Trim().Length < 1)
			{
				b = true;
			}

			return (b);
		}

		/// <summary>
		/// Save the renamed job
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnSave_Click(object sender, RoutedEventArgs e)
		{

			string sQuickCheckJobname = txtJobName.Text;

			try { 
				string strMessageRequiredFields = string.Empty;

				bool bIsEmpty = isEmpty(txtJobName.Text);

				if (bIsEmpty == true)
				{
					strMessageRequiredFields += "\n\nJob name cannot be blank.";

					ErrorMessage("Job name required", strMessageRequiredFields);

					return;
				}//END if(bIsEmpty == true)

				try { 

					string sConnectToAlias = Application.Current.Resources["Alias"].ToString();
					bool bUpdated = globalUtil.RenameJob(sOldJobName, txtJobName.Text, sConnectToAlias);

					if (bUpdated == true)
					{
						SaveSuccessMessage();

						try {
							UpdateJobsListMainWindow();
							SetActiveJob(sQuickCheckJobname);
							Close();
						}
						catch (Exception ex)
						{
							ErrorMessage("Exception Encountered", "Unknown exception #333: " + ex + "\n\nDalvaZa will shutdown now.");
							Application.Current.Shutdown();
						}
					}//END IF(UPDATED == TRUE)

				}
				catch (Exception ex)
				{
					ErrorMessage("Exception Encountered", ex.Message);
				}
			}
			catch (Exception) { }


		}//END private void btnSave_Click(object sender, RoutedEventArgs e)
	}
}
