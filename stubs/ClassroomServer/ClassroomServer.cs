// STAND-IN: a plain stand-in of the classroom back end for tests and local runs; not the real service.
// It answers the REST calls the Interaction HTTP tasks make, the sign-in exchange (auth URL, code,
// refresh, logout) and the device-control WebSocket, with all state in memory, on 127.0.0.1 only.
// A sign-in service is not rebuilt: its sign-in page signs in whoever asks (login_hint names the
// student) and the token call accepts only codes and refresh tokens it issued itself.
// The /teacher calls play the teacher's side: add classrooms, notices and groups, send device-control
// events to the student's socket, read what the student sent, drop sockets, expire access tokens.

using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ClassControl.Stubs;

public sealed class ClassroomServer : IAsyncDisposable
{
    private const int AccessTokenSeconds = 3600;
    private const int RefreshTokenSeconds = 30 * 24 * 3600;
    private const string DefaultStudent = "student@classroom.test";

    private readonly object _lock = new();
    private readonly Dictionary<string, JsonObject> _users = new();                 // email -> user
    private readonly HashSet<string> _pendingStates = new();                        // states of handed-out auth URLs
    private readonly Dictionary<string, (string Email, string State)> _codes = new();
    private readonly Dictionary<string, (string UserId, DateTime Expires)> _accessTokens = new();
    private readonly Dictionary<string, string> _refreshTokens = new();             // token -> user id
    private readonly Dictionary<string, JsonObject> _classrooms = new();            // id -> classroom
    private readonly Dictionary<string, JsonObject> _roomOrders = new();            // user id -> orderPreferenceMap
    private readonly Dictionary<string, JsonObject> _devices = new();               // device id -> registration
    private readonly Dictionary<string, JsonObject> _deviceInfo = new();            // user id -> device info
    private readonly ConcurrentDictionary<WebSocket, (string UserId, HttpContext Context)> _sockets = new();
    private readonly ConcurrentQueue<JsonObject> _received = new();

    private WebApplication _app = null!;

    /// <summary>e.g. http://127.0.0.1:5080; what CLASSCONTROL_SERVER_URL is set to.</summary>
    public string BaseUrl { get; private set; } = "";

    public static async Task<ClassroomServer> StartAsync(int port = 0)
    {
        var server = new ClassroomServer();
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        server._app = builder.Build();
        server._app.UseWebSockets();
        server.MapSignIn(server._app);
        server.MapStudentApi(server._app);
        server.MapTeacher(server._app);
        server.MapDeviceControlSocket(server._app);
        await server._app.StartAsync();
        server.BaseUrl = server._app.Services.GetRequiredService<IServer>()
            .Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return server;
    }

    /// <summary>Completes when the process is asked to stop (Ctrl+C, SIGTERM).</summary>
    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        foreach (var (_, context) in _sockets.Values) context.Abort();
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    // ---------- sign-in ----------

