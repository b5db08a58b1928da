/*
 * Tests that SendMessage builds SMS requests from the static keyInfo and the application settings.
 * Each request appends one tab-separated line to outbox.txt, in a folder named after the SMS
 * endpoint under the test folder. A request without a phone number adds no line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace DataBaseSYN.Tests
{
    public class SendMessageTests : Workspace
    {
        [Fact]
        public void MessageLandsInTheOutboxAndOneWithoutPhoneIsNotSent()
        {
            keyInfo.CustomerPhone = "13800000000";
            keyInfo.DataBaseSYNID = 42;
            keyInfo.Validity = new DateTime(2027, 1, 2);

            SendMessage.Validity();
            keyInfo.CustomerPhone = null;
            // The phone is cleared first, so this call must send nothing, and the outbox holds
            // only the Validity message.
            SendMessage.Size();

            string[] outbox = File.ReadAllLines(Path.Combine(Folder, "dysmsapi.aliyuncs.com", "outbox.txt"));
            string sent = Assert.Single(outbox);
            Assert.StartsWith("SendSms", sent);
            Assert.Contains("PhoneNumbers=13800000000", sent);
            Assert.Contains("TemplateCode=SMS_165380016", sent);
            // The template JSON carries the id as the string "42" and the validity date in the
            // current culture's long date pattern "D".
            Assert.Contains("{\"code\":\"42\",\"date\":\"" + new DateTime(2027, 1, 2).ToString("D") + "\"}", sent);
        }

        [Fact]
        public void LanUploadNoticeNamesTheTargetFolder()
        {
            keyInfo.CustomerPhone = "13800000000";
            // These settings change only in memory, and Reload in the finally block discards them
            // so later tests see the saved values.
            Properties.Settings.Default.SYN = "局域网";
            Properties.Settings.Default.TargertIP = "backup-pc";
            Properties.Settings.Default.TargertFolder = "data";
            try { SendMessage.Upload(); }
            finally { Properties.Settings.Default.Reload(); }

            string sent = Assert.Single(File.ReadAllLines(Path.Combine(Folder, "dysmsapi.aliyuncs.com", "outbox.txt")));
            // Fields are split on tabs, and the TemplateParam value is parsed as JSON.
            string param = sent.Split('\t').Single(p => p.StartsWith("TemplateParam=")).Substring("TemplateParam=".Length);
            var template = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(param);
            Assert.Equal("局域网", template["type"]);
            // The target joins TargertIP and TargertFolder with a backslash: "backup-pc" and
            // "data" give "backup-pc\data".
            Assert.Equal("backup-pc\\data", template["target"]);
        }
    }
}
