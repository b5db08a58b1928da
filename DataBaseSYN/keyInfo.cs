using System;

namespace DataBaseSYN
{
    /// <summary>
    /// Every member is a static field, so all forms in the process share one copy. Nothing here
    /// guards concurrent access between the upload and download threads and the UI.
    /// </summary>
    public class keyInfo
    {
        /// <summary>
        /// 授权中心返回的数据库同步ID
        /// </summary>
        public static int DataBaseSYNID = 0;
        /// <summary>
        /// 授权中心到期时间
        /// </summary>
        public static DateTime Validity= new DateTime() ;
        /// <summary>
        /// 当前电脑时间
        /// </summary>
        public static DateTime DateNow = new DateTime () ;
        /// <summary>
        /// 是否已经上传文件
        /// </summary>
        public static bool upload = false;
        /// <summary>
        /// 授权是否到期
        /// </summary>
        public static bool expire = false ;
        /// <summary>
        /// 更新授权
        /// </summary>
        public static bool UpdateLicense = false;
        /// <summary>
        /// 授权中心用户名
        /// </summary>
        public static string CustomerName;
        /// <summary>
        /// 授权中心使用的邮箱
        /// </summary>
        public static string CustomerEmail;
        /// <summary>
        /// 授权中心使用的电话
        /// </summary>
        public static string CustomerPhone;
        /// <summary>
        /// 授权中心备份中心大小
        /// </summary>
        public static int sizeTotal = 0 ;
        /// <summary>
        /// 当前权限下总限制收货人
        /// </summary>
        public static string ConsigneeName;
        /// <summary>
        /// 授权中心收货人的电话
        /// </summary>
        public static string ConsigneePhone;
        /// <summary>
        /// 收货人的邮箱
        /// </summary>
        public static string ConsigneeEmail;
        /// <summary>
        /// Bucket名称
        /// </summary>
        public static string Bucket = "example-backup-bucket";
        /// <summary>
        /// 地域
        /// </summary>
        public static string Endpoint = "oss-cn-shanghai.aliyuncs.com";
        /// <summary>
        /// OSS返回的文件大小
        /// </summary>
        public static double sizeNowTotal = 0;
        /// <summary>
        /// OSS返回的文件大小
        /// </summary>
        public static string strSizeNow;
        /// <summary>
        /// 传输到阿里云前文件的大小
        /// </summary>
        public static double sizeZip = 0;
        /// <summary>
        /// 上传、下载进度条显示文字
        /// </summary>
        public static string strDate = "";
        /// <summary>
        /// 用来控制进度条的状态
        /// </summary>
        public static string strProcess = "";
        /// <summary>
        /// 用来控制两个Button的状态
        /// </summary>
        public static string btnType = "";
        /// <summary>
        /// 本机CPU序列号
        /// </summary>
        public static string DiskID_Local;
        /// <summary>
        /// 软件安装地址
        /// </summary>
        public static string path_SQLBackup;
        /// <summary>
        /// 强制更新： GetExample_update = true 
        /// </summary>
        public static bool GetExample_update =false ;
        /// <summary>
        /// softwareLoading = true;表示“准备加载窗口” ; softwareLoading = false;表示 已经加载窗口
        /// </summary>
        public static bool softwareLoading = true;
    }
    /// <summary>
    /// 写日志数据
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// 写日志方法
        /// </summary>
        /// <param name="logstring">日志内容</param>
        public static void Write(string logstring)
        {
            try
            {
                // The log file sits in the application's base directory, which normally ends with
                // a path separator, so the file name is appended directly.
                string path = AppDomain.CurrentDomain.BaseDirectory + "Log.txt";
                if (!System.IO.File.Exists(path))
                {
                    // File.Create returns an open stream, which is closed right away so the writer
                    // below can open the same file.
                    var stream = System.IO.File.Create(path);
                    stream.Close();
                    stream.Dispose();
                }
                // The true argument appends, so earlier lines are kept. The file is opened and
                // closed on every call, so each line is written to disk before Write returns.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(path, true))
                {
                    // The timestamp uses the current culture's default date format, followed by
                    // four spaces and then the message.
                    writer.WriteLine(DateTime.Now + "    " + logstring);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("TargetSite: " + ex.TargetSite + "\r\n" + " Message: " + ex.Message);
            }
        }
    }
}
