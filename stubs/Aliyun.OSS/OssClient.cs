// Stand-in for the Aliyun OSS SDK and the OSS server, with only what DataBaseSYN calls.
// A bucket is the folder <current directory>/<endpoint>/<bucket>; an object is the file named by its key
// under it, with "%", "/" and "\" in the key written as %25, %2F and %5C so that any key is one file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private const int PageSize = 100;
        private readonly string root;

        /// <summary>
        /// The keys are ignored, so unlike OSS no request is refused for bad credentials.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            root = Path.Combine(Directory.GetCurrentDirectory(), endpoint);
        }

        private string Bucket(string bucketName)
        {
            string folder = Path.Combine(root, bucketName);
            if (!Directory.Exists(folder))
                throw new InvalidOperationException("NoSuchBucket: " + bucketName);
            return folder;
        }

        private static string FileName(string key)
        {
            return key.Replace("%", "%25").Replace("/", "%2F").Replace("\\", "%5C");
        }

        public ObjectListing ListObjects(ListObjectsRequest request)
        {
            string folder = Bucket(request.BucketName);
            string marker = request.Marker ?? "";
            List<string> keys = Directory.GetFiles(folder)
                .Select(file => Path.GetFileName(file).Replace("%5C", "\\").Replace("%2F", "/").Replace("%25", "%"))
                .Where(key => string.CompareOrdinal(key, marker) > 0)
                .OrderBy(key => key, StringComparer.Ordinal)
                .ToList();
            ObjectListing listing = new ObjectListing();
            using (MD5 md5 = MD5.Create())
            {
                foreach (string key in keys.Take(PageSize))
                {
                    byte[] hash = md5.ComputeHash(File.ReadAllBytes(Path.Combine(folder, FileName(key))));
                    listing.ObjectSummaries.Add(new OssObjectSummary { Key = key, ETag = BitConverter.ToString(hash).Replace("-", "") });
                }
            }
            listing.IsTruncated = keys.Count > PageSize;
            listing.NextMarker = listing.IsTruncated ? keys[PageSize - 1] : null;
            return listing;
        }

        public OssObject GetObject(GetObjectRequest request)
        {
            string file = Path.Combine(Bucket(request.BucketName), FileName(request.Key));
            if (!File.Exists(file))
                throw new InvalidOperationException("NoSuchKey: " + request.Key);
            return new OssObject { Content = File.OpenRead(file) };
        }

        public void PutObject(PutObjectRequest request)
        {
            string file = Path.Combine(Bucket(request.BucketName), FileName(request.Key));
            // Writes straight into the object's file, so a copy that fails leaves a partial
            // object, unlike OSS, where a failed upload stores nothing.
            using (FileStream fs = File.Create(file))
                request.Content.CopyTo(fs);
        }
    }

    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName) { BucketName = bucketName; }
        public string BucketName { get; private set; }
        public string Marker { get; set; }
    }

    public class ObjectListing
    {
        public List<OssObjectSummary> ObjectSummaries { get; } = new List<OssObjectSummary>();
        public string NextMarker { get; set; }
        public bool IsTruncated { get; set; }
    }

    public class OssObjectSummary
    {
        public string Key { get; set; }
        public string ETag { get; set; }
    }

    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key) { BucketName = bucketName; Key = key; }
        public string BucketName { get; private set; }
        public string Key { get; private set; }
    }

    public class OssObject
    {
        public Stream Content { get; set; }
    }

    public class PutObjectRequest
    {
        public PutObjectRequest(string bucketName, string key, Stream content) { BucketName = bucketName; Key = key; Content = content; }
        public string BucketName { get; private set; }
        public string Key { get; private set; }
        public Stream Content { get; private set; }
    }
}
