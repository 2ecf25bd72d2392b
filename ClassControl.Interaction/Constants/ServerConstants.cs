/*
 * Holds process-wide server endpoints: SetEnvironment picks the host, and each URL property is
 * rebuilt on every read, so a later SetEnvironment call or machine setting applies to the next
 * caller.
 */
namespace ClassControl.Interaction.Constants;

public static class ServerConstants
{
    private const string DevBaseUrl = "dev.school-service.example";
    private const string ProdBaseUrl = "api.school-service.example";

    private static string _currentEnvironment = "Prod";
    private static string _baseURL = ProdBaseUrl;

    // Setting for this machine: CLASSCONTROL_SERVER_URL (e.g. http://127.0.0.1:5080, the ClassroomServer stand-in)
    // replaces the hosts above for HTTP and WebSocket; unset, the product hosts stay.
    private static string? ServerUrlSetting => Environment.GetEnvironmentVariable("CLASSCONTROL_SERVER_URL")?.TrimEnd('/');
    /// <summary>
    /// When the machine setting exists it wins over SetEnvironment, and its trailing slashes are
    /// trimmed so paths join with one slash.
    /// </summary>
    private static string HttpRoot => ServerUrlSetting ?? $"https://{_baseURL}";
    private static string WsRoot => ServerUrlSetting is { } url ? "ws" + url[4..] : $"wss://{_baseURL}"; // http->ws, https->wss

    public static string ServerBaseUrl => $"{HttpRoot}/cc";
    public static string AuthBaseUrl => HttpRoot;
    public static string NotificationBaseUrl => $"{HttpRoot}/notification";
    public static string WebSocketUrl => $"{WsRoot}/dc/ws";

    public static void SetEnvironment(string environment)
    {
        _currentEnvironment = environment;
        // The comparison is case-sensitive: only exactly "Dev" picks the dev host, and any other
        // value means production.
        _baseURL = environment == "Dev" ? DevBaseUrl : ProdBaseUrl;
    }

    public static string GetEnvironment()
    {
        return _currentEnvironment;
    }

    public const string BasicToken = "BASIC_TOKEN_PLACEHOLDER";
}
