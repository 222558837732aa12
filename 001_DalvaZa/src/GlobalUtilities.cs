/*
 * Keeps the application's on-disk state under a hidden DalvaZa folder in the roaming application
 * data directory. The state is folder paths, a keys file, an aliases file, per-alias job XML
 * files, per-job batch files and a regions list. CreateAppData must run first: it fills the path
 * fields, creates the folders, makes sure the regions and keys files exist, and loads the key
 * strings into static fields that Encrypt, Decrypt and ComputeHash all read. Alias records keep
 * the password as a salted SHA-512 hash passed through Encrypt, and keep the access and secret
 * keys encrypted. Job files hold one bucket element per line item and are found through
 * MainWindow's active alias and job. Most methods swallow exceptions and return an empty or
 * default value instead of reporting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace DalvaZa
{
    /// <summary>
    /// Mixes static and instance members, but the instance methods read the same static paths and
    /// keys, so every instance shares one state and creating several changes nothing.
    /// </summary>
    class GlobalUtilities
    {
        /// <summary>
        /// Set by CreateAppData to the ApplicationData folder plus "\\DalvaZa". Until then it is
        /// empty, so every path built from it would be relative to the working directory.
        /// </summary>
        internal static string appDataFolderRoot = string.Empty;
        /// <summary>
        /// Full path of aliases.xml, holding one user element per alias. It is empty until
        /// CreateAppData has run.
        /// </summary>
        internal static string aliasPath = string.Empty;
        /// <summary>
        /// Full path of approvedemails.xml. The emails in it are stored in encrypted form.
        /// </summary>
        internal static string approvedEmailPath = string.Empty;
        /// <summary>
        /// Ends in a backslash, so callers append alias + "\\" + job name + ".xml" directly, e.g.
        /// ...\\jobs\\home\\nightly.xml.
        /// </summary>
        internal static string jobsPath = string.Empty;
        /// <summary>
        /// Ends in a backslash. Batch files live at batchPath + alias + "\\" + job + ".bat".
        /// </summary>
        internal static string batchPath = string.Empty;
        private static string logsPath = string.Empty;
        private static string regionsPath = string.Empty;
        /// <summary>
        /// Unlike jobsPath and batchPath, this path and logsPathCompletedJobs have no trailing
        /// backslash, so callers must add one before a file name.
        /// </summary>
        internal static string logsPathErrors = string.Empty;
        internal static string logsPathCompletedJobs = string.Empty;
        /// <summary>
        /// Subfolder of the errors folder. EnsureENSFoldersExist creates it and the completed-jobs
        /// counterpart.
        /// </summary>
        internal static string logsPathErrorsENSProcessed = string.Empty;
        internal static string logsPathCompletedJobsENSProcessed = string.Empty;
        /// <summary>
        /// Full path of alluniquekeys.xml. Its root holds one keys element, and the attributes of
        /// that element carry the key strings, MGKey and the two user settings.
        /// </summary>
        internal static string encryptionKeyPath = string.Empty;
        /// <summary>
        /// PopulateRegionsList and CreateRegionsXML replace this list rather than clearing it, so a
        /// list handed out earlier keeps its old contents.
        /// </summary>
        internal static List<DalvaZa.APP_CODE.AWSRegion> theRegions = new List<APP_CODE.AWSRegion>();

        #region Declarations

        static String accesskey = string.Empty;
        static String secretkey = string.Empty;

        /// <summary>
        /// This counts characters, not bytes: getSalt and getSaltForHash each pick 16 characters.
        /// Every allowed character is ASCII, so getSaltForHash also yields 16 raw salt bytes.
        /// </summary>
        public const int SALT_BYTES = 16;

        /// <summary>
        /// Base64 text that ComputeHash decodes and appends both to the input and to the finished
        /// hash. Changing it makes every stored password hash stop verifying.
        /// </summary>
        internal static string HashSalt;
        /// <summary>
        /// Used as the password for the Rfc2898DeriveBytes key derivation in Encrypt and Decrypt.
        /// Replacing it leaves every value encrypted before unreadable.
        /// </summary>
        internal static string PasswordHash;
        /// <summary>
        /// ASCII bytes of this string are the derivation salt. At 16 characters it meets the 8-byte
        /// minimum that Rfc2898DeriveBytes enforces.
        /// </summary>
        internal static string SaltKey;
        /// <summary>
        /// ASCII bytes of this string are the cipher IV. Sixteen characters give 16 bytes, which
        /// matches the 128-bit block size of RijndaelManaged's default.
        /// </summary>
        internal static string VIKey;
        /// <summary>
        /// Held in plain form in memory. The Update methods pass it through Encrypt when writing,
        /// and GetNotificationEmailSetting decrypts it when reading.
        /// </summary>
        internal static string NotificationEmail;
        /// <summary>
        /// Written to the keys file as the literal text "true" or "false".
        /// </summary>
        internal static bool IsBalloonToggleChecked;
        /// <summary>
        /// Held decrypted in memory. CreateAppData decrypts it on load, and the Update methods
        /// encrypt it again on every rewrite.
        /// </summary>
        internal static string MGKey;

        /// <summary>
        /// One cryptographic generator shared by getSalt and getSaltForHash.
        /// </summary>
        private static RandomNumberGenerator random = RandomNumberGenerator.Create();
        #endregion

        /// <summary>
        /// Reads the active job's batch file and returns true only when the last word in it is
        /// "true".
        /// </summary>
        internal static bool IsStorageTypeRRS()
        {
            bool retVal = false;

            string jobName = MainWindow.ActiveBackupJob;
            // Same layout CreateJobBatchFile uses, so this reads the batch file that method wrote
            // for the active alias and job.
            string filePath = batchPath + MainWindow.ActiveBackupJobAlias + "\\" + MainWindow.ActiveBackupJob + ".bat";

            string alias = MainWindow.ActiveBackupJobAlias;
            string appdataLocation = appDataFolderRoot;

            try
            {

                string pathCheck = string.Empty;
                pathCheck = filePath;

                if (File.Exists(pathCheck))
                {
                    string filetext = File.ReadAllText(pathCheck);

                    // Splits on spaces, commas, dots, tabs and quotes, so the quoted arguments of
                    // the dalvaza line become separate words.
                    List<string> temp_list = new List<string>(filetext.Split(' ', ',', '.', '\t','"'));
                    // Consecutive separators, such as a closing quote followed by a space, produce
                    // empty strings, and this filter drops them. A dotted value such as "a.b"
                    // still becomes two words.
                    var cleanList = temp_list.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

                    // The final entry comes from the last quoted argument on the command line. An
                    // empty or whitespace-only file leaves count at 0, and indexing at -1 throws;
                    // the catch below turns that into false.
                    var count = cleanList.Count;

                    //new list might or might not contain 10 items...
                    if (cleanList[count - 1] == "true")
                        return true;
                    else 
                        return false;
                }
                else
                    return false;
            }
            catch (Exception)
            {
            }

            // Reached only when reading or splitting threw. The result is then false.
            return retVal;
        }

        /// <summary>
        /// Writes batchPath\\alias\\job.bat with three lines: a change to the drive root, a change
        /// into the executable's folder, and one command passing ten quoted arguments. It returns
        /// that path. The path is set before the file is written, so it is returned even when
        /// writing fails, but it stays empty if creating the folder fails.
        /// </summary>
        internal static string CreateJobBatchFile(string alias, string theJobName, string[] args)
        {
            string pathToBatchFile = string.Empty;
            //args[0]
            string accesskey = string.Empty, 
                //args[1]
                secretkey = string.Empty,
                   //args[2]
                   backupJobName = string.Empty, 
                //args[3]
                extraParam = string.Empty,
                //args[4]
                runAt = string.Empty, //bat file either start or completed time...
                //args[5]
                executableLocation = string.Empty,
                //args[6]...
                filePath = string.Empty,
                //args[7]
                desiredStorageClass = string.Empty,
                //args[8]
                secretKey = string.Empty,
                //args[9]
                password = string.Empty;

            // Slots are read by position. An array shorter than ten throws at the first missing
            // index, and the inner catch keeps the slots already read. For example, a 7-element
            // array fills slots 0 to 6 and leaves storage class, key and password empty.
            if (args != null && args.Length > 0)
            {
                try
                {
                    if (args[0] != null)//masteraccesskey
                        accesskey = args[0];

                    if (args[1] != null)//mastersecretkey
                        secretkey = args[1];

                    if (args[2] != null)//theBackupJobName
                        backupJobName = args[2];

                    if (args[3] != null)//extraParam
                        extraParam = args[3];

                    if (args[4] != null)//runAt - meaning either job start or complete
                        runAt = args[4];

                    if (args[5] != null)//executableLocation)
                    {
                        executableLocation = args[5];
                        // Drops the last character, e.g. "C:\\App\\" becomes "C:\\App". An empty
                        // string throws here, so every later slot stays empty.
                        executableLocation = executableLocation.Substring(0, executableLocation.Length - 1);
                    }

                    if (args[6] != null)//filePath
                        filePath = args[6];

                    if (args[7] != null)//desiredStorageClass)
                        desiredStorageClass = args[7];

                    // Passes the value through Encrypt using the static keys, so CreateAppData
                    // must already have loaded PasswordHash, SaltKey and VIKey.
                    if (args[8] != null)//secretKey)
                        secretKey = Encrypt(args[8]);

                    if (args[9] != null)//password
                        password = args[9];
                }
                catch (Exception) { }
            }

            try
            {
                string newPath = string.Empty;
                newPath = batchPath + alias;

                // Each alias gets its own hidden subfolder of the batch folder. The folder is
                // created on first use.
                if (!Directory.Exists(newPath))
                {
                    // try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(newPath);
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                string pathtoCmdFile = string.Empty;
                pathtoCmdFile = batchPath + alias + "\\" + theJobName + ".bat";

                pathToBatchFile = pathtoCmdFile;//this is the path we'll return

                // Creating and then closing the file makes it exist, or empties it, before the
                // writer opens it. The StreamWriter that follows overwrites it in either case.
                FileInfo fi = new FileInfo(pathtoCmdFile);
                FileStream fs = fi.Create();

                fs.Close();

                TextWriter tw = new StreamWriter(pathtoCmdFile);

                try
                {
                    // In C# "cd\\" is the text cd\, which moves to the root of the current drive
                    // before the next line changes into the executable's folder.
                    tw.WriteLine("cd\\");
                    tw.WriteLine("cd " + executableLocation.ToString());

                    // Every value is wrapped in double quotes so paths with spaces stay one
                    // argument. The positions must match what weldato.exe reads.
                    tw.WriteLine(string.Format("weldato.exe \"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\" \"{6}\" \"{7}\" \"{8}\" \"{9}\"",
                                 accesskey, secretkey, backupJobName, extraParam, runAt,
                                 executableLocation, filePath, desiredStorageClass, secretKey, password));//end of batchfile...
                }
                finally
                {
                    // Disposing flushes the three lines to disk. Without it the file could stay
                    // empty.
                    tw.Dispose();
                }

            }
            catch (Exception ex)
            {
                string message = ex.Message;

                // Shown in a message box only. The caller still gets pathToBatchFile, which may
                // name a file that is missing or partly written.
                var result = MessageBox.Show("Unexpected error encountered.\n\nError message: " + message);
            }

            return pathToBatchFile;
        }

        /// <summary>
        /// Steps run in order: build the paths, create the folders, refresh the regions file,
        /// create the keys file if it is missing, load the keys, and then read the two settings.
        /// Encrypt, Decrypt and ComputeHash only work after the key loading step.
        /// </summary>
        internal static void CreateAppData()
        {
            #region create root directories... for file structure...
            // One catch covers all folder creation. If any step throws, every path field assigned
            // after that point stays empty, and later file calls use relative names.
            try
            {
                #region roots... note appData contains other directories...
                // The app root is a DalvaZa folder under the roaming ApplicationData folder.
                appDataFolderRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // For a typical user this gives ...\\AppData\\Roaming\\DalvaZa.
                appDataFolderRoot += "\\DalvaZa";

                //Our root appDataFolderRoot folder...
                if (!Directory.Exists(appDataFolderRoot))
                {
                    // try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(appDataFolderRoot);
                    // Setting Attributes replaces the whole set, leaving only Directory and
                    // Hidden.
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                //Our regions folder...
                string newPath = appDataFolderRoot + "\\regions";

                if (!Directory.Exists(newPath))
                {
                    // try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(newPath);
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                //Our secure folder...
                string thesecurePath = appDataFolderRoot + "\\secure";

                // Unlike most other folders, the secure and aliasing folders are re-hidden on
                // every start even when they already exist. Any other attribute on them is
                // dropped.
                if (!Directory.Exists(thesecurePath))
                {
                    // try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(thesecurePath);
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }
                else
                {
                    try
                    {
                        string cur_directory = Path.GetDirectoryName(thesecurePath);

                        if (Directory.Exists(thesecurePath))
                        {
                            DirectoryInfo di = new DirectoryInfo(thesecurePath);
                            di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                        }
                    }
                    catch (Exception)
                    {
                        //we must simply exist with an access denied or illegal parameter marker...
                    }
                }

                //Aliases folder
                string thealiasPath = appDataFolderRoot + "\\aliasing";

                // Same handling as the secure folder: the folder is created hidden, or the hidden
                // attribute is re-applied if it already exists.
                if (!Directory.Exists(thealiasPath))
                {
                    // try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(thealiasPath);
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }
                else
                {
                    try
                    {
                        string cur_directory = Path.GetDirectoryName(thesecurePath);

                        if (Directory.Exists(thealiasPath))
                        {
                            DirectoryInfo di = new DirectoryInfo(thealiasPath);
                            di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                        }
                    }
                    catch (Exception)
                    {
                        //we must simply exist with an access denied or illegal parameter marker...
                    }
                }

                //ApprovedEmails folder
                string theapprovedemailsPath = appDataFolderRoot + "\\approvedemails";

                if (!Directory.Exists(theapprovedemailsPath))
                {
                    // try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(theapprovedemailsPath);
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                //Jobs folder...
                string thejobsPath = appDataFolderRoot + "\\jobs";

                if (!Directory.Exists(thejobsPath))
                {
                    // try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(thejobsPath);
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                //Batch folder
                string thebatchPath = appDataFolderRoot + "\\batch";

                if (!Directory.Exists(thebatchPath))
                {
                    // try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(thebatchPath);
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                //Logs folder & subfolders
                string thelogsPath = appDataFolderRoot + "\\logs";

                // The logs folders are the only ones created without the Hidden attribute.
                if (!Directory.Exists(thelogsPath))
                {
                    // try to create the directory.
                    Directory.CreateDirectory(thelogsPath);
                }

                //Logs errors subfolder
                string theerrorsPath = appDataFolderRoot + "\\logs\\errors";

                if (!Directory.Exists(theerrorsPath))
                {
                    // try to create the directory.
                    Directory.CreateDirectory(theerrorsPath);
                }

                //Logs completedjobs subfolder
                string thecompletedjobsPath = appDataFolderRoot + "\\logs\\completed";

                if (!Directory.Exists(thecompletedjobsPath))
                {
                    // try to create the directory.
                    Directory.CreateDirectory(thecompletedjobsPath);
                }
                #endregion

                // Assigned only after every folder exists. The fields that EnsureENSFoldersExist
                // and the batch and job methods depend on are all set here.
                logsPath = appDataFolderRoot + "\\logs\\";
                logsPathCompletedJobs = appDataFolderRoot + "\\logs\\completed";
                logsPathErrors = appDataFolderRoot + "\\logs\\errors";
                // Posted reports are filed one level below the scanned folders, which
                // Directory.GetFiles does not list.
                logsPathErrorsENSProcessed = logsPathErrors + "\\ensprocessed";
                logsPathCompletedJobsENSProcessed = logsPathCompletedJobs + "\\ensprocessed";

                // jobsPath and batchPath keep a trailing backslash, while the logs error and
                // completed paths do not.
                jobsPath = appDataFolderRoot + "\\jobs\\";
                batchPath = appDataFolderRoot + "\\batch\\";

                approvedEmailPath = appDataFolderRoot + "\\approvedemails\\approvedemails.xml";
                aliasPath = appDataFolderRoot + "\\aliasing\\aliases.xml";
                // The keys file lives in the secure folder. MakeFileHidden hides that folder again
                // whenever the file is rewritten.
                encryptionKeyPath = appDataFolderRoot + "\\secure\\alluniquekeys.xml";
                regionsPath = appDataFolderRoot + "\\regions\\regions.xml";

            }
            catch (Exception)
            {
            }
            #endregion

            // Runs on every start. It tries the remote list first and only writes the built-in
            // list when no regions file exists.
            CreateRegionsXML();

            //create Encryption keys here, store it in global space and use this always...
            bool isKeyPath = File.Exists(encryptionKeyPath);

            // Keys are generated only when the file is missing. An existing file is kept, so
            // values encrypted earlier stay readable.
            if (!isKeyPath)
            {
                CreateEncryptionKeys();
            }

            // Each call reloads the file and reads one attribute. A missing file gives null, and a
            // missing attribute gives an empty string.
            HashSalt = GetEncryptionKey("HashSalt");
            PasswordHash = GetEncryptionKey("PasswordHash");
            SaltKey = GetEncryptionKey("SaltKey");
            VIKey = GetEncryptionKey("VIKey");
            // MGKey is stored encrypted. Decrypt hands back its input unchanged if decryption
            // fails, so an unreadable value reaches the field as stored.
            MGKey = Decrypt(GetEncryptionKey("MGKey"));

            //Get balloon on/off setting
            try
            {
                String balloonToggleSetting = GetBalloonToggleSetting("BalloonTipsOn");

                // The comparison ignores case, so "True" and "TRUE" also switch balloon tips on.
                // Any other value leaves the field as it was.
                if (balloonToggleSetting != null && balloonToggleSetting.Length > 0 && balloonToggleSetting.ToString().ToLower().Equals("true"))
                {
                    IsBalloonToggleChecked = true;
                }
            }
            catch (Exception)
            {
            }

            //Get email notification setting
            try
            {
                var NotificationEmailSetting = GetNotificationEmailSetting("NotificationEmail");

                // A missing or empty setting leaves NotificationEmail as it was. The getter has
                // already decrypted a stored value.
                if (NotificationEmailSetting != null && NotificationEmailSetting.Length > 0)
                {
                    NotificationEmail = NotificationEmailSetting;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rewrites the keys file from the static fields. If the file is missing,
        /// CreateEncryptionKeys generates fresh keys instead, and those new keys are written to
        /// disk while the static fields keep their old values.
        /// </summary>
        internal static void UpdateAllUniqueKeysWithBalloonToggle()
        {
            try
            {
                //create Encryption keys here, store it in global space and use this always...
                bool isKeyPath = File.Exists(encryptionKeyPath);

                if (!isKeyPath)
                {
                    CreateEncryptionKeys();
                }
                else
                {
                    try
                    {
                        // The old file is deleted so XmlWriter starts a new one. If the delete
                        // fails, XmlWriter.Create still overwrites the existing file.
                        File.Delete(encryptionKeyPath);
                    }
                    catch (Exception) { }

                    XmlWriter writer = XmlWriter.Create(encryptionKeyPath);

                    MakeFileNotHidden(encryptionKeyPath);

                    writer.WriteStartDocument();
                    writer.WriteStartElement("dynamic");
                    writer.WriteStartElement("keys");

                    // The four key strings are written back unchanged. Only MGKey and
                    // NotificationEmail pass through Encrypt.
                    writer.WriteAttributeString("HashSalt", HashSalt);

                    writer.WriteAttributeString("PasswordHash", PasswordHash);

                    writer.WriteAttributeString("SaltKey", SaltKey);

                    writer.WriteAttributeString("VIKey", VIKey);

                    // MGKey is plain in memory, so it is encrypted again here. This matches the
                    // Decrypt that CreateAppData applies on load.
                    writer.WriteAttributeString("MGKey", Encrypt(MGKey));

                    if (IsBalloonToggleChecked)
                    {
                        writer.WriteAttributeString("BalloonTipsOn", "true");
                    }
                    else
                    {
                        writer.WriteAttributeString("BalloonTipsOn", "false");
                    }

                    // Encrypt turns a null email into an empty string, so the attribute is always
                    // present.
                    writer.WriteAttributeString("NotificationEmail", Encrypt(NotificationEmail));

                    // Only the keys element is closed explicitly. WriteEndDocument then closes the
                    // still-open dynamic root.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();

                    // Hides the file and replaces the attributes of the secure folder with
                    // Directory and Hidden.
                    MakeFileHidden(encryptionKeyPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rewrites the keys file with the four keys, MGKey, and the BalloonTipsOn and
        /// NotificationEmail settings as the static fields hold them.
        /// </summary>
        internal static void UpdateAllUniqueKeysWithMGKey(String MGKey)
        {
            try
            {
                //create Encryption keys here, store it in global space and use this always...
                bool isKeyPath = File.Exists(encryptionKeyPath);

                if (!isKeyPath)
                {
                    CreateEncryptionKeys();
                }
                else
                {
                    try
                    {
                        File.Delete(encryptionKeyPath);
                    }
                    catch (Exception) { }

                    XmlWriter writer = XmlWriter.Create(encryptionKeyPath);

                    MakeFileNotHidden(encryptionKeyPath);

                    writer.WriteStartDocument();
                    writer.WriteStartElement("dynamic");
                    writer.WriteStartElement("keys");

                    writer.WriteAttributeString("HashSalt", HashSalt);

                    writer.WriteAttributeString("PasswordHash", PasswordHash);

                    writer.WriteAttributeString("SaltKey", SaltKey);

                    writer.WriteAttributeString("VIKey", VIKey);

                    // Writes the parameter, which hides the static MGKey field of the same name.
                    // The static field itself is not changed by this call.
                    writer.WriteAttributeString("MGKey", Encrypt(MGKey));

                    if (IsBalloonToggleChecked)
                    {
                        writer.WriteAttributeString("BalloonTipsOn", "true");
                    }
                    else
                    {
                        writer.WriteAttributeString("BalloonTipsOn", "false");
                    }

                    writer.WriteAttributeString("NotificationEmail", Encrypt(NotificationEmail));

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();

                    MakeFileHidden(encryptionKeyPath);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Creates the folders that the notifiers file their posted reports into.
        /// </summary>
        internal static void EnsureENSFoldersExist()
        {
            // CreateDirectory does nothing when the folder already exists and creates any missing
            // parent folders. Both paths stay empty until CreateAppData has run.
            Directory.CreateDirectory(logsPathErrorsENSProcessed);
            Directory.CreateDirectory(logsPathCompletedJobsENSProcessed);
        }

        /// <summary>
        /// Unlike CreateAppData, this calls CreateRegionsXML only when regions.xml is missing, so
        /// an existing file is not refreshed from the remote list.
        /// </summary>
        internal static void CheckForRegionsFile()
        {
            bool isKeyPath = File.Exists(regionsPath);

            if (!isKeyPath)
            {
                CreateRegionsXML();
            }
        }

        /// <summary>
        /// Reads one attribute from the first child element of the keys file and decrypts it. It
        /// returns null when the file is missing and an empty string when the attribute is missing.
        /// </summary>
        internal static String GetNotificationEmailSetting(string sKeyToFind)
        {
            bool isKeyPath = File.Exists(encryptionKeyPath);

            if (!isKeyPath)
            {
                return null;
            }

            String theEmailAddress = String.Empty;

            try
            {
                XDocument xDocument = XDocument.Load(encryptionKeyPath);

                // Only the first child is read. A missing attribute throws a
                // NullReferenceException on .Value, and the catch leaves theEmailAddress empty.
                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    theEmailAddress = xElement.Attribute(sKeyToFind).Value;

                    break;
                }
            }
            catch (Exception)
            {
            }

            // Empty values skip Decrypt, so an empty setting comes back as an empty string rather
            // than going through Decrypt.
            if (theEmailAddress != null && theEmailAddress.Length > 0)
                theEmailAddress = Decrypt(theEmailAddress);

            return theEmailAddress;
        }

        /// <summary>
        /// Same lookup as GetNotificationEmailSetting but without decryption, because BalloonTipsOn
        /// is stored as plain "true" or "false".
        /// </summary>
        internal static String GetBalloonToggleSetting(string sKeyToFind)
        {
            bool isKeyPath = File.Exists(encryptionKeyPath);

            if (!isKeyPath)
            {
                return null;
            }

            String balloontoggle = String.Empty;

            try
            {
                XDocument xDocument = XDocument.Load(encryptionKeyPath);

                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    balloontoggle = xElement.Attribute(sKeyToFind).Value;

                    break;
                }
            }
            catch (Exception)
            {
            }

            return balloontoggle;
        }

        /// <summary>
        /// Reads one attribute from the first child of the keys file. It returns null when the file
        /// is missing and an empty string when the attribute or the XML cannot be read.
        /// </summary>
        internal static String GetEncryptionKey(string sKeyToFind)
        {
            bool isKeyPath = File.Exists(encryptionKeyPath);

            if (!isKeyPath)
            {
                return null;
            }

            String theKeyX = String.Empty;

            try
            {
                // The file is opened read-only with FileShare.Read, so other readers can open it
                // at the same time while this one is loading it.
                using (FileStream fileStream = File.Open(encryptionKeyPath, FileMode.Open,
                                                  FileAccess.Read, FileShare.Read))
                {
                    XDocument xDocument = XDocument.Load(fileStream);

                    foreach (XElement xElement in xDocument.Root.Nodes())
                    {
                        theKeyX = xElement.Attribute(sKeyToFind).Value;

                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return theKeyX;
        }

        /// <summary>
        /// First downloads a remote XML file and, if it parses, saves it over regionsPath. If the
        /// download or the parse fails, an existing regions file is kept; only when no file exists
        /// is a built-in list of nine regions written.
        /// </summary>
        internal static void CreateRegionsXML()
        {
            //Check for an updated Regions XML file online
            try
            {
                using (WebClient client = new WebClient())
                {
                    string theURI = "https://www.regions-update.example/regions/regionsupdate.xml";

                    Uri uri = new Uri(theURI);

                    Stream stream;
                    StreamReader reader;
                    string theContent = string.Empty;

                    stream = client.OpenRead(uri);
                    reader = new StreamReader(stream);
                    theContent = reader.ReadToEnd();
                    stream.Close();
                    reader.Close();

                    // The cached list is emptied before the parse and stays empty until
                    // PopulateRegionsList is called.
                    GlobalUtilities.theRegions = new List<APP_CODE.AWSRegion>();

                    try
                    {
                        // XDocument.Parse accepts any well-formed XML. PopulateRegionsList later
                        // expects each child of the root to carry regionname, region and
                        // locationconstraint.
                        var xmlUpdated = XDocument.Parse(theContent);
                        xmlUpdated.Save(regionsPath);
                        // A successful save skips the built-in list entirely.
                        return;
                    }
                    catch (Exception xErr)
                    {
                        Console.WriteLine(xErr.Message);
                    }

                    // Reached only when the downloaded text failed to parse. Control then falls
                    // through to the file check below.
                    Console.WriteLine("Test");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            try
            {
                // An existing file, whatever its content, is kept as the fallback.
                if (File.Exists(regionsPath))
                {
                    return;
                }
                else
                {
                    try
                    {
                        // An empty regionsPath, left that way when CreateAppData failed, makes
                        // Create throw. The catch then leaves no regions file.
                        XmlWriter writer = XmlWriter.Create(regionsPath);
                        //Make the regions file visible...(not hidden)
                        MakeFileNotHidden(regionsPath);

                        writer.WriteStartDocument();
                        writer.WriteStartElement("regions");

                        // The first entry is given an empty location constraint. Every other entry
                        // repeats its region code as the constraint.
                        WriteRegionElement(writer, "US Standard", "us-east-1", "");

                        WriteRegionElement(writer, "US West (Oregon)", "us-west-2", "us-west-2");

                        WriteRegionElement(writer, "US West (N. California)", "us-west-1", "us-west-1");

                        WriteRegionElement(writer, "EU (Ireland)", "eu-west-1", "eu-west-1");

                        WriteRegionElement(writer, "EU (Frankfurt)", "eu-central-1", "eu-central-1");

                        WriteRegionElement(writer, "Asia Pacific (Singapore)", "ap-southeast-1", "ap-southeast-1");

                        WriteRegionElement(writer, "Asia Pacific (Sydney)", "ap-southeast-2", "ap-southeast-2");

                        WriteRegionElement(writer, "Asia Pacific (Tokyo)", "ap-northeast-1", "ap-northeast-1");

                        WriteRegionElement(writer, "South America (Sao Paulo)", "sa-east-1", "sa-east-1");

                        // WriteEndDocument closes the still-open regions root.
                        writer.WriteEndDocument();
                        writer.Close();

                        MakeFileHidden(regionsPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes sure regions.xml exists, then rebuilds theRegions from it in file order and
        /// returns the same list object that the field now holds.
        /// </summary>
        internal static List<DalvaZa.APP_CODE.AWSRegion> PopulateRegionsList()
        {
            CheckForRegionsFile();

            theRegions = new List<APP_CODE.AWSRegion>();

            try
            {
                XDocument xDocument = XDocument.Load(regionsPath);

                DalvaZa.APP_CODE.AWSRegion temp;

                // Every child must be an element with all three attributes. The first one that is
                // not throws, and the catch returns the regions read so far; for example, a bad
                // third entry gives a two-item list.
                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    temp = new DalvaZa.APP_CODE.AWSRegion();

                    temp.RegionName = xElement.Attribute("regionname").Value;
                    temp.Region = xElement.Attribute("region").Value;
                    temp.LocationConstraint = xElement.Attribute("locationconstraint").Value;

                    theRegions.Add(temp);
                    temp = null;
                }
            }
            catch (Exception)//region doesn't exist...
            {
            }
            return theRegions;
        }

        /// <summary>
        /// Writes one region element with three attributes. The caller must have an open parent
        /// element, regions in CreateRegionsXML, for the output to be well-formed.
        /// </summary>
        internal static void WriteRegionElement(XmlWriter xmlWriterX, String regionname, String region, String locationconstraint)
        {
            xmlWriterX.WriteStartElement("region");

            xmlWriterX.WriteAttributeString("regionname", regionname);
            xmlWriterX.WriteAttributeString("region", region);
            xmlWriterX.WriteAttributeString("locationconstraint", locationconstraint);

            xmlWriterX.WriteEndElement();
        }

        /// <summary>
        /// this writes into the alluniquekeys.xml which we'll set in a global string somewhere...
        /// </summary>
        internal static void CreateEncryptionKeys()
        {
            // Does nothing when the keys file already exists, so keys are never replaced by this
            // method.
            try
            {
                if (File.Exists(encryptionKeyPath))
                {
                    return;
                }
                else
                {
                    try
                    {
                        // PasswordHash, SaltKey and the VIKey value are three independent
                        // 16-character picks from getSalt.
                        string passwordHash = getSalt();

                        string saltKey = getSalt();

                        //This is our VIKey...
                        string viKey = getSalt();

                        // If the two values are equal, the throw is caught below, no keys file is
                        // written, and the key fields later load as null.
                        if (passwordHash == saltKey)
                        {
                            throw new Exception("WTF!!");
                        }

                        XmlWriter writer = XmlWriter.Create(encryptionKeyPath);
                        //Make the encryption file visible...(not hidden)
                        MakeFileNotHidden(encryptionKeyPath);

                        writer.WriteStartDocument();
                        writer.WriteStartElement("dynamic");
                        writer.WriteStartElement("keys");

                        // HashSalt comes from getSaltForHash, so it is base64 text, which
                        // ComputeHash needs for Convert.FromBase64String.
                        writer.WriteAttributeString("HashSalt", getSaltForHash());

                        writer.WriteAttributeString("PasswordHash", passwordHash);

                        writer.WriteAttributeString("SaltKey", saltKey);
                        writer.WriteAttributeString("VIKey", viKey);

                        // MGKey is written here as the field holds it, without Encrypt. The Update
                        // methods, by contrast, write it encrypted.
                        if (MGKey != null && MGKey.Length > 0)
                            writer.WriteAttributeString("MGKey", MGKey);

                        if (IsBalloonToggleChecked)
                        {
                            writer.WriteAttributeString("BalloonTipsOn", "true");
                        }
                        else
                        {
                            writer.WriteAttributeString("BalloonTipsOn", "false");
                        }

                        // NotificationEmail is written as the field holds it, while the Update
                        // methods encrypt it.
                        writer.WriteAttributeString("NotificationEmail", NotificationEmail);

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();

                        // Hides the new file and its secure folder.
                        MakeFileHidden(encryptionKeyPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clears only the Hidden flag and keeps the other attributes. Errors, including a missing
        /// file, are swallowed.
        /// </summary>
        static private void MakeFileNotHidden(String path)
        {
            try
            {
                FileInfo file = new FileInfo(path);
                // Remove the hidden flag
                file.Attributes &= ~FileAttributes.Hidden;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds Hidden to the file, then replaces the attributes of its containing folder with
        /// Directory and Hidden. Writing a job file therefore also hides that alias's jobs folder.
        /// </summary>
        static private void MakeFileHidden(String path)
        {
            try
            {
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);

                try
                {
                    string directoryPath = Path.GetDirectoryName(path);
                    if (Directory.Exists(directoryPath))
                    {
                        DirectoryInfo di = new DirectoryInfo(directoryPath);
                        di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }

        internal static void EmptyTheBucketsOnNewAlias()
        {
            try
            {
                List<Bucket> theBuckets = new List<Bucket>();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Loads jobsPath\\alias\\job.xml into Bucket objects. It returns null when the file is
        /// missing but an empty list when loading fails, so callers can tell a missing job from a
        /// broken one.
        /// </summary>
        internal static List<Bucket> PopulateJobBuckets(string alias, String theJobName)
        {
            List<Bucket> theBuckets = new List<Bucket>();

            try
            {
                string path = jobsPath + alias + "\\" + theJobName + ".xml";

                bool isPathExist = DoesFileExist(path);

                if (!isPathExist)
                {
                    return null;
                }

                XDocument xDocument = XDocument.Load(path);

                Bucket temp;

                // Each attribute is read in its own try block, so a missing or unparsable
                // attribute leaves that one property at its default while the rest of the element
                // still loads.
                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    temp = new Bucket();
                    try
                    {
                        temp.Saved = (string)xElement.Attribute("Saved").Value;
                    }
                    catch (Exception) { }

                    try
                    {
                        temp.Source = (string)xElement.Attribute("Source").Value;
                    }
                    catch (Exception) { }

                    try
                    {
                        temp.Destination = (string)xElement.Attribute("Destination").Value;
                    }
                    catch (Exception) { }

                    try
                    {
                        // Convert.ToBoolean accepts "true" and "True" in any case.
                        // UpdateJobsWithLineItem writes a bool attribute as "true" or "false", so
                        // saved values round-trip.
                        temp.Sync = Convert.ToBoolean(xElement.Attribute("Sync").Value.ToString());
                    }
                    catch (Exception) { }

                    try
                    {
                        temp.Snapshot = Convert.ToBoolean(xElement.Attribute("Snapshot").Value.ToString());
                    }
                    catch (Exception) { }

                    try
                    {
                        temp.ExcludeFolders = xElement.Attribute("ExcludeFolders").Value;
                    }
                    catch (Exception) { }

                    try
                    {
                        temp.FolderSubset = xElement.Attribute("FolderSubset").Value;
                    }
                    catch (Exception) { }

                    try
                    {
                        // The file attribute is named FolderSubsetIncludeRootFiles, while the
                        // property is FolderSubsetPlusRootFiles. UpdateJobsWithLineItem writes the
                        // same attribute name.
                        temp.FolderSubsetPlusRootFiles = Convert.ToBoolean(xElement.Attribute("FolderSubsetIncludeRootFiles").Value.ToString());
                    }
                    catch (Exception) { }

                    theBuckets.Add(temp);
                    temp = null;
                }

                if (theBuckets != null && theBuckets.Count > 0)
                {
                    // Sorts by Saved in descending order with the default comparer for its type.
                    theBuckets = theBuckets.OrderByDescending(o => o.Saved).ToList();
                }
            }
            catch (Exception)
            {
            }

            return theBuckets;
        }

        /// <summary>
        /// Splits on commas only, keeping spaces and empty entries. For example, "a, b,," gives
        /// "a", " b", "" and "". A null argument throws to the caller.
        /// </summary>
        internal static List<String> FormatCSVList(string csvParm)
        {
            List<String> newCSVList = new List<string>();

            string[] srcArray = csvParm.Split(',');

            foreach (string t in srcArray)
            {
                newCSVList.Add(t);
            }

            return newCSVList;
        }

        /// <summary>
        /// Finds the user whose alias matches ignoring case, decrypts the stored password hash and
        /// checks it with VerifyHash. On success it copies the bucket, region name and location
        /// constraint into MainWindow's static fields. It returns true only when a password
        /// matched.
        /// </summary>
        internal bool LoginWithAlias(String alias, String password)
        {
            List<String> accounts = new List<string>();

            bool isPassword = false;

            try
            {
                XDocument xDocument = XDocument.Load(aliasPath);

                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    var aliasname = xElement.Attribute("alias").Value;

                    // The stored alias is trimmed and lower-cased, while the argument is only
                    // lower-cased, so " Home" in the argument never matches.
                    if (aliasname != null && aliasname.Length > 0
                        && aliasname.ToLower().Trim().Equals(alias.ToLower()))
                    {
                        //We only need to match it once because you can't have dupes...
                        var emailPasswordEncrypted = xElement.Attribute("password").Value;
                        String decryptedPassword = Decrypt(emailPasswordEncrypted);

                        // VerifyHash recomputes with the current HashSalt, so the login works only
                        // with the same keys file that created the alias.
                        bool test = VerifyHash(password, decryptedPassword);

                        // A wrong password does not end the loop, so a later user element with the
                        // same alias is still tried.
                        if (test)
                        {
                            //matched records and passwords...
                            isPassword = true;

                            try
                            {
                                // Aliases added through WriteAliasToXML have no regionname,
                                // locationconstraint or backupbucket attributes. In that case
                                // MainWindow's fields keep their previous values.
                                if (xElement.Attribute("regionname") != null)
                                {
                                    MainWindow.regionNameBackupBucket = xElement.Attribute("regionname").Value;
                                }
                            }
                            catch (Exception) { }

                            try
                            {
                                if (xElement.Attribute("locationconstraint") != null)
                                {
                                    MainWindow.locationConstraintBackupBucket = xElement.Attribute("locationconstraint").Value;
                                }
                            }
                            catch (Exception) { }

                            try
                            {
                                if (xElement.Attribute("backupbucket") != null)
                                {
                                    MainWindow.targetBackupBucket = xElement.Attribute("backupbucket").Value;
                                }
                                // The break sits inside the try, and the catch also breaks, so the
                                // loop stops after the first matching password whether or not the
                                // bucket lookup succeeded.
                                break;
                            }
                            catch (Exception)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return isPassword;
        }

        /// <summary>
        /// Returns the zero-based position of the first user whose alias matches ignoring case, or
        /// -1. For example, a match on the third user gives 2.
        /// </summary>
        internal int GetCurrentAliasPosition(String alias)
        {
            int aliasPos = -1;
            List<String> accounts = new List<string>();

            bool isPassword = false;

            try
            {
                XDocument xDocument = XDocument.Load(aliasPath);

                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    // The counter rises before the check, so starting at -1 makes the first
                    // element position 0.
                    aliasPos += 1;

                    var aliasname = xElement.Attribute("alias").Value;

                    if (aliasname != null && aliasname.Length > 0
                        && aliasname.ToLower().Trim().Equals(alias.ToLower()))
                    {
                        //We only need to match it once because you can't have dupes...
                        isPassword = true;

                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Covers both no match and a load or attribute error part-way through. Either way -1
            // is returned instead of the partial count.
            if (!isPassword)
            {
                aliasPos = -1;
            }

            return aliasPos;
        }

        /// <summary>
        /// Returns the stored, still-encrypted access and secret key of every matching alias as
        /// consecutive pairs, access key first. One match gives two entries; an error part-way
        /// through returns what was collected so far.
        /// </summary>
        internal List<String> ReturnAWSCredentialsByAliasEncrypted(String alias)
        {
            List<String> accounts = new List<string>();

            try
            {
                XDocument xDocument = XDocument.Load(aliasPath);

                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    var aliasname = xElement.Attribute("alias").Value;

                    if (aliasname != null && aliasname.Length > 0
                        && aliasname.ToLower().Trim().Equals(alias.ToLower()))
                    {
                        var accessKeyEncrypted = xElement.Attribute("accesskey").Value;
                        var secretKeyEncrypted = xElement.Attribute("secretkey").Value;

                        accounts.Add(accessKeyEncrypted);
                        accounts.Add(secretKeyEncrypted);
                    }
                }
            }
            catch (Exception) { }

            return accounts;
        }

        /// <summary>
        /// Same lookup as ReturnAWSCredentialsByAliasEncrypted but returns decrypted values. If
        /// decryption fails, Decrypt returns the stored text unchanged.
        /// </summary>
        internal List<String> ReturnAWSCredentialsByAlias(String alias)
        {
            List<String> accounts = new List<string>();

            try
            {
                XDocument xDocument = XDocument.Load(aliasPath);

                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    var aliasname = xElement.Attribute("alias").Value;

                    if (aliasname != null && aliasname.Length > 0
                        && aliasname.ToLower().Trim().Equals(alias.ToLower()))
                    {
                        var accesskey = xElement.Attribute("accesskey").Value;
                        var secretkey = xElement.Attribute("secretkey").Value;

                        accesskey = Decrypt(accesskey);
                        secretkey = Decrypt(secretkey);

                        accounts.Add(accesskey);
                        accounts.Add(secretkey);

                    }
                }
            }
            catch (Exception) { }

            return accounts;
        }

        /// <summary>
        /// Lists every non-empty alias in file order. A missing aliases file gives an empty list
        /// rather than an exception.
        /// </summary>
        internal static List<String> TestForDefaultAlias()
        {
            List<String> allAliases = new List<string>();

            try
            {
                XDocument xDocument = XDocument.Load(aliasPath);

                foreach (XElement xElement in xDocument.Root.Nodes())
                {
                    var temp = xElement.Attribute("alias").Value;

                    if (temp != null && temp.Length > 0)
                    {
                        allAliases.Add(temp);
                    }
                }
            }
            catch (Exception) { }

            return allAliases;
        }

        /// <summary>
        /// this writes into the app.config for the main app...
        /// </summary>
        /// <param name="theKey"></param>
        /// <param name="theValue"></param>
        static void UpdateAppSettings(string theKey, string theValue)
        {
            // Opens the configuration file of the running executable.
            System.Configuration.Configuration theConfiguration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

            // Checks the key against the already loaded AppSettings. An unknown key is not added,
            // so only existing entries change.
            if (System.Configuration.ConfigurationManager.AppSettings.AllKeys.Contains(theKey))
            {
                theConfiguration.AppSettings.Settings[theKey].Value = theValue;
            }

            theConfiguration.Save(System.Configuration.ConfigurationSaveMode.Modified);
            // Refreshing the section makes later ConfigurationManager.AppSettings reads return the
            // saved value instead of the cached one.
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Builds a 16-character string by taking each character at a random 32-bit value modulo
        /// the alphabet length of 96. For example, 100 % 96 = 4 picks '?'. Characters listed twice,
        /// such as the digits, '?' and '*', come up twice as often.
        /// </summary>
        static private string getSalt()
        {
            int saltLength = SALT_BYTES;
            string allowedChars = "/+=??><*-0123456789!@#$%^&*()_|}{~0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

            StringBuilder saltBuilder = new StringBuilder(saltLength);
            byte[] randomBytes = new byte[4];

            for (int i = 0; i < saltLength; i++)
            {
                random.GetBytes(randomBytes);
                saltBuilder.Append(allowedChars[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)allowedChars.Length)]);
            }

            string theSalt = saltBuilder.ToString();

            return theSalt;
        }

        /// <summary>
        /// Same character pick as getSalt, then UTF-8 bytes and base64. The 16 ASCII characters
        /// become 16 bytes and a 24-character base64 string ending in "==", which is the form
        /// ComputeHash decodes.
        /// </summary>
        static private string getSaltForHash()
        {
            int saltLength = SALT_BYTES;
            string allowedChars = "/+=??><*-0123456789!@#$%^&*()_|}{~0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

            StringBuilder saltBuilder = new StringBuilder(saltLength);
            byte[] randomBytes = new byte[4];

            for (int i = 0; i < saltLength; i++)
            {
                random.GetBytes(randomBytes);
                saltBuilder.Append(allowedChars[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)allowedChars.Length)]);
            }

            string theSalt = saltBuilder.ToString();

            byte[] saltBytes = Encoding.UTF8.GetBytes(theSalt);
            theSalt = Convert.ToBase64String(saltBytes);

            return theSalt;
        }

        /// <summary>
        /// Hashes the value with ComputeHash and then encrypts the hash. This is the form stored in
        /// an alias's password attribute, which LoginWithAlias decrypts before checking.
        /// </summary>
        private string SaltHashAndEncrypt(string theVal)
        {
            string theResult = string.Empty;

            theResult = theVal;
            theResult = ComputeHash(theVal);
            theResult = Encrypt(theResult);

            bool isVerified = VerifyHash(theVal, Decrypt(theResult));

            return theResult;
        }

        private bool ValidatePassword(string theVal)
        {
            string theStoredValue = string.Empty;

            bool isVerified = VerifyHash(theVal, Decrypt(theStoredValue));

            return isVerified;
        }

        /// <summary>
        /// Appends the decoded HashSalt to the UTF-8 input, takes SHA-512 of that, appends the salt
        /// again and returns base64. With a 16-byte salt the output is 64 + 16 = 80 bytes, i.e. 108
        /// base64 characters. The same input and HashSalt always give the same string.
        /// </summary>
        public static string ComputeHash(string plainText)
        {
            // HashSalt must already be loaded. A null value throws ArgumentNullException, and text
            // that is not base64 throws FormatException.
            byte[] saltBytes = Convert.FromBase64String(HashSalt);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            byte[] plainTextWithSaltBytes = new byte[plainTextBytes.Length + saltBytes.Length];

            for (int i = 0; i < plainTextBytes.Length; i++)
            {
                plainTextWithSaltBytes[i] = plainTextBytes[i];
            }

            for (int i = 0; i < saltBytes.Length; i++)
            {
                plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];
            }

            HashAlgorithm hash = new SHA512Managed();

            byte[] hashBytes = hash.ComputeHash(plainTextWithSaltBytes);

            byte[] hashWithSaltBytes = new byte[hashBytes.Length + saltBytes.Length];

            for (int i = 0; i < hashBytes.Length; i++)
            {
                hashWithSaltBytes[i] = hashBytes[i];
            }

            for (int i = 0; i < saltBytes.Length; i++)
            {
                hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];
            }

            string hashValue = Convert.ToBase64String(hashWithSaltBytes);

            return hashValue;
        }

        /// <summary>
        /// First checks that the decoded value is at least 64 bytes, the SHA-512 length. It then
        /// recomputes the hash of plainText with the current HashSalt and compares the two base64
        /// strings exactly.
        /// </summary>
        public static bool VerifyHash(string plainText, string hashValue)
        {
            // Input that is not valid base64 throws FormatException to the caller.
            // LoginWithAlias's outer catch turns that into a failed login.
            byte[] hashWithSaltBytes = Convert.FromBase64String(hashValue);

            int hashSizeInBits = 512;
            int hashSizeInBytes = hashSizeInBits / 8;

            if (hashWithSaltBytes.Length < hashSizeInBytes)
            {
                return false;
            }

            byte[] saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBytes];

            for (int i = 0; i < saltBytes.Length; i++)
            {
                saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];
            }

            string expectedHashString = ComputeHash(plainText);

            // Because the comparison recomputes with the global HashSalt, a hash made under a
            // different HashSalt never matches, even if its own appended salt bytes are correct.
            return hashValue == expectedHashString;
        }

        /// <summary>
        /// Compares each stored email attribute with the argument exactly and case-sensitively. A
        /// missing file throws to the caller.
        /// </summary>
        internal bool DoesApprovedEmailExist(string email)
        {
            bool retVal = false;

            XDocument xDocument = XDocument.Load(approvedEmailPath);

            foreach (XElement xElement in xDocument.Root.Nodes())
            {
                // UpdateApprovedEmails passes an already encrypted value, so the comparison is
                // between ciphertexts. This works because Encrypt uses a fixed key and IV and
                // always gives the same output for the same input.
                var theEmail = xElement.Attribute("email").Value;

                if (theEmail.Equals(email))
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        internal static bool DoesApprovedEmailFileExist()
        {
            bool retVal = false;

            string path = approvedEmailPath;

            if (DoesFileExist(approvedEmailPath))
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Exact, case-sensitive match, unlike LoginWithAlias, which ignores case. A missing
        /// aliases file throws to the caller.
        /// </summary>
        internal bool DoesAliasExist(string usernameX)
        {
            bool retVal = false;

            XDocument xDocument = XDocument.Load(aliasPath);

            foreach (XElement xElement in xDocument.Root.Nodes())
            {
                var aliasname = xElement.Attribute("alias").Value;

                if (aliasname.Equals(usernameX))
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        internal static bool DoesJobExist(string theJobName, string alias)
        {
            bool retVal = false;

            string path = jobsPath + alias + "\\" + theJobName + ".xml";

            if (DoesFileExist(path))
            {
                retVal = true;
            }

            return retVal;
        }

        internal bool RenameJob(string oldJobName, string newJobName, string alias)
        {
            bool retVal = false;

            try
            {
                string aliasJobsPath = string.Empty;
                aliasJobsPath = jobsPath + alias;

                bool isOldJob = DoesJobExist(oldJobName, alias);
                bool isNewJob = DoesJobExist(newJobName, alias);

                // Checked before isNewJob. With equal names isNewJob would also be true, and the
                // user would see the duplicate-name message instead.
                if (oldJobName == newJobName)
                {
                    String message = "Error: No change detected.";
                    String caption = "No change detected...";

                    MessageBoxButton button = MessageBoxButton.OK;
                    MessageBoxImage icon = MessageBoxImage.Hand;

                    MessageBox.Show(message, caption, button, icon);

                    return false;
                }

                if (isNewJob)
                {
                    String message = "Error: A backup job named, \"" + newJobName + "\" already exists.\n\nPlease select a different name.";
                    String caption = "Illegal name specified...";

                    MessageBoxButton button = MessageBoxButton.OK;
                    MessageBoxImage icon = MessageBoxImage.Hand;

                    MessageBox.Show(message, caption, button, icon);

                    return false;
                }

                // A missing old job returns false without a message. Only the job XML is renamed;
                // the batch file under batchPath keeps its old name.
                if (isOldJob)
                {
                    string oldJobPath = aliasJobsPath + "\\" + oldJobName + ".xml";

                    MakeFileNotHidden(oldJobPath);

                    try
                    {
                        string newJobPath = aliasJobsPath + "\\" + newJobName + ".xml";

                        // File.Move throws IOException if the target exists, which the check above
                        // should prevent. The catch returns false and leaves the old file
                        // unhidden.
                        File.Move(oldJobPath, newJobPath);

                        MakeFileHidden(newJobPath);

                        retVal = true;
                    }
                    catch (IOException) { }
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Deletes only the job XML. A batch file for the job under batchPath is left in place.
        /// </summary>
        internal bool DeleteJob(string jobName, string alias)
        {
            bool retVal = false;

            try
            {
                string aliasJobsPath = string.Empty;
                aliasJobsPath = jobsPath + alias;

                bool isJob = DoesJobExist(jobName, alias);

                if (isJob)
                {
                    string jobPath = aliasJobsPath + "\\" + jobName + ".xml";

                    MakeFileNotHidden(jobPath);

                    try
                    {
                        File.Delete(jobPath);
                        retVal = true;
                    }
                    catch (IOException) { }
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Removes every user element whose alias matches exactly and case-sensitively, then
        /// deletes the alias's jobs folder. Load and save errors are not caught here and reach the
        /// caller.
        /// </summary>
        internal void DeleteAlias(string alias)
        {
            XDocument xDocument = XDocument.Load(aliasPath);

            MakeFileNotHidden(aliasPath);

            var elements = from node in xDocument.Descendants("user")
                           let attr = node.Attribute("alias")
                           where attr != null && attr.Value == alias
                           select node;

            elements.ToList().ForEach(x => x.Remove());

            xDocument.Save(aliasPath);
            MakeFileHidden(aliasPath);

            //remove the jobs of this alias too...
            try
            {
                List<string> theJobs = returnTheJobs(alias);

                // returnTheJobs creates the folder if it is missing. The recursive delete runs
                // only when at least one .xml job was found, so an empty folder is kept.
                if (theJobs.Count > 0)
                {
                    string aliasJobsPath = string.Empty;
                    aliasJobsPath = jobsPath + alias;

                    DirectoryInfo di = new DirectoryInfo(aliasJobsPath);
                    // Hidden is cleared first, and the recursive delete then removes the folder
                    // with every file in it. Batch files under batchPath are not touched.
                    di.Attributes = di.Attributes & ~FileAttributes.Hidden;
                    di.Delete(true);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same user removal as DeleteAlias, but the alias's jobs folder is kept, so a user
        /// re-added with the same alias still sees its jobs.
        /// </summary>
        internal void DeleteAliasForGlobalBucketAssignment(string alias)
        {
            XDocument xDocument = XDocument.Load(aliasPath);

            MakeFileNotHidden(aliasPath);

            var elements = from node in xDocument.Descendants("user")
                           let attr = node.Attribute("alias")
                           where attr != null && attr.Value == alias
                           select node;

            elements.ToList().ForEach(x => x.Remove());

            xDocument.Save(aliasPath);
            MakeFileHidden(aliasPath);
        }

        /// <summary>
        /// Appends one bucket element built from MainWindow.activeBucket to the active job's XML
        /// file. No check for an existing Saved value is made, and DeleteLineItem later removes
        /// every element with that Saved value.
        /// </summary>
        internal static void UpdateJobsWithLineItem()
        {
            try
            {
                Bucket theBucket = MainWindow.activeBucket;

                string path = jobsPath + MainWindow.ActiveBackupJobAlias +
                        "\\" + MainWindow.ActiveBackupJob + ".xml";

                bool isPathExist = DoesFileExist(path);

                if (isPathExist)
                {
                    try
                    {
                        XDocument xDocument = XDocument.Load(path);

                        MakeFileNotHidden(path);

                        String theExcludedFilesCSV = String.Empty;

                        // A null ExcludeFolders or FolderSubset is written as an empty attribute.
                        // Saved, Source and Destination get no such handling, and a null there
                        // makes XAttribute throw.
                        if (theBucket.ExcludeFolders != null)
                        {
                            theExcludedFilesCSV = theBucket.ExcludeFolders;
                        }

                        String theIncludedFilesCSV = string.Empty;

                        if (theBucket.FolderSubset != null)
                        {
                            theIncludedFilesCSV = theBucket.FolderSubset;
                        }

                            XElement xElement2 = 
                                new XElement("bucket", new[] { 
                                new XAttribute("Saved", theBucket.Saved), 
                                new XAttribute("Source", theBucket.Source),
                                new XAttribute("Destination", theBucket.Destination),
                                new XAttribute("Sync", theBucket.Sync),
                                new XAttribute("Snapshot", theBucket.Snapshot),
                                new XAttribute("ExcludeFolders", theExcludedFilesCSV),
                                    new XAttribute("FolderSubset", theIncludedFilesCSV),
                                            new XAttribute("FolderSubsetIncludeRootFiles", theBucket.FolderSubsetPlusRootFiles)
                                        });

                            xDocument.Root.Add(xElement2);

                        // Skipped if building the element threw. The file then keeps its old
                        // content but stays unhidden, because MakeFileNotHidden already ran.
                        xDocument.Save(path);
                        MakeFileHidden(path);

                    }
                    catch (Exception) {


                    
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes every bucket element under the root whose Saved equals the active bucket's
        /// Saved. Any error is stored in MainWindow.WizardSaveFailMessage instead of being shown.
        /// </summary>
        internal static void DeleteLineItem()
        {
            try
            {
                Bucket theBucket = MainWindow.activeBucket;

                string path = jobsPath + MainWindow.ActiveBackupJobAlias +
                        "\\" + MainWindow.ActiveBackupJob + ".xml";

                bool isPathExist = DoesFileExist(path);

                if (isPathExist)
                {
                    XDocument xDocument = XDocument.Load(path);

                    MakeFileNotHidden(path);

                    // Matching is exact string equality, so elements that share a Saved value are
                    // all removed together.
                    var elements = from node in xDocument.Root.Descendants("bucket")
                                   let attr = node.Attribute("Saved")
                                   where attr != null && attr.Value == theBucket.Saved
                                   select node;

                    elements.ToList().ForEach(x => x.Remove());

                    xDocument.Save(path);
                    MakeFileHidden(path);
                }
            }
            catch (Exception ex)
            {

                MainWindow.WizardSaveFailMessage = "Unexpected error #239: Message: " + ex.Message;
            }
        }

        /// <summary>
        /// Creates an empty job file holding a buckets root, after checking that both names are
        /// non-blank and that the job does not exist yet. A null alias or job name throws on Trim.
        /// </summary>
        internal void WriteJobToXML(string alias, String theJobName)
        {
            if (alias.Trim().Length < 1)
            {
                String message = "Error: No alias name specified. Please retry.";
                String caption = "No alias specified...";

                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Hand;

                MessageBox.Show(message, caption, button, icon);

                return;
            }

            if (theJobName.Trim().Length < 1)
            {
                String message = "Error: No job name specified. Please retry.";
                String caption = "No job name specified...";

                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Hand;

                MessageBox.Show(message, caption, button, icon);

                return;
            }

            string path = jobsPath + alias +
                            "\\" + theJobName + ".xml";

            string newPath = string.Empty;
            newPath = jobsPath + alias;

            // The per-alias jobs folder is created hidden on first use. The job file itself is not
            // hidden until a later MakeFileHidden call.
            if (!Directory.Exists(newPath))
            {
                // try to create the directory.
                DirectoryInfo di = Directory.CreateDirectory(newPath);
                di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }

            //Validation that it doesn't already exist..
            if (DoesFileExist(path))
            {
                String message = "A job with this name already exists.\n\nIf you wish to edit it please double-click the the job from the jobs listbox...";
                String caption = "Validation exception. Duplicate job name detected...";

                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage icon = MessageBoxImage.Hand;

                MessageBox.Show(message, caption, button, icon);

                return;
            }

            XmlWriter writer = XmlWriter.Create(path);

            writer.WriteStartDocument();
            writer.WriteStartElement("buckets");
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }

        internal void UpdateApprovedEmails(String email, String machineguid)
        {
            // The email is encrypted before the existence check and the write, so both the stored
            // attribute and the element text are ciphertext.
            email = Encrypt(email);

            try
            {
                try
                {
                    // A missing file makes DoesApprovedEmailExist throw. The catch then falls
                    // through to the branch that creates the file.
                    if (DoesApprovedEmailExist(email))
                    {
                        Console.Write("EXISTS!");
                        return;
                    }
                }
                catch (Exception) { }

                try
                {
                    bool isAliasPath = DoesFileExist(approvedEmailPath);

                    if (isAliasPath)
                    {
                        try
                        {
                            XDocument xDocument = XDocument.Load(approvedEmailPath);

                            MakeFileNotHidden(approvedEmailPath);

                            // The encrypted email is stored twice, as the email attribute and as
                            // the element's text content.
                            var newNode = new XElement("email", 
                                                new XAttribute("email", email), 
                                                    new XAttribute("machineguid", machineguid),
                                                email);

                            xDocument.Root.Add(newNode);

                            xDocument.Save(approvedEmailPath);
                            MakeFileHidden(approvedEmailPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {     
                        // First email: the file is written from scratch with an emails root.
                        // WriteEndDocument closes that root.
                        XmlWriter writer = XmlWriter.Create(approvedEmailPath);
                        MakeFileNotHidden(approvedEmailPath);

                        writer.WriteStartDocument();
                        writer.WriteStartElement("emails");

                        writer.WriteStartElement("email");

                        writer.WriteAttributeString("email", email);
                        writer.WriteAttributeString("machineguid", machineguid);
                        writer.WriteString(email);

                        writer.WriteEndElement();

                        writer.WriteEndDocument();
                        writer.Close();

                        MakeFileHidden(approvedEmailPath);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// write a new AWS account together with its backup bucket, region name and location constraint...
        /// </summary>
        internal void UpdateAliasWithGlobalBucket(
                                       string xAccessKey, 
                                       String xSecretKey,
                                       String xAlias,
                                       String xAliasPassword,
                                       string xBucketName,
                                       string xRegionName,
                                       string xLocationConstraint)
        {
            // Appends a user element that, besides the encrypted password and keys, stores the
            // bucket name, region name and location constraint in plain text. LoginWithAlias
            // copies these into MainWindow.
            try
            {
                try
                {
                    // The return value is not used, so this call does not stop an existing alias
                    // from being appended again.
                    DoesAliasExist(xAlias);
                }
                catch (Exception) { }

                try
                {
                    bool isAliasPath = DoesFileExist(aliasPath);

                    if (isAliasPath)
                    {
                        try
                        {
                            XDocument xDocument = XDocument.Load(aliasPath);

                            MakeFileNotHidden(aliasPath);

                            // Password goes through SaltHashAndEncrypt, and the access and secret
                            // keys through Encrypt. All three therefore need the keys that
                            // CreateAppData loaded.
                            var newNode = new XElement("user", 
                                                new XAttribute("alias", xAlias), 
                                                    new XAttribute("password", SaltHashAndEncrypt(xAliasPassword)),
                                                        new XAttribute("accesskey", Encrypt(xAccessKey)),
                                                            new XAttribute("secretkey", Encrypt(xSecretKey)),

                                                                new XAttribute("backupbucket", xBucketName),
                                                                    new XAttribute("regionname", xRegionName),
                                                                        new XAttribute("locationconstraint", xLocationConstraint),

                                                xAlias);

                            xDocument.Root.Add(newNode);

                            xDocument.Save(aliasPath);
                            MakeFileHidden(aliasPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // No aliases file yet: a users root with this single user is written and
                        // the file is hidden.
                        XmlWriter writer = XmlWriter.Create(aliasPath);
                        //Make the alias file visible...(not hidden)
                        MakeFileNotHidden(aliasPath);

                        writer.WriteStartDocument();
                        writer.WriteStartElement("users");

                        writer.WriteStartElement("user");

                        writer.WriteAttributeString("alias", xAlias);
                        writer.WriteAttributeString("password", SaltHashAndEncrypt(xAliasPassword));
                        writer.WriteAttributeString("accesskey", Encrypt(xAccessKey));
                        writer.WriteAttributeString("secretkey", Encrypt(xSecretKey));

                        writer.WriteAttributeString("backupbucket", xBucketName);
                        writer.WriteAttributeString("regionname", xRegionName);
                        writer.WriteAttributeString("locationconstraint", xLocationConstraint);
                        writer.WriteString(xAlias);

                        writer.WriteEndElement();

                        writer.WriteEndDocument();
                        writer.Close();

                        MakeFileHidden(aliasPath);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }
       
        /// <summary>
        /// write an edited AWS account...
        /// </summary>
        internal void WriteEditedAliasToXML(string xAccessKey, String xSecretKey, String xAlias, String xAliasPassword)
        {
            try
            {
                try
                {
                    DoesAliasExist(xAlias);
                }
                catch (Exception) { }

                //Load my user database here, 
                //if the file already exists add the user to it, 
                //if not create it

                try
                {
                    bool isAliasPath = DoesFileExist(aliasPath);

                    if (isAliasPath)
                    {
                        try
                        {
                            XDocument xDocument = XDocument.Load(aliasPath);

                            MakeFileNotHidden(aliasPath);

                            // The new element goes after any existing ones. LoginWithAlias tries
                            // them in file order and stops at the first one whose password
                            // verifies.
                            var newNode = new XElement("user",
                                                new XAttribute("alias", xAlias),
                                                    new XAttribute("password", SaltHashAndEncrypt(xAliasPassword)),
                                                    new XAttribute("accesskey", Encrypt(xAccessKey)),
                                                        new XAttribute("secretkey", Encrypt(xSecretKey)),
                                                xAlias);

                            xDocument.Root.Add(newNode);

                            xDocument.Save(aliasPath);
                            MakeFileHidden(aliasPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        XmlWriter writer = XmlWriter.Create(aliasPath);
                        //Make the alias file visible...(not hidden)
                        MakeFileNotHidden(aliasPath);

                        writer.WriteStartDocument();
                        writer.WriteStartElement("users");
                        writer.WriteStartElement("user");
                        writer.WriteAttributeString("alias", xAlias);
                        writer.WriteAttributeString("password", SaltHashAndEncrypt(xAliasPassword));
                        writer.WriteAttributeString("accesskey", Encrypt(xAccessKey));
                        writer.WriteAttributeString("secretkey", Encrypt(xSecretKey));

                        writer.WriteString(xAlias);

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();

                        MakeFileHidden(aliasPath);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lists the names, without extension, of the .xml files directly in jobsPath\\alias. A
        /// null or empty alias returns an empty list without touching the disk.
        /// </summary>
        internal List<string> returnTheJobs(String alias)
        {
            List<string> theBucketFileNames = new List<string>();

            if (alias == null || alias.Length < 1)
            {
                return theBucketFileNames;
            }

            string f2 = string.Empty;
            f2 = jobsPath + alias;

            // A missing folder is created hidden, so the listing that follows returns an empty
            // list rather than throwing.
            if (!Directory.Exists(f2))
            {
                // try to create the directory.
                DirectoryInfo di = Directory.CreateDirectory(f2);
                di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }

            string[] fileXXX = Directory.GetFiles(f2);

            foreach (string file in fileXXX)
            {
                string ext = Path.GetExtension(file);
                String lFileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);

                // The comparison is case-sensitive, so a file ending in ".XML" is not listed.
                // Subfolders are not searched.
                if (ext.Equals(".xml"))
                {
                    theBucketFileNames.Add(lFileNameWithoutExtension);
                }
            }

            return theBucketFileNames;
        }

        /// <summary>
        /// this writes into the aliases.xml
        /// </summary>        
        internal void WriteAliasToXML(string xAccessKey, string xSecretKey, string xAlias, string xAliasPassword)
        {
            try
            {
                #region if the alias exists don't write or update - there should probably be a edit alias section to update it...
                try
                {
                    // DoesAliasExist is case-sensitive, so "Home" and "home" count as different
                    // aliases here, even though LoginWithAlias treats them as equal.
                    if (DoesAliasExist(xAlias))
                    {
                        String message = "This alias already exists.\n\nIf you wish to edit it please click the \"Edit Aliases\" button...";
                        String caption = "Validation exception. We could not create this alias.";

                        MessageBoxButton button = MessageBoxButton.OK;
                        MessageBoxImage icon = MessageBoxImage.Hand;

                        MessageBox.Show(message, caption, button, icon);

                        return;
                    }
                }
                catch (Exception) { }
                #endregion

                //Load my user database here, 
                //if the file already exists add the user to it, 
                //if not create it

                try
                {
                    bool isAliasPath = DoesFileExist(aliasPath);

                    if (isAliasPath)
                    {
                        try
                        {
                            XDocument xDocument = XDocument.Load(aliasPath);

                            MakeFileNotHidden(aliasPath);

                            var newNode = new XElement("user", 
                                                new XAttribute("alias", xAlias),
                                                    new XAttribute("password", SaltHashAndEncrypt(xAliasPassword)),
                                                        new XAttribute("accesskey", Encrypt(xAccessKey)),
                                                        new XAttribute("secretkey", Encrypt(xSecretKey)),
                                                xAlias);


                            xDocument.Root.Add(newNode);

                            xDocument.Save(aliasPath);
                            MakeFileHidden(aliasPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // When the file is first created here, MakeFileHidden is not called, so
                        // aliases.xml stays visible until a later write hides it.
                        XmlWriter writer = XmlWriter.Create(aliasPath);

                        writer.WriteStartDocument();
                        writer.WriteStartElement("users");
                        writer.WriteStartElement("user");

                        writer.WriteAttributeString("alias", xAlias);
                        writer.WriteAttributeString("password", SaltHashAndEncrypt(xAliasPassword));
                        writer.WriteAttributeString("accesskey", Encrypt(xAccessKey));
                        writer.WriteAttributeString("secretkey", Encrypt(xSecretKey));

                        writer.WriteString(xAlias);

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        internal static bool DoesFileExist(string fileToCheck)
        {
            bool retVal = false;

            retVal = File.Exists(fileToCheck);

            return retVal;
        }

        /// <summary>
        /// Encrypts with a 32-byte key derived from PasswordHash and the SaltKey bytes, CBC mode,
        /// the VIKey bytes as IV and zero padding, then returns base64. A 5-byte input pads to 16
        /// bytes and gives 24 characters. The fixed IV makes equal inputs encrypt identically. Null
        /// returns an empty string.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            if (plainText == null) return string.Empty;

            # region ORIGINAL ENCRYPT/DECRYPT 
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // Rfc2898DeriveBytes with these arguments runs PBKDF2, and GetBytes(32) yields a
            // 256-bit key. Decrypt derives the same key the same way.
            byte[] keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros, };
            using (MemoryStream memoryStream = new MemoryStream())
            {
                ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock pads the last block with zeros before the bytes are read
                    // from the memory stream. Without it the final partial block would be missing.
                    cryptoStream.FlushFinalBlock();
                    byte[] cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                    memoryStream.Close();

                    return Convert.ToBase64String(cipherTextBytes);
                }
            }
            #endregion
        }

        /// <summary>
        /// Reverses Encrypt with the same key and IV but no padding removal, then strips trailing
        /// NUL characters left by the zero padding. Any failure, such as bad base64, a length that
        /// is not a multiple of 16 or wrong keys, returns the input unchanged. Null returns an
        /// empty string.
        /// </summary>
        public static string Decrypt(string encryptedTextX)
        {
            string encryptedText = encryptedTextX;

            try
            {
                if (encryptedText == null) return String.Empty;

                byte[] cipherTextBytes = Convert.FromBase64String(encryptedText);

                #region ORIGINAL
                byte[] keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
                // Padding is None because Encrypt used zero padding, which the decryptor cannot
                // remove. The zeros are trimmed after decoding instead.
                var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };

                ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
                MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                // The ciphertext length is an upper bound for the plaintext, since decryption
                // without padding removal gives back exactly that many bytes.
                byte[] plainTextBytes = new byte[cipherTextBytes.Length];

                int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                memoryStream.Close();
                cryptoStream.Close();

                // Trimming removes every trailing NUL, so a plaintext that really ended in NUL
                // characters loses them.
                encryptedText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
                #endregion
            }
            catch (Exception)
            {
                // Returns the original text, so a caller cannot tell a failed decryption from a
                // value that was never encrypted.
                return encryptedText;
            }

            return encryptedText;
        }
    }
}
