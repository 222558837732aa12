using EO.WebBrowser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;

namespace DalvaZa
{
	public partial class Login : Window
	{
		MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
		GlobalUtilities globalUtil = new GlobalUtilities();

		public Login(string title)
		{
			InitializeComponent();
			Loaded += Login_Loaded;
			HandleCapsLock();
			Title = title;
			txtPassword.Focus();

			try
			{
				mainWindow.PopBalloon();
			}
			catch (Exception) { }

		}//END public Login(string title)

		void Login_Loaded(object sender, RoutedEventArgs e)
		{
			
		}

		public static string PromptToggleAlias(string title, List<string> theAliases, string selectedComboboxItem)
		{
			Login inst = new Login(title);
			inst.txtAlias.ItemsSource = theAliases;

			inst.txtAlias.Text = selectedComboboxItem;


			inst.Owner = Application.Current.MainWindow;
			inst.ShowDialog();

			return ("");

		}//END public static string PromptToggleAlias

		public static string Prompt(string title, List<string> theAliases)
		{
			Login inst = new Login(title);
			inst.txtAlias.ItemsSource = theAliases;
			inst.txtAlias.SelectedIndex = 0;

			try { 
				inst.Owner = Application.Current.MainWindow;
			}
			catch (Exception) { }

			inst.ShowDialog();

			return ("");

		}//END public static string Prompt

		/// <summary>
		/// keydown, ie typed a key, triggers this event that queries the Console if Capslock is on 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void TestForCapsLockOnKeypress(object sender, System.Windows.Input.KeyEventArgs e)
		{
			HandleCapsLock();
		}

		/// <summary>
		/// When called, it tests to see if Capslock is on, and depending, sets visiblity of controls
		/// </summary>
		void HandleCapsLock()
		{
			CapsLockWarningImage.Visibility = Visibility.Hidden;
			CapsLockWarningLabel.Visibility = Visibility.Hidden;		
			
			var icon = System.Drawing.SystemIcons.Exclamation;

			BitmapSource imgBitMap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());						

			if (Console.CapsLock == true)
			{					
				CapsLockWarningImage.Visibility = Visibility.Visible;
				CapsLockWarningLabel.Visibility = Visibility.Visible;
				CapsLockWarningImage.Source = imgBitMap;
			}
		}

		/// <summary>
		/// Begin login process, credentialize user with AWS
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnOk_Click(object sender, RoutedEventArgs e)
		{
			/* prepare main window to sort of avoid mishaps on the alias page */
			mainWindow.MakeCreateAliasButtonNormal();

			/* show busy indicator */
			mainWindow.showbusy();

			//Test for required values
			string sAlias = txtAlias.Text.Trim();
			string sPassword = txtPassword.Password.Trim();
			bool bAliasIsEmpty = false;
			bool bPasswordEmpty = false;

			if (sAlias.Length == 0)
			{
				bAliasIsEmpty = true;
			}

			if (sPassword.Length == 0)
			{
				bPasswordEmpty = true;
			}

			if (bAliasIsEmpty == true || bPasswordEmpty == true)
			{
				string sMessage = String.Empty;

				if (bAliasIsEmpty == true)
				{
					sMessage += "\nAlias required";
				}

				if (bPasswordEmpty == true)
				{
					sMessage += "\nPassword required";
				}

				MessageBox.Show("Oops... Please address the following issues...\n" + sMessage, "There seems to be an issue...", MessageBoxButton.OK, MessageBoxImage.Error); return;
			}

			bool badLogin = globalUtil.LoginWithAlias(sAlias, sPassword);
			
			if (badLogin == true)
			{//Login has been verified, go ahead and exit

				Application.Current.Resources["Alias"] = sAlias;
				Application.Current.Resources["PW"] = sPassword;
					
				this.DialogResult = true;

				Close();
			}
			else
			{

				MessageBox.Show("Incorrect password (Tip: Passwords are case-sensitive.)" +
					"\n\nPlease note: If you cannot remember your password we will unfortunately not be able to retrieve it for you." +
					"\n\nIn the event of a forgotten password you will need to create a new alias for your AWS credentials." +
					"\n\nBut don't worry! Your backup jobs will not be lost as they are mapped to your AWS access key.", "There seems to be a login issue...", MessageBoxButton.OK, MessageBoxImage.Error);
				return;

			}//end else

		}	

		/// <summary>
		/// Exit login process
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Resources["CancelEditAliasLogin"] = true;

			/* if this call is from editing an account... put back to main window*/
			if (mainWindow.radBusyIndicator.IsBusy == true)
			{
				mainWindow.hidebusy();
  				MainWindow.bChangingAlias = false;
				mainWindow.EnterAWSAccessKeyBalloon();
				return;
			}

			try
			{
				if ((mainWindow.pageTransitionControl.CurrentPage.ToString()) == "DalvaZa.Pages.QuickStart")
				{
					MainWindow.bChangingAlias = false;
					mainWindow.EnterAWSAccessKeyBalloon();
					return;
				}

				mainWindow.LoadWizardPage(1);

				/* Set Status for Quickstart page and Advanced page only */
				try
				{
					DalvaZa.Pages.QuickStart qsPageLoaded = (DalvaZa.Pages.QuickStart)mainWindow.pageTransitionControl.CurrentPage;
					if (qsPageLoaded is DalvaZa.Pages.QuickStart)
					{
						try
						{
							qsPageLoaded.SetStatus();
						}
						catch (Exception ex)
						{
							MessageBox.Show(ex.Message);
						}
					}
				}
				catch (Exception) { }

				try
				{
					DalvaZa.Pages.ConfigureDestination cdPageLoaded = (DalvaZa.Pages.ConfigureDestination)mainWindow.pageTransitionControl.CurrentPage;
					if (cdPageLoaded is DalvaZa.Pages.ConfigureDestination)
					{
						try
						{
							cdPageLoaded.SetStatus();
						}
						catch (Exception ex)
						{
							MessageBox.Show(ex.Message);
						}
					}
				}
				catch (Exception) { }
				/* END Set Status for Quickstart page and Advanced page only */

			}
			catch (Exception) { }			

			Close();			

		}//END void btnCancel_Click(object sender, RoutedEventArgs e)

	}//END public partial class Login : Window

}//END namespace DalvaZa
