/*
 * Reports licence and log state for this client through Client.Post requests built as PostModel
 * objects, and keeps the returned licence data in the shared static keyInfo fields. GetInfo fills
 * those fields. CheckValidity, UploadLog, CheckUploadLog and DeleteUploadLog then send
 * keyInfo.DataBaseSYNID and keyInfo.DiskID_Local, so they rely on those values being set first.
 * GetHardwareID reads disk, processor, network and board identifiers through WMI, caches the disk
 * serial encrypted by EncryptTemp in application settings, and hashes the joined values with
 * GetStringMd5. Every method catches its own exceptions and writes a Log entry, and methods with a
 * result return an empty string, null or false instead of throwing.
 */
using System;
using System.IO;
using System.Management;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Ionic.Zip;
using System.Linq;
using Model;
using System.Threading;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Http;
using Aliyun.OSS;


namespace DataBaseSYN
{
    /// <summary>
    /// 服务器检查
    /// </summary>
    public static class DES
    {
        /// <summary>
        /// 获取许可手机
        /// </summary>
        /// <returns></returns>
        public static string GetPhone(int DataBaseSYNID)
        {
            // Sends a "phone" request and returns FCustomerPhone from the reply. An ID of 0, a
            // reply carrying an Error, and any exception all yield an empty string, so a caller
            // cannot tell a missing phone from a failed call.
            try
            {
                // An ID of 0 returns before any network call is made.
                if (DataBaseSYNID == 0) { return ""; }
                PostModel model = new PostModel();
                model.Type = "phone";
                model.FDataBaseSYNID = DataBaseSYNID;
                // The reply object returned by Client.Post replaces the request model, so every
                // field read below comes from the server.
                model = (PostModel)Client.Post(model);
                // A null or empty Error marks success.
                if (string.IsNullOrEmpty(model.Error))
                {
                    return model.FCustomerPhone;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Log.Write("GetPhone: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                return "";
            }

        }

        /// <summary>
        /// 得到DataBaseSYNID、客户姓名、客户邮箱、到期时间、到期时间、容量
        /// </summary>
        /// <returns></returns>
        public static bool GetInfo(int DataBaseSYNID, string type)
        {
            // The type argument is sent as the request Type, and FCode carries the local disk code
            // along with the ID. When the reply has no Error, the licence fields in keyInfo are
            // overwritten from the reply, and upload and expire are derived from DateNow and
            // Validity.
            try
            {
                if (DataBaseSYNID == 0) { return false; }
                PostModel model = new PostModel();
                model.Type = type;
                model.FDataBaseSYNID = DataBaseSYNID;
                model.FCode = keyInfo.DiskID_Local;
                model = (PostModel)Client.Post(model);
                if (string.IsNullOrEmpty(model.Error))
                {
                    keyInfo.DataBaseSYNID = model.FDataBaseSYNID;
                    keyInfo.CustomerName = model.FCustomerName;
                    keyInfo.CustomerEmail = model.FCustomerEmail;
                    keyInfo.CustomerPhone = model.FCustomerPhone;
                    keyInfo.Validity = model.FValidity;
                    keyInfo.sizeTotal = model.FSize;
                    keyInfo.ConsigneeName = model.FConsigneeName;
                    keyInfo.ConsigneePhone = model.FConsigneePhone;
                    keyInfo.ConsigneeEmail = model.FConsigneeEmail;

                    keyInfo.DateNow = model.DateNow;
                    keyInfo.Bucket = model.FBucket;

                    // Only three bucket names map to a regional OSS endpoint. Any other bucket
                    // leaves keyInfo.Endpoint at the value it already held.
                    switch (model.FBucket)
                    {
                        case "data-yd-shanghai":
                            keyInfo.Endpoint = "oss-cn-shanghai.aliyuncs.com";
                            break;
                        case "data-yd-beijing":
                            keyInfo.Endpoint = "oss-cn-beijing.aliyuncs.com";
                            break;
                        case "data-yd-shenzhen":
                            keyInfo.Endpoint = "oss-cn-shenzhen.aliyuncs.com";
                            break;
                        default:
                            break;
                    }

                    // default(DateTime) means the reply carried no date. A missing server date or
                    // a missing validity date both block upload and mark the licence expired, and
                    // strDate shows the failure text in place of the missing date.
                    if (keyInfo.DateNow == default(DateTime))
                    {
                        keyInfo.strDate = "当前日期：获取失败    许可有效日期：获取失败";
                        keyInfo.upload = false;
                        keyInfo.expire = true;
                    }
                    else if (keyInfo.Validity == default(DateTime))
                    {
                        keyInfo.strDate = "当前日期：" + keyInfo.DateNow.ToString("yyyy-MM-dd") + "    许可有效日期：获取失败";
                        keyInfo.upload = false;
                        keyInfo.expire = true;
                    }
                    else
                    {
                        keyInfo.strDate = "当前日期：" + keyInfo.DateNow.ToString("yyyy-MM-dd") + "    许可有效日期：" + keyInfo.Validity.ToString("yyyy-MM-dd");
                        // The comparison is strict and includes the time of day. If Validity and
                        // DateNow are the same instant, upload is false and expire is true.
                        if (keyInfo.Validity > keyInfo.DateNow)
                        {
                            keyInfo.upload = true;
                            keyInfo.expire = false;
                        }
                        else
                        {
                            keyInfo.upload = false;
                            keyInfo.expire = true;
                        }
                    }
                    // True only means the server answered without an Error, not that the licence
                    // is valid; callers must read keyInfo.upload or keyInfo.expire for that.
                    return true;
                }
                else
                {
                    // On an Error reply only DateNow is copied. Every other keyInfo field keeps
                    // its previous value.
                    keyInfo.DateNow = model.DateNow;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A fixed parse-failure text is logged in place of ex.Message.
                Log.Write("GetInfo: " + ex.TargetSite + "\r\n Message: " + "许可信息解析失败");
                return false;
            }
        }

        /// <summary>
        /// 获取文件MD5值
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetFileMd5(string filePath)
        {
            // Hashes the whole file with MD5 and returns the 16-byte digest as 24 Base64
            // characters, unlike GetStringMd5, which returns lowercase hex. Returns null if the
            // file cannot be opened or read.
            try
            {
                // This constructor asks for read-write access and shares only reads. It therefore
                // needs write permission, and it fails if another handle has the file open for
                // writing.
                FileStream file = new FileStream(filePath, FileMode.Open);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                return Convert.ToBase64String(retVal);
            }
            catch (Exception ex)
            {
                Log.Write("GetFileMd5: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// 获取字符串MD5值
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetStringMd5(string str)
        {
            // Encodes the string as GB2312 before hashing, so the same text hashes differently
            // than it would as UTF-8 bytes. The result is 32 lowercase hex characters, two per
            // byte.
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(System.Text.Encoding.GetEncoding("gb2312").GetBytes(str));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in retVal)
                {
                    // "x2" pads each byte to two digits, for example 0x0A becomes "0a", which
                    // keeps the length fixed at 32.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                Log.Write("GetStringMd5: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string DecryptTemp(string val)
        {
            // Reverses EncryptTemp. It Base64-decodes val, decrypts with Rijndael in CBC mode
            // using the same key and IV, and strips the trailing NUL characters left by zero
            // padding. Invalid Base64 or a failed decryption ends in the catch and returns an
            // empty string.
            try
            {
                //待解密的密钥
                byte[] keyArray = System.Text.UTF8Encoding.UTF8.GetBytes("KEY_PLACEHOLDER1");
                byte[] ivArray = System.Text.UTF8Encoding.UTF8.GetBytes("KEY_PLACEHOLDER1");

                byte[] toEncryptArray;
                // With zero padding, the decoded bytes must fill whole 16-byte blocks. Otherwise
                // TransformFinalBlock throws and the method returns an empty string.
                toEncryptArray = Convert.FromBase64String(val);

                RijndaelManaged rDel = new RijndaelManaged();
                rDel.Key = keyArray;
                rDel.IV = ivArray;
                rDel.Mode = CipherMode.CBC;
                rDel.Padding = PaddingMode.Zeros;

                ICryptoTransform cTransform = rDel.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                string s = System.Text.Encoding.UTF8.GetString(resultArray);
                // Zero padding fills the last block with 0x00 bytes, which decode as NUL
                // characters. For example, a 5-byte plaintext comes back as 5 characters followed
                // by 11 NULs before this loop removes them.
                while (s.EndsWith("\0"))
                {
                    s = s.Substring(0, s.Length - 1);
                }
                return s;
            }
            catch (Exception ex)
            {
                Log.Write("DecryptTemp: " + ex.TargetSite + "\r\n Message: " + "解密失败");
                return "";
            }
        }
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string EncryptTemp(string val)
        {
            // Produces the Base64 text that DecryptTemp reads, so both methods must keep the same
            // key, IV, mode and padding. Trailing NULs are stripped first because DecryptTemp
            // removes them anyway and they could not survive the round trip.
            try
            {
                while (val.EndsWith("\0"))
                {
                    val = val.Substring(0, val.Length - 1);
                }

                //待加密的密钥
                byte[] keyArray = System.Text.UTF8Encoding.UTF8.GetBytes("KEY_PLACEHOLDER1");
                byte[] ivArray = System.Text.UTF8Encoding.UTF8.GetBytes("KEY_PLACEHOLDER1");

                byte[] toEncryptArray;
                // The UTF-8 bytes are padded with zeros up to the next 16-byte boundary, and input
                // already on a boundary gets no extra block. For example, 16 bytes encrypt to 16
                // bytes, while 17 bytes encrypt to 32.
                toEncryptArray = System.Text.UTF8Encoding.UTF8.GetBytes(val);

                RijndaelManaged rDel = new RijndaelManaged();
                rDel.Key = keyArray;
                rDel.IV = ivArray;
                rDel.Mode = CipherMode.CBC;
                rDel.Padding = PaddingMode.Zeros;

                ICryptoTransform cTransform = rDel.CreateEncryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                // The ciphertext is returned as Base64, for example one 16-byte block becomes 24
                // characters.
                return Convert.ToBase64String(resultArray, 0, resultArray.Length);

            }
            catch (Exception ex)
            {
                Log.Write("EncryptTemp: " + ex.TargetSite + "\r\n Message: " + "加密失败");
                return "";
            }
        }

        /// <summary>
        /// 获取硬件ID号
        /// </summary>
        /// <returns></returns>
        public static string GetHardwareID()
        {
            // Builds a machine fingerprint from four values, each starting at "0": disk serial,
            // processor ID, MAC address and baseboard serial. Each value has its own retry loop.
            // The four are joined in that fixed order, hashed by GetStringMd5 and uppercased, so
            // changing the order or any default changes every fingerprint. If hashing returns
            // null, ToUpper throws and the outer catch returns an empty string.
            try
            {
                int Attempt;
                string diskId = string.Empty;
                int temp;

                Log.Write("获取DISKID");
                //获取DisKID
                string strDiskID = "0";
                Attempt = 1;
                while (true)
                {
                    try
                    {
                        // A stored setting of "0" means no disk serial has been cached yet. The
                        // first successful read is encrypted and saved, and later calls decrypt
                        // the cached value instead of querying WMI.
                        if (Properties.Settings.Default.DiskID_0 == "0")
                        {
                            ManagementClass cimobject2 = new ManagementClass("Win32_PhysicalMedia");
                            ManagementObjectCollection moc2 = cimobject2.GetInstances();
                            // Only the first Win32_PhysicalMedia instance is used. A null
                            // SerialNumber throws here and leads to the retry branch.
                            foreach (ManagementObject mo2 in moc2)
                            {
                                strDiskID = mo2.Properties["SerialNumber"].Value.ToString().Trim();
                                // A serial of eight characters or fewer is replaced by "0". That
                                // "0" is still encrypted and cached, so later runs return "0"
                                // without querying WMI again.
                                if (strDiskID.Length <= 8) strDiskID = "0";
                                Properties.Settings.Default.DiskID_0 = DES.EncryptTemp(strDiskID);
                                Properties.Settings.Default.Save();
                                break;
                            }
                        }
                        else
                        {
                            // If decryption fails, DecryptTemp returns an empty string, and that
                            // empty string becomes the disk part of the fingerprint.
                            strDiskID = DES.DecryptTemp(Properties.Settings.Default.DiskID_0);
                        }
                        Log.Write("DISKID:" + strDiskID);
                        break;
                    }
                    catch
                    {
                        // Attempts 1 to 3 each wait 10 seconds and retry, so a persistent failure
                        // costs four tries and 30 seconds before the disk part falls back to "0".
                        if (Attempt <= 3)
                        {
                            Log.Write("GetHardwareID: DISKID获取失败" + Attempt + "次，10秒后再次尝试");
                            temp = Attempt;
                            Attempt = temp + 1;
                            Thread.Sleep(10000);
                            continue;
                        }
                        else
                        {
                            strDiskID = "0";
                            break;
                        }
                    }
                }
                //获取CPUID
                Log.Write("获取CPUID");
                string strProcessorId = "0";
                Attempt = 1;
                while (true)
                {
                    try
                    {
                        ManagementClass cimobject = new ManagementClass("Win32_Processor");
                        ManagementObjectCollection moc = cimobject.GetInstances();
                        foreach (ManagementObject mo in moc)
                        {
                            strProcessorId = mo.Properties["ProcessorId"].Value.ToString();
                            Log.Write("CPUID:" + strProcessorId);
                            break;
                        }
                        break;
                    }
                    catch
                    {
                        // Same retry rule as the disk loop but with 3-second waits: up to four
                        // tries and 9 seconds of waiting, after which strProcessorId stays "0".
                        if (Attempt <= 3)
                        {
                            Log.Write("GetHardwareID: CPUID获取失败" + Attempt + "次，3秒后再次尝试");
                            temp = Attempt;
                            Attempt = temp + 1;
                            Thread.Sleep(3000);
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                //获取MACID
                Log.Write("获取MACID");
                string Mac = "0";
                Attempt = 1;
                while (true)
                {
                    try
                    {
                        ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
                        ManagementObjectCollection queryCollection = query.Get();
                        // Only the first adapter configuration returned is examined. If that
                        // adapter is not IP-enabled, Mac stays "0".
                        foreach (ManagementObject mo in queryCollection)
                        {
                            if (mo["IPEnabled"].ToString() == "True")
                                Mac = (mo["MacAddress"].ToString());
                            Log.Write("MACID:" + Mac);
                            break;
                        }
                        break;
                    }
                    catch
                    {
                        if (Attempt <= 3)
                        {
                            Log.Write("GetHardwareID: MACID获取失败" + Attempt + "次，3秒后再次尝试");
                            temp = Attempt;
                            Attempt = temp + 1;
                            Thread.Sleep(3000);
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                //获取BIOSID
                Log.Write("获取BIOSID");
                string BIOSid = "0";
                Attempt = 1;
                while (true)
                {
                    try
                    {
                        // The value read is the serial number of the first Win32_BaseBoard
                        // instance.
                        ManagementObjectSearcher win32BaseBoard = new ManagementObjectSearcher("Select * From Win32_BaseBoard");
                        foreach (ManagementObject moBoard in win32BaseBoard.Get())
                        {
                            BIOSid = moBoard["SerialNumber"].ToString().Trim();
                            Log.Write("BIOSID:" + BIOSid);
                            break;
                        }
                        break;
                    }
                    catch
                    {
                        if (Attempt <= 3)
                        {
                            Log.Write("GetHardwareID: BIOSID获取失败" + Attempt + "次，3秒后再次尝试");
                            temp = Attempt;
                            Attempt = temp + 1;
                            Thread.Sleep(3000);
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // For example, values D, P, M and B are hashed as the single string "DPMB".
                return GetStringMd5((strDiskID + strProcessorId + Mac + BIOSid)).ToUpper();
            }
            catch (Exception ex)
            {
                Log.Write("GetHardwareID: " + ex.TargetSite + "\r\n Message: " + ex.Message);

                return "";
            }
        }

        /// <summary>
        /// 检查过期
        /// </summary>
        /// <returns></returns>
        public static bool CheckValidity()
        {
            // Refreshes DateNow and Validity with a "date" request and returns true only when
            // Validity is strictly later than DateNow. The reply is judged only by its dates, not
            // by model.Error, and keyInfo.expire is left as GetInfo last set it.
            try
            {
                PostModel model = new PostModel();
                model.Type = "date";
                model.FDataBaseSYNID = keyInfo.DataBaseSYNID;
                model.FCode = keyInfo.DiskID_Local;
                model = (PostModel)Client.Post(model);
                // Both dates are overwritten before they are checked, so a reply without dates
                // also replaces previously known values.
                keyInfo.DateNow = model.DateNow;
                keyInfo.Validity = model.FValidity;
                if (keyInfo.DateNow == default(DateTime))
                {
                    keyInfo.strDate = "当前日期：获取失败    许可有效日期：获取失败";
                    keyInfo.upload = false;
                    return false;
                }
                else if (keyInfo.Validity == default(DateTime))
                {
                    keyInfo.strDate = "当前日期：" + keyInfo.DateNow.ToString("yyyy-MM-dd") + "    许可有效日期：获取失败";
                    keyInfo.upload = false;
                    return false;
                }
                else
                {
                    keyInfo.strDate = "当前日期：" + keyInfo.DateNow.ToString("yyyy-MM-dd") + "    许可有效日期：" + keyInfo.Validity.ToString("yyyy-MM-dd");
                    if (keyInfo.Validity > keyInfo.DateNow)
                    {
                        keyInfo.upload = true;
                        return true;

                    }
                    else
                    {
                        keyInfo.upload = false;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, strDate is set to an empty string rather than a failure
                // message, and upload is blocked.
                Log.Write("CheckValidity: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                keyInfo.strDate = "";
                keyInfo.upload = false;
                return false;
            }

        }

        /// <summary>
        /// 上传日志
        /// </summary>
        /// <param name="FValue"></param>
        public static void UploadLog(string FValue)
        {
            // Sends FValue as an uploadLog request tagged with this client's ID and disk code.
            // Errors are only logged, so the caller gets no failure signal.
            try
            {
                PostModel model = new PostModel();
                model.Type = "uploadLog";
                model.FDataBaseSYNID = keyInfo.DataBaseSYNID;
                model.FCode = keyInfo.DiskID_Local;
                model.FValue = FValue;
                model = (PostModel)Client.Post(model);
                if (!string.IsNullOrEmpty(model.Error))
                {
                    Log.Write("UploadLog: " + model.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Write("UploadLog: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }




        }


        /// <summary>
        /// Posts zipName with Type CheckUploadLog. Returns false on an Error reply or an exception,
        /// and true otherwise.
        /// </summary>
        public static bool CheckUploadLog(string zipName)
        {
            try
            {
                PostModel model = new PostModel();
                model.Type = "CheckUploadLog";
                model.FDataBaseSYNID = keyInfo.DataBaseSYNID;
                model.FCode = keyInfo.DiskID_Local;
                model.FValue = zipName;
                model = (PostModel)Client.Post(model);
                if (!string.IsNullOrEmpty(model.Error)) return false;
            }
            catch (Exception ex)
            {
                Log.Write("CheckUploadLog: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="zipName"></param>
        public static bool DeleteUploadLog(string zipName)
        {
            // Follows the same pattern as CheckUploadLog with Type DeleteUploadLog: false on an
            // Error reply or an exception, true otherwise.
            try
            {
                PostModel model = new PostModel();
                model.Type = "DeleteUploadLog";
                model.FDataBaseSYNID = keyInfo.DataBaseSYNID;
                model.FCode = keyInfo.DiskID_Local;
                model.FValue = zipName;
                model = (PostModel)Client.Post(model);
                if (!string.IsNullOrEmpty(model.Error)) return false;
            }
            catch (Exception ex)
            {
                Log.Write("DeleteUploadLog: " + ex.TargetSite + "\r\n Message: " + ex.Message);
                return false;
            }

            return true;



        }



        /// <summary>
        /// 上传日志
        /// </summary>
        public static void UploadLogFileToServer()
        {
            // Uploads Log.txt from the application base directory to an OSS bucket under an object
            // named after the client ID. For example, ID 1024 gives "1024-Log.txt", so each upload
            // replaces the previous object for that ID.
            string logFile = AppDomain.CurrentDomain.BaseDirectory + "Log.txt";
            try
            {
                // Endpoint以杭州为例，其它Region请按实际情况填写。
                string endpoint = "oss-cn-hangzhou.aliyuncs.com";
                // 阿里云主账号AccessKey拥有所有API的访问权限，风险很高。强烈建议您创建并使用RAM账号进行API访问或日常运维，请登录 https://ram.console.aliyun.com 创建RAM账号。
                string accessKeyId = "<accessKeyId>";
                string accessKeySecret = "<accessKeySecret>";
                // 创建OssClient实例。
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);

                string bucketName = "our-log";
                string objectName = keyInfo.DataBaseSYNID + "-Log.txt";
                // 待上传的本地文件路径，例如"D:\\localpath\\examplefile.txt"。

                using (var fs = File.Open(logFile, FileMode.Open))
                {
                    var putObjectRequest = new PutObjectRequest(bucketName, objectName, fs);
                    client.PutObject(putObjectRequest);
                }

            }
            catch (Exception ex)
            {
                Log.Write("UploadLogFileToServer: " + ex.TargetSite + "\r\n Message: " + ex.Message);

            }
        }

    }
}
