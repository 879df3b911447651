/*
 * Sends API calls to the server at the ApiUrl setting as one synchronous HTTP POST and turns the
 * JSON reply into an ApiResponse. DoPost fills each request with the UserNo and Token of the
 * shared static LoginUser, serializes it, posts it, and then hands the response to
 * GetResponseAsString, which reads the whole body and closes the response. LoginUser is
 * process-wide state, so every later call picks up the credentials set after login.
 */
using EvnoLin.Web.Platform.Entity;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace FactoryClient
{
    public class ApiClient
    {
        /// <summary>
        /// Shared by all calls; while it is null, requests go out without UserNo and Token.
        /// </summary>
        public static SysUser LoginUser { get; set; }
        public static List<SysModule> moduleList { get; set; }


        public static ApiResponse DoPost(ApiRequest req)
        {
            //请求URL
            string httpUrl = System.Configuration.ConfigurationManager.AppSettings["ApiUrl"];

            //UserNo
            if (LoginUser != null)
            {
                // Overwrites any UserNo or Token the caller already put on the request.
                req.UserNo = LoginUser.UserNo;
                req.Token = LoginUser.Token;
            }
            //创建Http Request
            HttpWebRequest httpReq = WebRequest.Create(httpUrl) as HttpWebRequest;
            httpReq.Method = "POST";
            httpReq.KeepAlive = true;
            // In milliseconds: 60000 means the call fails after 60 seconds without a reply.
            httpReq.Timeout = 60000;
            httpReq.ContentType = "application/x-www-form-urlencoded";
            // The whole ApiRequest, act and data included, is sent as a UTF-8 JSON body.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
            //Post Request
            using (Stream requestStream = httpReq.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);
            }

            //Get Response
            HttpWebResponse response = (HttpWebResponse)httpReq.GetResponse();
            // The reply is decoded with the charset the server names in its response headers.
            Encoding encoding = Encoding.GetEncoding(response.CharacterSet);
            string strJson = GetResponseAsString(response, encoding);
            ApiResponse rsp = JsonConvert.DeserializeObject<ApiResponse>(strJson);
            return rsp;
        }

        /// <summary>  
        /// 解析HttpWebResponse，获取相应文本信息  
        /// </summary>  
        public static string GetResponseAsString(HttpWebResponse rsp, Encoding encoding)
        {
            StringBuilder result = new StringBuilder();
            Stream stream = null;
            StreamReader sr = null;

            try
            {
                //以字符流的方式读取HTTP响应  
                stream = rsp.GetResponseStream();
                sr = new StreamReader(stream, encoding);

                // 每次读取不大于256个字符，并写入字符串  
                char[] buffer = new char[256];
                int readBytes = 0;
                // Read returns 0 only at the end of the stream, so the loop gathers the full body
                // in pieces of up to 256 characters.
                while ((readBytes = sr.Read(buffer, 0, buffer.Length)) > 0)
                {
                    result.Append(buffer, 0, readBytes);
                }
            }
            finally
            {
                // 释放资源  
                if (sr != null) sr.Close();
                if (stream != null) stream.Close();
                // The response is closed here, so the caller cannot read it again after this
                // method returns.
                if (rsp != null) rsp.Close();
            }

            return result.ToString();
        }

    }
}
