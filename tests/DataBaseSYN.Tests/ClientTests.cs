using System;
using System.IO;
using Xunit;

namespace DataBaseSYN.Tests
{
    /// <summary>
    /// DES and Email against the authorization center's stand-in, started in the test's folder.
    /// </summary>
    public class ClientTests : Workspace
    {
        private string Today { get { return DateTime.Now.ToString("yyyy-MM-dd"); } }

        [Fact]
        public void StartPrintsTodayAndTheRefusedLicence()
        {
            Start("AuthCenter.exe");
            Assert.Equal("当前日期：" + Today + "    许可有效日期：获取失败", Start("DataBaseSYN.exe", "5"));
        }

        [Fact]
        public void LicenceIsRefused()
        {
            Start("AuthCenter.exe");
            keyInfo.DateNow = default(DateTime);
            keyInfo.upload = true;

            Assert.False(DES.GetInfo(0, "info"));
            Assert.Equal(default(DateTime), keyInfo.DateNow);
            Assert.False(DES.GetInfo(5, "info"));
            Assert.Equal(Today, keyInfo.DateNow.ToString("yyyy-MM-dd"));
            Assert.Equal("", DES.GetPhone(5));
            Assert.False(DES.CheckValidity());
            Assert.False(keyInfo.upload);
            Assert.Equal("当前日期：" + Today + "    许可有效日期：获取失败", keyInfo.strDate);
        }

        [Fact]
        public void WithoutServerCheckValidityLeavesNoDate()
        {
            // No AuthCenter is started here, so every request fails, and the old strDate is
            // expected to be cleared.
            keyInfo.strDate = "old";
            Assert.False(DES.CheckValidity());
            Assert.Equal("", keyInfo.strDate);
        }

        [Fact]
        public void UploadLogIsRecordedCheckedAndDeleted()
        {
            Start("AuthCenter.exe");
            keyInfo.DataBaseSYNID = 9;

            DES.UploadLog("backup-1.zip");
            Assert.True(DES.CheckUploadLog("backup-1.zip"));
            Assert.False(DES.CheckUploadLog("backup-2.zip"));
            Assert.True(DES.DeleteUploadLog("backup-1.zip"));
            Assert.False(DES.CheckUploadLog("backup-1.zip"));
            Assert.False(DES.DeleteUploadLog("backup-1.zip"));
        }

        [Fact]
        public void MailsLandInThePickupFolder()
        {
            Start("AuthCenter.exe");
            keyInfo.CustomerName = "Acme";
            keyInfo.CustomerEmail = "it@acme.example";
            keyInfo.ConsigneeName = "Dealer";
            keyInfo.ConsigneeEmail = "dealer@shop.example";

            Email.SendToCustomer("Backup done", "all good");
            Email.SendToConsignee("Licence ends", "renew");
            keyInfo.CustomerEmail = "not an address";
            Email.SendToCustomer("Backup done", "lost");

            string[] mails = Array.ConvertAll(Directory.GetFiles(Path.Combine(Folder, "mail")), File.ReadAllText);
            Assert.Equal(2, mails.Length);
            string customer = Assert.Single(mails, m => m.Contains("Subject: Backup done"));
            Assert.Contains("To: \"Acme\" <it@acme.example>", customer);
            Assert.Contains("all good", customer);
            string consignee = Assert.Single(mails, m => m.Contains("Subject: Acme - Licence ends"));
            Assert.Contains("To: \"Dealer\" <dealer@shop.example>", consignee);
            Assert.Contains("renew", consignee);
        }
    }
}
