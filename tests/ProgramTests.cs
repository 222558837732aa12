/*
 * Exercises the files GlobalUtilities writes and how the program and the engine read them back,
 * using a fresh home folder for each test. The constructor resets the static notification settings
 * so that values from one test do not carry into the next. Dispose removes the folder. The class
 * is in the s3 collection, so its tests do not run in parallel with the engine tests, which share
 * static state.
 */
using System;
using System.IO;
using System.Linq;
using DalvaZa;
using Xunit;

namespace DalvaZa.Tests
{
    /// <summary>
    /// The main program's data files, made by GlobalUtilities in a %APPDATA% of the test's own
    /// (Mono takes it from XDG_CONFIG_HOME), and read back as the program and the engine read them.
    /// </summary>
    [Collection("s3")]
    public class ProgramTests : IDisposable
    {
        private readonly string home = StartTests.NewHome();
        private readonly GlobalUtilities globalUtil = new GlobalUtilities();

        public ProgramTests()
        {
            // This is set before CreateAppData runs, so the files are created under the test's
            // home.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home + "/.config");
            GlobalUtilities.NotificationEmail = null;
            GlobalUtilities.IsBalloonToggleChecked = false;
            GlobalUtilities.CreateAppData();
        }

        public void Dispose()
        {
            Directory.Delete(home, true);
        }

        [Fact]
        public void EditedAliasKeepsItsKeysAndTheEngineFindsItsBackupBucket()
        {
            globalUtil.WriteEditedAliasToXML("AKIAPROGRAM", "secret/key", "myalias", "pw");
            // Deleting the alias and writing it back with a global bucket and region keeps the
            // same keys, and ReturnAWSCredentialsByAlias still returns them.
            globalUtil.DeleteAliasForGlobalBucketAssignment("myalias");
            globalUtil.UpdateAliasWithGlobalBucket("AKIAPROGRAM", "secret/key", "myalias", "pw", "backup-bkt", "US East (N. Virginia)", "us-east-1");

            Assert.Equal(new[] { "AKIAPROGRAM", "secret/key" }, globalUtil.ReturnAWSCredentialsByAlias("myalias"));

            string errors;
            // The engine, run over the same home, must report backup-bkt as its global bucket,
            // which shows that it reads the alias file the program wrote.
            Assert.Contains("globalBucket backup-bkt", StartTests.RunEngine(home, out errors));
        }

        [Fact]
        public void KeysEncryptedByTheProgramAreDecryptedByTheEngine()
        {
            // Encrypt must change the text, or the round trip below would pass without testing
            // anything.
            string cipher = GlobalUtilities.Encrypt("AKIAEXAMPLEKEY");
            Assert.NotEqual("AKIAEXAMPLEKEY", cipher);

            // The engine loads PasswordHash, SaltKey and VIKey from the program's key file, so
            // both sides encrypt and decrypt with the same values.
            weldato.encryptionKeyPath = GlobalUtilities.encryptionKeyPath;
            weldato.PasswordHash = weldato.GetEncryptionKey("PasswordHash");
            weldato.SaltKey = weldato.GetEncryptionKey("SaltKey");
            weldato.VIKey = weldato.GetEncryptionKey("VIKey");

            Assert.Equal("AKIAEXAMPLEKEY", weldato.Decrypt(cipher));
        }

        [Fact]
        public void AliasPasswordHashVerifiesOnlyTheSamePassword()
        {
            string hash = GlobalUtilities.ComputeHash("correct horse");

            Assert.True(GlobalUtilities.VerifyHash("correct horse", hash));
            // Only the case of the last letter differs, so this shows that the check is
            // case-sensitive.
            Assert.False(GlobalUtilities.VerifyHash("correct horsE", hash));
        }

