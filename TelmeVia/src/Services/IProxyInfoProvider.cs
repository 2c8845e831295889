/*
 * Declares one method that supplies proxy settings as a System.Net WebProxy.
 */
using System.Net;

namespace TelmeVia.Services
{
    public interface IProxyInfoProvider
    {
        WebProxy GetProxySettings();
    }
}
