// Stands in for the app's backend server: just enough of the SignalR 2 protocol (negotiate, the
// server-sent-events transport's connect, start, send, abort) for the app's hub client to connect to
// AppHub, invoke ClearSession(deviceId, userId) and have it sent on to every connected client as
// ClearSession(string, string).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading.Channels;

namespace TelmeVia.Server;

public static class SignalR
{
    static readonly ConcurrentDictionary<string, Channel<string>> connections = new();
    static long messageId;

    public static void Map(WebApplication app)
    {
        // KeepAliveTimeout null tells the client that keep-alive is off, so this stream carries
        // only the init message and hub calls, while a SignalR 2 server sends keep-alives by
        // default.
        app.MapGet("signalr/negotiate", (HttpContext ctx) => Results.Json(new
        {
            Url = "/signalr",
            ConnectionToken = Guid.NewGuid().ToString("N"),
            ConnectionId = Guid.NewGuid().ToString(),
            KeepAliveTimeout = (double?)null,
            DisconnectTimeout = 30.0,
            ConnectionTimeout = 110.0,
            TryWebSockets = false,
            ProtocolVersion = ctx.Request.Query["clientProtocol"].FirstOrDefault() ?? "1.5",
            TransportConnectTimeout = 5.0,
            LongPollDelay = 0.0,
        }, ServerApp.Json));
        // Any connectionToken is taken as given, while a SignalR 2 server rejects a token it did
        // not issue.
        app.MapGet("signalr/connect", async (HttpContext ctx) =>
        {
            var token = ctx.Request.Query["connectionToken"].ToString();
            var channel = Channel.CreateUnbounded<string>();
            connections[token] = channel;
            ctx.Response.ContentType = "text/event-stream";
            await ctx.Response.WriteAsync("data: initialized\n\n");
            await ctx.Response.WriteAsync("data: {\"C\":\"s-0\",\"S\":1,\"M\":[]}\n\n");
            await ctx.Response.Body.FlushAsync();
            try
            {
                await foreach (var message in channel.Reader.ReadAllAsync(ctx.RequestAborted))
                {
                    await ctx.Response.WriteAsync("data: " + message + "\n\n");
                    await ctx.Response.Body.FlushAsync();
                }
            }
            catch (OperationCanceledException)
            {
            }
            connections.TryRemove(token, out _);
        });
        app.MapGet("signalr/start", () => Results.Json(new { Response = "started" }, ServerApp.Json));
        app.MapGet("signalr/ping", () => Results.Json(new { Response = "pong" }, ServerApp.Json));
        app.MapPost("signalr/abort", (HttpContext ctx) =>
        {
            if (connections.TryRemove(ctx.Request.Query["connectionToken"].ToString(), out var channel))
            {
                channel.Writer.TryComplete();
            }
            return Results.Ok();
        });
        app.MapPost("signalr/send", async (HttpContext ctx) =>
        {
            // The client posts "data=<invocation>" form-encoded, but without a Content-Type.
            using var reader = new StreamReader(ctx.Request.Body);
            var form = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(await reader.ReadToEndAsync());
            using var invocation = JsonDocument.Parse(form["data"].ToString());
            var root = invocation.RootElement;
            var id = root.GetProperty("I").ToString();
            if (root.GetProperty("M").GetString() == "ClearSession")
            {
                var args = root.GetProperty("A").EnumerateArray().Select(a => a.ValueKind == JsonValueKind.String ? a.GetString() : a.GetRawText()).ToArray();
                var message = JsonSerializer.Serialize(new
                {
                    C = "d-" + Interlocked.Increment(ref messageId),
                    M = new[] { new { H = "AppHub", M = "ClearSession", A = args } },
                });
                foreach (var channel in connections.Values)
                {
                    channel.Writer.TryWrite(message);
                }
            }
            // Other hub methods get this same bare reply, as though they succeeded, where a
            // SignalR 2 server runs them or reports one it cannot resolve.
            return Results.Json(new { I = id }, ServerApp.Json);
        });
    }
}
