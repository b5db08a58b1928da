/*
 * Tests that Updater compares the files in a local folder with the objects in an object-store
 * bucket by MD5, downloads the ones that differ or are absent, and fetches the setup package on
 * its own. The constructor creates the bucket folder and the local app folder, and Put uploads
 * UTF-8 text as objects. Calls repeated after a download check that nothing is left to update.
 */
using System.IO;
using System.Text;
using Aliyun.OSS;
using Xunit;

namespace DataBaseSYN.Tests
{
    public class UpdaterTests : Workspace
    {
        /// <summary>
        /// The folder being updated, under the test's own folder.
        /// </summary>
        private readonly string local;

        public UpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "oss-cn-hangzhou.aliyuncs.com", "our-update"));
            local = Path.Combine(Folder, "app");
            Directory.CreateDirectory(local);
        }

        /// <summary>
        /// Writes the object through the same OSS client API that Updater reads with, under the
        /// fixed endpoint and the our-update bucket.
        /// </summary>
        private static void Put(string key, string content)
        {
            new OssClient("oss-cn-hangzhou.aliyuncs.com", "", "")
                .PutObject(new PutObjectRequest("our-update", key, new MemoryStream(Encoding.UTF8.GetBytes(content))));
        }

        [Fact]
        public void ChangedAndNewFilesAreDownloadedThenNothingIsLeftToUpdate()
        {
            File.WriteAllText(Path.Combine(local, "Model.dll"), "old model");
            File.WriteAllText(Path.Combine(local, "same.dll"), "same");
            Put("Model.dll", "new model");
            Put("new.dll", "new");
            Put("same.dll", "same");
            Put("数据云盾.msi", "setup");

            // True because Model.dll differs and new.dll is absent locally; same.dll matches, so
            // it alone would not count.
            Assert.True(Updater.CheckMd5_Aliyun(local, "our-update"));
            Assert.True(Updater.DownloadListUpdate(local, "our-update"));

            Assert.Equal("new model", File.ReadAllText(Path.Combine(local, "Model.dll")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(local, "new.dll")));
            Assert.False(File.Exists(Path.Combine(local, "数据云盾.msi")));
            // Once the download is done, every local file matches, so both calls now report
            // nothing to do.
            Assert.False(Updater.CheckMd5_Aliyun(local, "our-update"));
            Assert.False(Updater.DownloadListUpdate(local, "our-update"));
        }

        [Fact]
        public void KeyPointingOutsideTheUpdateFolderIsSkipped()
        {
            Put("../evil.dll", "evil");
            Put("good.dll", "good");

            Assert.True(Updater.CheckMd5_Aliyun(local, "our-update"));
            // The call returns false while still writing good.dll, so one skipped key changes the
            // result without stopping the other downloads.
            Assert.False(Updater.DownloadListUpdate(local, "our-update"));

            Assert.False(File.Exists(Path.Combine(Folder, "evil.dll")));
            Assert.Equal("good", File.ReadAllText(Path.Combine(local, "good.dll")));
        }

        [Fact]
        public void SetupIsDownloadedIntoTheGivenFolder()
        {
            Put("数据云盾.msi", "setup");

            Assert.True(Updater.DownloadSetup(local));

            Assert.Equal("setup", File.ReadAllText(Path.Combine(local, "数据云盾.msi")));
            // A target folder that doesn't exist gives false instead of throwing.
            Assert.False(Updater.DownloadSetup(Path.Combine(Folder, "missing")));
        }
    }
}
