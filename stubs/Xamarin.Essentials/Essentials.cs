// Stand-in for Xamarin.Essentials (its netstandard build throws on every device call): the members the
// app calls, with the package's public signatures and enum values, answering for this machine.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public readonly struct DeviceIdiom
    {
        readonly string idiom;

        DeviceIdiom(string idiom) => this.idiom = idiom;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => idiom ?? "";
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    /// <summary>
    /// A 1080 x 1920 phone screen at density 3.
    /// </summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
    }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet here, and the profiles are always just Ethernet; Xamarin.Essentials
        /// reports the device's current network state.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.Ethernet };
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    /// <summary>
    /// The installed app's version: TELMEVIA_APP_VERSION, else 1.0.0.
    /// </summary>
    public static class AppInfo
    {
        public static string VersionString => Environment.GetEnvironmentVariable("TELMEVIA_APP_VERSION") ?? "1.0.0";
    }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
        public static string Model => "TelmeVia.Host";
        public static string VersionString => Environment.OSVersion.VersionString;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        /// <summary>
        /// Always Virtual here, whereas Xamarin.Essentials tells an emulator from a physical
        /// device.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Virtual;
    }
}
