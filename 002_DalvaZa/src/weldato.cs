/*
 * Runs one backup job from the command line. It reads job settings from positional arguments,
 * fetches this machine's license record as JSON over HTTP, and copies objects from each source
 * bucket named in the job XML into a folder of one global S3 bucket. Each job element takes one of
 * three paths: the top-level folders left after an exclusion list, a listed subset of folders, or
 * the whole bucket. In sync mode, target objects whose source key no longer exists are then
 * deleted. Main sets static fields that the copy and log methods read, writes progress to two XML
 * logs through trace listeners, and at the end moves those logs out of an in-progress folder and
 * starts helper executables with their paths.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Web;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace DalvaZa
{
    /// <summary>
    /// Holds the whole program as static state plus a few protected instance copy methods, which
    /// Main reaches through one instance created after the S3 client exists.
    /// </summary>
    class weldato
    {
        /// <summary>
        /// Number of bytes GenerateNonce takes from its first GUID. The remaining 32 - 16 = 16
        /// bytes of its buffer come from a second GUID.
        /// </summary>
        internal const int SALT_BYTES = 16;

        /// <summary>
        /// Job name: the job file name without extension. It is set in Main and set again from
        /// jobsFileX whenever either log writes its header.
        /// </summary>
        internal static string jName = string.Empty.ToString();
        /// <summary>
        /// Key material read from the key file by GetEncryptionKey. PasswordHash and SaltKey derive
        /// the cipher key, and VIKey supplies the IV, so all of them must be loaded before Encrypt
        /// or Decrypt runs.
        /// </summary>
        internal static string HashSalt;
        internal static string PasswordHash;
        internal static string SaltKey;
        internal static string VIKey;
        /// <summary>
        /// License record from the last successful download. The finally block of Main only
        /// considers notifications when this is non-null.
        /// </summary>
        internal static BBJSON bbJSON;

        /// <summary>
        /// Path of the job XML (args[0]). The name of its parent folder is the alias looked up in
        /// aliases.xml to find globalBucket.
        /// </summary>
        internal static string jobsFileX = string.Empty;
        /// <summary>
        /// Set to the roaming AppData folder plus the application subfolder, only while args[4] is
        /// being handled.
        /// </summary>
        internal static string appDataFolderRoot = string.Empty;
        internal static string encryptionKeyPath = string.Empty;
        internal static string aliasPath = string.Empty;

        /// <summary>
        /// Encrypted S3 credentials taken from args[2] and args[3]. Main passes them through
        /// Decrypt into accesskey and secretkey before it builds the client.
        /// </summary>
        internal static string access = string.Empty;
        internal static string password = string.Empty;
        /// <summary>
        /// Either the license text from the record or the trial message with days remaining. It is
        /// passed as the last argument to the helper executables.
        /// </summary>
        internal static string UserLicenseInfo = string.Empty;

        /// <summary>
        /// Bucket that receives every copy and holds every object a sync deletion targets. Each job
        /// element writes under its own destination folder inside it.
        /// </summary>
        internal static string globalBucket = string.Empty;
        internal static string exelocation = string.Empty;
        /// <summary>
        /// Destination folder of the job element being processed. massageKey reads it, so it must
        /// be set before any copy for that element starts.
        /// </summary>
        internal static string destinationFolder = string.Empty;

        /// <summary>
        /// Storage class switch from args[9]. Only the exact string "true" selects reduced
        /// redundancy; any other value means standard.
        /// </summary>
        internal static string sRRS = string.Empty;
        private static Random random = new Random();

        static string accesskey = String.Empty;
        static string secretkey = String.Empty;
        /// <summary>
        /// Created once after the credentials are decrypted, then shared by every listing, copy and
        /// delete, including those running inside Parallel.ForEach.
        /// </summary>
        internal static AmazonS3Client _weldatoS3Client = null;

        /// <summary>
        /// Snapshot mode puts every copied key under destinationFolder/stamp/ instead of directly
        /// under destinationFolder.
        /// </summary>
        static bool bSnapshotMode = false;
        /// <summary>
        /// Timestamp in yyyyMMddHHmmss form, refreshed at the start of each job element. It names
        /// the snapshot folder.
        /// </summary>
        static string stamp = String.Empty;

        internal static bool bEmailService = false;
        internal static string emailAddress = string.Empty;
        /// <summary>
        /// Raw args[8] value, written into the ens block of each log header when it is longer than
        /// 3 characters. It is read before any other argument so that both headers can include it.
        /// </summary>
        internal static string emailAddressNotificationXML = string.Empty;

        /// <summary>
        /// Set in Main's finally block once the email subscription is past its grace period. It
        /// then blocks the notification step.
        /// </summary>
        internal static bool ExpiredEmailService = false;
        internal static string ErrorLogName = string.Empty;
        /// <summary>
        /// File name of the completed log, built from jName and a millisecond timestamp.
        /// </summary>
        private static string CompletedLog = string.Empty;

        /// <summary>
        /// False until the first WriteToCustomErrorLog call, which writes the XML header when it
        /// sees false. Every call sets it to true, even a call whose write failed.
        /// </summary>
        private static bool bErrorsEncountered = false;
        /// <summary>
        /// Set only by the scan of the finished error log when it finds an exception element other
        /// than the closing sentinel. It decides whether the second helper executable runs.
        /// </summary>
        private static bool bRealErrorFound = false;

        internal static bool bEmailLicenseRefundedThereforeDeactivated = false;
        /// <summary>
        /// Live log paths inside the bbinprogress subfolders. The JobFinishedPath pair below are
        /// the same file names one folder up, and the logs are moved there at the end.
        /// </summary>
        internal static string fullLogErrorParameterEmailNotificationService = string.Empty;
        internal static string fullLogCompletedParameterEmailNotificationService = string.Empty;
        internal static string fullLogErrorParameterJobFinishedPath = string.Empty;
        internal static string fullLogCompletedParameterJobFinishedPath = string.Empty;

        /// <summary>
        /// Machine ID read from the registry at startup. A null value stops the job before the
        /// license check.
        /// </summary>
        static string MachineGUI = string.Empty;
        private static string EmailNotificationServiceSubscriptionExpiration = string.Empty;
        private static bool bEmailNotificationLifetimeLicense = false;

        /// <summary>
        /// Both listeners stay null until args[6] and args[7] are handled. Log writes made before
        /// then throw inside the write methods and are swallowed by their catch blocks.
        /// </summary>
        internal static TextWriterTraceListener myErrorListener = null;
        internal static TextWriterTraceListener myCompletedListener = null;

        /// <summary>
        /// The args[6] and args[7] folders. Live logs go in their bbinprogress subfolders, and
        /// finished logs go in the folders themselves.
        /// </summary>
        internal static string logsPathErrors = string.Empty;
        internal static string logsPathCompletedJobs = string.Empty;
        internal static string logsPathErrorsFinishedJob = string.Empty;
        internal static string logsPathCompletedJobsFinishedJob = string.Empty;

        internal static bool bWasLicenseTransferred = false;

        /// <summary>
        /// Returns the registry value named MachineGUI as read by ModifyRegistry. Main treats a
        /// null result as "no machine ID".
        /// </summary>
        internal static string DoesRigRegister()
        {
            ModifyRegistry myRegistry = new ModifyRegistry();
            string rID = myRegistry.Read("MachineGUI");

            return rID;
        }

        /// <summary>
        /// Control runs in this order: arguments and log setup, key loading, license check, S3
        /// client creation, then one pass over the job XML elements. Each element resets its
        /// settings, reads attributes, and dispatches to the exclude, include or whole-bucket path.
        /// The finally block runs after every return inside the outer try, including the early
        /// license exits, and handles the notification and log hand-off.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {

                // Read first because both log headers write MachineGUI into their ens block.
                MachineGUI = DoesRigRegister();

                // Any non-empty argument array is parsed. Arguments are indexed from 0 to 9 inside
                // one try block.
                if (args != null && args.Length > 0)
                {
                    try
                    {
                        // Captured before args[0] so that the ens entries are available when a log
                        // header is first written.
                        if (args[8]!=null)
                        {
                            emailAddressNotificationXML = args[8];
                        }

                        if (args[0] != null)
                        {
                            jobsFileX = args[0];
                            WriteToConsole("jobsFileX: " + jobsFileX);
                            WriteToCompletedLog("Beginning Job: " + jobsFileX);
                        }

                        // Example: a jobsFileX of C:\jobs\siteA\nightly.xml gives jName "nightly".
                        jName = Path.GetFileNameWithoutExtension(jobsFileX);

                        if (args[6] != null)
                        {
                            // args[6] is the folder for finished error logs. The live file is
                            // written in its bbinprogress subfolder and moved up one level at the
                            // end of the job.
                            logsPathErrorsFinishedJob = args[6];
                            logsPathErrors = args[6] + "\\bbinprogress";

                            if (!Directory.Exists(logsPathErrors))
                            {
                                Directory.CreateDirectory(logsPathErrors);
                            }

                            // Example: job "nightly" produces ErrorLog_JobName-nightly_ followed
                            // by a 17-digit yyyyMMddHHmmssfff stamp and ".xml". The milliseconds
                            // keep runs started within the same second apart.
                            ErrorLogName = "ErrorLog_JobName-" + jName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml";
                            fullLogErrorParameterEmailNotificationService = logsPathErrors + "\\" + ErrorLogName;
                            fullLogErrorParameterJobFinishedPath = logsPathErrorsFinishedJob + "\\" + ErrorLogName;

                            // Creating the listener opens the file. It receives content only when
                            // WriteToCustomErrorLog first runs, which writes the XML header.
                            myErrorListener = new TextWriterTraceListener(logsPathErrors + "\\" + ErrorLogName, "myListener");
                            WriteToConsole("logsPathErrors: " + logsPathErrors);
                        }

                        if (args[7] != null)
                        {
                            // Same layout as the error log: the finished folder comes from
                            // args[7], and the live file sits in its bbinprogress subfolder.
                            logsPathCompletedJobsFinishedJob = args[7];
                            logsPathCompletedJobs = args[7] + "\\bbinprogress";

                            if (!Directory.Exists(logsPathCompletedJobs))
                            {
                                Directory.CreateDirectory(logsPathCompletedJobs);
                            }

                            CompletedLog = string.Empty;
                            CompletedLog = "CompletedLog_JobName-" + jName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml";
                            fullLogCompletedParameterEmailNotificationService = string.Empty;
                            fullLogCompletedParameterEmailNotificationService = logsPathCompletedJobs + "\\" + CompletedLog;

                            fullLogCompletedParameterJobFinishedPath = logsPathCompletedJobsFinishedJob + "\\" + CompletedLog;
                            myCompletedListener = null;
                            // Created before the "Global Bucket" message below, because that
                            // message writes the completed log's XML header.
                            myCompletedListener = new TextWriterTraceListener(fullLogCompletedParameterEmailNotificationService, "myListener");
                        }

                        if (args[1] != null)
                        {
                            // Must be set before GetEncryptionKey runs further down, since that
                            // method opens this path.
                            encryptionKeyPath = args[1];
                            WriteToConsole("encryptionKeyPath: " + encryptionKeyPath);
                        }

                        if (args[2] != null)
                        {
                            access = args[2];
                        }

                        if (args[3] != null)
                        {
                            password = args[3];
                        }

                        // Only the presence of args[4] matters here; its value is not read. The
                        // alias is the name of the job file's parent folder. For example,
                        // C:\jobs\siteA\nightly.xml splits into parts whose second-to-last element
                        // is "siteA".
                        if (args[4] != null)
                        {
                            string[] jobPathParts = jobsFileX.Split('\\');
                            string aliasFolder = jobPathParts[jobPathParts.Length - 2];
                            Console.Write(aliasFolder);

                            appDataFolderRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            appDataFolderRoot = appDataFolderRoot + "\\DalvaZa";

                            aliasPath = appDataFolderRoot + "\\aliasing\\aliases.xml";
                            // aliases.xml sits under the application folder in roaming AppData.
                            // Each child element carries an alias attribute and a backupbucket
                            // attribute.
                            XDocument xdoc = XDocument.Load(aliasPath);

                            foreach (XElement node in xdoc.Root.Nodes())
                            {
                                string tAlias = node.Attribute("alias").Value;

                                if (tAlias != null && tAlias.Length > 0)
                                {
                                    // Aliases are compared after lower-casing and trimming both
                                    // sides. If several entries match, the last one wins because
                                    // the loop does not stop early.
                                    if (tAlias.ToLower().Trim().Equals(aliasFolder.ToLower().Trim()))
                                    {
                                        globalBucket = node.Attribute("backupbucket").Value;
                                    }
                                }
                            }
                            
                            WriteToConsole("globalBucket " + globalBucket);

                            // This text is the trigger that makes WriteToCompletedLog open the XML
                            // root and header. It must therefore be the first completed-log write
                            // that reaches the file, and it must come before the Storage Type
                            // message, which closes the header.
                            WriteToCompletedLog("Global Bucket (all backups are stored in here as subfolders): " + globalBucket);
                        }

                        if (args[5] != null)
                        {
                            exelocation = args[5];
                            WriteToConsole("exelocation: " + exelocation);
                        }

                        // Same argument as emailAddressNotificationXML. Here it is treated as
                        // encrypted and decrypted only when the notification arguments are built.
                        if (args[8] != null)
                        {
                            emailAddress = args[8];
                            WriteToConsole("emailAddress: " + emailAddress);
                        }

                        if (args[9] != null)
                        {
                            sRRS = args[9];
                            WriteToConsole("RRS: " + sRRS);

                            // Either branch closes the completed log header and opens allentries,
                            // because WriteToCompletedLog matches the "Storage Type:" prefix.
                            if (sRRS == "true")
                            {
                                WriteToCompletedLog("Storage Type: S3 Reduced Redundancy Storage");
                            }
                            else
                            {
                                WriteToCompletedLog("Storage Type: S3 Standard");
                            }
                        }
                    }
                    catch (Exception exx)
                    {
                        // A single catch covers all argument handling, so the first failure skips
                        // every argument after it.
                        WriteToCustomErrorLog("Exception Encountered Msg: " + exx.Message);
                    }

                    try
                    {
                        // Runs after encryptionKeyPath is known. A missing key file leaves all
                        // four values null, and a file without a given attribute leaves that value
                        // empty.
                        HashSalt = GetEncryptionKey("HashSalt");
                        PasswordHash = GetEncryptionKey("PasswordHash");
                        SaltKey = GetEncryptionKey("SaltKey");
                        VIKey = GetEncryptionKey("VIKey");
                    }
                    catch (Exception exControl)
                    {
                        WriteToCustomErrorLog("Exception Encountered Msg: " + exControl.Message);
                    }

                }
                else
                {
                    // With no arguments nothing else is set up, and the method returns before the
                    // license check or any copy.
                    WriteToConsole("No parameters received. App will now exit...");
                    for (int i = 0; i < 500000; i++)
                    {
                        WriteToConsole("Missing parameters. Job will be terminated.");
                        WriteToCustomErrorLog("Missing parameters. Job will be terminated.");
                    }
                    return;
                }

                if (MachineGUI == null)
                {
                    WriteToConsole("Installation corrupted. No machine ID detected.");
                    WriteToCustomErrorLog("Installation corrupted. No machine ID detected.");
                    return;
                }

                // Downloads the license record for this machine ID and deserializes it into
                // BBJSON. This try has no catch, so a failed download or parse goes to Main's
                // outer catch, which logs it and skips all copying.
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        string URLpath = "https://www.licensing.example/DalvaZaJSON/" + MachineGUI.ToString();

                        Uri serverUri = new Uri(URLpath);
                        Stream data = client.OpenRead(serverUri);
                        StreamReader reader = new StreamReader(data);
                        string s = reader.ReadToEnd();
                        data.Close();
                        reader.Close();

                        BBJSON jobject = JsonConvert.DeserializeObject<BBJSON>(s);
                        bbJSON = jobject;

                        // The checks below run only when the returned GUID equals the local
                        // machine ID. On a mismatch the job goes straight on to copying.
                        if (MachineGUI.Equals(jobject.GUID))
                        {

                            // A transferred license ends the job. The flag also makes the finally
                            // block skip notifications and log moves.
                            if (jobject.WasLicenseTransferred != null && jobject.WasLicenseTransferred.Equals("true"))
                            {
                                WriteToCustomErrorLog("License for Machine ID: " + jobject.GUID + " was transferred to another machine. Please log in to DalvaZa for more details.");
                                bWasLicenseTransferred = true;

                                Console.WriteLine("\n\n*** MACHINE IS NOT LICENSED ***\n\nLICENSE WAS TRANSFERRED TO ANOTHER MACHINE.\n\nPLEASE OPEN DALVAZA FOR FURTHER DETAILS.");

                                return;
                            }

                            // Any exception in the trial check, such as an InstallTimeStamp that
                            // does not parse, is swallowed. The job then continues with
                            // UserLicenseInfo left empty.
                            try
                            {

                                // A missing license, or one shorter than 5 characters after
                                // trimming, is handled as a trial.
                                if (jobject.License == null || jobject.License.Trim().Length < 5)
                                {
                                    /*
                                     * Process a 15 day trial license
                                     */
                                    double InstallDayIntegers = 0;
                                    DateTime installDate = DateTime.ParseExact(jobject.InstallTimeStamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                                    DateTime newDate = DateTime.Now;
                                    InstallDayIntegers = (newDate - installDate).TotalDays;
                                    // Convert.ToInt32 rounds to the nearest whole number, with
                                    // halves going to the even one. So 14.4 days gives 14 and the
                                    // job runs, while 14.6 days gives 15 and the job stops.
                                    int DaysHaveBeenUsed = Convert.ToInt32(InstallDayIntegers);

                                    if (DaysHaveBeenUsed >= 15)
                                    {
                                        WriteToCustomErrorLog("Your trial license has expired. Please visit product.example to purchase your license.");

                                        return;
                                    }

                                    // Example: a trial used for 3 days reports 14 - 3 = 11 days
                                    // remaining. On day 14 it reports 0.
                                    string LicenseString = "TRIAL EDITION: " + (14 - DaysHaveBeenUsed).ToString() + " days remaining. Visit www.product.example for available licensing options.";

                                    UserLicenseInfo = LicenseString;
                                    WriteToConsole(LicenseString);
                                    WriteToCompletedLog(LicenseString);
                                }
                                else
                                {
                                    UserLicenseInfo = jobject.License;
                                }
                            }
                            catch (Exception)
                            { }

                            //email service license expire check
                            if (jobject.EmailLicenseUpgradeExpiration != null)
                            {
                                // Kept for the finally block, which checks the date only after the
                                // copy work is done.
                                EmailNotificationServiceSubscriptionExpiration = jobject.EmailLicenseUpgradeExpiration;
                            }

                            try
                            {
                                // Either lifetime flag below sets
                                // bEmailNotificationLifetimeLicense. Each check has its own empty
                                // catch, so one malformed field does not skip the other.
                                if (bbJSON.LicenseLifetime1 != null && bbJSON.LicenseLifetime1.ToLower().Trim().Equals("yes"))
                                {
                                    bEmailNotificationLifetimeLicense = true;
                                }
                            }
                            catch (Exception exLLI)
                            { }

                            try
                            {
                                if (jobject.EmailNotificationLicense != null && jobject.EmailNotificationLicense.ToLower().IndexOf("bbemaillifetimesub") > -1)
                                {
                                    bEmailNotificationLifetimeLicense = true;
                                }
                            }
                            catch (Exception exee)
                            { }

                            // A suspended license is only logged here. Copying still proceeds.
                            if (jobject.IsBlacklisted != null && jobject.IsBlacklisted.ToLower().Equals("yes"))
                            {
                                string SuspendTitle = "License key is suspended";
                                string SuspendTitle2 = "License key issue: Error Code: 333K\n\nPlease contact customer service at support@product.example with your license key and the Error Code.\n\nThe license key associated with this computer has been suspended.\n\nPlease note that DalvaZa licenses are single computer licenses.\nThis condition only happens when a license has been activated on multiple computers.\n\nPlease note DalvaZa will be shutdown after you click the OK button.";

                                WriteToConsole(SuspendTitle + "\n\n" + SuspendTitle2);
                                WriteToCustomErrorLog(SuspendTitle + "\n\n" + SuspendTitle2);
                            }

                            // A refunded main license ends the job before any copy.
                            if (jobject.IsRefundedMainLicense != null && jobject.IsRefundedMainLicense.ToLower().Equals("true"))
                            {
                                string RefundTitle = "Order associated with this license key was refunded";
                                string RefundBody = "License key issue: Error Code: 333KRefund\n\nThe order associated with this license key was refunded. This license has been deactivated.\n\nIf you believe this message has reached you in error or have any questions or concerns please contact us at support@product.example";

                                WriteToCustomErrorLog(RefundTitle + "\n\n" + RefundBody);
                                return;
                            }

                            // A refunded email upgrade leaves copying enabled but makes the
                            // finally block skip notifications.
                            if (jobject.IsRefundedEmailUpgrade != null && jobject.IsRefundedEmailUpgrade.ToLower().Equals("true"))
                            {
                                bEmailLicenseRefundedThereforeDeactivated = true;
                            }
                        }
                    }
                    finally
                    { }
                }


                // Decrypt returns its input unchanged when decryption throws, so these values are
                // whatever that produces.
                accesskey = weldato.Decrypt(access);
                secretkey = weldato.Decrypt(password);

                _weldatoS3Client = new AmazonS3Client(accesskey, secretkey);

                // Some copy methods are protected instance methods, so Main reaches them through
                // this instance.
                weldato engine = new weldato();

                XDocument xdoc_jobs = null;

                try
                {
                    // A job file that cannot be loaded ends the job. The finally block still runs.
                    xdoc_jobs = XDocument.Load(jobsFileX);
                }
                catch (Exception exc)
                {
                    WriteToConsole("JOB Not Found: " + exc.Message);
                    return;
                }

                string mFolders = string.Empty;

                string bSync = "true";
                string bFolderSubSetIncludeRootFiles = "false";

                string sSource = string.Empty;
                string sDestination = string.Empty;
                string sExclude = string.Empty;
                string sSubSet = string.Empty;

                string[] ExcludeArrayFolders = null;
                string[] SubSetArrayFolders = null;

                DateTime lineItemStart = DateTime.Now;

                stamp = DateTime.Now.ToString("yyyyMMddHHmmss");

                // A first pass that only casts each node to XElement. A non-element node, such as
                // an XML comment, fails the cast and is logged. The typed foreach below performs
                // the same cast and would end its loop at that node.
                try
                {
                    foreach (XNode node in xdoc_jobs.Root.Nodes())
                    {
                        XElement el = (XElement)node;
                    }
                }
                catch (Exception ex_hasnode)
                {
                    WriteToCustomErrorLog("XML MALFORMED EXCEPTION: PLEASE CHECK YOUR XML: " + ex_hasnode.Message);
                }

                try
                {
                    foreach (XElement node in xdoc_jobs.Root.Nodes())
                    {
                        try
                        {
                            // Every per-element setting is reset so that nothing carries over from
                            // the previous element. bSnapshotMode is not reset here because each
                            // element assigns it below.
                            lineItemStart = DateTime.Now;
                            mFolders = string.Empty;
                            bSync = "true";
                            bFolderSubSetIncludeRootFiles = "false";
                            sSource = string.Empty;
                            sDestination = string.Empty;
                            sExclude = string.Empty;
                            sSubSet = string.Empty;
                            ExcludeArrayFolders = null;
                            SubSetArrayFolders = null;
                            stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        catch (Exception)
                        { }

                        try
                        {
                            // A missing Source attribute throws NullReferenceException on .Value
                            // and is logged, leaving sSource empty. The Line Item entry opens an
                            // entries element, which the Copy Completed or Synchronization
                            // Completed message closes.
                            sSource = node.Attribute("Source").Value;
                            WriteToCompletedLogLineItemNewEntry("Line Item: Source Bucket " + sSource, lineItemStart);
                            WriteToCompletedLog("Source Bucket: " + sSource);
                        }
                        catch (Exception)
                        {
                            string missingSource = "Missing a source bucket - please see BucketsToCopy.xml";
                            WriteToCustomErrorLog(missingSource);
                        }

                        try
                        {
                            // A missing Sync attribute falls to the catch, which sets "false".
                            // Only the exact string "true" turns sync deletion on.
                            bSync = node.Attribute("Sync").Value;

                            if (bSync == "true")
                            {
                                WriteToCompletedLog("Backup Type: Synchronized Backup");
                            }
                        }
                        catch (Exception)
                        {
                            bSync = "false";
                        }

                        try
                        {
                            // Convert.ToBoolean accepts "true" or "false" in any letter case. A
                            // missing attribute or any other text throws and falls back to false.
                            bSnapshotMode = Convert.ToBoolean(node.Attribute("Snapshot").Value);

                            if (bSnapshotMode)
                            {
                                WriteToCompletedLog("Backup Type: Snapshot Backup");
                            }
                        }
                        catch (Exception)
                        {
                            bSnapshotMode = false;
                        }

                        try
                        {
                            // Cumulative means neither sync nor snapshot: objects are copied and
                            // nothing is deleted from the target.
                            if (!bSnapshotMode && bSync != "true")
                            {
                                WriteToCompletedLog("Backup Type: Cumulative");
                            }
                        }
                        catch (Exception exType)
                        {
                            WriteToErrorLog(exType);
                        }

                        try
                        {
                            sDestination = node.Attribute("Destination").Value;
                            // Copied into the static field that massageKey reads for every key of
                            // this element.
                            destinationFolder = sDestination;

                            if (bSnapshotMode)
                            {
                                WriteToCompletedLog("Destination/Target: " + globalBucket + "/" + destinationFolder + "/" + stamp);
                            }
                            else
                            {
                                WriteToCompletedLog("Destination/Target: " + globalBucket + "/" + destinationFolder);
                            }
                        }
                        catch (Exception)
                        {
                            string missingDestination = "Missing a source bucket - please see BucketsToCopy.xml";
                            WriteToCustomErrorLog(missingDestination);
                        }

                        try
                        {
                            // The subset is a comma list split without trimming, so "docs, img"
                            // yields "docs" and " img". Folder names must match source prefixes
                            // exactly.
                            sSubSet = node.Attribute("FolderSubset").Value;

                            if (sSubSet != null && sSubSet != string.Empty)
                            {
                                WriteToCompletedLog("Folder subset backed up: " + sSubSet);
                                SubSetArrayFolders = sSubSet.Split(',');
                                mFolders = "IncludeFolders";

                                try
                                {
                                    // Root-level files are copied along with the subset only when
                                    // this attribute is exactly "true".
                                    bFolderSubSetIncludeRootFiles = node.Attribute("FolderSubsetIncludeRootFiles").Value;

                                    if (bFolderSubSetIncludeRootFiles == "true")
                                    {
                                        WriteToCompletedLog("Root level files included as per your request");
                                    }
                                }
                                catch (Exception)
                                { }
                            }
                        }
                        catch (Exception exSubSet)
                        {
                            WriteToCustomErrorLog("Exception Encountered Msg: " + exSubSet.Message);
                        }

                        try
                        {
                            // Read after FolderSubset, so an element that has both attributes ends
                            // up with mFolders set to "ExcludeFolders" and takes the exclusion
                            // path.
                            sExclude = node.Attribute("ExcludeFolders").Value;

                            if (sExclude != null && sExclude != string.Empty)
                            {
                                ExcludeArrayFolders = sExclude.Split(',');
                                mFolders = "ExcludeFolders";
                                WriteToCompletedLog("Excluded Folders: " + sExclude);
                            }
                        }
                        catch (Exception exExclude)
                        {
                            WriteToErrorLog(exExclude);
                        }

                        // Exclusion path: copy the root-level keys, then each top-level folder not
                        // excluded, adding up per-folder counts. It ends with continue, so the
                        // whole-bucket copy below is skipped.
                        if (mFolders == "ExcludeFolders")
                        {
                            long iListed = 0, iCopied = 0, iSkipped = 0, iFootprint = 0, iDeleted = 0;

                            // Count arrays are laid out as [0] objects listed, [1] copied, [2]
                            // skipped as identical, [3] bytes copied.
                            long[] rootCounts = new long[4];
                            rootCounts = CopyRootLevelKeys(sSource, sDestination);
                            iListed += rootCounts[0];
                            iCopied += rootCounts[1];
                            iSkipped += rootCounts[2];
                            iFootprint += rootCounts[3];

                            if (bSync == "true")
                            {
                                // This assigns rather than adds because it is the first deletion
                                // count for this element. The folder loop adds to it afterwards.
                                iDeleted = SyncRootLevelKeys(sSource, sDestination);
                            }

                            string[] mockInclude = new string[0];
                            // Example: top-level folders docs, img and tmp with ExcludeFolders
                            // "tmp" give docs and img to process.
                            mockInclude = GetMockIncludeFromExclude(ExcludeArrayFolders, sSource);

                            try
                            {
                                for (int i = 0; i < mockInclude.Length; i++)
                                {
                                    try
                                    {
                                        string folder = mockInclude[i];

                                        try
                                        {
                                            // Folder copies run one after another, while the
                                            // objects inside a folder are copied in parallel by
                                            // the called method.
                                            long[] folderCounts = engine.WeldatoKotoCopyExcludeSingleFolder(sSource, sDestination, null, mFolders, bSync, folder);
                                            iListed += folderCounts[0];
                                            iCopied += folderCounts[1];
                                            iSkipped += folderCounts[2];
                                            iFootprint += folderCounts[3];
                                        }
                                        catch (Exception exFolder)
                                        {
                                            WriteToCustomErrorLog("Exception Encountered Msg: " + exFolder.Message);
                                        }

                                        if (bSync == "true")
                                        {
                                            // Only the target keys under destination/folder/ are
                                            // checked for deletion, so excluded folders in the
                                            // target are left untouched.
                                            iDeleted += engine.WeldatoKotoCopySyncByFolder(sSource, sDestination, null, mFolders, bSync, ExcludeArrayFolders, SubSetArrayFolders, folder);
                                        }
                                    }
                                    catch (Exception exLoop)
                                    {
                                        WriteToCustomErrorLog("Exception Encountered Msg: " + exLoop.Message);
                                    }
                                }

                                WriteToCompletedLog("Inspected Source: " + iListed.ToString().Trim() + " object(s)");
                                WriteToCompletedLog("Copied: " + iCopied.ToString().Trim() + " object(s)");

                                try
                                {
                                    WriteToCompletedLog("Total Size Copied: " + FormatBytes(iFootprint));
                                }
                                catch (Exception)
                                {
                                    WriteToCompletedLog("Bytes Copied: > " + iFootprint);
                                }

                                WriteToCompletedLog("Identical objects skipped: " + iSkipped.ToString().Trim());

                                // Measured from lineItemStart, so the time covers copying and sync
                                // deletion for this element.
                                CalculateElapsedTime(lineItemStart);

                                if (bSync == "true")
                                {
                                    WriteToCompletedLog("Synchronization deleted " + iDeleted + " object(s) from target to match source.");
                                    WriteToCompletedLog("Synchronization Completed at " + DateTime.Now.ToLocalTime().ToString());
                                }
                                else
                                {
                                    WriteToCompletedLog("Copy Completed at " + DateTime.Now.ToLocalTime().ToString());
                                }

                                continue;
                            }
                            catch (Exception exExcludeJob)
                            {
                                WriteToCustomErrorLog("Exception Encountered Msg: " + exExcludeJob.Message);
                                continue;
                            }
                        }

                        // Subset path: it mirrors the exclusion path, but root-level keys are
                        // included only on request and the folder list comes straight from
                        // FolderSubset.
                        if (mFolders == "IncludeFolders")
                        {
                            long iListed = 0, iCopied = 0, iSkipped = 0, iFootprint = 0, iDeleted = 0;

                            try
                            {
                                if (bFolderSubSetIncludeRootFiles == "true")
                                {
                                    long[] rootCounts = new long[4];
                                    rootCounts = CopyRootLevelKeys(sSource, sDestination);
                                    iListed += rootCounts[0];
                                    iCopied += rootCounts[1];
                                    iSkipped += rootCounts[2];
                                    iFootprint += rootCounts[3];

                                    if (bSync == "true")
                                    {
                                        iDeleted = SyncRootLevelKeys(sSource, sDestination);
                                    }
                                }
                            }
                            catch (Exception)
                            { }

                            try
                            {
                                // SubSetArrayFolders is non-null here because mFolders is set to
                                // "IncludeFolders" only after the split succeeded.
                                for (int i = 0; i < SubSetArrayFolders.Length; i++)
                                {
                                    try
                                    {
                                        string folder = SubSetArrayFolders[i];

                                        try
                                        {
                                            long[] folderCounts = engine.WeldatoKotoCopyIncludeSingleFolder(sSource, sDestination, null, mFolders, bSync, folder);
                                            iListed += folderCounts[0];
                                            iCopied += folderCounts[1];
                                            iSkipped += folderCounts[2];
                                            iFootprint += folderCounts[3];
                                        }
                                        catch (Exception exFolder)
                                        {
                                            WriteToCustomErrorLog("Exception Encountered Msg: " + exFolder.Message);
                                        }

                                        if (bSync == "true")
                                        {
                                            iDeleted += engine.WeldatoKotoCopySyncByFolder(sSource, sDestination, null, mFolders, bSync, ExcludeArrayFolders, SubSetArrayFolders, folder);
                                        }
                                    }
                                    catch (Exception exLoop)
                                    {
                                        WriteToCustomErrorLog("Exception Encountered Msg: " + exLoop.Message);
                                    }
                                }

                                WriteToCompletedLog("Inspected Source: " + iListed.ToString().Trim() + " object(s)");
                                WriteToCompletedLog("Copied: " + iCopied.ToString().Trim() + " object(s)");

                                try
                                {
                                    WriteToCompletedLog("Total Size Copied: " + FormatBytes(iFootprint));
                                }
                                catch (Exception)
                                {
                                    WriteToCompletedLog("Bytes Copied: > " + iFootprint);
                                }

                                WriteToCompletedLog("Identical objects skipped: " + iSkipped.ToString().Trim());

                                CalculateElapsedTime(lineItemStart);

                                if (bSync == "true")
                                {
                                    WriteToCompletedLog("Synchronization deleted " + iDeleted + " object(s) from target to match source.");
                                    WriteToCompletedLog("Synchronization Completed at " + DateTime.Now.ToLocalTime().ToString());
                                }
                                else
                                {
                                    WriteToCompletedLog("Copy Completed at " + DateTime.Now.ToLocalTime().ToString());
                                }

                                continue;
                            }
                            catch (Exception exIncludeJob)
                            {
                                WriteToErrorLog(exIncludeJob);
                                continue;
                            }
                        }

                        // Whole-bucket path, used when neither folder list is set. WeldatoKotoCopy
                        // writes its own counts to the completed log.
                        try
                        {
                            engine.WeldatoKotoCopy(sSource, sDestination, null, mFolders, bSync, ExcludeArrayFolders, SubSetArrayFolders);
                        }
                        catch (Exception exCopy)
                        {
                            WriteToConsole(exCopy.Message);
                        }

                        // Logged before sync deletion, so for this path the elapsed time covers
                        // only the copy.
                        CalculateElapsedTime(lineItemStart);

                        if (bSync == "true")
                        {
                            // Deletion covers every target key under destination/.
                            long iDeletedAll = WeldatoKotoCopySync(sSource, sDestination, null, mFolders, bSync, ExcludeArrayFolders, SubSetArrayFolders);
                            WriteToCompletedLog("Synchronization deleted " + iDeletedAll + " object(s) from target to match source.");
                            WriteToCompletedLog("Synchronization Completed at " + DateTime.Now.ToLocalTime().ToString());
                        }
                        else
                        {
                            WriteToCompletedLog("Copy Completed at " + DateTime.Now.ToLocalTime().ToString());
                        }
                    }
                }
                catch (Exception exJobs)
                {
                    WriteToCustomErrorLog("Exception Encountered Msg: " + exJobs.Message);
                }

                // Closes allentries and root in the completed log, so every completed-log write
                // after this falls outside the root element.
                WriteToCompletedLog("FINISHED_JOB");

            }
            catch (Exception ex)
            {
                WriteToErrorLog(ex);
            }
            finally
            {
                // Runs for every exit from the try. Notification and the log hand-off happen only
                // when a license record was fetched and the license was not transferred.
                if (!bWasLicenseTransferred && bbJSON != null)
                {
                    bool chkVendorJob = false;

                    // chkVendorJob is true when there is a license text, no email notification
                    // license, and the license text lacks "bbdeluxe". In that case notifications
                    // are skipped.
                    if (bbJSON.License != null && bbJSON.EmailNotificationLicense == null && bbJSON.License.ToLower().Trim().IndexOf("bbdeluxe") == -1)
                    {
                        chkVendorJob = true;
                    }

                    if (!chkVendorJob && EmailNotificationServiceSubscriptionExpiration != null)
                    {
                        if (bbJSON.LicenseLifetime1 == null || (!bbJSON.LicenseLifetime1.ToLower().Trim().Equals("yes")))
                        {
                            // An empty expiration string skips the date check.
                            if (EmailNotificationServiceSubscriptionExpiration.Length > 0)
                            {
                                // The expiration is parsed with the current culture. The grace
                                // period is 2 days: for an expiration at midnight on day D, a run
                                // on D+1 logs "payment due", and a run on D+3 marks the service
                                // expired.
                                DateTime DateOfSubscriptionExpiration = Convert.ToDateTime(EmailNotificationServiceSubscriptionExpiration.ToString());
                                DateTime graceDate = DateOfSubscriptionExpiration.AddDays(2);
                                DateTime currentDate = DateTime.Now;

                                if (DateOfSubscriptionExpiration <= currentDate)
                                {
                                    if (currentDate <= graceDate)
                                    {
                                        WriteToCustomErrorLog("\n\nEmail Notification Service Subscription: \n\nPayment due on " + EmailNotificationServiceSubscriptionExpiration);
                                    }
                                    else
                                    {
                                        WriteToCustomErrorLog("\n\nExpired on: " + EmailNotificationServiceSubscriptionExpiration + " for non-payment");
                                        ExpiredEmailService = true;
                                    }
                                }
                            }
                        }
                    }

                    
                    // Notifications need a non-vendor job, no refunded email upgrade, no expired
                    // service, and a non-blank emailAddress.
                    if (!chkVendorJob && !bEmailLicenseRefundedThereforeDeactivated && !ExpiredEmailService && emailAddress != null && emailAddress.Trim().Length > 0)
                    {
                        try
                        {

                            // The notifier arguments, built on the following line, are quoted in
                            // this order: decrypted address, live error log path, live completed
                            // log path, machine ID, job name, license info.
                            string decryptedEmailAddress = Decrypt(emailAddress);

                            //for notification services
                            string notifierArguments = QuoteArgument(decryptedEmailAddress) + " " + QuoteArgument(fullLogErrorParameterEmailNotificationService) + " " + QuoteArgument(fullLogCompletedParameterEmailNotificationService) + " " + QuoteArgument(MachineGUI) + " " + QuoteArgument(jName) + " " + QuoteArgument(UserLicenseInfo);

                            try
                            {
                                // Writes the closing sentinel and closes the XML in the error log.
                                // If no error had been logged yet, the same call first writes the
                                // header. Either way it sets bErrorsEncountered, so the error log
                                // is always moved below.
                                WriteToCustomErrorLog("ShutItDown");

                                try
                                {
                                    if (bErrorsEncountered)
                                    {
                                        myErrorListener.Flush();
                                        myErrorListener.Close();

                                        if (File.Exists(fullLogErrorParameterEmailNotificationService))
                                        {
                                            // Moves the error log from bbinprogress into the
                                            // finished folder so that it can be scanned there.
                                            File.Move(fullLogErrorParameterEmailNotificationService, fullLogErrorParameterJobFinishedPath);
                                        }
                                    }
                                }
                                catch (Exception exx)
                                {
                                    Console.WriteLine(exx.Message);
                                }

                                try
                                {
                                    bRealErrorFound = false;
                                    // The error log's root holds ens, header and allexceptions
                                    // elements. Only exception children whose text differs from
                                    // the sentinel count as a real error.
                                    XDocument xdocErrorsEncountered = XDocument.Load(fullLogErrorParameterJobFinishedPath);

                                    foreach (XElement node in xdocErrorsEncountered.Root.Nodes())
                                    {
                                        try
                                        {
                                            foreach (XElement innerNode in node.Nodes())
                                            {
                                                string thisLine = innerNode.ToString();

                                                try
                                                {
                                                    // Messages were HTML-encoded when written, so only a
                                                    // literal exception tag from WriteToCustomErrorLog
                                                    // can match here.
                                                    if (thisLine.IndexOf("<exception>") > -1 && (thisLine.IndexOf("<exception>Thanks for choosing DalvaZa by DranoTix</exception>") == -1))
                                                    {
                                                        bRealErrorFound = true;
                                                        bErrorsEncountered = true;
                                                        break;
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Console.WriteLine(e);
                                                }

                                            } //inner node
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(ex.Message);
                                        }

                                    } // outer node

                                    // A log that holds only the header and the sentinel is
                                    // deleted, so finished error logs exist only for runs with
                                    // real errors.
                                    if (bRealErrorFound == false)
                                    {
                                        File.Delete(fullLogErrorParameterJobFinishedPath);
                                        bErrorsEncountered = false;
                                    }

                                }
                                catch (Exception ee)
                                {
                                    Console.WriteLine(ee.Message);
                                }

                            }
                            catch (Exception) { };


                            try
                            {
                                // The listener is closed before the move so the file is not held
                                // open. The completed log moves whether or not FINISHED_JOB was
                                // written.
                                myCompletedListener.Flush();
                                myCompletedListener.Close();
                                File.Move(fullLogCompletedParameterEmailNotificationService, fullLogCompletedParameterJobFinishedPath);
                            }
                            catch (Exception exz)
                            {
                                Console.WriteLine(exz.Message);
                            }

                            try
                            {
                                // Always started once the conditions above hold. It runs from the
                                // same folder as this executable and is not waited on.
                                ExecuteCommander("SolveRa.exe", notifierArguments);
                                
                            }
                            catch (Exception) { };

                            try
                            {
                                // The second helper is started only when the scan found a real
                                // error. It gets the same arguments.
                                if (bRealErrorFound)
                                {
                                    ExecuteCommander("CyteBex.exe", notifierArguments);
                                }
                            }
                            catch (Exception) { };


                        }
                        catch (Exception ex)
                        {
                            WriteToErrorLog(ex);
                        }

                    } //email notification section

                } //is job finished method

            }
        }

        /// <summary>
        /// Wraps a value for a Windows command line. Inner quotes are removed and trailing
        /// backslashes trimmed, because a backslash right before the closing quote would escape it.
        /// Example: C:\logs\ becomes "C:\logs". A null value becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }

            return "\"" + value.Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// Returns true when at least one process with the first helper's name is running.
        /// </summary>
        private static bool IsRunningNotificationService()
        {
            bool isRunning = false;

            string processName = "SolveRa";

            Process[] processes = Process.GetProcessesByName(processName);

            if (processes.Length > 0)
            {
                isRunning = true;
            }
            
            return isRunning;
        }

        /// <summary>
        /// Builds the full path from the directory of the executing assembly and starts the process
        /// without waiting. Output is redirected but never read. Start failures are rethrown, and
        /// every caller catches them.
        /// </summary>
        private static void ExecuteCommander(string command, string args)
        {
            string currentFilePath = String.Empty;

            try
            {
                currentFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
            catch (Exception) { };

            string action = Path.GetDirectoryName(currentFilePath);

            action = action + "\\" + command;

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = action;
                startInfo.Arguments = args;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = false;

                Process uploader = new Process();
                uploader.StartInfo = startInfo;
                uploader.EnableRaisingEvents = true;

                uploader.Start();
            }
            catch (Exception exod)
            {
                throw exod;
            }
        }

        /// <summary>
        /// Rounds the elapsed time to the nearest second by adding 0.5 and truncating. 1.5 s
        /// becomes 2 and shows as 00:00:02, while 0.4 s becomes 0 and shows as less than one
        /// second. The hh format holds only the hours part, so whole days are not shown. The
        /// elapsed time is also returned.
        /// </summary>
        static TimeSpan CalculateElapsedTime(DateTime startLineItemTime)
        {
            TimeSpan elapsedTime = new TimeSpan();

            try
            {
                elapsedTime = DateTime.Now - startLineItemTime;

                TimeSpan t = TimeSpan.FromSeconds((int)(0.5 + elapsedTime.TotalSeconds));
                string formattedTime = string.Format("{0:hh\\:mm\\:ss}", t);

                if (formattedTime.Equals("00:00:00"))
                {
                    // Pre-escaped as &lt; because WriteToCompletedLog writes text into XML without
                    // encoding it.
                    formattedTime = " &lt; 1 second";
                }

                WriteToCompletedLog("Elapsed Time: " + formattedTime);
            }
            catch (Exception es)
            {
                WriteToConsole(es.Message);
            }

            return elapsedTime;
        }

        /// <summary>
        /// Returns null when the key file is missing. Otherwise it returns the named attribute of
        /// the first child element of the root. A missing attribute throws on .Value, which is
        /// logged, and the method then returns an empty string.
        /// </summary>
        internal static string GetEncryptionKey(string sKeyToFind)
        {
            bool isKeyFilePresent = File.Exists(encryptionKeyPath);

            if (!isKeyFilePresent)
            {
                return null;
            }

            string sReturnValue = string.Empty;

            try
            {
                // FileShare.Read lets other processes keep reading the key file while it is open
                // here.
                using (var stream = File.Open(encryptionKeyPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XDocument xdoc = XDocument.Load(stream);

                    foreach (XElement node in xdoc.Root.Nodes())
                    {
                        sReturnValue = node.Attribute(sKeyToFind).Value;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToCustomErrorLog("Exception Encountered Msg: " + ex.Message);
            }

            return sReturnValue;
        }

        /// <summary>
        /// Derives a 32-byte key with Rfc2898DeriveBytes from PasswordHash and the ASCII SaltKey,
        /// and uses the ASCII VIKey as the IV, which must be 16 bytes for the default 128-bit
        /// block. Zero padding rounds the input up to whole blocks: 20 UTF-8 bytes become 32 cipher
        /// bytes, which is 44 Base64 characters. null returns an empty string.
        /// </summary>
        internal static string Encrypt(string plainText)
        {
            if (plainText == null)
            {
                return string.Empty;
            }

            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            var key = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);

            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };

            var encryptor = symmetricKey.CreateEncryptor(key, Encoding.ASCII.GetBytes(VIKey));

            byte[] cipherTextBytes;

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    // Read after FlushFinalBlock so the last padded block is in the buffer.
                    // Closing the crypto stream closes the memory stream as well.
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();

                }
                memoryStream.Close();
            }

            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>
        /// Reverses Encrypt. It decrypts with no padding removal and then trims trailing NUL
        /// characters, which removes the zero padding along with any NULs that really ended the
        /// text. null returns an empty string, and any exception, such as bad Base64 or missing
        /// keys, returns the input unchanged.
        /// </summary>
        internal static string Decrypt(string encryptedTextX)
        {
            string encryptedText = encryptedTextX;

            try
            {
                if (encryptedText == null)
                {
                    return string.Empty;
                }

                var cipherTextBytes = Convert.FromBase64String(encryptedText);

                var key = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);

                var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };

                var decryptor = symmetricKey.CreateDecryptor(key, Encoding.ASCII.GetBytes(VIKey));

                var memoryStream = new MemoryStream(cipherTextBytes);
                var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                var plainTextBytes = new byte[cipherTextBytes.Length];

                // A single Read into a buffer as long as the cipher text. Without padding the
                // plaintext is never longer than that.
                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                memoryStream.Close();
                cryptoStream.Close();

                encryptedText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
            }
            catch (Exception)
            {
                return encryptedText;
            }

            return encryptedText;
        }

        /// <summary>
        /// Joins the 16 bytes of two GUIDs into 32 bytes and Base64-encodes them as 44 characters.
        /// It then keeps only the letters, dropping digits, '+', '/' and '=', so the length of the
        /// result varies.
        /// </summary>
        internal static string GenerateNonce()
        {
            byte[] combinedBytes = new byte[32];

            /* Generate the SALT_BYTES worth of random bytes */
            byte[] tempBytes = System.Guid.NewGuid().ToByteArray();
            for (int i = 0; i < SALT_BYTES; i++)
            {
                combinedBytes[i] = tempBytes[i];
            }

            /* Insert the remaining 16 bytes of the random value */
            tempBytes = System.Guid.NewGuid().ToByteArray();
            for (int i = SALT_BYTES; i < 32; i++)
            {
                combinedBytes[i] = tempBytes[i - SALT_BYTES];
            }

            string res = System.Convert.ToBase64String(combinedBytes, Base64FormattingOptions.None);
            res = new string(res.ToCharArray().Where(c => char.IsLetter(c)).ToArray());

            return res;
        }

        /// <summary>
        /// Scales by powers of 1024. Example: 1536 bytes gives floor(log1024 1536) = 1 and 1536 /
        /// 1024 = 1.5, so "1.5 KB". 0 returns "0 B" early, because the log of 0 has no index. A
        /// negative count keeps its sign through Math.Sign.
        /// </summary>
        private static string FormatBytes(long byteCount)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

            if (byteCount == 0)
            {
                return "0 " + suf[0];
            }

            long bytes = Math.Abs(byteCount);
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));

            double num = Math.Round(bytes / Math.Pow(1024, place), 1);

            return (Math.Sign(byteCount) * num).ToString() + " " + suf[place];
        }

        internal static void WriteToConsole(string message)
        {
            try
            {
                Console.WriteLine(message);

                // Any console message that reports exhausted retries is also sent to the error log
                // as a probable connectivity issue.
                if (message.ToLower().IndexOf("maximum number of retry attempts reached") > -1)
                {
                    WriteToCustomErrorLog("Probable connectivity issue detected: " + message + ". ");
                }
            }
            catch (Exception)
            { };
        }

        /// <summary>
        /// Logs only the exception message; no stack trace is written.
        /// </summary>
        internal static void WriteToErrorLog(Exception e)
        {
            try
            {
                WriteToCustomErrorLog(e.Message);
            }
            catch (Exception)
            { };
        }

        /// <summary>
        /// Does nothing unless the message contains "Line Item:". It opens an entries element that
        /// the later Copy Completed or Synchronization Completed message closes.
        /// </summary>
        internal static void WriteToCompletedLogLineItemNewEntry(string msg, DateTime bigNow)
        {
            if (msg.IndexOf("Line Item:") > -1)
            {
                myCompletedListener.WriteLine("<entries>");
                myCompletedListener.WriteLine("<entry newline=" + "\"true\"" + ">" + msg + " - " + bigNow.ToLocalTime() + "</entry>");
                myCompletedListener.Flush();
            }
        }

        /// <summary>
        /// Suffix appended to every error-log entry.
        /// </summary>
        internal static string TellMeTime()
        {
            string sReturnValue = " Local DateTime: " + DateTime.Now.ToLocalTime().ToString();

            return sReturnValue;
        }

        /// <summary>
        /// Synchronized on the type because the parallel copy workers call this method. The lock
        /// also ensures the header is written only once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static void WriteToCustomErrorLog(string msg)
        {
            try
            {
                // HTML-encodes the message so that markup characters in a message cannot break the
                // XML file. The ShutItDown marker has no such characters, so it still matches
                // after encoding.
                msg = HttpUtility.HtmlEncode(msg);
            }
            catch (Exception) { };

            try
            {
                // The first call writes the declaration, the optional ens block and the header,
                // then opens allexceptions for every later entry.
                if (!bErrorsEncountered)
                {
                    myErrorListener.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    myErrorListener.WriteLine("<root>");

                    try
                    {
                        if (emailAddressNotificationXML != null && (emailAddressNotificationXML.Length > 3))
                        {
                            myErrorListener.WriteLine("<ens>");
                            myErrorListener.WriteLine("<ensentry ens=" + "\"" + emailAddressNotificationXML + "\"" + "></ensentry>");
                            myErrorListener.WriteLine("<ensentry mguid=" + "\"" + MachineGUI + "\"" + "></ensentry>");
                            myErrorListener.WriteLine("<ensentry jname=" + "\"" + jName + "\"" + "></ensentry>");
                            myErrorListener.WriteLine("</ens>");
                        }
                    }
                    catch (Exception) { };

                    myErrorListener.WriteLine("<header>");
                    jName = Path.GetFileNameWithoutExtension(jobsFileX);
                    myErrorListener.WriteLine("<headerentry>Backup Job Name: " + jName + "</headerentry>");
                    myErrorListener.WriteLine("<headerentry>Start time: " + DateTime.Now.ToLocalTime() + "</headerentry>");
                    myErrorListener.WriteLine("</header>");
                    myErrorListener.WriteLine("<allexceptions>");
                }

                // Closing call used at the end of Main. It writes the sentinel exception that the
                // later scan ignores, then closes the XML.
                if (msg.IndexOf("ShutItDown") > -1)
                {
                    myErrorListener.WriteLine("<exception>Thanks for choosing DalvaZa by DranoTix</exception>");
                    myErrorListener.WriteLine("</allexceptions>");
                    myErrorListener.WriteLine("</root>");
                    myErrorListener.Flush();
                    return;
                }

                myErrorListener.WriteLine("<exception>" + msg + " - " + TellMeTime() + "</exception>");
                myErrorListener.Flush();
            }
            catch (Exception) { }
            finally
            {
                // Set even when writing failed, for example while myErrorListener is still null,
                // so later calls never write the header.
                bErrorsEncountered = true;
            }
        }

        /// <summary>
        /// Routes each message by substring into the completed log's structure. "Global Bucket
        /// (all" opens root and header, "Storage Type:" closes the header and opens allentries, and
        /// Copy or Synchronization Completed close an entries element. FINISHED_JOB closes
        /// allentries and root, and every other message becomes an entry. The text is written
        /// unencoded, and this method is not synchronized.
        /// </summary>
        internal static void WriteToCompletedLog(string msg)
        {
            try
            {
                if (msg.IndexOf("Days left in trial:") > -1)
                {
                    myCompletedListener.WriteLine("<headerentry>" + msg + "</headerentry>");
                    myCompletedListener.Flush();
                    return;
                }

                if (msg.IndexOf("FINISHED_JOB") > -1)
                {
                    myCompletedListener.WriteLine("<entry>Thanks for choosing DalvaZa by DranoTix</entry>");
                    myCompletedListener.WriteLine("</allentries>");
                    myCompletedListener.WriteLine("</root>");
                    myCompletedListener.Flush();
                    return;
                }

                if (msg.IndexOf("As per your request only the root files and the following folders were included:") > -1)
                {
                    myCompletedListener.WriteLine("<entry>" + msg + "</entry>");
                    myCompletedListener.Flush();
                    return;
                }

                if (msg.IndexOf("Synchronization Completed") > -1)
                {
                    myCompletedListener.WriteLine("<entry>" + msg + "</entry>");
                    myCompletedListener.WriteLine("</entries>");
                    myCompletedListener.Flush();
                    return;
                }

                // The header is left open here. The Storage Type message that follows in Main adds
                // its line and closes it.
                if (msg.IndexOf("Global Bucket (all") > -1)
                {
                    myCompletedListener.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    myCompletedListener.WriteLine("<root>");

                    try
                    {
                        if (emailAddressNotificationXML != null && (emailAddressNotificationXML.Length > 3))
                        {
                            myCompletedListener.WriteLine("<ens>");
                            myCompletedListener.WriteLine("<ensentry ens=" + "\"" + emailAddressNotificationXML + "\"" + "></ensentry>");
                            myCompletedListener.WriteLine("<ensentry mguid=" + "\"" + MachineGUI + "\"" + "></ensentry>");
                            myCompletedListener.WriteLine("<ensentry jname=" + "\"" + jName + "\"" + "></ensentry>");
                            myCompletedListener.WriteLine("</ens>");
                        }
                    }
                    catch (Exception) { };

                    myCompletedListener.WriteLine("<header>");
                    jName = Path.GetFileNameWithoutExtension(jobsFileX);
                    myCompletedListener.WriteLine("<headerentry>Backup Job Name: " + jName + "</headerentry>");
                    myCompletedListener.WriteLine("<headerentry>Start time: " + DateTime.Now.ToLocalTime() + "</headerentry>");
                    myCompletedListener.WriteLine("<headerentry>" + msg + "</headerentry>");
                    myCompletedListener.Flush();
                    return;
                }

                if (msg.IndexOf("Storage Type:") > -1)
                {
                    myCompletedListener.WriteLine("<headerentry>" + msg + "</headerentry>");
                    myCompletedListener.WriteLine("</header>");
                    myCompletedListener.WriteLine("<allentries>");
                    myCompletedListener.Flush();
                    return;
                }

                if (msg.IndexOf("Copy Completed") > -1)
                {
                    myCompletedListener.WriteLine("<entry>" + msg + "</entry>");
                    myCompletedListener.WriteLine("</entries>");
                    myCompletedListener.Flush();
                    return;
                }

                myCompletedListener.WriteLine("<entry>" + msg + "</entry>");
                myCompletedListener.Flush();
            }
            catch (Exception) { };
        }

        /// <summary>
        /// Returns the storage class for each copy request, read from sRRS.
        /// </summary>
        internal static S3StorageClass getRRS()
        {
            S3StorageClass rValue = S3StorageClass.Standard;

            try
            {
                if (sRRS == "true")
                {
                    rValue = S3StorageClass.ReducedRedundancy;
                }
            }
            catch (Exception)
            { };

            return rValue;
        }

        /// <summary>
        /// Maps a source key to its target key. With destinationFolder "site", key docs/a.txt
        /// becomes site/&lt;stamp&gt;/docs/a.txt in snapshot mode and site/docs/a.txt otherwise.
        /// </summary>
        internal static string massageKey(string key)
        {
            string rValue = String.Empty;

            if (bSnapshotMode)
            {
                rValue = destinationFolder + "/" + stamp + "/" + key;
            }
            else
            {
                rValue = destinationFolder + "/" + key;
            }

            return rValue;
        }

        /// <summary>
        /// Sync deletion limited to one folder. It lists target keys in globalBucket under
        /// destination/prefix/ and lets NewSchoolSyncDeleteWithMetrics delete each key whose source
        /// is gone. Each pass after the first resumes from NextMarker while IsTruncated holds. The
        /// count is kept with Interlocked because the deletions run in parallel.
        /// </summary>
        protected long WeldatoKotoCopySyncByFolder(string sourceBucket, string destination, string[] folderList, string listType, string sync, string[] arrExclude, string[] arrSubset, string prefix)
        {
            ListObjectsResponse listObjectsresponse = new ListObjectsResponse();

            long iDeleted = 0;

            List<S3Object> iLFP = new List<S3Object>();

            // Example: destination "site" and folder "docs" list target keys under site/docs/.
            prefix = destination + "/" + prefix;

            do
            {
                ListObjectsRequest requestObject = new ListObjectsRequest { Prefix = prefix + "/", BucketName = globalBucket };

                if (listObjectsresponse.IsTruncated)
                {
                    requestObject.Marker = listObjectsresponse.NextMarker;
                }

                listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);

                Parallel.ForEach(listObjectsresponse.S3Objects, obj =>
                {
                    bool boolDidIDelete = NewSchoolSyncDeleteWithMetrics(sourceBucket, destination, obj);
                    if (boolDidIDelete)
                    {
                        Interlocked.Increment(ref iDeleted);
                    }
                });
            }
            while (listObjectsresponse.IsTruncated);


            return iDeleted;
        }

        /// <summary>
        /// Same as WeldatoKotoCopySyncByFolder but over every target key under destination/.
        /// </summary>
        internal static long WeldatoKotoCopySync(string sourceBucket, string destination, string[] folderList, string listType, string sync, string[] arrExclude, string[] arrSubset)
        {
            ListObjectsResponse listObjectsresponse = new ListObjectsResponse();

            long iDeleted = 0;

            List<S3Object> iLFP = new List<S3Object>();

            do
            {
                ListObjectsRequest requestObject = new ListObjectsRequest { Prefix = destination + "/", BucketName = globalBucket };

                if (listObjectsresponse.IsTruncated)
                {
                    requestObject.Marker = listObjectsresponse.NextMarker;
                }

                listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);

                Parallel.ForEach(listObjectsresponse.S3Objects, obj =>
                {
                    bool boolDidIDelete = NewSchoolSyncDeleteWithMetrics(sourceBucket, destination, obj);
                    if (boolDidIDelete)
                    {
                        Interlocked.Increment(ref iDeleted);
                    }
                });
            }
            while (listObjectsresponse.IsTruncated);


            return iDeleted;
        }

        /// <summary>
        /// Copies every source key under prefix/ and returns the counts [listed, copied, skipped,
        /// bytes]. The folder marker key prefix/ itself is not copied. Keys ending in '/' are
        /// neither listed nor skipped, because isKeyAFolder screens them out.
        /// </summary>
        protected long[] WeldatoKotoCopyExcludeSingleFolder(string sourceBucket, string destination, string[] folderList, string listType, string sync, string prefix)
        {
            long[] returnVals = new long[4];

            ListObjectsResponse listObjectsresponse = new ListObjectsResponse();

            long iListed = 0, iCopied = 0, iSkipped = 0, iFootprint = 0;

            List<S3Object> iLFP = new List<S3Object>();

            do
            {
                ListObjectsRequest requestObject = new ListObjectsRequest { Prefix = prefix + "/", BucketName = sourceBucket };

                if (listObjectsresponse.IsTruncated)
                {
                    requestObject.Marker = listObjectsresponse.NextMarker;
                }

                listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);

                Parallel.ForEach(listObjectsresponse.S3Objects, obj =>
                {
                    if (!isKeyAFolder(obj.Key))
                    {
                        Interlocked.Increment(ref iListed);
                    }

                    try
                    {
                        if (obj.Key != prefix + "/")
                        {
                            bool boolDidICopy = NewSchoolInfiniteCopyWithMetrics(sourceBucket, obj);

                            if (boolDidICopy)
                            {
                                Interlocked.Increment(ref iCopied);

                                try
                                {
                                    Interlocked.Add(ref iFootprint, obj.Size);
                                }
                                catch (Exception)
                                { };
                            }
                            else if (!isKeyAFolder(obj.Key))
                            {
                                Interlocked.Increment(ref iSkipped);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        WriteToConsole(ex.Message);
                    };

                });

            }
            while (listObjectsresponse.IsTruncated);


            returnVals[0] = iListed;
            returnVals[1] = iCopied;
            returnVals[2] = iSkipped;
            returnVals[3] = iFootprint;

            return returnVals;
        }

        /// <summary>
        /// True when the key's last character is '/', which is how folder marker keys look. An
        /// empty string throws IndexOutOfRangeException because it indexes s.Length - 1.
        /// </summary>
        internal static bool isKeyAFolder(string s)
        {
            bool rVal = false;
            var chars = s.ToCharArray();

            char thisFirstChar = chars[s.Length - 1];

            if (thisFirstChar == '/')
            {
                rVal = true;
            }

            return rVal;
        }

        /// <summary>
        /// Same counts and copy rule as WeldatoKotoCopyExcludeSingleFolder. Here the listed count
        /// is taken after the folder-marker check rather than before it.
        /// </summary>
        protected long[] WeldatoKotoCopyIncludeSingleFolder(string sourceBucket, string destination, string[] folderList, string listType, string sync, string prefix)
        {
            long[] returnVals = new long[4];

            ListObjectsResponse listObjectsresponse = new ListObjectsResponse();

            long iListed = 0, iCopied = 0, iSkipped = 0, iFootprint = 0;

            List<S3Object> iLFP = new List<S3Object>();

            do
            {
                ListObjectsRequest requestObject = new ListObjectsRequest { Prefix = prefix + "/", BucketName = sourceBucket };

                if (listObjectsresponse.IsTruncated)
                {
                    requestObject.Marker = listObjectsresponse.NextMarker;
                }

                listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);

                Parallel.ForEach(listObjectsresponse.S3Objects, obj =>
                {
                    try
                    {
                        if (obj.Key != prefix + "/")
                        {
                            if (!isKeyAFolder(obj.Key))
                            {
                                Interlocked.Increment(ref iListed);
                            }

                            bool DidIDoIt = NewSchoolInfiniteCopyWithMetrics(sourceBucket, obj);

                            if (DidIDoIt)
                            {
                                Interlocked.Increment(ref iCopied);

                                try
                                {
                                    Interlocked.Add(ref iFootprint, obj.Size);
                                }
                                catch (Exception)
                                { };
                            }
                            else if (!isKeyAFolder(obj.Key))
                            {
                                Interlocked.Increment(ref iSkipped);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        WriteToConsole(ex.Message);
                    };

                });
            }
            while (listObjectsresponse.IsTruncated);


            returnVals[0] = iListed;
            returnVals[1] = iCopied;
            returnVals[2] = iSkipped;
            returnVals[3] = iFootprint;

            return returnVals;
        }

        /// <summary>
        /// Lists target keys in globalBucket directly under destBucket/. Using "/" as the delimiter
        /// means only keys with no further slash come back as objects, and the folder prefixes are
        /// left out. Each key missing from the source is deleted.
        /// </summary>
        internal static long SyncRootLevelKeys(string sourceBucket, string destBucket)
        {
            ListObjectsResponse listObjectsresponse = new ListObjectsResponse();
            string requestPrefix;
            long iDeleted = 0;

            List<S3Object> iLFP = new List<S3Object>();

            do
            {
                requestPrefix = destBucket + "/";

                ListObjectsRequest requestObject = new ListObjectsRequest { BucketName = globalBucket, Prefix = requestPrefix, Delimiter = "/" };

                if (listObjectsresponse.IsTruncated)
                {
                    requestObject.Marker = listObjectsresponse.NextMarker;
                }

                listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);

                Parallel.ForEach(listObjectsresponse.S3Objects, obj =>
                {
                    bool boolDidIDelete = NewSchoolSyncDeleteWithMetrics(sourceBucket, destBucket, obj);

                    if (boolDidIDelete)
                    {
                        Interlocked.Increment(ref iDeleted);
                    }
                });
            }
            while (listObjectsresponse.IsTruncated);


            return iDeleted;
        }

        /// <summary>
        /// Lists the source bucket with delimiter "/" and no prefix, so only keys without a '/' are
        /// returned. It copies them and returns [listed, copied, skipped, bytes].
        /// </summary>
        internal static long[] CopyRootLevelKeys(string sourceBucket, string destBucket)
        {
            long[] returnVals = new long[4];

            ListObjectsResponse listObjectsresponse = new ListObjectsResponse();

            long iListed = 0, iCopied = 0, iSkipped = 0, iFootprint = 0;

            List<S3Object> iLFP = new List<S3Object>();

            do
            {
                ListObjectsRequest requestObject = new ListObjectsRequest { BucketName = sourceBucket, Delimiter = "/" };

                if (listObjectsresponse.IsTruncated)
                {
                    requestObject.Marker = listObjectsresponse.NextMarker;
                }

                listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);

                Parallel.ForEach(listObjectsresponse.S3Objects, obj =>
                {
                    if (!isKeyAFolder(obj.Key))
                    {
                        Interlocked.Increment(ref iListed);
                    }

                    bool DidIDoIt = NewSchoolInfiniteCopyWithMetrics(sourceBucket, obj);

                    if (DidIDoIt)
                    {
                        Interlocked.Increment(ref iCopied);

                        try
                        {
                            Interlocked.Add(ref iFootprint, obj.Size);
                        }
                        catch (Exception)
                        { };
                    }
                    else if (!isKeyAFolder(obj.Key))
                    {
                        Interlocked.Increment(ref iSkipped);
                    }

                });
            }
            while (listObjectsresponse.IsTruncated);


            returnVals[0] = iListed;
            returnVals[1] = iCopied;
            returnVals[2] = iSkipped;
            returnVals[3] = iFootprint;

            return returnVals;
        }

        /// <summary>
        /// Returns the top-level folders of the source bucket minus the excluded names. The
        /// comparison is exact and case-sensitive, and List.Remove drops only the first match of
        /// each name.
        /// </summary>
        internal static string[] GetMockIncludeFromExclude(string[] arrExcluded, string srcBucket)
        {
            string[] rVal = new string[0];

            List<string> topFolders = new List<string>();
            topFolders = GetTopTierFolders(srcBucket);

            for (int i = 0; i < arrExcluded.Length; i++)
            {
                topFolders.Remove(arrExcluded[i]);
            }

            rVal = topFolders.ToArray();

            return rVal;
        }

        /// <summary>
        /// Returns the top-level folder names, taken from the common prefixes of a listing
        /// delimited by "/". For example, docs/ becomes docs. Names are added under a lock, so
        /// their order is not fixed.
        /// </summary>
        internal static List<string> GetTopTierFolders(string sourceBucket)
        {
            List<string> topTier = new List<string>();

            ListObjectsResponse listObjectsresponse = new ListObjectsResponse();

            do
            {
                ListObjectsRequest requestObject = new ListObjectsRequest { BucketName = sourceBucket, Delimiter = "/" };

                if (listObjectsresponse.IsTruncated)
                {
                    requestObject.Marker = listObjectsresponse.NextMarker;
                }

                listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);

                List<string> response = listObjectsresponse.CommonPrefixes;

                Parallel.ForEach(response, folder =>
                {
                    lock (topTier)
                    {
                        topTier.Add(folder.Replace("/", string.Empty));
                    }
                });
            }
            while (listObjectsresponse.IsTruncated);

            return topTier;
        }

        /// <summary>
        /// Returns the keys of the top-level objects in the bucket. The list is filled in parallel
        /// under a lock, so its order is not fixed.
        /// </summary>
        internal static List<string> GetRootLevelKeys(string sourceBucket)
        {
            List<string> rootDown = new List<string>();

            ListObjectsResponse listObjectsresponse = new ListObjectsResponse();

            do
            {
                ListObjectsRequest requestObject = new ListObjectsRequest { BucketName = sourceBucket, Delimiter = "/" };

                if (listObjectsresponse.IsTruncated)
                {
                    requestObject.Marker = listObjectsresponse.NextMarker;
                }

                listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);

                List<Amazon.S3.Model.S3Object> s3Objects = listObjectsresponse.S3Objects;

                List<string> response = s3Objects.Select(s => s.Key).ToList();

                Parallel.ForEach(response, key =>
                {
                    lock (rootDown)
                    {
                        rootDown.Add(key);
                    }
                });
            }
            while (listObjectsresponse.IsTruncated);

            return rootDown;
        }

        /// <summary>
        /// Copies every key in the source bucket. A listing failure is logged and ends the loop,
        /// and the counts gathered so far are still written to the completed log.
        /// </summary>
        protected void WeldatoKotoCopy(string sourceBucket, string destination, string[] folderList, string listType, string sync, string[] arrExclude, string[] arrSubset)
        {
            try
            {
                ListObjectsResponse listObjectsresponse = new ListObjectsResponse();

                long iListed = 0, iCopied = 0, iSkipped = 0, iFootprint = 0;

                List<S3Object> iLFP = new List<S3Object>();

                do
                {
                    ListObjectsRequest requestObject = new ListObjectsRequest { BucketName = sourceBucket };

                    if (listObjectsresponse.IsTruncated)
                    {
                        requestObject.Marker = listObjectsresponse.NextMarker;
                    }

                    try
                    {
                        listObjectsresponse = _weldatoS3Client.ListObjects(requestObject);
                    }
                    catch (Exception ex)
                    {
                        string exMesg = ex.Message;
                        WriteToConsole(exMesg);
                        WriteToCustomErrorLog("Exception Encountered Msg: " + exMesg);
                        break;
                    }

                    Parallel.ForEach(listObjectsresponse.S3Objects, obj =>
                    {
                        if (!isKeyAFolder(obj.Key))
                        {
                            Interlocked.Increment(ref iListed);
                        }

                        bool DidIDoIt = NewSchoolInfiniteCopyWithMetrics(sourceBucket, obj);

                        if (DidIDoIt)
                        {
                            Interlocked.Increment(ref iCopied);

                            try
                            {
                                Interlocked.Add(ref iFootprint, obj.Size);
                            }
                            catch (Exception)
                            { };
                        }
                        else if (!isKeyAFolder(obj.Key))
                        {
                            Interlocked.Increment(ref iSkipped);
                        }
                    });
                }
                while (listObjectsresponse.IsTruncated);

                WriteToCompletedLog("Inspected Source: " + iListed.ToString().Trim() + " object(s)");
                WriteToCompletedLog("Copied: " + iCopied.ToString().Trim() + " object(s)");

                try
                {
                    try
                    {
                        WriteToCompletedLog("Total Size Copied: " + FormatBytes(iFootprint));
                    }
                    catch (Exception)
                    {
                        WriteToCompletedLog("Bytes Copied: > " + iFootprint);
                    }
                }
                catch (Exception) { };

                WriteToCompletedLog("Identical objects skipped: " + iSkipped.ToString().Trim());

            }
            catch (Exception ex)
            {
                WriteToConsole(ex.Message);
            }
        }

        /// <summary>
        /// Deletes a target key when its source key cannot be read. Example: destination "site" and
        /// key site/docs/a.txt strip 5 characters to leave docs/a.txt. Any exception from the
        /// metadata call, not only a missing key, counts as missing and leads to deletion. Returns
        /// whether a delete was issued.
        /// </summary>
        internal static bool NewSchoolSyncDeleteWithMetrics(string sourceBucket, string destination, S3Object obj)
        {
            string responseBody = String.Empty;

            GetObjectMetadataRequest getObjectMetaDataRequest = new GetObjectMetadataRequest();

            int prefixLength = (destination.Trim() + "/").Length;
            string sourceKey = obj.Key.Remove(0, prefixLength);

            // A snapshot key holds its stamp folder after the destination, which the source key lacks.
            if (bSnapshotMode)
            {
                sourceKey = sourceKey.Substring(sourceKey.IndexOf('/') + 1);
            }

            // Looks up the source bucket, since the question is whether the object still exists
            // there.
            getObjectMetaDataRequest.BucketName = sourceBucket;
            getObjectMetaDataRequest.Key = sourceKey;

            bool isMissingFromSrc = false;

            try
            {
                _weldatoS3Client.GetObjectMetadata(getObjectMetaDataRequest);
            }
            catch (Exception e)
            {
                string errorX = e.Message;

                isMissingFromSrc = true;

                WriteToConsole(sourceKey + " " + errorX + " - Synchronizing target with source...");
            }

            if (isMissingFromSrc)
            {
                DeleteObjectRequest deleteObjectRequest = new DeleteObjectRequest { BucketName = globalBucket, Key = obj.Key };
                _weldatoS3Client.DeleteObject(deleteObjectRequest);
            }

            return isMissingFromSrc;
        }

        /// <summary>
        /// Same check and delete as NewSchoolSyncDeleteWithMetrics. It has no snapshot prefix
        /// handling and returns no result.
        /// </summary>
        internal static void NewSchoolSyncDelete(string sourceBucket, string destination, S3Object obj)
        {
            string responseBody = String.Empty;

            GetObjectMetadataRequest getObjectMetaDataRequest = new GetObjectMetadataRequest();

            int prefixLength = (destination.Trim() + "/").Length;
            string sourceKey = obj.Key.Remove(0, prefixLength);

            getObjectMetaDataRequest.BucketName = sourceBucket;
            getObjectMetaDataRequest.Key = sourceKey;

            bool isMissingFromSrc = false;

            try
            {
                _weldatoS3Client.GetObjectMetadata(getObjectMetaDataRequest);
            }
            catch (Exception e)
            {
                string errorX = e.Message;

                isMissingFromSrc = true;

                WriteToConsole(sourceKey + " " + errorX);
            }

            if (isMissingFromSrc)
            {
                DeleteObjectRequest deleteObjectRequest = new DeleteObjectRequest { BucketName = globalBucket, Key = obj.Key };
                _weldatoS3Client.DeleteObject(deleteObjectRequest);
            }
        }

        /// <summary>
        /// Copies one source object into globalBucket unless the target already records the same
        /// ETag in its custom metadata. The metadata lookup uses the lowercase name under which S3
        /// returns metadata keys. Returns true only when a key that is not a folder was copied. S3
        /// errors are logged, and null or empty keys return false.
        /// </summary>
        internal static bool NewSchoolInfiniteCopyWithMetrics(string sourceBucket, S3Object obj)
        {
            bool iCopied = false;

            string responseBody = String.Empty;

            string lastChecksum = String.Empty;

            GetObjectMetadataRequest getObjectMetaDataRequest;

            try
            {
                lastChecksum = String.Empty;

                getObjectMetaDataRequest = new GetObjectMetadataRequest();

                if (obj == null)
                { return false; }

                if (obj.Key == null)
                { return false; }

                if (obj.Key.Length < 1)
                { return false; }

                String destinationKey = String.Empty;

                try
                {
                    destinationKey = massageKey(obj.Key);
                }
                catch (Exception ex)
                {
                    WriteToConsole(ex.Message);
                }

                getObjectMetaDataRequest.BucketName = globalBucket;
                getObjectMetaDataRequest.Key = destinationKey;

                bool bWeHaveChecksum = false;

                try
                {
                    GetObjectMetadataResponse response = _weldatoS3Client.GetObjectMetadata(getObjectMetaDataRequest);

                    foreach (String key in response.Metadata.Keys)
                    {
                        if (key.Equals("x-amz-meta-dalvaza-etag"))
                        {
                            bWeHaveChecksum = true;
                            lastChecksum = response.Metadata[key].ToString();
                            Console.Out.WriteLine("ETag to compare: " + response.Metadata[key].ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    string errorX = e.Message;
                    bWeHaveChecksum = false;
                    WriteToConsole(destinationKey + " " + errorX);
                }

                if (bWeHaveChecksum)
                {
                    WriteToConsole(obj.Key + " exists in target bucket. Checksum test engaged...");
                }

                DateTime doPietest = Convert.ToDateTime(obj.LastModified);

                try
                {
                    // Copies when the stored ETag differs or when none was found. The latter
                    // covers a target that does not exist, because a failed metadata lookup leaves
                    // lastChecksum empty.
                    if ((obj.ETag != lastChecksum) || lastChecksum == null || lastChecksum.Length < 1)
                    {
                        CopyObjectRequest copyObjectRequest = new CopyObjectRequest();

                        copyObjectRequest.DestinationBucket = globalBucket;
                        copyObjectRequest.DestinationKey = massageKey(obj.Key);
                        // REPLACE makes the copy take the metadata set here instead of the source
                        // object's metadata, so the source ETag is stored on the target.
                        copyObjectRequest.MetadataDirective = S3MetadataDirective.REPLACE;

                        copyObjectRequest.Metadata.Add("x-amz-meta-DalvaZa-ETag", obj.ETag);

                        copyObjectRequest.SourceBucket = sourceBucket;
                        copyObjectRequest.StorageClass = getRRS();
                        
                        // Gives the owner of the destination bucket full control of the copied
                        // object.
                        copyObjectRequest.CannedACL = S3CannedACL.BucketOwnerFullControl;
                        
                        copyObjectRequest.SourceKey = obj.Key;

                        _weldatoS3Client.CopyObject(copyObjectRequest);

                        WriteToConsole("Copied: " + obj.Key);

                        if (!isKeyAFolder(obj.Key))
                        {
                            iCopied = true;
                        }
                    }
                    else
                    {
                        WriteToConsole("Identical checksum, no need to copy: " + obj.Key);
                        iCopied = false;
                    }
                }
                catch (AmazonS3Exception awsEX)
                {
                    // Access-denied copy errors get a longer explanatory entry in the error log.
                    // Other S3 errors log the key and the message.
                    if (awsEX.Message.IndexOf("Access Denied") > -1)
                    {
                        string killerdo = obj.Key + " could not be copied from source " + sourceBucket + ".\n\nPossible causes:\n\n1. Eventual consistency model:\n\nThis can be due to the S3 eventual consistency model. Eventual consistency means that there can be a lag between the time an object is put or deleted and the time all S3 servers are synchronized with the latest changes. \n\n2. Object corruption:\n\nThe other cause can be an actual corrupted object in your bucket.You may wish to test it from the AWS console for corruption.\nBottom line is AWS S3 refuses to copy it.\nIf it will not copy, open or download from the AWS Console then you will need to contact AWS support or rename the file and test it for integrity. \n\nExact error returned from AWS S3: " + awsEX;
                        WriteToCustomErrorLog(killerdo);
                    }
                    else
                    {
                        WriteToCustomErrorLog("Error encountered copying object with key: " + obj.Key + ". Exception message: " + awsEX.Message);
                        WriteToConsole("AmazonS3Exception: " + awsEX.Message + " | Inner Exception: " + awsEX.InnerException);
                    }
                };
            }
            catch (Exception ex)
            {
                WriteToConsole(ex.Message);
            };

            return iCopied;
        }

        /// <summary>
        /// Same copy rule as NewSchoolInfiniteCopyWithMetrics. It compares only ETag inequality,
        /// which also copies when no ETag was stored, since lastChecksum starts empty. It returns
        /// nothing.
        /// </summary>
        internal static void NewSchoolInfiniteCopy(string sourceBucket, S3Object obj)
        {
            string responseBody = String.Empty;

            string lastChecksum = String.Empty;

            GetObjectMetadataRequest getObjectMetaDataRequest;

            try
            {
                lastChecksum = String.Empty;

                getObjectMetaDataRequest = new GetObjectMetadataRequest();

                if (obj == null)
                { return; }

                if (obj.Key == null)
                { return; }

                if (obj.Key.Length < 1)
                { return; }

                String destinationKey = String.Empty;

                try
                {
                    destinationKey = massageKey(obj.Key);
                }
                catch (Exception ex)
                {
                    WriteToConsole(ex.Message);
                }

                getObjectMetaDataRequest.BucketName = globalBucket;
                getObjectMetaDataRequest.Key = destinationKey;

                bool bWeHaveChecksum = false;

                try
                {
                    GetObjectMetadataResponse response = _weldatoS3Client.GetObjectMetadata(getObjectMetaDataRequest);

                    foreach (String key in response.Metadata.Keys)
                    {
                        if (key.Equals("x-amz-meta-dalvaza-etag"))
                        {
                            bWeHaveChecksum = true;
                            lastChecksum = response.Metadata[key].ToString();
                            Console.Out.WriteLine("ETag to compare: " + response.Metadata[key].ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    string errorX = e.Message;
                    bWeHaveChecksum = false;
                    WriteToConsole(destinationKey + " " + errorX);
                }

                if (bWeHaveChecksum)
                {
                    WriteToConsole(obj.Key + " exists in target bucket. Checksum mode engaged...");
                }
                else
                {
                    WriteToConsole(obj.Key + " does not exist in target bucket. Checksum test skipped...");
                }

                DateTime doPietest = Convert.ToDateTime(obj.LastModified);

                try
                {
                    if (obj.ETag != lastChecksum)
                    {
                        CopyObjectRequest copyObjectRequest = new CopyObjectRequest();

                        copyObjectRequest.DestinationBucket = globalBucket;
                        copyObjectRequest.DestinationKey = massageKey(obj.Key);
                        copyObjectRequest.MetadataDirective = S3MetadataDirective.REPLACE;

                        copyObjectRequest.Metadata.Add("x-amz-meta-DalvaZa-ETag", obj.ETag);

                        copyObjectRequest.SourceBucket = sourceBucket;
                        copyObjectRequest.StorageClass = getRRS();
                        
                        copyObjectRequest.CannedACL = S3CannedACL.BucketOwnerFullControl;
                        
                        copyObjectRequest.SourceKey = obj.Key;

                        _weldatoS3Client.CopyObject(copyObjectRequest);

                        WriteToConsole("Copied: " + obj.Key);
                    }
                    else
                    {
                        WriteToConsole("Identical checksum, no need to copy: " + obj.Key);
                    }
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    WriteToErrorLog(amazonS3Exception);
                    WriteToConsole("AmazonS3Exception: " + amazonS3Exception.Message + " | Inner Exception: " + amazonS3Exception.InnerException);
                };
            }
            catch (Exception ex)
            {
                WriteToConsole(ex.Message);
            };
        }

        /// <summary>
        /// Has an empty body and does nothing when called.
        /// </summary>
        protected void BucketBabyMaybe(string bucketName)
        {
        }
    }
}
