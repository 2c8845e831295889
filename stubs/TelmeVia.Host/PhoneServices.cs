// Stands in for the phone's services that the Android head (TelmeVia.Droid) implements: what they would
// do on a phone is printed (and kept for tests); the phone's contacts live in a JSON file.
using System.Net;
using Newtonsoft.Json;
using TelmeVia.Model;
using TelmeVia.Services;

namespace TelmeVia.Host;

public sealed class PhoneServices : IToastService, IPhoneCallService, IUpdateAppService, IDeviceService, IUserContactsService, IProxyInfoProvider
{
    /// <summary>
    /// What the phone did, in order: "toast …", "call …", "open …".
    /// </summary>
    public List<string> Events { get; } = new();

    void Happened(string what)
    {
        lock (Events)
        {
            Events.Add(what);
        }
        Console.WriteLine("[" + what + "]");
    }

    public void LongToast(string message) => Happened("toast " + message);

    public void ShortToast(string message) => Happened("toast " + message);

    public void MakeQuickCall(string phoneNumber) => Happened("call " + phoneNumber);

    public void UpdateApp(string url) => Happened("open " + url);

    public string GetDeviceId() => Environment.GetEnvironmentVariable("TELMEVIA_DEVICE_ID") ?? Environment.MachineName;

    public WebProxy GetProxySettings() => null;

    static string ContactsPath => Environment.GetEnvironmentVariable("TELMEVIA_CONTACTS")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelmeVia", "contacts.json");

    public Task<IEnumerable<PhoneBook>> GetAllContacts()
    {
        var path = ContactsPath;
        IEnumerable<PhoneBook> contacts = File.Exists(path)
            ? JsonConvert.DeserializeObject<List<PhoneBook>>(File.ReadAllText(path))
            : new List<PhoneBook>();
        return Task.FromResult(contacts);
    }

    public async Task AddContact(string name, string phoneNumber)
    {
        var contacts = (await GetAllContacts()).ToList();
        contacts.Add(new PhoneBook { Name = name, Phone = phoneNumber });
        var path = ContactsPath;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, JsonConvert.SerializeObject(contacts, Formatting.Indented));
        Happened("contact added " + name + " " + phoneNumber);
    }
}
