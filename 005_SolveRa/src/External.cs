/*
 * Reacts to status words sent by the embedded page's script and drives the loop that sends
 * notifications for completed reports. DOCREADYCOMPLETED starts a scan of the completed-jobs
 * folder. The scan reads each .xml report's address into MainWindow's static fields, queues a
 * notification for it and posts the queue. S3POSTEDSUCCESSFULLY files the posted report and its
 * .html partner in the processed folder and removes it from MainWindow.notificationstackcompleted.
 * It then posts the next notification, rescans the folder or asks for queued messages. The closing
 * words go through ShutItDownExternal, which rescans first while files remain and the last scan
 * queued something.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Linq;
using CyteBex;
using GlobalUtilities = DalvaZa.GlobalUtilities;

namespace SolveRa
{
    /// <summary>
    /// Exposed to script in the embedded page, which reports progress by passing a status word to
    /// UserLoginCallback; the completed-log counterpart of CyteBex's External.
    /// </summary>
    [ComVisible(true)]
    public class External
    {
        /// <summary>
        /// This field is static, so each new External replaces the window that every instance and
        /// all the static helpers act on.
        /// </summary>
        private static MainWindow m_mainWindow;

        public External(MainWindow mainWindow)
        {
            m_mainWindow = mainWindow;
        }

        public void CloseApplication()
        {
            m_mainWindow.Close();
        }

        public void UserLoginCallback(String tStringified)
        {
            if (tStringified == "SQSRequestComplete")
            {
                ShutItDownExternal();
            }

            if (tStringified == "ILLEGALOP")
            {
                m_mainWindow.theStatus.Content = string.Empty;
                ShutItDownExternal();
            }

            if (tStringified == "S3POSTEDSUCCESSFULLY")
            {
                // The count goes up before the id is checked, so every success word increments it
                // even when no report matches.
                MainWindow.iMsgCount++;

                // Only an id longer than four characters is matched. With a shorter id the word
                // falls through to the later checks, which it does not match, so only the count
                // changes.
                if (MainWindow.theCompletedNotificationID != null && MainWindow.theCompletedNotificationID.Length > 4)
                {
                    if (MainWindow.notificationstackcompleted != null && MainWindow.notificationstackcompleted.Count > 0)
                    {
                        // The loop breaks right after Remove, so the list is not enumerated again
                        // after it has been changed.
                        foreach (bbnotification item in MainWindow.notificationstackcompleted)
                        {
                            if (item.Idme.Equals(MainWindow.theCompletedNotificationID))
                            {
                                GlobalUtilities.EnsureENSFoldersExist();
                                String xmlFilename = item.Filename;
                                String xmlDestPath = GlobalUtilities.logsPathCompletedJobsENSProcessed + "\\" + Path.GetFileName(xmlFilename);

                                // The .html move has its own try. If it fails, for example because
                                // there is no .html file, the failure is only logged and the .xml
                                // is still filed.
                                try
                                {
                                    // Replace swaps every ".xml" in the whole path, folder names
                                    // included; for example, report.xml gives report.html.
                                    String htmlFilename = xmlFilename.Replace(".xml", ".html");
                                    String htmlDestPath = GlobalUtilities.logsPathCompletedJobsENSProcessed + "\\" + Path.GetFileName(htmlFilename);
                                    // A same-named report filed earlier is replaced, so the move
                                    // does not fail on it.
                                    File.Delete(htmlDestPath);
                                    File.Move(htmlFilename, htmlDestPath);
                                }
                                catch (Exception tEx)
                                {
                                    Console.WriteLine(tEx.Message);
                                }

                                try
                                {
                                    File.Delete(xmlDestPath);
                                    File.Move(xmlFilename, xmlDestPath);
                                    // The item leaves the queue only if its .xml moved. If the
                                    // move throws, the item stays queued.
                                    MainWindow.notificationstackcompleted.Remove(item);
                                }
                                catch (Exception tEx)
                                {
                                    Console.WriteLine(tEx.Message);
                                }

                                // A rescan here picks up any reports that reached the folder while
                                // earlier ones were being posted.
                                if (MainWindow.notificationstackcompleted.Count > 0)
                                {
                                    m_mainWindow.PostCompletedNotifications();
                                }
                                else if (Directory.GetFiles(GlobalUtilities.logsPathCompletedJobs).Length > 0)
                                {
                                    ProcessCompletedHDFolder();
                                }
                                else
                                {
                                    m_mainWindow.RequestSQSProcessing();
                                }
                                break;
                            }
                        }
                    }
                    return;
                }
            }

            if (tStringified == "DOCREADYCOMPLETED")
            {
                ProcessCompletedHDFolder();
            }

            if (tStringified == "NOTIFYUSERX_FAIL" || tStringified == "NOTIFYUSERX_SUCCESS")
            {
                ShutItDownExternal();
            }
        }

        /// <summary>
        /// Scans the completed folder, queues a notification for every .xml report with a usable
        /// address, then posts them; if nothing got queued, asks for queued messages instead.
        /// </summary>
        private static void ProcessCompletedHDFolder()
        {
            try
            {
                // Non-.xml files, such as the .html partners, are skipped. Equals is
                // case-sensitive, so a file ending in .XML is skipped too.
                foreach (string filePath in Directory.GetFiles(GlobalUtilities.logsPathCompletedJobs))
                {
                    if (Path.GetExtension(filePath).Equals(".xml"))
                    {
                        GetENSEntryTagValuesFromXMLFile(filePath);

                        // The address fields were just reset, so a report whose decrypted address
                        // has no @ queues nothing.
                        if (MainWindow.email != null && MainWindow.email.IndexOf("@") > -1)
                        {
                            m_mainWindow.ActivateEmailCallCompleted(filePath, MainWindow.email, MainWindow.machineGUI, MainWindow.jName);
                        }
                    }
                }
                // The queue is posted once, after the whole folder has been read, not once per
                // file.
                m_mainWindow.PostCompletedNotifications();
            }
            catch (Exception tEx)
            {
                Console.WriteLine(tEx.Message);
            }
            finally
            {
                // This runs in finally, so an exception during the scan still updates the flag and
                // can still lead to RequestSQSProcessing.
                bNothingQueued = MainWindow.notificationstackcompleted == null || MainWindow.notificationstackcompleted.Count < 1;
                if (bNothingQueued)
                {
                    m_mainWindow.RequestSQSProcessing();
                }
            }
        }

        /// <summary>
        /// Set by each folder scan; true when it queued no report, so the files left in the folder
        /// are ones that scan cannot post.
        /// </summary>
        private static bool bNothingQueued = false;

        /// <summary>
        /// Copies the ens (decrypted), mguid and jname attributes of the report's entries into
        /// MainWindow, cleared first so a report without them never takes the previous report's.
        /// </summary>
        private static void GetENSEntryTagValuesFromXMLFile(string fileName)
        {
            MainWindow.email = string.Empty;
            MainWindow.machineGUI = string.Empty;
            MainWindow.jName = string.Empty;

            try
            {
                // Only attributes on the root's grandchildren are read. If several entries carry
                // the same attribute, the last one wins. A failure to load or decrypt is logged,
                // and the fields keep whatever was read before it.
                foreach (XElement entry in XDocument.Load(fileName).Root.Elements())
                {
                    foreach (XElement ensEntry in entry.Elements())
                    {
                        if (ensEntry.Attribute("ens") != null)
                        {
                            MainWindow.email = GlobalUtilities.Decrypt(ensEntry.Attribute("ens").Value);
                        }

                        if (ensEntry.Attribute("mguid") != null)
                        {
                            MainWindow.machineGUI = ensEntry.Attribute("mguid").Value;
                        }

                        if (ensEntry.Attribute("jname") != null)
                        {
                            MainWindow.jName = ensEntry.Attribute("jname").Value;
                        }
                    }
                }
            }
            catch (Exception tEx)
            {
                Console.WriteLine(tEx.Message);
            }
        }

        /// <summary>
        /// Shutdown is deferred while any file remains in the completed folder, unless the last
        /// scan queued none of them.
        /// </summary>
        private static void ShutItDownExternal()
        {
            // For example, with two files left and one queued by the last scan, bNothingQueued is
            // false, so another scan runs instead of a shutdown. If that scan queued none, the app
            // shuts down with the files still there.
            if (Directory.GetFiles(GlobalUtilities.logsPathCompletedJobs).Length > 0 && !bNothingQueued)
            {
                ProcessCompletedHDFolder();
            }
            else
                Application.Current.Shutdown();
        }

        /// <summary>
        /// The format is a .NET date format string applied to local time; for example, "yyyy" gives
        /// the four-digit year.
        /// </summary>
        public string CurrentDate(string format)
        {
            return DateTime.Now.ToString(format);
        }
    }
}
