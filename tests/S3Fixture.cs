/*
 * Runs a local s3rver Node process for the tests and gives them S3 clients and filled buckets that
 * point at it. The constructor picks a free loopback port, starts the server against a new
 * temporary data folder, and waits until the port accepts connections before the fixture is used.
 * Through the "s3" collection, xUnit builds one fixture for all test classes in that collection
 * and calls Dispose once they finish, which stops the process and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Amazon.S3;
using Amazon.S3.Model;
using DalvaZa;
using Xunit;

namespace DalvaZa.Tests
{
    /// <summary>s3rver (stubs/s3) on 127.0.0.1 on a free port, with a data folder of its own; stopped after.</summary>
    public sealed class S3Fixture : IDisposable
    {
        private readonly Process server;
        /// <summary>
        /// A GUID suffix gives each fixture its own folder, so buckets from earlier runs never show
        /// up.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "dalvaza-s3-" + Guid.NewGuid().ToString("N"));
        internal readonly string ServiceUrl;

        public S3Fixture()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped right away so s3rver
            // can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Directory.CreateDirectory(dataFolder);
            // Found under the repository's stubs folder, so the s3rver package must be installed
            // there before tests run.
            string s3rver = Path.Combine(RepoRoot, "stubs", "s3", "node_modules", "s3rver", "bin", "s3rver.js");
            server = Process.Start(new ProcessStartInfo("node", "\"" + s3rver + "\" -d \"" + dataFolder + "\" -a 127.0.0.1 -p " + port + " -s")
            {
                UseShellExecute = false
            });
            ServiceUrl = "http://127.0.0.1:" + port;

            // Polls at most 100 times with 100 ms pauses, about 10 seconds, returning at the first
            // connection that succeeds.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) { return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("s3rver did not start");
        }

        internal static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Climbs parent folders from the test output folder until one contains a "stubs"
                // folder.
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return dir;
            }
        }

        internal AmazonS3Client Client(string key = "S3RVER", string secret = "S3RVER")
        {
            // Path-style addressing puts the bucket name in the URL path, so no per-bucket host
            // name has to resolve to 127.0.0.1.
            return new AmazonS3Client(key, secret, new AmazonS3Config { ServiceURL = ServiceUrl, ForcePathStyle = true });
        }

        /// <summary>A new bucket holding the given keys, each with its key as its content.</summary>
        internal string Bucket(params string[] keys)
        {
            // "b" plus 12 lowercase hex characters gives a lowercase name that starts with a
            // letter and differs per call.
            string name = "b" + Guid.NewGuid().ToString("N").Substring(0, 12);
            AmazonS3Client client = Client();
            client.PutBucket(new PutBucketRequest { BucketName = name });
            foreach (string key in keys)
            {
                client.PutObject(new PutObjectRequest { BucketName = name, Key = key, ContentBody = key });
            }
            return name;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; that case
            // and a failed folder delete are ignored.
            try { server.Kill(); server.WaitForExit(); } catch (InvalidOperationException) { }
            try { Directory.Delete(dataFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("s3")]
    public class S3Collection : ICollectionFixture<S3Fixture> { }
}