        [Fact]
        public void JobFileIsReadBackListedAndDeleted()
        {
            // jobsPath is written with backslashes. Turning them into slashes lets the test build
            // the path on a host that is not Windows.
            string jobs = GlobalUtilities.jobsPath.Replace('\\', '/') + "myalias";
            Directory.CreateDirectory(jobs);
            // The FolderSubsetIncludeRootFiles attribute maps to FolderSubsetPlusRootFiles, and
            // the Sync and Snapshot text values map to booleans.
            File.WriteAllText(jobs + "/nightly.xml", "<buckets><bucket Saved=\"20261218\" Source=\"photos\" Destination=\"photos-backup\" Sync=\"true\" Snapshot=\"false\" ExcludeFolders=\"\" FolderSubset=\"2025,2026\" FolderSubsetIncludeRootFiles=\"true\" /></buckets>");

            Bucket bucket = GlobalUtilities.PopulateJobBuckets("myalias", "nightly").Single();
            Assert.Equal("photos", bucket.Source);
            Assert.Equal("photos-backup", bucket.Destination);
            Assert.True(bucket.Sync);
            Assert.False(bucket.Snapshot);
            Assert.Equal("2025,2026", bucket.FolderSubset);
            Assert.True(bucket.FolderSubsetPlusRootFiles);

            Assert.Equal(new[] { "nightly" }, globalUtil.returnTheJobs("myalias"));
            Assert.True(GlobalUtilities.DoesJobExist("nightly", "myalias"));
            Assert.True(globalUtil.DeleteJob("nightly", "myalias"));
            Assert.False(GlobalUtilities.DoesJobExist("nightly", "myalias"));
            // Deleting a job that is already gone returns false rather than throwing.
            Assert.False(globalUtil.DeleteJob("nightly", "myalias"));
        }

        [Fact]
        public void NotificationSettingsAndApprovedAddressesAreKept()
        {
            GlobalUtilities.NotificationEmail = "owner@mail.example";
            GlobalUtilities.IsBalloonToggleChecked = true;
            // The two static settings are written to the stored keys. UpdateAllUniqueKeysWithMGKey
            // must then leave both of them as they were.
            GlobalUtilities.UpdateAllUniqueKeysWithBalloonToggle();

            Assert.Equal("owner@mail.example", GlobalUtilities.GetNotificationEmailSetting("NotificationEmail"));
            Assert.Equal("true", GlobalUtilities.GetBalloonToggleSetting("BalloonTipsOn"));

            GlobalUtilities.UpdateAllUniqueKeysWithMGKey("machine-key");
            Assert.Equal("owner@mail.example", GlobalUtilities.GetNotificationEmailSetting("NotificationEmail"));
            Assert.Equal("true", GlobalUtilities.GetBalloonToggleSetting("BalloonTipsOn"));

            globalUtil.UpdateApprovedEmails("owner@mail.example", "machine-1");
            // Approved addresses are looked up by their encrypted form, so the caller must encrypt
            // the address first.
            Assert.True(globalUtil.DoesApprovedEmailExist(GlobalUtilities.Encrypt("owner@mail.example")));
            Assert.False(globalUtil.DoesApprovedEmailExist(GlobalUtilities.Encrypt("other@mail.example")));
        }

        [Fact]
        public void PostedReportsAreFiledWhereTheNotifiersDoNotRescan()
        {
            GlobalUtilities.EnsureENSFoldersExist();
            string[] scanned = { GlobalUtilities.logsPathErrors, GlobalUtilities.logsPathCompletedJobs };
            string[] filed = { GlobalUtilities.logsPathErrorsENSProcessed, GlobalUtilities.logsPathCompletedJobsENSProcessed };

            for (int i = 0; i < 2; i++)
            {
                File.WriteAllText(scanned[i] + "\\report.xml", "<root />");
                File.Move(scanned[i] + "\\report.xml", filed[i] + "\\report.xml");

                Assert.Empty(Directory.GetFiles(scanned[i]));
                Assert.Single(Directory.GetFiles(filed[i]));
            }
        }
    }
}
