/*
 * Runs the backup engine, weldato, against buckets from the shared S3Fixture. The tests check
 * which keys reach the backup bucket and what the completed and error logs say. Engine subclasses
 * weldato to set its static client, global bucket, destination, snapshot flag and stamp, and to
 * point both trace listeners at in-memory writers. Because that state is static, each test builds
 * a fresh Engine before it copies, and the last Engine built decides what the static sync methods
 * use. The tests then call those sync methods on weldato directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Amazon.S3;
using Amazon.S3.Model;
using DalvaZa;
using Xunit;

namespace DalvaZa.Tests
{
    /// <summary>The engine's own copy and sync methods, with the static state that Main sets for a line item.</summary>
    internal class Engine : weldato
    {
        internal readonly StringWriter CompletedLog = new StringWriter();
        internal readonly StringWriter ErrorLog = new StringWriter();

        /// <summary>
        /// The constructor assigns the statics in place of Main. bSnapshotMode and stamp are
        /// private, so reflection sets them. If either field were renamed, GetField would return
        /// null and SetValue would throw, failing every test.
        /// </summary>
        internal Engine(AmazonS3Client client, string globalBucket, string destination, bool snapshot = false, string stamp = "")
        {
            _weldatoS3Client = client;
            weldato.globalBucket = globalBucket;
            destinationFolder = destination;
            typeof(weldato).GetField("bSnapshotMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, snapshot);
            typeof(weldato).GetField("stamp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, stamp);
            // The completed and error logs end up as text that the tests search for their XML
            // entry lines.
            myCompletedListener = new TextWriterTraceListener(CompletedLog);
            myErrorListener = new TextWriterTraceListener(ErrorLog);
        }

        internal void Copy(string source, string destination)
        {
            // This is a cumulative copy: the sync flag is passed as the string "false" and there
            // is no folder filter mode.
            WeldatoKotoCopy(source, destination, null, string.Empty, "false", null, null);
        }

        internal long[] CopyIncludeFolder(string source, string destination, string folder)
        {
            return WeldatoKotoCopyIncludeSingleFolder(source, destination, null, "IncludeFolders", "false", folder);
        }

        internal long[] CopyExcludeFolder(string source, string destination, string folder)
        {
            return WeldatoKotoCopyExcludeSingleFolder(source, destination, null, "ExcludeFolders", "false", folder);
        }

        internal long SyncFolder(string source, string destination, string folder)
        {
            // This is the only folder helper that syncs. It returns a deletion count: 1 after one
            // key under the folder is removed from the source.
            return WeldatoKotoCopySyncByFolder(source, destination, null, "IncludeFolders", "true", null, null, folder);
        }
    }

    [Collection("s3")]
    public class EngineTests
    {
        private readonly S3Fixture s3;

        public EngineTests(S3Fixture s3)
        {
            this.s3 = s3;
        }

        private List<string> Keys(string bucket)
        {
            // The keys are sorted so that assertions can compare whole lists in a fixed order. A
            // single ListObjects page is enough for these small buckets.
            return s3.Client().ListObjects(new ListObjectsRequest { BucketName = bucket }).S3Objects.Select(o => o.Key).OrderBy(k => k).ToList();
        }

        [Fact]
        public void CumulativeCopyLandsUnderDestinationAndSkipsIdenticalObjectsNextRun()
        {
            string source = s3.Bucket("a.txt", "docs/b.txt");
            string backup = s3.Bucket();

            // Each key lands under the destination with its folders kept, so a.txt becomes
            // job1/a.txt and docs/b.txt becomes job1/docs/b.txt.
            new Engine(s3.Client(), backup, "job1").Copy(source, "job1");
            Assert.Equal(new[] { "job1/a.txt", "job1/docs/b.txt" }, Keys(backup));

            // A second run over unchanged objects copies nothing and counts both objects as
            // identical skips.
            var second = new Engine(s3.Client(), backup, "job1");
            second.Copy(source, "job1");
            Assert.Contains("<entry>Copied: 0 object(s)</entry>", second.CompletedLog.ToString());
            Assert.Contains("<entry>Identical objects skipped: 2</entry>", second.CompletedLog.ToString());

            var missing = new Engine(s3.Client(), backup, "job1");
            // A source bucket that does not exist is written to the error log as an exception. If
            // it were thrown instead, the test would fail.
            missing.Copy("missing-" + source, "job1");
            Assert.Contains("<exception>Exception Encountered Msg:", missing.ErrorLog.ToString());
        }

        [Fact]
        public void ChangedObjectIsCopiedAgain()
        {
            string source = s3.Bucket("a.txt");
            string backup = s3.Bucket();
            new Engine(s3.Client(), backup, "d").Copy(source, "d");
            // New content in the source object makes the next run copy it again and overwrite
            // d/a.txt.
            s3.Client().PutObject(new PutObjectRequest { BucketName = source, Key = "a.txt", ContentBody = "changed" });

            var engine = new Engine(s3.Client(), backup, "d");
            engine.Copy(source, "d");

            Assert.Contains("<entry>Copied: 1 object(s)</entry>", engine.CompletedLog.ToString());
            var body = new StreamReader(s3.Client().GetObject(new GetObjectRequest { BucketName = backup, Key = "d/a.txt" }).ResponseStream).ReadToEnd();
            Assert.Equal("changed", body);
        }

        [Fact]
        public void SynchronizedBackupDeletesWhatIsGoneFromSource()
        {
            string source = s3.Bucket("keep.txt", "gone.txt");
            string backup = s3.Bucket();
            new Engine(s3.Client(), backup, "sync").Copy(source, "sync");
            s3.Client().DeleteObject(new DeleteObjectRequest { BucketName = source, Key = "gone.txt" });

            // The static sync reuses the client and global bucket set by the last Engine. It
            // deletes the backup keys under sync that are gone from the source, so gone.txt gives
            // one deletion.
            long deleted = weldato.WeldatoKotoCopySync(source, "sync", null, string.Empty, "true", null, null);

            Assert.Equal(1, deleted);
            Assert.Equal(new[] { "sync/keep.txt" }, Keys(backup));
        }

        [Fact]
        public void SnapshotLandsUnderTheStamp()
        {
            string source = s3.Bucket("a.txt");
            string backup = s3.Bucket();

            // In snapshot mode the stamp goes between the destination and the key, giving
            // snap/20261218113000/a.txt.
            new Engine(s3.Client(), backup, "snap", true, "20261218113000").Copy(source, "snap");

            Assert.Equal(new[] { "snap/20261218113000/a.txt" }, Keys(backup));

            s3.Client().PutObject(new PutObjectRequest { BucketName = source, Key = "b.txt", ContentBody = "b" });
            new Engine(s3.Client(), backup, "snap", true, "20261219113000").Copy(source, "snap");
            s3.Client().DeleteObject(new DeleteObjectRequest { BucketName = source, Key = "b.txt" });

            // b.txt exists only in the second snapshot. Once it is gone from the source, sync
            // removes it from that stamp's folder alone, so one copy of a.txt stays under each
            // stamp.
            Assert.Equal(1, weldato.WeldatoKotoCopySync(source, "snap", null, string.Empty, "true", null, null));
            Assert.Equal(new[] { "snap/20261218113000/a.txt", "snap/20261219113000/a.txt" }, Keys(backup));
        }

        [Fact]
        public void IncludeFoldersCopiesOnlyTheListedFoldersAndRootFilesWhenAsked()
        {
            string source = s3.Bucket("root.txt", "in/a.txt", "out/b.txt");
            string backup = s3.Bucket();
            var engine = new Engine(s3.Client(), backup, "inc");

            long[] counts = engine.CopyIncludeFolder(source, "inc", "in");
            // The test fixes the whole array of four counts, so a change to any of them fails it.
            // Only in/a.txt is copied; out/ and root.txt are not.
            Assert.Equal(new long[] { 1, 1, 0, 8 }, counts);
            Assert.Equal(new[] { "inc/in/a.txt" }, Keys(backup));

            // Root files need their own call, because copying included folders leaves root.txt
            // out.
            weldato.CopyRootLevelKeys(source, "inc");
            Assert.Equal(new[] { "inc/in/a.txt", "inc/root.txt" }, Keys(backup));

            s3.Client().DeleteObject(new DeleteObjectRequest { BucketName = source, Key = "in/a.txt" });
            // The folder sync deletes only inside the listed folder. Removing in/a.txt from the
            // source gives one deletion, and inc/root.txt survives.
            Assert.Equal(1, engine.SyncFolder(source, "inc", "in"));
            Assert.Equal(new[] { "inc/root.txt" }, Keys(backup));
        }

        [Fact]
        public void ExcludeFoldersCopiesEveryTopFolderButTheListedOnes()
        {
            string source = s3.Bucket("root.txt", "x/a.txt", "y/b.txt", "z/c.txt");
            string backup = s3.Bucket();
            var engine = new Engine(s3.Client(), backup, "exc");

            // An exclusion becomes a list of the remaining top-level folders. Each of those is
            // copied on its own, and the root files are copied once.
            string[] folders = weldato.GetMockIncludeFromExclude(new[] { "y" }, source);
            Assert.Equal(new[] { "x", "z" }, folders.OrderBy(f => f).ToArray());

            weldato.CopyRootLevelKeys(source, "exc");
            foreach (string folder in folders)
            {
                engine.CopyExcludeFolder(source, "exc", folder);
            }
            Assert.Equal(new[] { "exc/root.txt", "exc/x/a.txt", "exc/z/c.txt" }, Keys(backup));
        }

        [Fact]
        public void RootLevelSyncLeavesFoldersToTheirOwnPass()
        {
            string source = s3.Bucket("a.txt", "f/b.txt");
            string backup = s3.Bucket();
            new Engine(s3.Client(), backup, "r").Copy(source, "r");
            s3.Client().DeleteObject(new DeleteObjectRequest { BucketName = source, Key = "a.txt" });
            s3.Client().DeleteObject(new DeleteObjectRequest { BucketName = source, Key = "f/b.txt" });

            // Root-level sync counts only a.txt. f/b.txt is also gone from the source, but it is
            // left for a folder pass.
            Assert.Equal(1, weldato.SyncRootLevelKeys(source, "r"));
            Assert.Equal(new[] { "r/f/b.txt" }, Keys(backup));
        }

        [Fact]
        public void RejectedCredentialsCopyNothingAndLogTheError()
        {
            string source = s3.Bucket("a.txt");
            string backup = s3.Bucket();
            var errors = new StringWriter();
            // This Engine is built only to set the statics; the error listener and the client are
            // then replaced directly.
            new Engine(s3.Client(), backup, "den");
            weldato.myErrorListener = new TextWriterTraceListener(errors);
            // Credentials that S3 rejects make the copy fail, so the engine must return false and
            // log the key instead of throwing.
            weldato._weldatoS3Client = s3.Client("AKIAWRONG", "wrong");

            bool copied = weldato.NewSchoolInfiniteCopyWithMetrics(source, new S3Object { Key = "a.txt", ETag = "\"x\"" });

            Assert.False(copied);
            Assert.Contains("Error encountered copying object with key: a.txt", errors.ToString());
            Assert.Empty(Keys(backup));
        }
    }
}
