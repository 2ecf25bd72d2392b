namespace ClassControl.Interaction.Constants;

public static class ServerConstants
{
    private const string DevBaseUrl = "dev.school-service.example";
    private const string ProdBaseUrl = "api.school-service.example";

    private static string _currentEnvironment = "Prod";
    private static string _baseURL = ProdBaseUrl;

    public static string ServerBaseUrl => $"https://{_baseURL}/cc";
    public static string AuthBaseUrl => $"https://{_baseURL}";
    public static string NotificationBaseUrl => $"https://{_baseURL}/notification";
    public static string WebSocketUrl => $"wss://{_baseURL}/dc/ws";

    public static void SetEnvironment(string environment)
    {
        _currentEnvironment = environment;
        _baseURL = environment == "Dev" ? DevBaseUrl : ProdBaseUrl;
    }

    public static string GetEnvironment()
    {
        return _currentEnvironment;
    }

    public const string BasicToken = "BASIC_TOKEN_PLACEHOLDER";
}
