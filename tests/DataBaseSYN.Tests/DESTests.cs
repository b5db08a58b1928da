/*
 * Tests of the DES static helpers: the hardware id, file and string MD5, the reversible settings
 * cipher, writing the log, and uploading the log to the object store. Each test inherits
 * Workspace, so it runs with its own temporary folder as the current directory. The static keyInfo
 * is set before the calls that read it.
 */
using System;
using System.IO;
using Aliyun.OSS;
using Xunit;

namespace DataBaseSYN.Tests
{
    public class DESTests : Workspace
    {
        [Fact]
        public void MachineCodeHashesTheFourIdsAndFallsBackToZeroWithoutWmi()
        {
            // Mono has no WMI: every id takes its retry path and ends as "0".
            Assert.Equal("4A7D1ED414474E4033AC29CCB8653D9B", DES.GetHardwareID());
        }

        [Fact]
        public void HashesAndSettingsCipher()
        {
            string file = Path.Combine(Folder, "backup.bak");
            File.WriteAllText(file, "backup");
            Assert.Equal("QCBR9L4Mw6rTO886w9ZTKw==", DES.GetFileMd5(file));
            // A path with no file gives null rather than an exception.
            Assert.Null(DES.GetFileMd5(Path.Combine(Folder, "missing.bak")));
            Assert.Equal("921e75841086f04e583983bebc5812d7", DES.GetStringMd5("数据云盾"));

            string secret = DES.EncryptTemp("WD-WCC4M0123456");
            Assert.NotEqual("WD-WCC4M0123456", secret);
            Assert.Equal("WD-WCC4M0123456", DES.DecryptTemp(secret));
            // Input that isn't base64 gives an empty string instead of throwing.
            Assert.Equal("", DES.DecryptTemp("not base64!"));
        }

        [Fact]
        public void LogThatCannotBeOpenedIsReportedAndTheCallerGoesOn()
        {
            string log = AppDomain.CurrentDomain.BaseDirectory + "Log.txt";
            File.Delete(log);
            // A directory named Log.txt makes opening the log file fail, which drives Log.Write
            // into its error path.
            Directory.CreateDirectory(log);
            StringWriter error = new StringWriter();
            Console.SetError(error);
            try { Log.Write("not written"); }
            finally
            {
                // Puts stderr back on a live stream so output from later tests isn't written into
                // the discarded StringWriter.
                Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
                // Removing the directory lets later log writes create the file again.
                Directory.Delete(log);
            }
            Assert.Contains("Message: ", error.ToString());
        }

        [Fact]
        public void LogFileIsUploadedUnderTheLicenceId()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "oss-cn-hangzhou.aliyuncs.com", "our-log"));
            keyInfo.DataBaseSYNID = 7;
            Log.Write("upload test " + Folder);

            DES.UploadLogFileToServer();

            OssObject uploaded = new OssClient("oss-cn-hangzhou.aliyuncs.com", "", "").GetObject(new GetObjectRequest("our-log", "7-Log.txt"));
            using (StreamReader reader = new StreamReader(uploaded.Content))
                Assert.Contains("upload test " + Folder, reader.ReadToEnd());
        }
    }
}
