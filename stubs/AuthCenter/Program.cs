// Stand-in for the authorization center that DataBaseSYN's Client posts to: a licence server that refuses
// every licence, the notification mail it sends on, and the records of uploaded logs.
// Each POST body is a PostModel serialized by BinaryFormatter, and so is the answer.
// Mail goes through SmtpClient into the pickup folder <current directory>/mail, one .eml a mail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.Serialization.Formatters.Binary;
using Model;

namespace AuthCenter
{
    public static class Program
    {
        private static readonly HashSet<string> uploadLogs = new HashSet<string>();

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8090/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("AuthCenter listening on " + prefix);
            BinaryFormatter formatter = new BinaryFormatter();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (HttpListenerResponse response = context.Response)
                {
                    PostModel answer = Answer((PostModel)formatter.Deserialize(context.Request.InputStream));
                    MemoryStream body = new MemoryStream();
                    formatter.Serialize(body, answer);
                    // Each answer closes its connection, so no client reuses one to an earlier run of this stand-in.
                    response.KeepAlive = false;
                    response.ContentLength64 = body.Length;
                    body.WriteTo(response.OutputStream);
                }
            }
        }

        private static PostModel Answer(PostModel model)
        {
            PostModel answer = new PostModel();
            string record = model.FDataBaseSYNID + ";" + model.FValue;
            switch (model.Type)
            {
                case "SendEmail":
                    try { SendEmail(model.FValue, model.FValue2); }
                    catch (Exception ex) { answer.Error = ex.Message; }
                    break;
                case "uploadLog":
                    uploadLogs.Add(record);
                    break;
                case "CheckUploadLog":
                    if (!uploadLogs.Contains(record)) answer.Error = "upload log not recorded: " + model.FValue;
                    break;
                case "DeleteUploadLog":
                    if (!uploadLogs.Remove(record)) answer.Error = "upload log not recorded: " + model.FValue;
                    break;
                default:
                    // A licence request (GetInfo's type, "date", "phone"): always refused.
                    answer.Error = "licence refused";
                    answer.DateNow = DateTime.Now;
                    break;
            }
            return answer;
        }

        /// <summary>
        /// value is "title;address;name", as Email.cs builds it
        /// </summary>
        private static void SendEmail(string value, string content)
        {
            string[] parts = value.Split(';');
            int n = parts.Length;
            string mailFolder = Path.GetFullPath("mail");
            Directory.CreateDirectory(mailFolder);
            using (MailMessage mail = new MailMessage(new MailAddress("service@company.example"), new MailAddress(parts[n - 2], parts[n - 1])))
            using (SmtpClient smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = mailFolder })
            {
                mail.Subject = string.Join(";", parts, 0, n - 2);
                mail.Body = content;
                smtp.Send(mail);
            }
        }
    }
}
