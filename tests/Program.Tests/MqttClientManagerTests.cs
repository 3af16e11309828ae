using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;
using MQTTnet;
using Newtonsoft.Json.Linq;
using Xunit;

public class MqttClientManagerTests
{
    [Fact]
    public async Task DevicesArePublishedOnTheirTopics()
    {
        ConcurrentQueue<string> received = new ConcurrentQueue<string>();
        using (IMqttClient subscriber = new MqttClientFactory().CreateMqttClient())
        {
            subscriber.ApplicationMessageReceivedAsync += e =>
            {
                received.Enqueue(e.ApplicationMessage.Topic + " " + e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            await subscriber.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("localhost", 1883).WithClientId("tests-subscriber").Build());
            await subscriber.SubscribeAsync("devices/#");

            JObject attached = new JObject { { "deviceSerialNo", "S1" }, { "status", "attached" } };
            JObject removed = new JObject { { "deviceSerialNo", "S2" }, { "status", "removed" } };
            MqttClientManager.ConnectClient("S3", null);
            MqttClientManager.ConnectClient("S1", attached);
            MqttClientManager.ReportClientStatus(removed);

            Stopwatch watch = Stopwatch.StartNew();
            while (received.Count < 2 && watch.ElapsedMilliseconds < 5000)
            {
                await Task.Delay(50);
            }
            Assert.Equal(new[] { "devices/S1 " + attached, "devices/S2 " + removed }, received.ToArray());
        }
    }
}
