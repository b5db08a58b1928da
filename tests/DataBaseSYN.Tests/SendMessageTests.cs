using System;
using System.IO;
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
            SendMessage.Size();

            string[] outbox = File.ReadAllLines(Path.Combine(Folder, "dysmsapi.aliyuncs.com", "outbox.txt"));
            string sent = Assert.Single(outbox);
            Assert.StartsWith("SendSms", sent);
            Assert.Contains("PhoneNumbers=13800000000", sent);
            Assert.Contains("TemplateCode=SMS_165380016", sent);
            Assert.Contains("{\"code\":\"42\",\"date\":\"" + new DateTime(2027, 1, 2).ToString("D") + "\"}", sent);
        }
    }
}
