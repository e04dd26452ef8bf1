/*
 * Sends HTTP GET requests and returns the response body as UTF-8 text, with a static cookie
 * container that both overloads lock on. The string-content overload always sends that shared
 * container, which is how MainPage's copied page cookies reach these requests. GetWebResponse
 * builds each request with a 5 s timeout, gzip/deflate decompression, a fixed mobile user agent
 * and an optional Referer. Failures give a null response, which the HttpGet overloads turn into
 * "".
 */
using LiveAnchoView.model;
using System;
using System.Net;
using System.Text;

namespace LiveAnchoView.util
{
    public class HttpRequestHelper
    {
        /// <summary>
        /// Shared across all callers; the HttpGet overloads use it as their lock object as well as
        /// a cookie store.
        /// </summary>
        public static CookieContainer cookie = new CookieContainer();

        public static string HttpGet(string url, CookieContainer? cookies = null, bool useCookie = false,string referUrl=null,int gz =0)
        {

            // Locks on the shared static container, so all requests run one at a time.
            lock (cookie)
            {
                // Cookies are attached only when useCookie is true; with a null container,
                // GetWebResponse creates an empty one for that request.
                using (HttpWebResponse response = GetWebResponse(url, cookies, "GET", useCookie, referUrl, gz))
                {
                    if(response == null)
                    {
                        return "";
                    }
                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    return reader.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// The content argument is not used; this overload always passes the shared static
        /// container.
        /// </summary>
        public static string HttpGet(string url, string content, bool useCookie = false, string? referUrl = null, int gz=0)
        {
            lock (cookie)
            {
                using (HttpWebResponse response = GetWebResponse(url, cookie, "GET", useCookie, referUrl, gz))
                {
                    if (response == null)
                    {
                        return "";
                    }
                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    return reader.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// Despite the "POST" default, only method "GET" sends a request; any other method,
        /// including null, returns null.
        /// </summary>
        public static HttpWebResponse GetWebResponse(String url, CookieContainer? cookies,String? method="POST" ,bool? useCookie=false, string? referUrl=null, int gz=0)
        {
            // These ServicePointManager settings are process-wide and are set again on every call.
            ServicePointManager.DefaultConnectionLimit = 8;
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            var request = WebRequest.CreateHttp(url);
            // Timeout is 5000 ms; a timeout, like any other exception from GetResponse, is written
            // to the console and yields null.
            request.Timeout = 5000;        
            request.ServicePoint.ConnectionLimit = 100;
            request.Method = method!=null ? method : "POST";
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.Accept = "*/*";
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 9_1 like Mac OS X) AppleWebKit/601.1.46 (KHTML, like Gecko) Mobile/13B143 (kuaishou; 7.21.4.5637; nebula:5.2.2.18162; android:6.0+MIUI/V8.2.3.0.MBECNDI; android_app; os_lang=zh-Hans-CN)";
            if (referUrl != null)
            {
                request.Referer = referUrl;
            }
            // useCookie is a nullable bool, so only an explicit true attaches cookies; null or
            // false sends none.
            if (useCookie == true)
            {
                if (cookies == null)
                {
                    cookies = new CookieContainer();
                }
                request.CookieContainer = cookies;
            }

            if ("GET".Equals(method))
            {
                try
                {
                    return request.GetResponse() as HttpWebResponse;
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("url:" + url + "," + e.Message);
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 远端证书验证，用于https证书验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts a certificate only when there are no SSL policy errors, so a bad chain or
            // name mismatch fails the request.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
