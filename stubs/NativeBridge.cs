using System;
using System.IO;
using System.Threading;
using System.Xml;

/// <summary>
/// Stand-in for the scanner service behind ICoreScanner and ICoreScannerEvents (a device driver
/// service on the scanners' PC, not on this machine). The attached devices are the XML file named
/// by SCANNER_DEVICES (devices.xml when unset); each command is printed on standard output; each
/// line "&lt;event&gt; &lt;type&gt; &lt;data&gt;" on standard input raises that event.
/// </summary>
internal class NativeBridge : ICoreScanner, ICoreScannerEvents
{
    public event BarcodeEventHandler BarcodeEvent;

    public event PnpEventHandler PNPEvent;

    public event ScanRmdEventHandler ScanRMDEvent;

    public NativeBridge()
    {
        new Thread(ReadInput) { IsBackground = true }.Start();
    }

    private void ReadInput()
    {
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            HandleLine(line);
        }
    }

    public void HandleLine(string line)
    {
        string[] parts = line.Split(new char[] { ' ' }, 3);
        short type;
        string data = parts.Length > 2 ? parts[2] : string.Empty;
        if (parts.Length < 2 || !short.TryParse(parts[1], out type))
        {
            Console.Error.WriteLine("NativeBridge: ignored: " + line);
        }
        else if (parts[0] == "BarcodeEvent")
        {
            BarcodeEvent?.Invoke(type, ref data);
        }
        else if (parts[0] == "PNPEvent")
        {
            PNPEvent?.Invoke(type, ref data);
        }
        else if (parts[0] == "ScanRMDEvent")
        {
            ScanRMDEvent?.Invoke(type, ref data);
        }
        else
        {
            Console.Error.WriteLine("NativeBridge: ignored: " + line);
        }
    }

    public void SetParameters(int type, Array values, short count, out int status)
    {
        status = 0;
    }

    public void GetDeviceList(out short count, Array deviceIds, out string outXml, out int status)
    {
        Console.WriteLine("GetDeviceList");
        count = 0;
        try
        {
            outXml = File.ReadAllText(Environment.GetEnvironmentVariable("SCANNER_DEVICES") ?? "devices.xml");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(outXml);
            count = (short)doc.SelectNodes("/zsb/device").Count;
            status = 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("NativeBridge: " + ex.Message);
            outXml = string.Empty;
            status = 1;
        }
    }

    public void ExecuteCommand(int opcode, ref string inXml, out string outXml, out int status)
    {
        Console.WriteLine("ExecuteCommand " + opcode + " " + inXml);
        outXml = string.Empty;
        status = 0;
    }

    public void GetDeviceInfo(int opcode, ref string inXml, out int status)
    {
        Console.WriteLine("GetDeviceInfo " + opcode + " " + inXml);
        status = 0;
    }
}