    private void MapSignIn(WebApplication app)
    {
        app.MapGet("/auth/v1/authorization-url", () =>
        {
            var state = NewToken();
            lock (_lock) _pendingStates.Add(state);
            var redirect = Uri.EscapeDataString($"{BaseUrl}/auth/v1/callback");
            return Results.Json(new JsonObject
            {
                ["authorization_url"] = $"{BaseUrl}/auth/v1/authorize?response_type=code&client_id=classcontrol&state={state}&redirect_uri={redirect}"
            });
        });

        // the "sign-in page": signs in login_hint (or the default student) and sends the browser back with a code
        app.MapGet("/auth/v1/authorize", (string state, string redirect_uri, string? login_hint) =>
        {
            lock (_lock)
            {
                if (!_pendingStates.Remove(state)) return Error(400, "INVALID_STATE", "state was not handed out here");
                var code = NewToken();
                _codes[code] = (login_hint ?? DefaultStudent, state);
                return Results.Redirect($"{redirect_uri}?code={code}&state={Uri.EscapeDataString(state)}");
            }
        });

        app.MapGet("/auth/v1/callback", () => Results.Text("Signed in. The app reads the code from this address."));

        app.MapPost("/auth/v1/token", async (HttpRequest request) =>
        {
            if (!request.Headers.Authorization.ToString().StartsWith("Basic ") || !request.HasFormContentType)
                return Error(401, "INVALID_CLIENT", "form with the client's Basic token expected");
            var form = await request.ReadFormAsync();
            lock (_lock)
            {
                switch (form["grant_type"].ToString())
                {
                    case "sa_auth_code":
                        if (!_codes.Remove(form["sa_auth_code"].ToString(), out var issued) || issued.State != form["sa_auth_state"])
                            return Error(400, "INVALID_GRANT", "code not issued here, already used, or state differs");
                        var user = UserFor(issued.Email);
                        var signIn = IssueTokens((string)user["id"]!);
                        signIn["user"] = user.DeepClone();
                        return Results.Json(signIn);
                    case "refresh_token":
                        if (!_refreshTokens.Remove(form["refresh_token"].ToString(), out var userId))
                            return Error(400, "INVALID_GRANT", "refresh token unknown or revoked");
                        return Results.Json(IssueTokens(userId));
                    default:
                        return Error(400, "UNSUPPORTED_GRANT_TYPE", "grant_type sa_auth_code or refresh_token expected");
                }
            }
        });

        app.MapPost("/auth/v1/logout", (HttpContext context) =>
        {
            var userId = UserIdOf(context);
            if (userId == null) return Error(401, "UNAUTHORIZED", "access token missing, unknown or expired");
            lock (_lock)
            {
                foreach (var token in _accessTokens.Where(t => t.Value.UserId == userId).Select(t => t.Key).ToList()) _accessTokens.Remove(token);
                foreach (var token in _refreshTokens.Where(t => t.Value == userId).Select(t => t.Key).ToList()) _refreshTokens.Remove(token);
            }
            return Results.Json(new JsonObject { ["success"] = true });
        });
    }

