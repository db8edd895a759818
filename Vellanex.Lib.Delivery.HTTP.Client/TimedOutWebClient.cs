/*
 * Extends WebClient so each request gets the instance's timeout, which is copied from the static
 * Timeout of 20000 milliseconds when the instance is created.
 */
using System;
using System.Net;

namespace Vellanex.Lib.Delivery.HTTP.Client
{
    public class TimedOutWebClient : WebClient
    {
        public static int Timeout = 20000;
        private int timeout = Timeout;

        public int TimeoutTemplate
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest webRequest = base.GetWebRequest(address);
            ((HttpWebRequest)webRequest).ReadWriteTimeout = Timeout;
            // Changing the static Timeout later changes only the read-write timeout, not this
            // instance's request timeout.
            webRequest.Timeout = this.timeout;
            return webRequest;
        }
    }
}
