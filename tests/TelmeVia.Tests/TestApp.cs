using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using TelmeVia.Helpers;
using TelmeVia.Host;
using TelmeVia.Server;
using TelmeVia.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelmeVia.Tests
{
    /// <summary>
    /// The server replacement, started once in this process on a free loopback port, and the app
    /// started on the host's platform stand-in against it. The app's HTTP client keeps the first
    /// address it is given, so every test shares the one server; tests that change data use data
    /// that no other test reads.
    /// </summary>
    public static class TestApp
    {
        static readonly string folder = Path.Combine(Path.GetTempPath(), "telmevia-tests-" + Guid.NewGuid().ToString("N"));
        static readonly Lazy<Store> server = new Lazy<Store>(() =>
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("TELMEVIA_SETTINGS", Path.Combine(folder, "settings.json"));
            Environment.SetEnvironmentVariable("TELMEVIA_CONTACTS", Path.Combine(folder, "contacts.json"));
            Environment.SetEnvironmentVariable("TELMEVIA_DEVICE_ID", "test-phone");
            var app = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().GetAwaiter().GetResult();
            Url = app.Urls.First().Replace("0.0.0.0", "127.0.0.1") + "/";
            return app.Services.GetRequiredService<Store>();
        });

        public static string Url { get; private set; }

        public static Store Server => server.Value;

        public static string ContactsFile => Path.Combine(folder, "contacts.json");

        /// <summary>
        /// A phone with the app freshly installed: no saved settings but the server's address.
        /// </summary>
        public static void Reset()
        {
            _ = Server;
            File.Delete(Path.Combine(folder, "settings.json"));
            File.Delete(ContactsFile);
            SettingsHelper.UrlBase = Url;
        }

        /// <summary>
        /// Starts the app with no saved session: it shows the log-in page.
        /// </summary>
        public static AppHost Start(out string screen)
        {
            Reset();
            var host = new AppHost();
            screen = host.Start();
            return host;
        }

        /// <summary>
        /// Starts the app as a phone on which the user logged in before (as LoginPage does it): the
        /// session is saved and the server knows this phone.
        /// </summary>
        public static AppHost StartAs(string userName, out string screen, string callSetting = "1")
        {
            Reset();
            var login = ApiService.Login(Server.Data.Company.LoginName, userName, Server.Data.Users.First(u => u.UserName == userName).Password, "1").GetAwaiter().GetResult();
            ApiService.UpdateDeviceId(login.Data, "test-phone", login.Data.Token).GetAwaiter().GetResult();
            SettingsHelper.PersonalData = JsonConvert.SerializeObject(login.Data);
            SettingsHelper.Token = login.Data.Token;
            SettingsHelper.CallSetting = callSetting;
            var host = new AppHost();
            screen = host.Start();
            return host;
        }

        /// <summary>
        /// Carries out the actions one after another and returns the last screen.
        /// </summary>
        public static string Do(this AppHost host, params string[] actions)
        {
            string screen = null;
            foreach (var action in actions)
            {
                screen = host.Do(action);
            }
            return screen;
        }

        /// <summary>
        /// The number of the first element (after skipping some) that the listing shows as that text.
        /// </summary>
        public static string Number(string screen, string text, int skip = 0) =>
            screen.Split('\n').Select(l => l.Trim()).Where(l => l.EndsWith(". " + text) || l.Contains(". " + text + " (tap)"))
                .Skip(skip).First().Split('.')[0];

        /// <summary>
        /// Carries out the actions while the server holds a record it can't read at the head of the
        /// list, so every request that reads the list fails as on a broken server.
        /// </summary>
        public static string Failing<T>(this AppHost host, List<T> records, params string[] actions) where T : class
        {
            records.Insert(0, null);
            try
            {
                return host.Do(actions);
            }
            finally
            {
                records.RemoveAt(0);
            }
        }

        public static string LastEvent(this AppHost host, string kind) =>
            host.Phone.Events.LastOrDefault(e => e.StartsWith(kind + " "))?.Substring(kind.Length + 1);
    }
}
