/*
 * Sends one request object to the server at the ServerUrl setting and returns its answer. The
 * object is serialized with BinaryFormatter and posted as the raw body, and the reply is
 * deserialized the same way, so both ends must share the serialized types.
 */
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;

namespace DataBaseSYN
{
    /// <summary>
    /// 授权中心客户端
    /// </summary>
    public static class Client
    {
        /// <summary>
        /// 把PostModel以BinaryFormatter序列化后POST到授权中心（设置ServerUrl），返回同样反序列化的应答。
        /// 异常交给调用方记录日志。
        /// </summary>
        public static object Post(object model)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream body = new MemoryStream())
            using (WebClient web = new WebClient())
            {
                formatter.Serialize(body, model);
                byte[] reply = web.UploadData(Properties.Settings.Default.ServerUrl, body.ToArray());
                // A failed upload or an unreadable reply throws here and reaches the caller
                // unhandled.
                return formatter.Deserialize(new MemoryStream(reply));
            }
        }
    }
}
