// Stand-in for the Aliyun SMS API's SDK (Aliyun.Acs.Core) and its server, with only what DataBaseSYN calls.
// A message is sent by appending one line, the action and then every query parameter, to
// <current directory>/<Domain>/outbox.txt; the reply is the JSON body the API gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;

namespace Aliyun.Acs.Core
{
    public class DefaultAcsClient
    {
        /// <summary>
        /// The profile, and with it the region and keys, is ignored, so no request is signed or
        /// refused for bad credentials as the real SDK and service would do.
        /// </summary>
        public DefaultAcsClient(IClientProfile profile) { }

        public CommonResponse GetCommonResponse(CommonRequest request)
        {
            string requestId = Guid.NewGuid().ToString().ToUpper();
            string phone;
            string body;
            // Only a missing or empty PhoneNumbers is refused; the real service also checks the
            // number's format, sign name and template, which any value passes here.
            if (!request.QueryParameters.TryGetValue("PhoneNumbers", out phone) || string.IsNullOrEmpty(phone))
            {
                body = "{\"Message\":\"invalid mobile number\",\"RequestId\":\"" + requestId + "\",\"Code\":\"isv.MOBILE_NUMBER_ILLEGAL\"}";
            }
            else
            {
                try
                {
                    string folder = Path.Combine(Directory.GetCurrentDirectory(), request.Domain);
                    Directory.CreateDirectory(folder);
                    string line = request.Action + "\t" + string.Join("\t", request.QueryParameters.Select(p => p.Key + "=" + p.Value));
                    File.AppendAllText(Path.Combine(folder, "outbox.txt"), line + "\n", Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    throw new ClientException("SDK.HttpError", ex.Message);
                }
                string bizId = DateTime.Now.Ticks + "^" + Math.Abs(requestId.GetHashCode());
                body = "{\"Message\":\"OK\",\"RequestId\":\"" + requestId + "\",\"BizId\":\"" + bizId + "\",\"Code\":\"OK\"}";
            }
            return new CommonResponse { HttpResponse = new HttpResponse { Content = Encoding.UTF8.GetBytes(body) } };
        }
    }

    public class CommonRequest
    {
        public MethodType Method { get; set; }
        public string Domain { get; set; }
        public string Version { get; set; }
        public string Action { get; set; }
        public Dictionary<string, string> QueryParameters { get; } = new Dictionary<string, string>();

        public void AddQueryParameters(string name, string value) { QueryParameters[name] = value; }
    }

    public class CommonResponse
    {
        public HttpResponse HttpResponse { get; set; }
    }
}

namespace Aliyun.Acs.Core.Http
{
    public enum MethodType { GET, PUT, POST, DELETE, HEAD, OPTIONS }

    public class HttpResponse
    {
        public byte[] Content { get; set; }
    }
}

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile { }

    public class DefaultProfile : IClientProfile
    {
        public static IClientProfile GetProfile(string regionId, string accessKeyId, string secret)
        {
            return new DefaultProfile();
        }
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    public class ClientException : Exception
    {
        public ClientException(string errorCode, string message) : base(errorCode + " : " + message) { }
    }
}
