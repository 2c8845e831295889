/*
 * Holds one lazily created HttpClient for the app, with the base address from
 * SettingsHelper.UrlBase and a two-minute timeout, built over a registered message handler when
 * one was set beforehand.
 */
using System;
using System.Net.Http;

using TelmeVia.Helpers;

namespace TelmeVia.Services
{
    public class HttpClientService
    {
        /// <summary>
        /// Write-once: the first assignment must be an HttpMessageHandler, otherwise (null
        /// included) it throws; later assignments are ignored silently. Set it before Instance is
        /// first read, because only the constructor reads it.
        /// </summary>
        public static object HttpClientHandler { get { return _httpClientHandler; } set { if (_httpClientHandler == null) { if (value is HttpMessageHandler) { _httpClientHandler = value; } else { throw new Exception("HttpClientHandler incorrect type!"); } } } }
        static object _httpClientHandler = null;
        static HttpClientService _instance = null;
        static readonly object Padlock = new object();

        public HttpClient HttpClient { get; private set; }

        HttpClientService()
        {
            HttpClient = HttpClientHandler == null
                ? new HttpClient()
                {
                    BaseAddress = new Uri(SettingsHelper.UrlBase),
                    Timeout = TimeSpan.FromMinutes(2)
                }
                : new HttpClient((HttpMessageHandler)HttpClientHandler)
                {
                    BaseAddress = new Uri(SettingsHelper.UrlBase),
                    Timeout = TimeSpan.FromMinutes(2)
                };
        }

        public static HttpClientService Instance
        {
            get
            {
                lock (Padlock)
                {
                    // The lock ensures concurrent first reads create a single instance; every
                    // later read still takes the lock.
                    return _instance ?? (_instance = new HttpClientService());
                }
            }
        }
    }
}