    private JsonObject UserFor(string email)
    {
        if (!_users.TryGetValue(email, out var user))
        {
            user = new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString(),
                ["email"] = email,
                ["firstName"] = email.Split('@')[0],
                ["lastName"] = "Student",
                ["role"] = "STUDENT",
                ["accountType"] = "student"
            };
            _users[email] = user;
        }
        return user;
    }

    private JsonObject IssueTokens(string userId)
    {
        var access = NewToken();
        var refresh = NewToken();
        _accessTokens[access] = (userId, DateTime.UtcNow.AddSeconds(AccessTokenSeconds));
        _refreshTokens[refresh] = userId;
        return new JsonObject
        {
            ["accessToken"] = access,
            ["refreshToken"] = refresh,
            ["tokenType"] = "Bearer",
            ["expiresIn"] = AccessTokenSeconds,
            ["refreshTokenExpiresIn"] = RefreshTokenSeconds
        };
    }

    private string? UserIdOf(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ")) return null;
        lock (_lock)
            return _accessTokens.TryGetValue(header[7..], out var token) && token.Expires > DateTime.UtcNow ? token.UserId : null;
    }

    private async ValueTask<object?> RequireUser(EndpointFilterInvocationContext invocation, EndpointFilterDelegate next)
    {
        var userId = UserIdOf(invocation.HttpContext);
        if (userId == null) return Error(401, "UNAUTHORIZED", "access token missing, unknown or expired");
        invocation.HttpContext.Items["userId"] = userId;
        return await next(invocation);
    }

    private static string Uid(HttpContext context) => (string)context.Items["userId"]!;

    // ---------- student API (bearer token) ----------

    private void MapStudentApi(WebApplication app)
    {
        var cc = app.MapGroup("/cc/api/v1").AddEndpointFilter(RequireUser);

        cc.MapGet("/classrooms", (HttpContext context, int? size) =>
        {
            lock (_lock)
            {
                var rooms = _classrooms.Values.Where(r => IsMember(r, Uid(context))).ToList();
                return Results.Json(new JsonObject
                {
                    ["content"] = new JsonArray(rooms.Take(size ?? 20).Select(r => r.DeepClone()).ToArray()),
                    ["totalElements"] = rooms.Count
                });
            }
        });

        cc.MapGet("/classrooms/{id}", (HttpContext context, string id) => WithRoom(context, id, room => Results.Json(room.DeepClone())));

        cc.MapPost("/classrooms/join", async (HttpRequest request) =>
        {
            var code = (string?)(await ReadJson(request))?["code"];
            if (string.IsNullOrEmpty(code)) return Error(400, "INVALID_CODE", "participation code missing");
            lock (_lock)
            {
                var room = _classrooms.Values.FirstOrDefault(r => (string?)r["participationCode"] == code);
                if (room == null) return Error(404, "CLASSROOM_NOT_FOUND", "no classroom has this participation code");
                AddStudent(room, Uid(request.HttpContext));
                return Results.Json(LiveKitGrant(room));
            }
        });

        cc.MapGet("/classrooms/{id}/livekit-token", (HttpContext context, string id) => WithRoom(context, id, room => Results.Json(LiveKitGrant(room))));

        cc.MapGet("/classrooms/{id}/groups", (HttpContext context, string id) => WithRoom(context, id, room => Results.Json(room["groups"]!.DeepClone())));

        cc.MapGet("/notices/classrooms/{id}", (HttpContext context, string id) => WithRoom(context, id, room =>
            Results.Json(new JsonObject { ["success"] = true, ["message"] = "Notices retrieved", ["data"] = room["notices"]!.DeepClone() })));

        cc.MapGet("/notices/students", (HttpContext context) =>
        {
            lock (_lock)
            {
                var data = _classrooms.Values
                    .Where(r => IsMember(r, Uid(context)) && r["notices"]!.AsArray().Count > 0)
                    .Select(r => (JsonNode)new JsonObject
                    {
                        ["classroomId"] = r["id"]!.DeepClone(),
                        ["classroomName"] = r["name"]?.DeepClone(),
                        ["notices"] = r["notices"]!.DeepClone()
                    }).ToArray();
                return Results.Json(new JsonObject { ["success"] = true, ["message"] = "Notices retrieved", ["data"] = new JsonArray(data) });
            }
        });

        cc.MapGet("/user-preferences/order", (HttpContext context) =>
        {
            lock (_lock)
                return Results.Json(new JsonObject
                {
                    ["orderPreferenceMap"] = _roomOrders.TryGetValue(Uid(context), out var map) ? map.DeepClone() : new JsonObject()
                });
        });

        cc.MapPut("/user-preferences/order", async (HttpRequest request) =>
        {
            if ((await ReadJson(request))?["orderPreferenceMap"] is not JsonObject map) return Error(400, "INVALID_ORDER", "orderPreferenceMap expected");
            lock (_lock) _roomOrders[Uid(request.HttpContext)] = (JsonObject)map.DeepClone();
            return Results.Json(new JsonObject { ["success"] = true });
        });

        cc.MapGet("/users/{id}", (string id) =>
        {
            lock (_lock)
            {
                var user = _users.Values.FirstOrDefault(u => (string?)u["id"] == id);
                if (user == null) return Error(404, "USER_NOT_FOUND", "no such user");
                var detail = (JsonObject)user.DeepClone();
                detail["userRole"] = (string?)user["role"];
                return Results.Json(detail);
            }
        });

        cc.MapPut("/device-info", async (HttpRequest request) =>
        {
            var info = await ReadJson(request);
            if (string.IsNullOrEmpty((string?)info?["productName"])) return Error(400, "INVALID_DEVICE_INFO", "productName expected");
            lock (_lock) _deviceInfo[Uid(request.HttpContext)] = info!;
            return Results.Json(new JsonObject { ["success"] = true });
        });

        var notification = app.MapGroup("/notification/api/v1").AddEndpointFilter(RequireUser);

        notification.MapPost("/devices", async (HttpRequest request) =>
        {
            var device = await ReadJson(request);
            var deviceId = (string?)device?["deviceId"];
            if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty((string?)device!["channelUri"]))
                return Error(400, "INVALID_DEVICE", "deviceId and channelUri expected");
            device["userId"] = Uid(request.HttpContext);
            lock (_lock) _devices[deviceId] = device;
            return Results.Json(new JsonObject { ["success"] = true });
        });

        notification.MapDelete("/devices/{deviceId}", (HttpContext context, string deviceId) =>
        {
            lock (_lock)
            {
                if (!_devices.TryGetValue(deviceId, out var device) || (string?)device["userId"] != Uid(context))
                    return Error(404, "DEVICE_NOT_FOUND", "no such device of this user");
                _devices.Remove(deviceId);
                return Results.Json(new JsonObject { ["success"] = true });
            }
        });
    }

    private IResult WithRoom(HttpContext context, string id, Func<JsonObject, IResult> answer)
    {
        lock (_lock)
        {
            if (!_classrooms.TryGetValue(id, out var room)) return Error(404, "CLASSROOM_NOT_FOUND", "no such classroom");
            if (!IsMember(room, Uid(context))) return Error(403, "NOT_A_MEMBER", "the student has not joined this classroom");
            return answer(room);
        }
    }

    private static bool IsMember(JsonObject room, string userId) =>
        room["students"]!.AsArray().Any(s => (string?)s!["studentId"] == userId);

    private void AddStudent(JsonObject room, string userId)
    {
        if (IsMember(room, userId)) return;
        var user = _users.Values.First(u => (string?)u["id"] == userId);
        room["students"]!.AsArray().Add(new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(),
            ["studentId"] = userId,
            ["status"] = "created",
            ["addedAt"] = DateTime.UtcNow,
            ["firstName"] = user["firstName"]?.DeepClone(),
            ["lastName"] = user["lastName"]?.DeepClone(),
            ["accountType"] = user["accountType"]?.DeepClone()
        });
    }

    // no media server exists here: the grant names a room and a fresh token only
    private JsonObject LiveKitGrant(JsonObject room) => new()
    {
        ["classroomId"] = room["id"]!.DeepClone(),
        ["token"] = NewToken(),
        ["url"] = "ws" + BaseUrl[4..] + "/livekit",
        ["roomName"] = room["id"]!.DeepClone()
    };

    // ---------- teacher's side ----------

    private void MapTeacher(WebApplication app)
    {
        var teacher = app.MapGroup("/teacher");

        // body: classroom JSON as the API answers it; id, participationCode and the lists are filled in when missing
        teacher.MapPost("/classrooms", async (HttpRequest request) =>
        {
            var room = await ReadJson(request) ?? new JsonObject();
            room["id"] ??= Guid.NewGuid().ToString();
            room["participationCode"] ??= RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            room["createdBy"] ??= Guid.NewGuid().ToString();
            room["status"] ??= "created";
            room["createdAt"] ??= DateTime.UtcNow;
            foreach (var list in new[] { "students", "groups", "notices", "allowedApps", "allowedSites" }) room[list] ??= new JsonArray();
            lock (_lock) _classrooms[(string)room["id"]!] = room;
            return Results.Json(room.DeepClone());
        });

        // body: { "title", "content" }
        teacher.MapPost("/classrooms/{id}/notices", async (HttpRequest request, string id) =>
        {
            var body = await ReadJson(request);
            lock (_lock)
            {
                if (!_classrooms.TryGetValue(id, out var room)) return Error(404, "CLASSROOM_NOT_FOUND", "no such classroom");
                var notice = new JsonObject
                {
                    ["id"] = Guid.NewGuid().ToString(),
                    ["classroomId"] = id,
                    ["classroomName"] = room["name"]?.DeepClone(),
                    ["title"] = body?["title"]?.DeepClone(),
                    ["content"] = body?["content"]?.DeepClone(),
                    ["createdAt"] = DateTime.UtcNow
                };
                room["notices"]!.AsArray().Add(notice);
                return Results.Json(notice.DeepClone());
            }
        });

        // body: { "name", "description", "studentIds": [user ids of joined students] }
        teacher.MapPost("/classrooms/{id}/groups", async (HttpRequest request, string id) =>
        {
            var body = await ReadJson(request);
            lock (_lock)
            {
                if (!_classrooms.TryGetValue(id, out var room)) return Error(404, "CLASSROOM_NOT_FOUND", "no such classroom");
                var ids = body?["studentIds"]?.AsArray().Select(s => (string?)s).ToHashSet() ?? new HashSet<string?>();
                var group = new JsonObject
                {
                    ["id"] = Guid.NewGuid().ToString(),
                    ["name"] = body?["name"]?.DeepClone(),
                    ["description"] = body?["description"]?.DeepClone(),
                    ["classroomId"] = id,
                    ["students"] = new JsonArray(room["students"]!.AsArray().Where(s => ids.Contains((string?)s!["studentId"])).Select(s => s!.DeepClone()).ToArray()),
                    ["createdAt"] = DateTime.UtcNow,
                    ["updatedAt"] = DateTime.UtcNow
                };
                room["groups"]!.AsArray().Add(group);
                return Results.Json(group.DeepClone());
            }
        });

        // body: the device-control message as is; ?userId= sends to that student only
        teacher.MapPost("/events", async (HttpRequest request, string? userId) =>
        {
            var message = Encoding.UTF8.GetBytes(await new StreamReader(request.Body).ReadToEndAsync());
            var delivered = 0;
            foreach (var (socket, (owner, _)) in _sockets)
            {
                if (socket.State != WebSocketState.Open || (userId != null && owner != userId)) continue;
                await socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None);
                delivered++;
            }
            return Results.Json(new JsonObject { ["delivered"] = delivered });
        });

        teacher.MapGet("/events/received", () => Results.Json(new JsonArray(_received.Select(m => (JsonNode)m.DeepClone()).ToArray())));

        // ends the students' sockets without a close handshake, as a lost connection does
        teacher.MapPost("/sockets/drop", () =>
        {
            var dropped = 0;
            foreach (var (_, context) in _sockets.Values) { context.Abort(); dropped++; }
            return Results.Json(new JsonObject { ["dropped"] = dropped });
        });

        teacher.MapPost("/tokens/expire", () =>
        {
            lock (_lock)
            {
                foreach (var token in _accessTokens.Keys.ToList()) _accessTokens[token] = (_accessTokens[token].UserId, DateTime.MinValue);
                return Results.Json(new JsonObject { ["expired"] = _accessTokens.Count });
            }
        });

        teacher.MapGet("/devices", () =>
        {
            lock (_lock)
                return Results.Json(new JsonObject
                {
                    ["devices"] = new JsonArray(_devices.Values.Select(d => d.DeepClone()).ToArray()),
                    ["deviceInfo"] = new JsonObject(_deviceInfo.Select(i => KeyValuePair.Create(i.Key, (JsonNode?)i.Value.DeepClone())))
                });
        });
    }

    // ---------- device-control WebSocket ----------

    private void MapDeviceControlSocket(WebApplication app)
    {
        app.Map("/dc/ws", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
            var userId = UserIdOf(context);
            if (userId == null) { context.Response.StatusCode = 401; return; }

            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            _sockets[socket] = (userId, context);
            var buffer = new byte[16 * 1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    _received.Enqueue(new JsonObject { ["userId"] = userId, ["message"] = Encoding.UTF8.GetString(message.ToArray()) });
                }
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException or IOException)
            {
                // the socket was dropped
            }
            finally
            {
                _sockets.TryRemove(socket, out _);
            }
        });
    }

    // ---------- helpers ----------

    private static IResult Error(int status, string errorCode, string message) =>
        Results.Json(new JsonObject { ["errorCode"] = errorCode, ["message"] = message }, statusCode: status);

    private static async Task<JsonObject?> ReadJson(HttpRequest request)
    {
        try
        {
            return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
}
