using System;
using System.IO;
using System.Reflection;
using Xunit;

public class PageSyncTests
{
    private readonly NativeBridge bridge;

    public PageSyncTests()
    {
        PageSync.Start();
        bridge = (NativeBridge)typeof(PageSync).GetField("nativeBridge", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    private static string Capture(Action action)
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        action();
        return output.ToString();
    }

    [Fact]
    public void RemoteManagementServiceExceptionWithStatusZeroSendsRequest()
    {
        Assert.Contains("ExecuteCommand 5014 7", Capture(() => bridge.HandleLine("ScanRMDEvent 15 <zsb><key>7</key><Status>0</Status></zsb>")));
        Assert.Equal(string.Empty, Capture(() => bridge.HandleLine("ScanRMDEvent 15 <zsb><key>7</key><Status>1</Status></zsb>")));
        Assert.Equal(string.Empty, Capture(() => bridge.HandleLine("ScanRMDEvent 12 <zsb><key>7</key><Status>0</Status></zsb>")));
    }

    [Fact]
    public void ServiceCommandsFollowAutoUpdateAndIsEnabled()
    {
        try
        {
            Assert.Contains("ExecuteCommand 1001 3on", Capture(() => PageSync.SendCommand(3, "on")));
            AppConfig.AutoUpdate = true;
            Assert.Contains("GetDeviceInfo 5016 S1hello", Capture(() => PageSync.SendNotification("hello", "S1")));
            Assert.True(PageSync.VerifyRemote("a", "b"));
            PageSync.IsEnabled = false;
            Assert.Equal(string.Empty, Capture(() => PageSync.SendCommand(3, "on")));
            Assert.False(PageSync.VerifyRemote("a", "b"));
        }
        finally
        {
            AppConfig.AutoUpdate = false;
        }
    }

    [Fact]
    public void PlugAndPlayEventReadsDeviceListAgain()
    {
        Assert.Contains("GetDeviceList", Capture(() => bridge.HandleLine("PNPEvent 1 <zsb/>")));
    }
}
