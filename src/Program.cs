using System;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Config;

internal sealed class Program
{
    private static readonly ILog log = LogManager.GetLogger(typeof(Program));

    public static void Main(string[] args)
    {
        BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
        try
        {
            ClientInfo.ConnectAndEnsureSchema();
            ClientInfo.GetDictDriver();
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
        PageSync.Start();
        Thread.Sleep(Timeout.Infinite);
    }
}
