using System.Configuration;

/// <summary>
/// The program's settings, read from App.config's appSettings; absent keys give the defaults.
/// </summary>
internal sealed class AppConfig
{
    public static bool AutoUpdate = GetFlag("AutoUpdate");

    public static bool GetVerbose()
    {
        return GetFlag("Verbose");
    }

    public static string GetProxyAddress()
    {
        return ConfigurationManager.AppSettings["ProxyAddress"] ?? string.Empty;
    }

    public static string GetMqttHost()
    {
        return ConfigurationManager.AppSettings["MqttHost"] ?? "localhost";
    }

    public static int GetMqttPort()
    {
        return Helpers.ParseIntOrDefault(ConfigurationManager.AppSettings["MqttPort"], 1883);
    }

    private static bool GetFlag(string key)
    {
        bool value;
        return bool.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
    }
}
