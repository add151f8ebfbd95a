using System.IO;
using System.Net;
using System.Text;

namespace RoesBridgeOutput.HttpPost
{
    /// <summary>
    /// One HTTP request with a body (the data, sent as UTF-8) through HttpWebRequest.
    /// </summary>
    public class MyWebRequest
    {
        private readonly HttpWebRequest _request;
        private readonly byte[] _body;

        public MyWebRequest(string url, string method, string data, string contentType)
        {
            _request = (HttpWebRequest)WebRequest.Create(url);
            _request.Method = method;
            _request.ContentType = contentType;
            _body = Encoding.UTF8.GetBytes(data ?? "");
            _request.ContentLength = _body.Length;
        }

        /// <summary>
        /// Sends the request and returns the body of the reply, also when the server answers with an
        /// HTTP error status. Without any reply (no connection, time-out) the WebException is thrown.
        /// </summary>
        public string GetResponse()
        {
            using (var stream = _request.GetRequestStream())
            {
                stream.Write(_body, 0, _body.Length);
            }

            try
            {
                using (var response = _request.GetResponse())
                {
                    return ReadBody(response);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (var response = ex.Response)
                {
                    return ReadBody(response);
                }
            }
        }

        private static string ReadBody(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
