using System;
using System.Net;

namespace WpfCommonLib
{
    /// <summary>
    /// WebClient whose requests can turn HTTP keep-alive off.
    /// </summary>
    public class CustomWebClient : WebClient
    {
        /// <summary>
        /// false: each request closes its connection (Connection: close).
        /// </summary>
        public bool KeepAliveEnabled { get; set; } = true;

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.KeepAlive = KeepAliveEnabled;
            }
            return request;
        }
    }
}
