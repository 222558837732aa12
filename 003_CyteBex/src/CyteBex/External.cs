/*
 * Turns XML error reports in a log folder into email notifications, driven by status strings
 * passed to UserLoginCallback. A folder scan reads the addressee, machine and job name from each
 * XML file into MainWindow's static fields and hands them to the window, then asks the window to
 * post what is queued. Each post success moves the matched report and its HTML twin to the
 * processed folder. It then posts the next queued item, rescans the folder or requests queue
 * processing. Shutdown requests are deferred while files remain, unless the last scan left nothing
 * queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Xml.Linq;

using GlobalUtilities = DalvaZa.GlobalUtilities;

namespace CyteBex
{
    [ComVisible(true)]
    public class External
    { 
        /// <summary>
        /// Static, so the static folder methods can reach the window; every new External replaces
        /// it.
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

        /// <summary>
        /// Each known string is tested in turn with separate ifs, not else-ifs. Only the
        /// S3POSTEDSUCCESSFULLY branch returns early, and only when an error notification ID is
        /// set. Unknown strings do nothing.
        /// </summary>
        public void UserLoginCallback(String tStringified)
        {
            if (tStringified == "SQSRequestComplete")
            {
                ShutItDownExternal();
            }

            if (tStringified == "ILLEGALOP")
            {
                // The status label is cleared before the shutdown attempt, which may still turn
                // into a folder rescan.
                m_mainWindow.theStatus.Content = string.Empty;
                ShutItDownExternal();
            }

            if (tStringified == "S3POSTEDSUCCESSFULLY")
            {
                try
                {
                    MainWindow.iMsgCount++;
                }
                catch (Exception)
                {
                }

                // An ID counts as set only when it is longer than four characters. Otherwise the
                // success is just counted and the checks below find no match for this string.
                if (MainWindow.theErrorNotificationID != null && MainWindow.theErrorNotificationID.Length>4)
                {
                    if (MainWindow.notificationstackerrors != null && MainWindow.notificationstackerrors.Count > 0)
                    {
                        // Removing from the list inside this foreach is tolerated only because the
                        // loop breaks right after, before the enumerator moves on.
                        foreach (bbnotification item in MainWindow.notificationstackerrors)
                        {
                            if (item.Idme.Equals(MainWindow.theErrorNotificationID))
                            {
                                GlobalUtilities.EnsureENSFoldersExist();
                                String xmlFilename = item.Filename;
                                // The report keeps its file name in the processed folder; for
                                // example, report r1.xml lands there as r1.xml.
                                String xmlDestPathErr = GlobalUtilities.logsPathErrorsENSProcessed + "\\" + Path.GetFileName(xmlFilename); 

                                try
                                {
                                    // The replace acts on the whole path, so r1.xml maps to
                                    // r1.html. A failure here is only logged, and the XML move
                                    // still runs.
                                    String htmlFilename = xmlFilename.Replace(".xml", ".html");
                                    String htmlDestPathErr = GlobalUtilities.logsPathErrorsENSProcessed + "\\" + Path.GetFileName(htmlFilename);
                                    File.Delete(htmlDestPathErr);
                                    File.Move(htmlFilename, htmlDestPathErr);
                                }
                                catch (Exception tEx)
                                {
                                    Console.WriteLine(tEx.Message);
                                }


                                try
                                {
                                    // A same-named report filed earlier is replaced, so the move
                                    // does not fail on it.
                                    File.Delete(xmlDestPathErr);
                                    File.Move(xmlFilename, xmlDestPathErr);
                                    // The item leaves the queue only when the XML move succeeds;
                                    // if the move throws, it stays queued.
                                    MainWindow.notificationstackerrors.Remove(item);
                                }
                                catch (Exception tEx)
                                {
                                    Console.WriteLine(tEx.Message);
                                }

                                if (MainWindow.notificationstackerrors.Count > 0)
                                {
                                    // Posting the next queued item chains each success to the
                                    // following post until the queue is empty.
                                    m_mainWindow.PostCompletedErrorNotifications();
                                }

                                else
                                {
                                    //Check to see if we are done with the HD Log/Error Folder
                                    //if not then call to process that folder again - to allow for any other notifications to have come in while we have been uploading to S3, and we have not been attending to the local physial HD folder for notifications.

                                    String logErrDirPath = GlobalUtilities.logsPathErrors;
                                    // When the queue is empty, leftover files trigger a rescan;
                                    // otherwise queue processing is requested.
                                    String[] dirs_logerrors = Directory.GetFiles(logErrDirPath);
                                    if (dirs_logerrors.Length > 0)
                                    {
                                        ProcessErrorHDFolder();
                                    }
                                    else
                                    {
                                        m_mainWindow.RequestSQSProcessing();
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Returns even when no queued item matched the ID.
                    return;
                }
            } //if (tStringified == "S3POSTEDSUCCESSFULLY")

            if (tStringified == "DOCREADYCOMPLETED")
            {
                // A document-ready signal starts the first folder scan.
                ProcessErrorHDFolder();
            }

            if (tStringified == "NOTIFYUSERX_FAIL")
            {
                ShutItDownExternal();
            }

            if (tStringified == "NOTIFYUSERX_SUCCESS")
            {
                ShutItDownExternal();
            }

        } //public void UserLoginCallback(String tStringified)

        /// <summary>
        /// Scans the error folder, handling only files whose extension equals .xml exactly
        /// (case-sensitive), so the HTML twins are skipped. A file whose extracted email contains @
        /// is handed to the window with its machine and job name. An error on one file skips just
        /// that file. After the scan the window is asked to post queued notifications. In every
        /// case the finally block records whether the queue is empty, and an empty queue goes
        /// straight to RequestSQSProcessing.
        /// </summary>
        private static void ProcessErrorHDFolder()
        {
            try
            {
                String logErrDirPathProcessed = GlobalUtilities.logsPathErrorsENSProcessed;

                String logErrDirPath = GlobalUtilities.logsPathErrors;
                String[] dirs_logerrors = Directory.GetFiles(logErrDirPath);
                foreach (string filePath in dirs_logerrors)
                {
                    string ext = Path.GetExtension(filePath);
                    string filename = Path.GetFileNameWithoutExtension(filePath);
                    if (ext.Equals(".xml"))
                    {
                        try
                        {
                            //Extract ENS ENtry
                            GetENSEntryTagValuesFromXMLFile(filePath);
                            //ok - ENS Found
                            if (MainWindow.email != null && MainWindow.email.IndexOf("@") > -1)
                            {
                                m_mainWindow.ActivateEmailCallCompleted(filePath, MainWindow.email, MainWindow.machineGUI, MainWindow.jName);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                m_mainWindow.PostCompletedErrorNotifications();

            } //try
            catch (Exception)
            {
            }
            finally
            {
                bNothingQueued = MainWindow.notificationstackerrors == null || MainWindow.notificationstackerrors.Count < 1;
                if (bNothingQueued)
                {
                    m_mainWindow.RequestSQSProcessing();
                }
            }
        } //private static void ProcessErrorHDFolder()

        /// <summary>
        /// Set by each folder scan; true when it queued no report, so the files left in the folder
        /// are ones that scan cannot post.
        /// </summary>
        private static bool bNothingQueued = false;

        /// <summary>
        /// Looks only at the elements inside each child of the root, taking the ens, mguid and
        /// jname attributes; ens is passed through GlobalUtilities.Decrypt. A later attribute
        /// overwrites an earlier one. Once all three have been seen, only the inner loop stops, so
        /// later root children can still overwrite them. A load failure is logged and leaves all
        /// three empty.
        /// </summary>
        private static void GetENSEntryTagValuesFromXMLFile(string fileName)
        {

            Boolean bEmailFound = false;
            Boolean bmachineGUI = false;
            Boolean bjName = false;

            // Cleared first, so a report without these entries never takes the previous report's.
            MainWindow.email = String.Empty;
            MainWindow.machineGUI = String.Empty;
            MainWindow.jName = String.Empty;

            try
            {
                var xdoc = XDocument.Load(fileName);

                foreach (XElement entry in xdoc.Root.Nodes())
                {
                    try
                    {
                        foreach (XElement ensEntry in entry.Nodes())
                        {
                            String tEmail = string.Empty;

                            if (ensEntry.Attribute("ens") != null)
                            {
                                //Extract ens email
                                tEmail = ensEntry.Attribute("ens").Value;
                                tEmail = GlobalUtilities.Decrypt(tEmail);

                                MainWindow.email = tEmail;
                                bEmailFound = true;
                            }

                            if (ensEntry.Attribute("mguid") != null)
                            {
                                //Extract machine guid
                                String tMachineGUI = ensEntry.Attribute("mguid").Value;
                                MainWindow.machineGUI = tMachineGUI;
                                bmachineGUI = true;
                            }

                            if (ensEntry.Attribute("jname") != null)
                            {
                                //Extract job name
                                String tjName = ensEntry.Attribute("jname").Value;
                                MainWindow.jName = tjName;
                                bjName = true;
                            }

                            if (bjName && bmachineGUI && bEmailFound)
                                break;

                        }
                    }
                    catch (Exception tEx)
                    {
                        Console.WriteLine(tEx.Message);
                    }
                }
            }
            catch (Exception tEx)
            {
                Console.WriteLine(tEx.Message);
            }
        } //private static void GetENSEntryTagValuesFromXMLFile(string fileName)

        /// <summary>
        /// Shutdown is deferred while any file remains in the error folder, so reports are
        /// processed before exit, unless the last scan queued none of them.
        /// </summary>
        private static void ShutItDownExternal()
        {
            String logErrDirPath = GlobalUtilities.logsPathErrors;
            String[] dirs_logerrors = Directory.GetFiles(logErrDirPath);
            // bNothingQueued is set only in ProcessErrorHDFolder's finally block. Before any scan
            // it is therefore false, and leftover files cause a scan instead of an exit.
            if (dirs_logerrors.Length > 0 && !bNothingQueued)
            {
                ProcessErrorHDFolder();
            }
            else
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Formats the current local time with a .NET format string; for example, "yyyy-MM-dd"
        /// yields year, month and day.
        /// </summary>
        public string CurrentDate(string format)
        {               
            return DateTime.Now.ToString(format);
        }
    }
}
