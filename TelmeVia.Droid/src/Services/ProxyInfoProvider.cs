/*
 * Builds a WebProxy from the http.proxyHost and http.proxyPort system properties, or returns null
 * if either one is missing or empty.
 */
using System.Net;
using Android.App;
using Java.Lang;
using Xamarin.Forms;

namespace TelmeVia.Droid.Services
{
    public class ProxyInfoProvider : TelmeVia.Services.IProxyInfoProvider
    {
        public WebProxy GetProxySettings()
        {
            var proxyHost = JavaSystem.GetProperty("http.proxyHost");
            var proxyPort = JavaSystem.GetProperty("http.proxyPort");

            if (string.IsNullOrEmpty(proxyHost) || string.IsNullOrEmpty(proxyPort))
            {
                // no settings found
                return null;
            }

            // The two parts are joined as host and port; for example, "host" and "8080" give
            // "host:8080".
            return new WebProxy(proxyHost + ":" + proxyPort);
        }
    }
}
