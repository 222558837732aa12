/*
 * Turns status strings sent in from outside into main-window actions, such as busy indicator
 * changes, machine registration, license checks, error and success dialogs, trial prompts and
 * login. UserLoginCallback tests the incoming text in a fixed order, mostly with IndexOf substring
 * checks, and returns once a branch has handled it. Since several markers contain one another,
 * moving a check can send a message to the wrong branch. Every instance acts on the main window
 * held in one static field.
 */
using DalvaZa.Pages;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace DalvaZa
{
	[ComVisible(true)]
	public class External
	{
		/// <summary>
		/// Static, so constructing a new External replaces the window for every instance, and a
		/// call made before any constructor has run finds null.
		/// </summary>
		static MainWindow m_mainWindow;

		public External(MainWindow mainWindow)
		{
			m_mainWindow = mainWindow;
		}

		public void CloseApplication()
		{
			m_mainWindow.Close();
		}

		public void UserLoginCallback(string tStringified)
		{
			m_mainWindow.showbusy();

			// Exact match only. The busy indicator is hidden before the write, and the finally
			// block hides it again even when the write throws. That exception is swallowed.
			if (tStringified == "EMAIL_VALIDATION_SUCCESS:EMAIL_AUTHORIZED")
			{
				m_mainWindow.hidebusy();

				try
				{
					m_mainWindow.WriteValidatedEmailToAppDataFile();
				}
				catch (Exception) { }
				finally
				{
					m_mainWindow.hidebusy();
				}
				
				return;
			}

			// Any message containing ERROR stops here, so a response that carries the word
			// anywhere never reaches the later branches.
			if (tStringified.IndexOf("ERROR") > -1)
			{
				m_mainWindow.ShowErrorMessage("Connectivity issue detected", "Our membership servers have returned an error.\n\nErr Msg: " + tStringified + ".\n\nIf the problem persists please contact us at support@s3backup.example");
				return;
			}

			if (tStringified == "DOCREADY")
			{
				string sGUID = m_mainWindow.DoesRigRegister();

				// With no stored GUID, a new one is made and registered. Otherwise the stored one
				// is reused. Both paths set the static InstallGUID before the license lookups and
				// AuthenticateRig run.
				if (sGUID == null || sGUID.Length < 1)
				{
					string tGUID = m_mainWindow.GetAGUI();
					MainWindow.InstallGUID = tGUID;
					m_mainWindow.RegisterRig(tGUID);
				}
				else
				{
					MainWindow.InstallGUID = sGUID;
				}

				// A failed lookup is swallowed and leaves the static key at its earlier value.
				try
				{
					MainWindow.LicenseKey = m_mainWindow.DoesLicenseExist();
				}
				catch (Exception) { }

				try
				{
					MainWindow.EmailLicenseKey = m_mainWindow.DoesEmailSubscriptionLicenseExist();
				}
				catch (Exception) { }


				m_mainWindow.AuthenticateRig();
			}

			if (tStringified.IndexOf("ACTIVATION_RESPONSE") > -1)
			{
				m_mainWindow.hidebusy();
				// Needs at least one colon, or pieces[1] throws. Only the text between the first
				// and second colon ends up in strAfter.
				string[] pieces = tStringified.Split(new char[] { ':' });
				string strAfter = pieces[1];

				try
				{
					m_mainWindow.tw.Close();
				}
				catch (Exception) { }

				// This must come before the LicenseNotFound test, because "EmailLicenseNotFound"
				// contains that text and would otherwise show the wrong dialog.
				if (tStringified.IndexOf("EmailLicenseNotFound") > -1)
				{
					m_mainWindow.ShowErrorMessage("Email License key invalid", "The license key supplied is invalid. Please ensure you have entered it correctly.\n\nClick OK to try again.");
					m_mainWindow.CallMyAccountWindow();
					return;
				}

				if (tStringified.IndexOf("LicenseNotFound") > -1)
				{
					m_mainWindow.ShowErrorMessage("License key invalid", "The license key supplied is invalid. Please ensure you have entered it correctly.\n\nClick OK to try again.");
					m_mainWindow.ShowTrialWelcome("License key invalid. Please ensure you entered it correctly.", MainWindow.iDaysToGo);				
					return;
				}

				if (tStringified.IndexOf("LicensePreviouslyActivated") > -1)
				{
					// The email is the item after the first comma. For example,
					// "ACTIVATION_RESPONSE:LicensePreviouslyActivated,X" gives "X". Without a
					// comma, indexing throws.
					string[] pieces2 = strAfter.Split(new char[] { ',' });
					string theOriginalEmail = pieces2[1];
					m_mainWindow.ShowErrorMessage("License associated with another computer", "License Key: " + MainWindow.sTheLicenseKey + " has been previously activated for a different computer.\n\nDalvaZa licenses may only be associated with one computer at a time.\n\nPlease check your email inbox at " + theOriginalEmail + " for a license transfer confirmation email.");
					m_mainWindow.ShowTrialWelcome("Transfer Request emailed. Check your inbox for instructions.", MainWindow.iDaysToGo);
					return;
				}

				if (tStringified.IndexOf("EmailNotificationLicenseAlreadyInUse") > -1)
				{
					m_mainWindow.hidebusy();
					m_mainWindow.ShowErrorMessage("License associated with another computer", "License Key: " + MainWindow.sTheLicenseKeyEmailNotificationService + " has been previously activated for a different computer.\n\nDalvaZa licenses may only be associated with one computer at a time.");
					return;
				}

				if (tStringified.IndexOf("LicenseActivatedSuccessfullWithEmailXfer") > -1)
				{
					try
					{
						// The email-service key is the text after the first '|'. If it is missing,
						// the exception is swallowed and the main license is still written below.
						string[] bySeparator = tStringified.Split(new char[] { '|' });

						if (bySeparator[1] != null)
						{
							string sEMLKEY = bySeparator[1].ToString();

							MainWindow.sTheLicenseKeyEmailNotificationService = sEMLKEY;
							MainWindow.EmailLicenseKey = MainWindow.sTheLicenseKeyEmailNotificationService;
							m_mainWindow.WriteLicenseToRegistryLicenseKeyEmailNotificationService(MainWindow.sTheLicenseKeyEmailNotificationService);
						}
					}
					catch (Exception) { }

					m_mainWindow.hidebusy();
					m_mainWindow.WriteLicenseToRegistry(MainWindow.sTheLicenseKey);
					m_mainWindow.SuccessMessageShow("DalvaZa License Activated", "Successfully activated your license.\n\nIf you ever need assistance please visit s3backup.example or email us at support@s3backup.example");

					// Login only starts on its own when no backup job alias is active (null or
					// whitespace).
					if (MainWindow.ActiveBackupJobAlias == null || MainWindow.ActiveBackupJobAlias.Trim().Length < 1)
					{
						m_mainWindow.ExpressLogin();
					}

					return;
				}

				// This must precede the LicenseActivatedSuccessfully test, because this marker
				// contains that text.
				if (tStringified.IndexOf("EmailNotificationServiceLicenseActivatedSuccessfully") > -1)
				{
					m_mainWindow.hidebusy();
					m_mainWindow.WriteLicenseToRegistryLicenseKeyEmailNotificationService(MainWindow.sTheLicenseKeyEmailNotificationService);
					MainWindow.EmailLicenseKey = MainWindow.sTheLicenseKeyEmailNotificationService;
					m_mainWindow.SuccessMessageShow("DalvaZa License Activated", "Successfully activated your license.\n\nIf you ever need assistance please visit s3backup.example or email us at support@s3backup.example");

					if (MainWindow.ActiveBackupJobAlias == null || MainWindow.ActiveBackupJobAlias.Trim().Length < 1)
					{
						m_mainWindow.ExpressLogin();
					}

					return;
				}

				if (tStringified.IndexOf("LicenseActivatedSuccessfully") > -1)
				{
					m_mainWindow.hidebusy();
					m_mainWindow.WriteLicenseToRegistry(MainWindow.sTheLicenseKey);
					m_mainWindow.SuccessMessageShow("DalvaZa License Activated", "Successfully activated your license.\n\nIf you ever need assistance please visit s3backup.example or email us at support@s3backup.example");

					if (MainWindow.ActiveBackupJobAlias == null || MainWindow.ActiveBackupJobAlias.Trim().Length < 1)
					{
						m_mainWindow.ExpressLogin();
					}

					return;
				}

				if (tStringified.IndexOf("TRIAL") > -1)
				{
					m_mainWindow.hidebusy();
					string[] trialString = pieces[1].Split(new char[] { '|' });
					// The day count is the item after '|' in the text following the colon. For
					// example, "ACTIVATION_RESPONSE:TRIAL|3" gives iDaysLeft 3 and iDaysToGo 14 -
					// 3 = 11. Non-numeric text makes Convert.ToInt32 throw, and nothing here
					// catches it.
					int iDaysLeft = Convert.ToInt32(trialString[1]);
					string sDaysLeftRemainingMessage = string.Empty;
					int iDaysToGo = 14 - iDaysLeft;
					sDaysLeftRemainingMessage = "Trial version. " + iDaysToGo.ToString() + " day(s) remaining.";

					m_mainWindow.ShowTrialWelcome(sDaysLeftRemainingMessage, iDaysToGo);
				}
				// This is also reached when no activation case matched, so the indicator is always
				// cleared before returning.
				m_mainWindow.hidebusy();
				return;
			}//ACTIVATION_RESPONSE
			
			// Only reached by messages without ERROR or ACTIVATION_RESPONSE, since both of those
			// branches return first.
			if (tStringified.IndexOf("LicenseKeySuspendedCode333K") > -1)
			{
				m_mainWindow.hidebusy();
				string sTitle = "License key is suspended";
				string sMessage = "License key issue: Error Code: 333K\n\nThe license key associated with this computer has been deactivated." +
						"Please contact customer service at support@s3backup.example with your license key and the Error Code." +
						"\n\n.\n\nPlease note DalvaZa will be shutdown after you click the OK button.";
				
				m_mainWindow.ShowErrorMessage(sTitle, sMessage);
				m_mainWindow.Shutdown();

				return;
			}

			if (tStringified.IndexOf("AUTH_RESPONSE") > -1)
			{
				m_mainWindow.hidebusy();
				// As with activation, at least one colon is required, and the TRIAL parsing below
				// reads its day count from pieces[1].
				string[] pieces = tStringified.Split(new char[] { ':' });
				string strAfter = pieces[1];

				if (tStringified.IndexOf("LicenseKeyMismatch") > -1)
				{
					string theTitle = "License key is unauthorized for this computer";
					string theBody = "The license key is no longer authorized for this computer." +
						"\n\nDalvaZa licenses are single computer licenses.\nThis condition only happens when a license has been transferred to another computer." +
						"\n\nIf you would like to reauthorize your license key for this computer you may enter your license key in the next window we will display after you click OK. " +
						"\n\nPlease note that if you elect to reauthorize this computer we will email you a license transfer authorization email to the address you provided when you purchased your license. The license cannot be transferred until you confirm this email." +
						"\n\nIf you have any questions or concerns you can email us at support@s3backup.example";
					m_mainWindow.ShowErrorMessage(theTitle, theBody);

					string sTheBalloonText = "License key unauthorized for this computer.";
					// Passes zero as the day count to the mismatch prompt.
					m_mainWindow.ShowTrialWelcomeLicenseMismatch(sTheBalloonText,0);

					return;
				}

				// No return here, so a message that also contains TRIAL goes on to show the trial
				// prompt after login is started. Login exceptions are swallowed.
				if (tStringified.IndexOf("LicenseAuthorized") > -1)
				{
					m_mainWindow.hidebusy();
					try
					{
						m_mainWindow.ExpressLogin();
					}
					catch (Exception) { }
					
				}

				if (tStringified.IndexOf("TRIAL") > -1)
				{
					m_mainWindow.hidebusy();
					string[] trialString = pieces[1].Split(new char[] { '|' });
					int iDaysLeft = Convert.ToInt32(trialString[1]);
					string sDaysLeftRemainingMessage = string.Empty;
					// Same arithmetic as the activation trial branch: 14 minus the parsed number.
					// For example, 14 - 10 leaves 4 days shown.
					int iDaysToGo = 14 - iDaysLeft;
					sDaysLeftRemainingMessage = "Trial version. " + iDaysToGo.ToString() + " day(s) remaining.";

					m_mainWindow.ShowTrialWelcome(sDaysLeftRemainingMessage, iDaysToGo);
				}
				m_mainWindow.hidebusy();
			}//END if (tStringified.IndexOf("AUTH_RESPONSE") > -1)

		}//END public void UserLoginCallback(string tStringified)

		public string CurrentDate(string format)
		{
			// Formats the local time with the caller's format string. An invalid format makes
			// DateTime.ToString throw FormatException.
			return DateTime.Now.ToString(format);
		}
	}
}
