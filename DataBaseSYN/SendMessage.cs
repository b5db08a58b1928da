/*
 * Sends text messages through the Alibaba Cloud SMS SendSms API to keyInfo.CustomerPhone, with one
 * method per message template. Each method builds its own client and CommonRequest with the same
 * region, domain, API version and action. It then adds the phone number, sign name, template code
 * and, where the template needs one, a JSON TemplateParam. The response body is only written to
 * the console and only exceptions are logged, so an error code returned inside the body reaches
 * the console alone.
 */
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using System;
using System.Text;

namespace DataBaseSYN
{
    public static class SendMessage
    {
        /// <summary>
        /// The TemplateParam carries the client ID as code and the licence end date as date.
        /// </summary>
        public static void Validity()
        {
            string RegionId = "cn-hangzhou";//短信API产品的DefaultEndpoint信息
            string accessKeyId = "<accessKeyId>";
            string accessKeySecret = "<accessKeySecret>";
            // The profile, client and request are built before the try, so an exception thrown
            // while building them leaves this method uncaught.
            IClientProfile profile = DefaultProfile.GetProfile(RegionId, accessKeyId, accessKeySecret);
            DefaultAcsClient client = new DefaultAcsClient(profile);
            CommonRequest request = new CommonRequest();
            request.Method = MethodType.POST;
            request.Domain = "dysmsapi.aliyuncs.com";
            request.Version = "2017-05-25";
            request.Action = "SendSms";

            request.AddQueryParameters("PhoneNumbers", keyInfo.CustomerPhone);
            request.AddQueryParameters("SignName", "数据云盾");
            request.AddQueryParameters("TemplateCode", "SMS_165380016");
            // The JSON is built by concatenation without escaping, so the values must not contain
            // a double quote or a backslash. "D" is the current culture's long date pattern, so
            // the date text follows the machine's regional settings.
            request.AddQueryParameters("TemplateParam", "{\"code\":\"" + keyInfo.DataBaseSYNID + "\",\"date\":\"" + keyInfo.Validity.ToString("D") + "\"}");
            try
            {
                CommonResponse response = client.GetCommonResponse(request);
                System.Console.WriteLine(System.Text.Encoding.Default.GetString(response.HttpResponse.Content));
            }
            catch (Exception ex)
            {
                Log.Write("TargetSite: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }

        }

        /// <summary>
        /// Sends a fixed template with no TemplateParam: only the phone number, sign name and
        /// template code.
        /// </summary>
        public static void Size()
        {
            string RegionId = "cn-hangzhou";//短信API产品的DefaultEndpoint信息
            string accessKeyId = "<accessKeyId>";
            string accessKeySecret = "<accessKeySecret>";
            IClientProfile profile = DefaultProfile.GetProfile(RegionId, accessKeyId, accessKeySecret);
            DefaultAcsClient client = new DefaultAcsClient(profile);
            CommonRequest request = new CommonRequest();
            request.Method = MethodType.POST;
            request.Domain = "dysmsapi.aliyuncs.com";
            request.Version = "2017-05-25";
            request.Action = "SendSms";

            request.AddQueryParameters("PhoneNumbers", keyInfo.CustomerPhone);
            request.AddQueryParameters("SignName", "数据云盾");
            request.AddQueryParameters("TemplateCode", "SMS_165380023");
            try
            {
                CommonResponse response = client.GetCommonResponse(request);
                System.Console.WriteLine(System.Text.Encoding.Default.GetString(response.HttpResponse.Content));
            }
            catch (Exception ex)
            {
                Log.Write("TargetSite: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends an upload notice whose TemplateParam depends on the SYN setting.
        /// </summary>
        public static void Upload()
        {
            string RegionId = "cn-hangzhou";//短信API产品的DefaultEndpoint信息
            string accessKeyId = "<accessKeyId>";
            string accessKeySecret = "<accessKeySecret>";
            IClientProfile profile = DefaultProfile.GetProfile(RegionId, accessKeyId, accessKeySecret);
            DefaultAcsClient client = new DefaultAcsClient(profile);
            CommonRequest request = new CommonRequest();
            request.Method = MethodType.POST;
            request.Domain = "dysmsapi.aliyuncs.com";
            request.Version = "2017-05-25";
            request.Action = "SendSms";

            request.AddQueryParameters("PhoneNumbers", keyInfo.CustomerPhone);
            request.AddQueryParameters("SignName", "数据云盾");
            request.AddQueryParameters("TemplateCode", "SMS_165119934");
            // For the cloud-backup option, target names a cloud folder labelled with the customer
            // name. For the LAN option, target is the IP and folder joined by the four-backslash
            // literal, which JSON decodes to one backslash, giving IP\folder. Any other SYN value
            // sends no TemplateParam.
            if (Properties.Settings.Default.SYN == "云备份")
                request.AddQueryParameters("TemplateParam", "{\"type\":\"" + Properties.Settings.Default.SYN + "\",\"target\":\"云盘文件夹 " + keyInfo.CustomerName + "\"}");
            else if (Properties.Settings.Default.SYN == "局域网")
                request.AddQueryParameters("TemplateParam", "{\"type\":\"" + Properties.Settings.Default.SYN + "\",\"target\": \"" + Properties.Settings.Default.TargertIP + "\\\\" + Properties.Settings.Default.TargertFolder + "\"}");
            try
            {
                CommonResponse response = client.GetCommonResponse(request);
                System.Console.WriteLine(System.Text.Encoding.Default.GetString(response.HttpResponse.Content));
            }
            catch (Exception ex)
            {
                Log.Write("TargetSite: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the supplied date rather than keyInfo.Validity, formatted with the current
        /// culture's long date pattern.
        /// </summary>
        public static void Old(DateTime date)
        {
            string RegionId = "cn-hangzhou";//短信API产品的DefaultEndpoint信息
            string accessKeyId = "<accessKeyId>";
            string accessKeySecret = "<accessKeySecret>";
            IClientProfile profile = DefaultProfile.GetProfile(RegionId, accessKeyId, accessKeySecret);
            DefaultAcsClient client = new DefaultAcsClient(profile);
            CommonRequest request = new CommonRequest();
            request.Method = MethodType.POST;
            request.Domain = "dysmsapi.aliyuncs.com";
            request.Version = "2017-05-25";
            request.Action = "SendSms";

            request.AddQueryParameters("PhoneNumbers", keyInfo.CustomerPhone);
            request.AddQueryParameters("SignName", "数据云盾");
            request.AddQueryParameters("TemplateCode", "SMS_165380020");
            request.AddQueryParameters("TemplateParam", "{\"date\":\"" + date.ToString("D") + "\"}");
            try
            {
                CommonResponse response = client.GetCommonResponse(request);
                System.Console.WriteLine(System.Text.Encoding.Default.GetString(response.HttpResponse.Content));
            }
            catch (Exception ex)
            {
                Log.Write("TargetSite: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }


        }
    }

}
