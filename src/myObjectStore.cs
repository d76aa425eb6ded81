/*
 * Wraps an AmazonS3Client pointed at the S3-compatible endpoint in theURL to list, upload,
 * download and delete buckets and objects. Each operation first calls createClient, which builds
 * the client once and reuses it until Close disposes it. Bucket names are lowercased before they
 * are sent. A caught AmazonS3Exception becomes a false, empty or default result plus a message in
 * lastError instead of being thrown. putObject and getObject run async calls on the thread pool
 * and poll them in 100 ms steps, optionally giving up after a time limit.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using System.Net;
using Amazon;
using Amazon.Util;
using Amazon.S3;
using Amazon.S3.Model;

public class myObjectStore
{
    public string theURL;
    private string _accessKey;
    private string _secretKey;
    private AmazonS3Client _client;
    /// <summary>
    /// Holds the last error as "function - message". Only getBuckets clears it before running, so
    /// in other cases it may describe an earlier call.
    /// </summary>
    private string _lastError = string.Empty;
	public bool Abort = false;
	/// <summary>
	/// Count of common prefixes plus objects returned across all pages of the most recent
	/// getContents call.
	/// </summary>
	public int getCounter = 0;

    public myObjectStore()
    {

    }

    public myObjectStore (string pAccKey, string pSecretKey, string pUrl)
    {
 		// ServicePointManager.SecurityProtocol is process-wide, so this setting affects every
 		// other HttpWebRequest-based connection in the process too.
 		ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

		_accessKey = pAccKey;
        _secretKey = pSecretKey;
        theURL = pUrl;
    }

    public void Close ()
    {
        if (_client != null)
        {
            _client.Dispose();
            _client = null;
        }
    }

    public string accessKey
    {
        get { return _accessKey; }
        set { _accessKey = value; }
    }

    public string secretKey
    {
        get { return _secretKey; }
        set { _secretKey = value; }
    }

    public string lastError
    {
        get { return _lastError; }
    }

	private void setLastError (AmazonS3Exception ex, string function)
	{
		_lastError = ex.Message;
		
		if (ex.Message == string.Empty && ex.InnerException != null)
		{
			// usually WebException or IOException
			_lastError = ex.InnerException.Message;
		}
		
		// For example, an exception with the message Access Denied raised in getBuckets gives
		// "getBuckets - Access Denied".
		_lastError = function + " - " + _lastError;
	}

    /// <summary>
    /// Only AmazonS3Exception is caught, so any other failure while building the client reaches the
    /// caller. Abort is cleared on every call, whether or not a client was built, and the return
    /// value says whether a client now exists.
    /// </summary>
    public bool createClient ()
    {
        if (_client == null)
        {
            try
            {
                AmazonS3Config s3Config = new AmazonS3Config();
                s3Config.ServiceURL = theURL;
                _client = new AmazonS3Client(_accessKey, _secretKey, s3Config);
            }
            catch (AmazonS3Exception ex)
            {
                setLastError(ex, "createClient");
            }
        }
			
		Abort = false;
		
        return _client != null ? true : false;
    }

    public List<string> getBuckets ()
    {
        List<string> rc = new List<string>();

        try
        {
            _lastError = string.Empty;
            createClient();
            foreach (S3Bucket theBucket in _client.ListBuckets().Buckets)
            {
                rc.Add(theBucket.BucketName);
            }
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "getBuckets");
        }

        return rc;
    }

    /// <summary>
    /// Lists every key in the bucket. The empty prefix and delimiter mean no folder grouping and no
    /// detail suffix.
    /// </summary>
    public async Task<List<string>> getObjects (string bucket)
    {
        return await getContents(bucket, string.Empty, string.Empty, null, false);
    }

	/// <summary>
    /// Returns objects starting with prefix using delimeter (normally "/")
    /// If folder list is provided, then common prefixes are returned in that list
    /// If details are requested then each string in list is postfixed with format: |LastModified|Size
    /// </summary>
    public async Task<List<string>> getContents (string bucket, string pfx, string delim, List<string> folders, bool details)
    {
        List<string> rc = new List<string>();

        try
        {
            getCounter = 0;
            createClient();

            // get all objects
            ListObjectsV2Request reqO = new ListObjectsV2Request();

            // For example, bucket Photos with pfx photos/trees and delimiter / gives BucketName
            // photos and, after the two steps below, Prefix trees/.
            reqO.BucketName = bucket.ToLower();
            
            // remove bucket name from prefix - may have slipped in
            if (pfx.ToLower().StartsWith(bucket.ToLower() + "/"))
            {
                pfx = pfx.Substring(bucket.Length + 1);
            }
            if (pfx != string.Empty)
            {
                // With an empty delimiter, EndsWith always returns true, so nothing is appended.
                if (!pfx.EndsWith(delim))
                {
                    pfx += delim;
                }
                reqO.Prefix = pfx;
            }

            // An empty delimiter turns grouping off, so every key under the prefix comes back as
            // an object.
            reqO.Delimiter = delim;

            do
            {
                List<string> res = null;

                ListObjectsV2Response respO = await _client.ListObjectsV2Async(reqO);
                
                getCounter += (respO.CommonPrefixes.Count + respO.S3Objects.Count);
                
                // folders first
                res = folders != null ? folders : rc;
                // Common prefixes go into the caller's folders list when one is given; otherwise
                // they are mixed into the result with the object keys.
                foreach (string folder in respO.CommonPrefixes)
                {
                    res.Add(folder);
                }
                
                // objects
                res = rc;
                foreach (S3Object obj in respO.S3Objects)
                {
                    string objName = obj.Key;
                    
                    // postfix size if requested
                    if (details)
                    {
                        // For example, key a.jpg becomes a.jpg|yyyy-MM-dd HH:mm:ss|2048, holding
                        // the object's modification time and size in bytes.
                        objName += "|" + obj.LastModified.ToString("yyyy-MM-dd HH:mm:ss") + "|" + obj.Size.ToString();
                    }

                    res.Add(objName);
                }

                // Pages are requested until IsTruncated is false; setting reqO to null ends the
                // loop.
                if (respO.IsTruncated)
                {
                    reqO.ContinuationToken = respO.NextContinuationToken;
                }
                else
                {
                    reqO = null;
                }
            } while (reqO != null);
        }
        catch (AmazonS3Exception ex)
        {
            // A failure partway through the listing keeps the entries already added to rc and
            // folders.
            setLastError(ex, "getObjects");
        }

        return rc;
    }	

	/// <summary>
	/// Blocks with no time limit until the upload finishes; returns null when the task faulted or was cancelled.
	/// </summary>
	public PutObjectResponse putObject (string bucket, string objectName, byte[] data)
	{
		PutObjectResponse ret = null;
		
		Task<PutObjectResponse> t = Task.Run(() => addObject(bucket, objectName, data));
		DateTime startT = DateTime.UtcNow;
		
		while(!t.IsCompleted)
		{
			// Waits up to 100 ms on each pass; the loop runs until the task completes.
			Task.WaitAny(new Task[] { t }, 100);
		}
		
		// addObject catches AmazonS3Exception and returns an empty response, so a completed task
		// alone does not show that the upload succeeded.
		if (t.Status == TaskStatus.RanToCompletion)
		{
			ret = t.Result;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Returns true only when the upload finishes within delayMs (no limit when delayMs is 0 or
	/// less) and the response status is 200 OK. On timeout the upload task is not cancelled and
	/// keeps running in the background.
	/// </summary>
	public bool putObject (string bucket, string objectName, byte[] data, int delayMs)
	{
		bool ret = true;
		
		Task<PutObjectResponse> t = Task.Run(() => addObject(bucket, objectName, data));
		DateTime startT = DateTime.UtcNow;
		
		while(!t.IsCompleted)
		{
			Task.WaitAny(new Task[] { t }, 100);
			
			if (delayMs > 0)
			{
				if (DateTime.UtcNow.Subtract(startT).TotalMilliseconds > (double)delayMs)
				{
					ret = false;
					break;
				}
			}
		}
		
		if (ret && t.Status == TaskStatus.RanToCompletion)
		{
			ret = t.Result.HttpStatusCode == HttpStatusCode.OK;
		}
		
		// A faulted or cancelled task fails this check even though ret was not cleared above.
		return ret && t.Status == TaskStatus.RanToCompletion;
    
	}
	
	public async Task<PutObjectResponse> addObject (string bucket, string objectName, byte[] data)
	{
		PutObjectResponse resp = new PutObjectResponse();
		
		try
		{
			createClient();
			
			PutObjectRequest req = new PutObjectRequest();
			req.BucketName = bucket.ToLower();
			// Backslash paths become slash-separated keys, so dir\img.png is stored as
			// dir/img.png.
			req.Key = objectName.Replace ('\\', '/');

			req.InputStream = new MemoryStream(data, false);
			// AutoCloseStream lets the SDK close the MemoryStream once the upload is done.
			req.AutoCloseStream = true;

			// The extension match is case-sensitive, so .JPG or .jpeg falls through to text/plain.
			switch (Path.GetExtension(objectName))
			{
				case ".jpg":
					req.ContentType = "image/jpeg"; 
					break;
					
				case ".png":
					req.ContentType = "image/png"; 
					break;
					
				case ".gif":
					req.ContentType = "image/gif";
					break;
					
				case ".bmp":
					req.ContentType = "image/bmp";
					break;
					
				default:
					req.ContentType = "text/plain";
					break;
			}
			
			resp = await _client.PutObjectAsync(req);
		}
		catch (AmazonS3Exception ex)
		{
			setLastError(ex, "addObject");
		}
		
		// After an AmazonS3Exception this is the empty response created at the start.
		return resp;
	}
	
    public bool bucketExists (string bucket)
    {
        bool ret = false;

        try
        {
            createClient();

            string bucketName = bucket.ToLower();
            foreach (S3Bucket theBucket in _client.ListBuckets().Buckets)
            {
                // Compares exactly against the lowercased name, so a listed bucket whose name has
                // uppercase letters does not match.
                if (theBucket.BucketName == bucketName)
                {
                    ret = true;
                    break;
                }
            }
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "bucketExists");
        }

        return ret;
    }

    public bool createBucket (string bucket)
    {
        bool ret = false;

        try
        {
            createClient();
            _client.PutBucket(bucket.ToLower());
            ret = true;
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "createBucket");
        }

        return ret;
    }

    public bool removeBucket (string bucket)
    {
        bool ret = false;

        try
        {
            createClient();
            _client.DeleteBucket(bucket.ToLower());
            ret = true;
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "removeBucket");
        }

        return ret;
    }

    /// <summary>
    /// Returns an empty array on any handled failure or on timeout; a delayMs of 0 or less waits
    /// without limit.
    /// </summary>
    public byte[] getObject (string bucket, string objectName, int delayMs)
    {
        byte[] data = new byte [0];

        try
        {
            Task<GetObjectResponse> t = Task.Run(() => retrieveObject(bucket, objectName));
            bool timedOut = false;
            DateTime startT = DateTime.UtcNow;
			
			while(!t.IsCompleted)
			{
				Task.WaitAny(new Task[] { t }, 100);
                if (delayMs > 0)
                {
                    if (DateTime.UtcNow.Subtract(startT).TotalMilliseconds > (double)delayMs)
                    {
                        timedOut = true;
                        break;
                    }
                }
			}

            // t.Result waits for the task if it is still running and rethrows a fault as an
            // AggregateException, which is caught below. ResponseStream is null when
            // retrieveObject caught an AmazonS3Exception and returned its empty response.
            if (t.Result.ResponseStream != null)
            {
                if (!timedOut && t.Status != TaskStatus.Faulted)
                {
                    using (Stream stream = t.Result.ResponseStream)
                    {
                        // The buffer size comes from stream.Length. Read may return fewer bytes
                        // than requested, so reading repeats; 10 bytes might arrive as 4 and then
                        // 6.
                        data = new byte[stream.Length];
                        int bytesRead = 0;
                        while (bytesRead < stream.Length)
                        {
                            bytesRead += stream.Read(data, bytesRead, Convert.ToInt32(stream.Length) - bytesRead);
                        }
                    }
                }

                // The stream is closed here even when the data was skipped after a timeout.
                t.Result.ResponseStream.Close();
            }
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "getObject");
        }
        catch (AggregateException ex)
        {
            // The download task faulted or was cancelled.
            _lastError = "getObject - " + ex.InnerException.Message;
        }

        return data;
    }

    /// <summary>
    /// Returns the SDK response with an open ResponseStream that the caller must close, or an empty
    /// response with no stream after an AmazonS3Exception.
    /// </summary>
    public async Task<GetObjectResponse> retrieveObject (string bucket, string objectName)
    {
        GetObjectResponse resp = new GetObjectResponse();

        try
        {
            createClient();

            GetObjectRequest req = new GetObjectRequest();
            req.BucketName = bucket.ToLower();
            req.Key = objectName;
            resp = await _client.GetObjectAsync(req);
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "retrieveObject");
        }

        return resp;
    }

    public bool removeObject (string bucket, string objectName)
    {
        bool ret = false;

        try
        {
            createClient();
            // ret becomes true once DeleteObject returns without an AmazonS3Exception.
            _client.DeleteObject(bucket.ToLower(), objectName);
            ret = true;
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "removeObject");
        }

        return ret;
    }

    public bool clearBucket (string bucket)
    {
        bool rc = false;

        try
        {
            createClient();
            string bucketName = bucket.ToLower();

            // Blocks until the full key listing is ready, then deletes the keys one at a time. If
            // the listing failed partway, only the keys already gathered are deleted and rc is
            // still set to true.
            foreach (string objectName in getObjects(bucketName).Result)
            {
                _client.DeleteObject(bucketName, objectName);
            }
            rc = true;
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "clearBucket");
        }

        return rc;
    }

    // in case you want to do a manual GET
    public string getURL (string bucket, string key)
    {
        // Returns an empty string when signing fails. GetPreSignedURL builds the URL locally from
        // the keys without contacting the server.
        string rc = string.Empty;

        try
        {
            createClient();

            // Pre-Signed URL
            GetPreSignedUrlRequest request = new GetPreSignedUrlRequest();
            request.BucketName = bucket.ToLower();
            request.Key = key;
            request.Expires = System.DateTime.Now.AddYears(100); // to never expire

            // Get the URL
            rc = _client.GetPreSignedURL(request);
        }
        catch (AmazonS3Exception ex)
        {
            setLastError(ex, "getURL");
        }
        catch (ArgumentException ex)
        {
            // Signature version 4 refuses an expiry beyond seven days.
            _lastError = "getURL - " + ex.Message;
        }

        return rc;
    }
}
