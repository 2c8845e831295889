// Stands in for the app's backend server: its state in memory (the seed's data, the sessions, the
// SMS codes it has "sent", uploaded avatars) and the rules over it.
namespace TelmeVia.Server;

public class Store
{
    readonly Dictionary<string, long> sessions = new();
    readonly Dictionary<string, string> smsCodes = new();
    readonly Random random = new();
    long nextId = 100000;

    public Store(Seed seed)
    {
        Data = seed;
        var today = DateTime.Today;
        foreach (var resource in seed.Tasks.SelectMany(t => t.Resources))
        {
            resource.SubTime = today.AddDays(-resource.AssignedDaysAgo).AddHours(9);
            resource.LastDialedTime = resource.DialedDaysAgo.HasValue ? today.AddDays(-resource.DialedDaysAgo.Value).AddHours(15) : null;
        }
        foreach (var record in seed.CallRecords)
        {
            record.Start_Stamp = today.AddDays(-record.DaysAgo).Add(record.At);
        }
    }

    public Seed Data { get; }

    /// <summary>
    /// Every SMS the server has "sent": the phone number and the text.
    /// </summary>
    public List<(string Phone, string Text)> SentSms { get; } = new();

    public List<string> Log { get; } = new();

    public Dictionary<string, byte[]> Avatars { get; } = new();

    public long NewId() => ++nextId;

    /// <summary>
    /// Starts a session for the user: a new token, which ends the user's older one.
    /// </summary>
    public string StartSession(User user)
    {
        foreach (var old in sessions.Where(s => s.Value == user.Id).Select(s => s.Key).ToList())
        {
            sessions.Remove(old);
        }
        var token = Guid.NewGuid().ToString("N");
        sessions[token] = user.Id;
        return token;
    }

    public void EndSession(string token) => sessions.Remove(token ?? "");

    public User UserOf(string token) =>
        token != null && sessions.TryGetValue(token, out var id) ? Data.Users.First(u => u.Id == id) : null;

    /// <summary>
    /// Sends a 6-digit code to the phone: the message is printed on the console.
    /// </summary>
    public void SendCode(string phone, string purpose)
    {
        var code = random.Next(0, 1000000).ToString("D6");
        smsCodes[phone] = code;
        var text = $"【{Data.Company.CompanyName}】您的{purpose}验证码为{code}，5分钟内有效。";
        SentSms.Add((phone, text));
        Console.WriteLine($"[SMS to {phone}] {text}");
    }

    /// <summary>
    /// True when the code is the one last sent to the phone; a code is good for one use.
    /// </summary>
    public bool CheckCode(string phone, string code)
    {
        if (phone == null || code == null || !smsCodes.TryGetValue(phone, out var sent) || sent != code)
        {
            return false;
        }
        smsCodes.Remove(phone);
        return true;
    }

    /// <summary>
    /// The user and every user under them, at any depth.
    /// </summary>
    public List<User> Team(User user)
    {
        var team = new List<User> { user };
        for (var i = 0; i < team.Count; i++)
        {
            team.AddRange(Data.Users.Where(u => u.ManagerId == team[i].Id));
        }
        return team;
    }

    public static string Mask(string number) =>
        string.IsNullOrEmpty(number) || number.Length < 8 ? number : number[..3] + new string('*', number.Length - 7) + number[^4..];

    public string DictName(long? id) => Data.Dictionaries.FirstOrDefault(d => d.Id == id)?.DataName;

    public string AreaName(long? id) =>
        Data.Provinces.Cast<Area>().Concat(Data.Provinces.SelectMany(p => p.Cities)).FirstOrDefault(a => a.Id == id)?.Name;
}
