using System;
using System.Collections.Generic;
using log4net;
using MQTTnet;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reports the devices over MQTT: one client a device, its client id the device's name, each
/// record published on devices/&lt;name&gt;.
/// </summary>
internal sealed class MqttClientManager
{
    private static readonly ILog log = LogManager.GetLogger(typeof(MqttClientManager));
    private static readonly Dictionary<string, IMqttClient> clients = new Dictionary<string, IMqttClient>();

    public static void ConnectClient(string name, JObject entry)
    {
        try
        {
            lock (clients)
            {
                IMqttClient client;
                if (!clients.TryGetValue(name, out client))
                {
                    client = new MqttClientFactory().CreateMqttClient();
                    clients[name] = client;
                }
                if (!client.IsConnected)
                {
                    MqttClientOptions options = new MqttClientOptionsBuilder().WithTcpServer(AppConfig.GetMqttHost(), AppConfig.GetMqttPort()).WithClientId(name).Build();
                    client.ConnectAsync(options).GetAwaiter().GetResult();
                }
                if (entry != null)
                {
                    MqttApplicationMessage message = new MqttApplicationMessageBuilder().WithTopic("devices/" + name).WithPayload(entry.ToString()).Build();
                    client.PublishAsync(message).GetAwaiter().GetResult();
                }
            }
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void ReportClientStatus(JObject entry)
    {
        try
        {
            ConnectClient(entry.GetValue("deviceSerialNo").ToString(), entry);
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }
}
