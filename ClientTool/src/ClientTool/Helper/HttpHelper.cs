/*
 * Sends blocking HTTP GET requests or JSON POST requests and returns the response body as text.
 * Every failure comes back as text starting with "Network error" instead of an exception, so
 * callers must inspect the returned string.
 */
using System;
using System.Net.Http;
using System.Text;

namespace ClientTool.Helper
{
    public class HttpHelper
    {
        /// <summary>
        /// GET 请求，失败时返回含 "Network error" 的文本
        /// </summary>
        public static string GetDataGetHtml(string url)
        {
            return Send(url, null, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// POST JSON 请求；shortWait 为 false 时（签发证书等）等待更久
        /// </summary>
        public static string PostDataGetHtml(string url, string postData, bool shortWait)
        {
            return Send(url, postData, TimeSpan.FromSeconds(shortWait ? 30 : 120));
        }

        private static string Send(string url, string postData, TimeSpan timeout)
        {
            try
            {
                // A new client is made for each call and disposed afterwards. The timeout covers
                // the whole request.
                using (HttpClient client = new HttpClient() { Timeout = timeout })
                {
                    // .Result blocks until the response arrives. A timeout or connection failure
                    // surfaces as an AggregateException, and its base exception's message is what
                    // gets reported.
                    HttpResponseMessage response = postData == null
                        ? client.GetAsync(url).Result
                        : client.PostAsync(url, new StringContent(postData, Encoding.UTF8, "application/json")).Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        // Example: a 404 response returns "Network error: 404 Not Found".
                        return "Network error: " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("请求失败: " + url, ex);
                return "Network error: " + (ex.GetBaseException().Message);
            }
        }
    }
}
