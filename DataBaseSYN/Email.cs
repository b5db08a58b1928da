/*
 * Sends mail through the server rather than directly. Each method packs the subject, recipient
 * address and recipient name into one semicolon-separated FValue, puts the body in FValue2, and
 * posts a SendEmail request with Client.Post. Recipients and the subject prefix come from the
 * static keyInfo fields, so those fields must be filled first, and failures are only logged.
 */
using System;
using System.Net.Mail;
using System.Windows.Forms;
using System.Data.SqlClient;
using Model;
using System.Security.Cryptography;

namespace DataBaseSYN
{
    public static class Email
    {
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="title">邮件标题</param>
        /// <param name="SendContent">邮件内容</param>
        public static void SendToConsignee(string title, string SendContent)
        {
            try
            {
                // The customer name is prefixed to the subject. For example, customer "A" and
                // title "Backup failed" give "A - Backup failed".
                title = keyInfo.CustomerName + " - " + title;
                string consigneeEmail = keyInfo.ConsigneeEmail;
                string consigneeName = keyInfo.ConsigneeName;

                PostModel model = new PostModel();
                model.Type = "SendEmail";
                // The title, address and name must not contain ';', since that character separates
                // the three fields.
                model.FValue = title + ";" + consigneeEmail + ";" + consigneeName;
                model.FValue2 = SendContent;
                model = (PostModel)Client.Post(model);
                if (!string.IsNullOrEmpty(model.Error))
                {
                    Log.Write("SendToConsignee_1: " + model.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Write("SendToConsignee_2: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="title">邮件标题</param>
        /// <param name="SendContent">邮件内容</param>
        public static void SendToCompany(string title, string SendContent)
        {
            try
            {
                title = keyInfo.CustomerName + " - " + title;
                // The recipient address is fixed, but the display name sent is still the
                // consignee's.
                string EmailCompany = "service@company.example";
                string consigneeName = keyInfo.ConsigneeName;

                PostModel model = new PostModel();
                model.Type = "SendEmail";
                model.FValue = title + ";" + EmailCompany + ";" + consigneeName;
                model.FValue2 = SendContent;
                model = (PostModel)Client.Post(model);
                if (!string.IsNullOrEmpty(model.Error))
                {
                    Log.Write("SendToCompany_1: " + model.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Write("SendToCompany_2: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="title">邮件标题</param>
        /// <param name="SendContent">邮件内容</param>
        public static void SendToCustomer(string title, string SendContent)
        {
            try
            {
                // Unlike the other two methods, this one sends the title without the customer-name
                // prefix.
                string customerEmail = keyInfo.CustomerEmail;
                string customerName = keyInfo.CustomerName;

                PostModel model = new PostModel();
                model.Type = "SendEmail";
                model.FValue = title + ";" + customerEmail + ";" + customerName;
                model.FValue2 = SendContent;
                model = (PostModel)Client.Post(model);
                if (!string.IsNullOrEmpty(model.Error))
                {
                    Log.Write("SendToCustomer_1: " + model.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Write("SendToCustomer_2: " + ex.TargetSite + "\r\n Message: " + ex.Message);
            }
        }
    }
}
