/*
 * Shows a modal account window that reports the license and email notification service status and
 * lets the user enter a new license key. The title constructor reads the stored key through
 * ModifyRegistry and picks the status text from substrings of that key and from static MainWindow
 * fields. It then applies expiry and lifetime rules on top of that status. The activate button
 * checks the entered key against the window's current mode, and ActivateLicense then stores the
 * key in a MainWindow static field and passes it, with the install GUID and MAC address, to a
 * script function in the main window's page before closing. Prompt builds the window and shows it
 * modally.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Interop;
using Telerik.Windows;
using Microsoft.Win32;
using System.Reflection;
using WpfPageTransitions;
using System.Security.Cryptography;
using System.Web;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Windows.Threading;
using System.Security.Authentication;
using System.Windows.Resources;
using System.ComponentModel;
using System.Net.NetworkInformation;
using EO.WebBrowser;


namespace DalvaZa
{
    /// <summary>
    /// Interaction logic for MyAccount.xaml
    /// </summary>
	public partial class MyAccount : Window
	{
		/// <summary>
		/// Shared by all instances; each run of the title constructor replaces it with a new
		/// ModifyRegistry bound to the main window, and it supplies both the license key and the
		/// machine ID shown.
		/// </summary>
		internal static ModifyRegistry m_modifyRegistry;

		/// <summary>
		/// Evaluated when the window is created, so the application's main window must already
		/// exist and be a MainWindow, or construction fails with a cast error.
		/// </summary>
		MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;

		public MyAccount()
		{
			InitializeComponent();

		}

		/// <summary>
		/// Opens the link's absolute URI with the shell's default handler; marking the event
		/// handled stops WPF from also trying to navigate.
		/// </summary>
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}

		/// <summary>
		/// Prepares a value for a single-quoted script string literal. Backslashes are doubled
		/// before quotes are escaped, because the reverse order would double the backslash just
		/// added in front of each quote; for example a'b\c becomes a\'b\\c. Null is returned
		/// unchanged.
		/// </summary>
		private static string EscapeForScript(string value)
		{
			if (value == null) return value;
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Keys containing "bbemail" anywhere go to the email upgrade script and
		/// sTheLicenseKeyEmailNotificationService. All other keys go to ActivateDalvaZaLicense and
		/// sTheLicenseKey.
		/// </summary>
		internal void ActivateLicense(string theLicense)
		{
			// Any exception in the steps below is shown in a message box, and the window stays
			// open because Close is reached only on success.
			try
			{
				string MACAddress = string.Empty;
				try
				{
					// A failed MAC lookup is ignored and the empty string is sent instead, so
					// activation still goes ahead.
					MACAddress = mainWindow.GetMACAddress();
				}
				catch (Exception ee) { }


				// Marks activation as in progress in shared MainWindow state before the script is
				// called; this method never clears the flag.
				MainWindow.bLicenseActivationInProgress = true;
				mainWindow.showbusy();

				//Complex license check for Email Notification Service:
				if (theLicense.ToLower().IndexOf("bbemail") > -1)
				{
					MainWindow.sTheLicenseKeyEmailNotificationService = theLicense;


					// Produces a call shaped like
					// UpgradeDalvaZaLicenseWithEmailNotificationService('key','guid','mac'); the
					// key is passed through EscapeForScript first.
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


				Close();

			}
			catch (Exception e)
			{
				string DebugMessage = e.Message;
				MessageBox.Show(DebugMessage);
			}
		}

		private void btnActivate_Click(object sender, RoutedEventArgs e)
		{

			// The key is trimmed and lowercased here, so the substring checks below and
			// ActivateLicense all see lowercase text.
			string sTheLicense = txtLicense.Text.Trim().ToLower();
			if (sTheLicense.Length > 0)
			{

				// This compares against the label text the constructor set. A free-trial window
				// refuses keys containing bbemailsub, while a window switched to upgrade mode
				// requires bbemail.
				if (lblLicenseType.Content.ToString().Equals("Free Trial Subscription"))
				{
					if (sTheLicense.ToLower().IndexOf("bbemailsub") > -1)
					{
						string sTheMessage = "Email Notification Service license key may only be entered from the \"My Account\" form." + "\n\nPlease enter a valid single machine license. It will start with one of the following alphanumerics: \"0001s3bb\" or \"bbdeluxebundle\"." + "\n\nIf you need help please email us at support@backupvendor.example.";
						mainWindow.ShowErrorMessage("Improper license type", sTheMessage);
						return;
					}
				}
				else //check for inside the app. For email Notification service only:
				{

					if (hyperlinkText.Text.Equals("Upgrade your license to Email Job Notification service") && sTheLicense.ToLower().IndexOf("bbemail") == -1)
					{
						string sTheMessage = "Please enter a proper Email Notification Service license key." + "\n\nIt will start with the following alphanumeric: \"bbemailsub\"." + "\n\nIf you need help please email us at support@backupvendor.example.";
						mainWindow.ShowErrorMessage("Improper license type", sTheMessage);
						return;
					}

				}



				// Reached only for a non-empty key that passed whichever check applied to the
				// window's mode.
				ActivateLicense(sTheLicense);
			}
			else
			{
				// An empty or all-space entry trims to length 0 and ends here.
				mainWindow.ErrorMessage("Missing license", "Please enter the license key you received to continue...");
			}
		}

		public MyAccount(string title)
		{

			InitializeComponent();

			string sCountryCode = string.Empty;

			sCountryCode = "https://www.backupvendor.example/purchase.html";

			Uri uri = new Uri(sCountryCode);

			hyperAvangate.NavigateUri = uri;

			GlobalUtilities _globalUtilities = new GlobalUtilities();

			InitializeComponent();
			this.Loaded += MyAccount_Loaded;

			this.Title = title;

			MainWindow CurWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
			m_modifyRegistry = new ModifyRegistry(CurWindow);


			// Keys containing 0001s3bb are judged by MainWindow.EmailLicenseKey. Keys containing
			// bbdeluxe are checked afterwards, so a key holding both substrings ends with the
			// deluxe status.
			string sLicensed = "N/A";
			string sTheLicenseKey = m_modifyRegistry.Read("LicenseKey");

			// A missing LicenseKey value means a trial; the label text set here is what
			// btnActivate_Click tests later.
			if (sTheLicenseKey == null)
			{
				sTheLicenseKey = "N/A";
				sLicensed = "Free Trial Subscription";
				lblLicenseType.Content = "Free Trial Subscription";

				lblDaysRemaining.Content = (MainWindow.iDaysToGo.ToString()) + " day(s) remaining for trial";

			}
			else
			{
				lblLicenseType.Content = "Licensed";


				// Zero height together with Hidden removes the days label from the layout for
				// licensed keys.
				lblDaysRemaining.Height = 0;
				lblDaysRemaining.Visibility = System.Windows.Visibility.Hidden;

				//Form Activation Case for Single Machine:
				if (sTheLicenseKey.IndexOf("0001s3bb") > -1)
				{

					// An email key being present means the add-on is owned. Status starts as
					// active, the lifetime check may change it, and the refund check comes last so
					// it overrides both.
					if (MainWindow.EmailLicenseKey != null && MainWindow.EmailLicenseKey.Length > 0)
					{

						sLicensed = "License Active";

						try
						{
							if (MainWindow.EmailLicenseKey != null && MainWindow.EmailLicenseKey.ToLower().IndexOf("bbemaillifetimesub") > -1)
							{
								sLicensed = "License Active - Lifetime (Never Expires)";
							}
						}
						catch (Exception ee) { }



						lblEmailLicenseKey.Content = MainWindow.EmailLicenseKey;

						// EmailLicenseKeyRefunded must be non-null, since ToLower is called on it
						// directly; any casing of true matches.
						if (MainWindow.EmailLicenseKeyRefunded.ToLower().Equals("true"))
						{
							sLicensed = "License Canceled - Refunded";
						}

						Width = 800;
						HidePurchaseElements();
					}
					else
					{
						// Without an email key the window switches to upgrade mode, and this
						// hyperlink text is what btnActivate_Click tests to require a bbemail key.
						oneWay.Content = "Email Notification Service License Key:";
						hyperlinkText.Text = "Upgrade your license to Email Job Notification service";
						sLicensed = "No Email Notification Service";
						Width = 900;
					}


				}


				//Form Activation Case for all multi-machine licenses:
				if (sTheLicenseKey.IndexOf("bbdeluxe") > -1)
				{
					HidePurchaseElements();
					sLicensed = "Email Notification Service Active";
					lblEmailLicenseKey.Content = "Included with deluxe license";

				}


			}

			lblEmailNotificationServiceStatus.Content = sLicensed;

			// An empty expiration string leaves the status alone. A non-empty one is parsed with
			// Convert.ToDateTime under the current culture and gets a two-day grace window: with
			// expiry at day 10 the grace ends at day 12, so day 11 shows payment due, day 13 shows
			// expired, and before day 10 the earlier status stays.
			if (MainWindow.EmailNotificationServiceSubscriptionExpiration != null)
			{
				//Check for expiration and lifetime:
				if (MainWindow.EmailNotificationServiceSubscriptionExpiration.Length > 0 && (MainWindow.bbJSON.LicenseLifetime1).ToLower().Trim() != "yes")
				{

					DateTime expirationDate = Convert.ToDateTime(MainWindow.EmailNotificationServiceSubscriptionExpiration.ToString());
					DateTime callBackDate = expirationDate.AddDays(2);

					DateTime curDate = DateTime.Now;

					if (expirationDate <= curDate)  //Now, let's compare TODAY's date to the expiration day:
					{
						if (curDate <= callBackDate)
						{
							lblEmailNotificationServiceStatus.Content = "Payment due on " + MainWindow.EmailNotificationServiceSubscriptionExpiration;
						}
						else
						{
							lblEmailNotificationServiceStatus.Content = "Expired on: " + MainWindow.EmailNotificationServiceSubscriptionExpiration + " for non-payment";
						}

					}

				}
				// When LicenseLifetime1 is yes, ignoring case and surrounding spaces, this
				// replaces any status set above, including the refund text.
				if (MainWindow.EmailNotificationServiceSubscriptionExpiration.Length > 0 && (MainWindow.bbJSON.LicenseLifetime1).ToLower().Trim() == "yes")
				{
					lblEmailNotificationServiceStatus.Content = "Lifetime Email Notification Service - Never Expires";
				}

			}



			lblLicenseKey.Content = sTheLicenseKey;
			// The machine ID comes from the registry value named MachineGUI.
			lblMachineID.Content = m_modifyRegistry.Read("MachineGUI");

		}

		/// <summary>
		/// Collapses the key entry controls with zero height, Hidden and negative margins, then
		/// shrinks the window to a height of 420 so the freed space is not left blank. Cancel's
		/// margin is set last, to -1 on all sides.
		/// </summary>
		private void HidePurchaseElements()
		{
			oneWay.Height = 0;
			oneWay.Visibility = System.Windows.Visibility.Hidden;
			oneWay.Margin = new Thickness(-21, -21, -21, -21);

			txtLicense.Height = 0;
			txtLicense.Margin = new Thickness(-21, -21, -21, -21);
			btnCancel.Margin = new Thickness(-21, -21, -21, -21);

			btnActivate.Visibility = System.Windows.Visibility.Hidden;
			btnActivate.Margin = new Thickness(-21, -21, -21, -21);

			txtLicense.Visibility = System.Windows.Visibility.Hidden;
			btnActivate.Visibility = System.Windows.Visibility.Hidden;
			hyperAvangate2.Height = 0;
			hyperAvangate2.Visibility = System.Windows.Visibility.Hidden;
			Height = 420;
			btnCancel.Margin = new Thickness(-1, -1, -1, -1);
		}

		private void MyAccount_Loaded(object sender, RoutedEventArgs e)
		{


		}


		/// <summary>
		/// Builds the window for the given title and blocks in ShowDialog until it closes. An error
		/// while setting Owner is ignored so the dialog still opens, and the returned string is
		/// always empty.
		/// </summary>
		public static string Prompt(string title)
		{
			MyAccount inst = new MyAccount(title);


			try
			{
				inst.Owner = System.Windows.Application.Current.MainWindow;

			}
			catch (Exception ee) { };

			inst.ShowDialog();
			return "";
		}




		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
		}

	}

}
