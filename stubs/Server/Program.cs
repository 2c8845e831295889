// Stands in for the app's backend server: an ASP.NET Core app with the HTTP endpoints that ApiService
// calls and the SignalR 2 hub AppHub. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5000
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TelmeVia.Server;

public static class ServerApp
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null,
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// The server with its data loaded from the seed file: seedPath, else TELMEVIA_SEED, else the
    /// seed.json beside the server.
    /// </summary>
    public static WebApplication Build(string[] args, string seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        var path = seedPath ?? Environment.GetEnvironmentVariable("TELMEVIA_SEED") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        builder.Services.AddSingleton(new Store(JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), Json)));
        var app = builder.Build();
        Api.Map(app, app.Services.GetRequiredService<Store>());
        SignalR.Map(app);
        return app;
    }

    public static void Main(string[] args)
    {
        Build(args).Run();
    }
}
