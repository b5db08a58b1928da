/*
 * Keeps a local folder in step with an Aliyun OSS bucket by comparing file content.
 * CheckMd5_Aliyun first hashes the folder's files with MD5 into listMd5_Local. It then pages
 * through the bucket and queues, in listUpdate, each object whose lowercase ETag matches none of
 * those hashes. DownloadListUpdate fetches the queued keys, so it must run after CheckMd5_Aliyun.
 * DownloadSetup separately fetches just the .msi installer object from a fixed bucket, and each
 * method logs errors and reports false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Aliyun.OSS;
using System.Reflection;
using Ionic.Zip;

namespace DataBaseSYN
{
    public static class Updater
    {
        /// <summary>
        /// Hex MD5 digests of local files with no file names kept, so a bucket object counts as
        /// present if any local file has the same content.
        /// </summary>
        private static List<string> listMd5_Local = null;
        /// <summary>
        /// Object keys queued by CheckMd5_Aliyun; stays null until that method has run once.
        /// </summary>
        private static List<string> listUpdate = null;
        //获取本地文件Md5
        private static void GetLocalMd5(string path)
        {
            // Rebuilt on each call; if the folder can't be read the list stays empty, and every
            // bucket object then counts as changed.
            listMd5_Local = new List<string>();
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                // Only top-level files are hashed; subfolders are not walked.
                FileInfo[] FileArr = dir.GetFiles();
                foreach (FileInfo file in FileArr)
                {
                    try
                    {
                        // The running executable is read through the executing assembly, and
                        // Model.dll is opened with FileShare.ReadWrite so it can be hashed while
                        // another handle has it open for writing.
                        FileStream stream;
                        //程序本身
                        if (file.Name == "DataBaseSYN.exe")
                            stream = System.Reflection.Assembly.GetExecutingAssembly().GetFile("DataBaseSYN.exe");
                        else if (file.Name == "Model.dll")
                            stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        else
                            stream = new FileStream(file.FullName, FileMode.Open);
                        System.Security.Cryptography.MD5 md5 = new MD5CryptoServiceProvider();
                        byte[] resultByteArray = md5.ComputeHash(stream);
                        stream.Close();
                        StringBuilder returnStr = new StringBuilder();
                        for (int k = 0; k < resultByteArray.Length; ++k)
                        {
                            // Each byte becomes two lowercase hex digits, so 0x0A gives "0a" and a
                            // 16-byte digest gives 32 characters to compare with the lowercased
                            // ETag.
                            returnStr.Append(resultByteArray[k].ToString("x2"));
                        }
                        listMd5_Local.Add(returnStr.ToString());
                    }
                    catch (Exception ex)
                    {
                        // A file that fails is left out of the list, so a bucket object with its
                        // content will be queued.
                        Log.Write("GetLocalMd5: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("GetLocalMd5: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }
        }
        //比对服务器文件Md5
        public static bool CheckMd5_Aliyun(string pathLocal, string bucketName)
        {
            GetLocalMd5(pathLocal);
            listUpdate = new List<string>();
            string endpoint = "oss-cn-hangzhou.aliyuncs.com";
            string accessKeyId = "<ACCESS_KEY_ID>";
            string accessKeySecret = "<ACCESS_KEY_SECRET>";
            try
            {
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                ObjectListing listing = null;
                string nextMarker = string.Empty;
                // Each page starts at the previous page's NextMarker, beginning with an empty
                // marker, and the loop ends once a page is not truncated.
                do
                {
                    ListObjectsRequest reqs = new ListObjectsRequest(bucketName)
                    {
                        Marker = nextMarker,
                    };
                    listing = client.ListObjects(reqs);
                    // The installer object is never queued here; DownloadSetup fetches it.
                    foreach (OssObjectSummary summary in listing.ObjectSummaries)
                    {
                        //如果本地不存在，或者与服务器不匹配
                        if (!listMd5_Local.Contains(summary.ETag.ToLower()) && !summary.Key.Equals("数据云盾.msi"))
                        {
                            listUpdate.Add(summary.Key);
                        }
                    }
                    nextMarker = listing.NextMarker;
                } while (listing.IsTruncated);

            }
            catch (Exception ex)
            {
                Log.Write("CheckMd5_Aliyun: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }
            // If listing throws partway, keys queued from earlier pages still count, so true can
            // come back with a partial list.
            if (listUpdate.Count > 0)
                return true;
            return false;
        }
        //下载需要更新的文件列表
        public static bool DownloadListUpdate(string path, string bucketName)
        {
            // This check sits outside the try, so calling before CheckMd5_Aliyun throws on the
            // null list.
            if (listUpdate.Count == 0)
                return false;
            bool bSuccess = true;
            try
            {
                string endpoint = "oss-cn-hangzhou.aliyuncs.com";
                string accessKeyId = "<ACCESS_KEY_ID>";
                string accessKeySecret = "<ACCESS_KEY_SECRET>";

                foreach (string objectName in listUpdate)
                {
                    var filename = path + "\\" + objectName;
                    // Only path itself is created, so a key with a folder part needs that folder
                    // to exist, else File.Open throws and the catch ends the loop with false.
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string baseFull = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                    string fileFull = Path.GetFullPath(filename);
                    if (!fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Write("DownloadListUpdate: skipped object outside of update folder: " + objectName);
                        bSuccess = false;
                        continue;
                    }
                    filename = fileFull;
                    OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                    var getObjectRequest = new GetObjectRequest(bucketName, objectName);
                    var ossObject = client.GetObject(getObjectRequest);
                    using (var stream = ossObject.Content)
                    {
                        // FileMode.Create replaces any existing local file of that name.
                        using (var fs = File.Open(filename, FileMode.Create))
                        {
                            int length = 4 * 1024;
                            var buf = new Byte[length];
                            do
                            {
                                // Copying stops when Read returns 0 at the end of the object
                                // stream.
                                length = stream.Read(buf, 0, length);
                                fs.Write(buf, 0, length);
                            } while (length != 0);
                        }
                    }
                }
                return bSuccess;
            }
            catch (Exception ex)
            {
                Log.Write("DownloadListUpdate: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                return false;
            }
        }

        //下载安装包到指定目录
        public static bool DownloadSetup(string downloadPath)
        {
            try
            {
                string endpoint = "oss-cn-hangzhou.aliyuncs.com";
                string accessKeyId = "<ACCESS_KEY_ID>";
                string accessKeySecret = "<ACCESS_KEY_SECRET>";
                string bucketName = "our-update";
                string objectName = "数据云盾.msi";
                // downloadPath is not created here, so it must already exist.
                var localFileName = downloadPath + "\\" + objectName;
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                var getObjectRequest = new GetObjectRequest(bucketName, objectName);
                var ossObject = client.GetObject(getObjectRequest);
                using (var stream = ossObject.Content)
                {
                    using (var fs = File.Open(localFileName, FileMode.Create))
                    {
                        int length = 10 * 1024;
                        var buf = new Byte[length];
                        do
                        {
                            length = stream.Read(buf, 0, length);
                            fs.Write(buf, 0, length);
                        } while (length != 0);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write("DownloadSetup: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                return false;
            }
        }
    }
}
