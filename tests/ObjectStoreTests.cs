/*
 * Tests myObjectStore against an object store that the settings address. xUnit builds a new
 * instance for each test, so each test gets its own store client, and the constructor first
 * empties the shared bucket. Tests that remove the bucket create it again before they end, because
 * every later test expects it to exist. Failures are reported through false or empty results and
 * the lastError text, not through exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace CityWorksService.Tests
{
    /// <summary>myObjectStore against the S3 stand-in (s3rver) that the settings name.</summary>
    public class ObjectStoreTests : IDisposable
    {
        private readonly myObjectStore store = new myObjectStore(Stands.Config.amzAccessKey, Stands.Config.amzSecretKey, Stands.Config.amzUrl);
        private readonly string bucket = Stands.Config.amzBucket;

        public ObjectStoreTests()
        {
            // getObjects returns a task; .Result blocks until the whole key list is read.
            foreach (string key in store.getObjects(bucket).Result)
                store.removeObject(bucket, key);
        }

        public void Dispose()
        {
            store.Close();
        }

        [Fact]
        public void BucketsAreCreatedListedAndRemoved()
        {
            // Only a bucket name that the hosts file maps can be reached: the store's own bucket.
            Assert.True(store.bucketExists(bucket));
            Assert.Contains(bucket, store.getBuckets());
            store.putObject(bucket, "plans/road.txt", Encoding.ASCII.GetBytes("road plan"), 60000);
            store.putObject(bucket, "readme.txt", Encoding.ASCII.GetBytes("read me"), 60000);
            // A bucket that still holds objects cannot be removed, so removeBucket returns false
            // until clearBucket has emptied it.
            Assert.False(store.removeBucket(bucket));
            Assert.True(store.clearBucket(bucket));
            Assert.Empty(store.getObjects(bucket).Result);
            Assert.True(store.bucketExists(bucket));
            Assert.True(store.removeBucket(bucket));
            Assert.False(store.bucketExists(bucket));
            // The bucket is created again at the end because the other tests in this class use it.
            Assert.True(store.createBucket(bucket));
            Assert.True(store.bucketExists(bucket));
        }

        [Fact]
        public void ObjectsArePutReadAndRemoved()
        {
            // The key is put with backslashes and read back with forward slashes, so putObject
            // turns backslashes into slashes. The overload with a timeout returns bool, while the
            // one without it returns the response, whose HttpStatusCode is checked.
            Assert.True(store.putObject(bucket, "public\\CUST\\1\\a.jpg", Encoding.ASCII.GetBytes("jpeg bytes"), 60000));
            Assert.Equal(System.Net.HttpStatusCode.OK, store.putObject(bucket, "notes.txt", Encoding.ASCII.GetBytes("text")).HttpStatusCode);
            Assert.Equal("jpeg bytes", Encoding.ASCII.GetString(store.getObject(bucket, "public/CUST/1/a.jpg", 60000)));
            Assert.Equal("text", Encoding.ASCII.GetString(store.getObject(bucket, "notes.txt", 0)));
            Assert.True(store.removeObject(bucket, "notes.txt"));
            // Reading a removed key returns an empty array, not null and not an exception.
            Assert.Empty(store.getObject(bucket, "notes.txt", 60000));
        }

        [Fact]
        public void ContentsAreListedByPrefixAndFolder()
        {
            store.putObject(bucket, "public/CUST/1/a.jpg", new byte[] { 1, 2, 3 }, 60000);
            store.putObject(bucket, "public/CUST/2/b.jpg", new byte[] { 4 }, 60000);
            store.putObject(bucket, "top.txt", new byte[] { 5 }, 60000);

            Assert.Equal(new[] { "public/CUST/1/a.jpg", "public/CUST/2/b.jpg", "top.txt" }, store.getObjects(bucket).Result);
            List<string> folders = new List<string>();
            // With the delimiter "/", the prefix is listed as a folder: nothing sits directly
            // under public/CUST, and the subfolder prefixes are added to the passed list.
            Assert.Empty(store.getContents(bucket, "public/CUST", "/", folders, false).Result);
            Assert.Equal(new[] { "public/CUST/1/", "public/CUST/2/" }, folders);
            // A prefix that starts with the bucket name and "/" has that part dropped. With detail
            // set to true, each entry reads as key|last-modified|size, so "3" is the byte count of
            // { 1, 2, 3 }.
            string detail = Assert.Single(store.getContents(bucket, bucket + "/public/CUST/1", "/", null, true).Result);
            string[] parts = detail.Split('|');
            Assert.Equal("public/CUST/1/a.jpg", parts[0]);
            Assert.Equal(DateTime.Today.Year, DateTime.Parse(parts[1]).Year);
            Assert.Equal("3", parts[2]);

            // Here the bucket name is followed by "-old", not "/", so it stays part of the key
            // prefix.
            store.putObject(bucket, bucket + "-old/c.jpg", new byte[] { 6 }, 60000);
            Assert.Equal(new[] { bucket + "-old/c.jpg" }, store.getContents(bucket, bucket + "-old", "/", null, false).Result);
        }

        [Fact]
        public void UrlIsPreSignedForTheKey()
        {
            string url = store.getURL(bucket, "public/CUST/1/a.jpg");
            // The URL uses the bucket as a host name, then the key path, then a query that carries
            // the signature and expiry.
            Assert.Contains("://" + bucket + ".s3.test:4568/public/CUST/1/a.jpg?", url);
            Assert.Contains("Signature=", url);
            Assert.Contains("Expires=", url);
        }

        [Fact]
        public void MissingBucketSetsLastError()
        {
            Assert.True(store.removeBucket(bucket));
            try
            {
                Assert.False(store.removeBucket(bucket));
                Assert.StartsWith("removeBucket - ", store.lastError);
                Assert.Contains("bucket does not exist", store.lastError);
            }
            finally
            {
                // The finally block recreates the bucket even if an assertion fails, so the later
                // tests still find it.
                store.createBucket(bucket);
            }

            // A store that cannot be reached gives an empty download, not an exception.
            myObjectStore down = new myObjectStore(Stands.Config.amzAccessKey, Stands.Config.amzSecretKey, "http://127.0.0.1:1");
            // Port 1 on the loopback address has nothing listening, so the request fails,
            // getObject returns an empty array, and lastError starts with the method name.
            Assert.Empty(down.getObject(bucket, "notes.txt", 0));
            Assert.StartsWith("getObject - ", down.lastError);
        }
    }
}
