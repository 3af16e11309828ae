using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using log4net;
using Newtonsoft.Json.Linq;

internal sealed class PageSync
{
    private static NativeBridge nativeBridge;
    public static bool IsEnabled = false;
    private static readonly ILog log = LogManager.GetLogger(typeof(PageSync));
    public static Dictionary<string, Dictionary<string, string>> sectionsByIndex = new Dictionary<string, Dictionary<string, string>>();
    public static Dictionary<string, string> sectionAliases = new Dictionary<string, string>();
    public static Dictionary<string, string> defaultTexts = new Dictionary<string, string>()
    {
          {"vxu_ScanRule_DataFormat3","NG4210"},{"vxu_ScanRule_DataFormat4","NG4710"},
          {"vxu_Switch_Bluetooth","NG4410"},{"vxu_Switch_LowDensity_Bluetooth_ECIAPP_RS232","DS9208"}
        ,{ "vxu_Switch_LowDensity_Bluetooth","DS9208"},{ "vxu_Switch_LowDensity_WinperipheralAPI_RS232","DS9208"}
        ,{ "vxu_Switch_LowDensity_WinperipheralAPI","DS9208"}
    };

    public static void Start()
    {
        try
        {
            nativeBridge = new NativeBridge();
            nativeBridge.BarcodeEvent += StampEntries;
            nativeBridge.PNPEvent += ScheduleRetry;
            nativeBridge.ScanRMDEvent += HandleStatusCode;
            IsEnabled = true;
            SyncPages(false);
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void ScheduleRetry(short eventType, ref string data)
    {
        try
        {
            Helpers.LogInfo(log, "startup :" + eventType.ToString());
            if (eventType == 0)
            {
                Helpers.LogInfo(log, "In case of RSMToolApp is unreachable or connection is broken");
                System.Threading.Thread.Sleep(2000);
            }
            else
            {
                Helpers.LogInfo(log, "In case of connection is successful");
            }
            SyncPages(false);
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void HandleStatusCode(short eventType, ref string data)
    {
        try
        {
            Helpers.LogInfo(log, "Exception :" + eventType.ToString());
            if (eventType == 11)
            {
                Helpers.LogInfo(log, "In case of RSMToolApp is unreachable");
            }
            else if (eventType == 12)
            {
                Helpers.LogInfo(log, "In case of RSMToolApp is reachable but connection refused");
            }
            else if (eventType == 13)
            {
                Helpers.LogInfo(log, "In case of RSMToolApp is reachable but connection broken or data stream null");
            }
            else if (eventType == 14)
            {
                Helpers.LogInfo(log, "In case of connection time out");
            }
            else if (eventType == 15)
            {
                Helpers.LogInfo(log, "In case of service exception");
                ApplyResponse(data);
            }
            else if (eventType == 16)
            {
                Helpers.LogInfo(log, "In case of registry property value is empty");
            }
            Helpers.LogInfo(log, "Details :" + data);
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void ApplyResponse(string xml)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            string key = doc.SelectSingleNode("/zsb/key").InnerText;
            int status = int.Parse(doc.SelectSingleNode("/zsb/Status").InnerText);
            if (status == 0)
            {
                Helpers.LogInfo(log, "On finish scan ..");
                SendRequest(key);
            }
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void StampEntries(short eventType, ref string data)
    {
        try
        {
            Helpers.LogInfo(log, "ZBS Core SDK event :" + eventType.ToString());
            if (eventType == 1)
            {
                string scanData = string.Empty;
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(data);
                foreach (XmlNode deviceReport in doc.SelectNodes("/zsb/device"))
                {
                    scanData = deviceReport["scandata"].InnerText.Trim();
                    if (deviceReport["deviceClass"].InnerText.Trim().ToLower().StartsWith("smartphone"))
                    {
                        scanData = FindSectionAlias(scanData);
                    }
                    JObject driver = ClientInfo.GetDriverJson(scanData);
                    if (driver != null)
                    {
                        driver["dateTime"] = DateTime.Now;
                        ClientInfo.UpdateDriver(scanData, driver);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void CallNative(int opcode, ref string request, out string output, out int status)
    {
        output = string.Empty;
        status = -1;
        if (IsEnabled)
        {
            try
            {
                if (!AppConfig.AutoUpdate)
                {
                    nativeBridge.ExecuteCommand(opcode, ref request, out output, out status);
                }
                else
                {
                    nativeBridge.GetDeviceInfo(opcode, ref request, out status);
                }
            }
            catch (Exception ex)
            {
                Helpers.LogError(log, ex);
            }
        }
    }

    public static void SyncPages(bool force)
    {
        if (IsEnabled)
        {
            string xml;
            JObject entry, staleEntry;
            int attempt;
            List<string> keys;
            string address;
            int[] scannerIds;
            List<string> names;
            string key;
            int status;
            List<string> activeKeys;
            short count = 0;
            status = -1;
            scannerIds = new int[255];
            try
            {
                nativeBridge.GetDeviceList(out count, scannerIds, out xml, out status);
                if (AppConfig.GetVerbose())
                {
                    xml = StringLookup.Get(-886303520);
                }
                for (attempt = 0; !HasRequiredFields(xml) && attempt <= 5; attempt++)
                {
                    Helpers.LogInfo(log, StringLookup.Get(-886303442));
                    nativeBridge.GetDeviceList(out count, scannerIds, out xml, out status);
                }
                if (!HasRequiredFields(xml))
                {
                    Helpers.LogInfo(log, StringLookup.Get(-886303430));
                    return;
                }
                xml = Regex.Replace(xml, StringLookup.Get(-886303458), string.Empty);
                IndexSections(xml);
                ValidateNodes(xml);
                Helpers.LogInfo(log, xml);
                if (status == 0)
                {
                    keys = GetKeys();
                    names = GetXmlNames(xml);
                    activeKeys = GetActiveKeys();
                    if (!force)
                    {
                        foreach (string staleKey in keys)
                        {
                            if (!names.Contains(staleKey))
                            {
                                staleEntry = ClientInfo.GetDriverJson(staleKey);
                                if (staleEntry != null)
                                {
                                    staleEntry[StringLookup.Get(-886303006)] = StringLookup.Get(-886302992);
                                    staleEntry["lastMessageReceivedFromDevice"] = DateTime.UtcNow.ToString();
                                    ClientInfo.UpdateDriver(staleKey, staleEntry);
                                    MqttClientManager.ReportClientStatus(staleEntry);
                                }
                            }
                        }
                        foreach (string activeKey in activeKeys)
                        {
                            if (keys.Contains(activeKey))
                            {
                                address = string.Empty;
                                key = string.Empty;
                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml(xml);
                                foreach (XmlNode node in doc.SelectNodes(StringLookup.Get(-886303009)))
                                {
                                    if (node["scandata"].InnerText == activeKey)
                                    {
                                        if (node[StringLookup.Get(-886303064)] != null)
                                        {
                                            address = node[StringLookup.Get(-886303064)].InnerText;
                                        }
                                        key = node[StringLookup.Get(-886303047)].InnerText;
                                    }
                                }
                                if (string.IsNullOrEmpty(address))
                                {
                                    return;
                                }
                                entry = ClientInfo.GetDriverJson(activeKey);
                                if (entry != null)
                                {
                                    entry["lastMessageReceivedFromDevice"] = DateTime.UtcNow.ToString();
                                    entry[StringLookup.Get(-886303006)] = StringLookup.Get(-886303095);
                                    entry[StringLookup.Get(-886303064)] = address;
                                    entry[StringLookup.Get(-886303074)] = key;
                                    entry[StringLookup.Get(-886303122)] = FindAttributeValue(xml, activeKey);
                                    ClientInfo.UpdateDriver(activeKey, entry);
                                    MqttClientManager.ConnectClient(activeKey, entry);
                                }
                            }
                        }
                    }
                    foreach (string name in names)
                    {
                        if (!keys.Contains(name))
                        {
                            ProcessPageNode(xml, name);
                        }
                        MqttClientManager.ConnectClient(name, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.LogError(log, ex);
            }
        }
    }

    public static void SendCommand(int id, string value)
    {
        try
        {
            int status = -1;
            if (IsEnabled)
            {
                string request = StringLookup.Get(-886303163) + id.ToString() + StringLookup.Get(-886303196) + value + StringLookup.Get(-886303174);
                string output;
                CallNative(1001, ref request, out output, out status);
            }
            else
            {
                Helpers.LogInfo(log, StringLookup.Get(-886302746));
            }
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void ProcessPageNode(string xmloutput, string name)
    {
        try
        {
            Dictionary<string, string> section;
            string deviceClass = string.Empty;
            string id, friendlyName, sectionClass, key, sectionName, sectionLabel, sectionKey;
            string serialNo = string.Empty;
            sectionClass = string.Empty;
            key = string.Empty;
            sectionName = string.Empty;
            string label = string.Empty;
            sectionLabel = string.Empty;
            sectionKey = string.Empty;
            string address = string.Empty;
            string dateTime = string.Empty;
            string status = string.Empty;
            string placeholder = string.Empty;
            string assetname = string.Empty;
            bool isSmartphone = false;
            id = string.Empty;
            friendlyName = string.Empty;
            string extraInfo = string.Empty;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmloutput);
            XmlNodeList deviceList = doc.SelectNodes(StringLookup.Get(-886303009));
            int index = 0;
            foreach (XmlNode device in deviceList)
            {
                if (device["scandata"].InnerText == name)
                {
                    bool isMapped = false;
                    deviceClass = device.SelectSingleNode("deviceClass") != null ? device["deviceClass"].InnerText.Trim() : StringLookup.Get(-886302762);
                    if (deviceClass.Trim().ToLower().StartsWith("smartphone"))
                    {
                        isSmartphone = true;
                    }
                    address = device.SelectSingleNode(StringLookup.Get(-886303064)) != null ? device[StringLookup.Get(-886303064)].InnerText.Trim() : StringLookup.Get(-886302762);
                    label = device.SelectSingleNode(StringLookup.Get(-886302756)) != null ? device[StringLookup.Get(-886302756)].InnerText.Trim() : StringLookup.Get(-886302762);
                    key = device[StringLookup.Get(-886303047)].InnerText.Trim();
                    id = device.SelectSingleNode(StringLookup.Get(-886302815)) != null && !string.IsNullOrEmpty(device[StringLookup.Get(-886302815)].InnerText.Trim()) ? device[StringLookup.Get(-886302815)].InnerText.Trim() : string.Empty;
                    friendlyName = device.SelectSingleNode(StringLookup.Get(-886302793)) != null && !string.IsNullOrEmpty(device[StringLookup.Get(-886302793)].InnerText.Trim()) ? device[StringLookup.Get(-886302793)].InnerText.Trim() : string.Empty;
                    extraInfo = device.SelectSingleNode(StringLookup.Get(-886302787)) != null && !string.IsNullOrEmpty(device[StringLookup.Get(-886302787)].InnerText.Trim()) ? device[StringLookup.Get(-886302787)].InnerText.Trim() : string.Empty;

                    try
                    {
                        section = null;
                        if (sectionAliases.ContainsKey(name))
                        {
                            section = sectionsByIndex[sectionAliases[name]];
                        }
                        else if (deviceClass.Trim().ToLower().StartsWith("smartphone"))
                        {
                            section = sectionsByIndex[index.ToString()];
                        }
                        else
                        {
                            sectionKey = StringLookup.Get(-886302762);
                            sectionLabel = StringLookup.Get(-886302762);
                            sectionClass = StringLookup.Get(-886302762);
                            sectionName = StringLookup.Get(-886302762);
                        }
                        if (section != null)
                        {
                            isMapped = true;
                            sectionKey = section[StringLookup.Get(-886302845)];
                            sectionLabel = section[StringLookup.Get(-886302828)];
                            sectionClass = section[StringLookup.Get(-886302877)];
                            sectionName = section[StringLookup.Get(-886302853)];
                            if (string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(section[StringLookup.Get(-886302930)]))
                            {
                                id = section[StringLookup.Get(-886302930)];
                            }
                            if (string.IsNullOrEmpty(friendlyName) && !string.IsNullOrEmpty(section[StringLookup.Get(-886302924)]))
                            {
                                friendlyName = section[StringLookup.Get(-886302924)];
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Helpers.LogError(log, exception);
                    }
                    assetname = string.IsNullOrEmpty(AppConfig.GetProxyAddress()) ? name.Trim() : name.Trim() + AppConfig.GetProxyAddress();
                    dateTime = DateTime.UtcNow.ToString();
                    status = StringLookup.Get(-886303095);
                    placeholder = StringLookup.Get(-886302762);
                    SaveEntry(string.IsNullOrWhiteSpace(serialNo) ? key : serialNo, deviceClass, name, label, address, dateTime, status, placeholder, FindAttributeByName(xmloutput, key), assetname, sectionKey, sectionClass, sectionName, sectionLabel, isMapped, isSmartphone, id, friendlyName, extraInfo);
                }
                index++;
            }
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void SaveEntry(string key, string deviceClass, string name, string label, string address, string dateTime, string status, string placeholder, string attribute, string assetName, string sectionKey, string sectionClass, string sectionName, string sectionLabel, bool isMapped, bool isSmartphone, string id, string friendlyName, string extraInfo)
    {
        try
        {
            JObject driverJson = new JObject();
            driverJson.Add("deviceSerialNo", name);
            driverJson.Add(StringLookup.Get(-886302953), deviceClass);
            driverJson.Add(StringLookup.Get(-886303074), key);
            driverJson.Add(StringLookup.Get(-886302491), assetName);
            driverJson.Add(StringLookup.Get(-886302756), label);
            driverJson.Add(StringLookup.Get(-886303064), address);
            driverJson.Add("lastMessageReceivedFromDevice", dateTime);
            driverJson.Add(StringLookup.Get(-886303006), status);
            driverJson.Add("dateTime", placeholder);
            driverJson.Add(StringLookup.Get(-886303122), attribute);
            driverJson.Add(StringLookup.Get(-886302828), sectionLabel);
            driverJson.Add(StringLookup.Get(-886302845), sectionKey);
            driverJson.Add(StringLookup.Get(-886302877), sectionClass);
            driverJson.Add(StringLookup.Get(-886302853), sectionName);
            driverJson.Add(StringLookup.Get(-886302473), isMapped);
            driverJson.Add(StringLookup.Get(-886302526), isSmartphone.ToString());
            driverJson.Add(StringLookup.Get(-886302930), id);
            driverJson.Add(StringLookup.Get(-886302924), friendlyName);
            driverJson.Add(StringLookup.Get(-886302509), extraInfo);
            ClientInfo.UpdateDriver(name, driverJson);
        }
        catch (Exception exception)
        {
            Helpers.LogError(log, exception);
        }
    }

    public static string GetAge(JObject entry)
    {
        try
        {
            if (entry != null && bool.Parse(entry.GetValue(StringLookup.Get(-886303006)).ToString()))
            {
                DateTime lastSeen = DateTime.Parse(entry.GetValue("lastMessageReceivedFromDevice").ToString());
                TimeSpan age = DateTime.UtcNow.Subtract(lastSeen);
                return age.ToString().Split(new char[] { '.' })[0];
            }
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
        return StringLookup.Get(-886302503);
    }

    public static bool HasRequiredFields(string xmlOutput)
    {
        bool isValid = true;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlOutput);
            foreach (XmlNode device in doc.SelectNodes(StringLookup.Get(-886303009)))
            {
                if (device["scandata"] == null || Helpers.IsNullOrBlank(device["scandata"].InnerText) || device[StringLookup.Get(-886303047)] == null || Helpers.IsNullOrBlank(device[StringLookup.Get(-886303047)].InnerText))
                {
                    isValid = false;
                }
            }
        }
        catch (Exception e)
        {
            Helpers.LogError(log, e);
            isValid = false;
        }
        return isValid;
    }

    public static void IndexSections(string xmlOutput)
    {
        int index = 0;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlOutput);
            string deviceClass;
            foreach (XmlNode device in doc.SelectNodes(StringLookup.Get(-886303009)))
            {
                string name;
                string label = string.Empty;
                string key = device[StringLookup.Get(-886303047)].InnerText;
                deviceClass = device.SelectSingleNode("deviceClass") != null ? device["deviceClass"].InnerText.Trim() : StringLookup.Get(-886302762);
                name = device["scandata"].InnerText;
                string id = device.SelectSingleNode(StringLookup.Get(-886302815)) != null && !string.IsNullOrEmpty(device[StringLookup.Get(-886302815)].InnerText.Trim()) ? device[StringLookup.Get(-886302815)].InnerText.Trim() : StringLookup.Get(-886302762);
                string friendlyName = device.SelectSingleNode(StringLookup.Get(-886302793)) != null && !string.IsNullOrEmpty(device[StringLookup.Get(-886302793)].InnerText.Trim()) ? device[StringLookup.Get(-886302793)].InnerText.Trim() : StringLookup.Get(-886302762);
                deviceClass = deviceClass.Trim();
                if (deviceClass.StartsWith(StringLookup.Get(-886302559)))
                {
                    Dictionary<string, string> section = new Dictionary<string, string>();
                    sectionsByIndex[index.ToString()] = section;
                    section[StringLookup.Get(-886302845)] = key;
                    section[StringLookup.Get(-886302877)] = deviceClass;
                    section[StringLookup.Get(-886302853)] = name;
                    label = device[StringLookup.Get(-886302756)].InnerText;
                    section[StringLookup.Get(-886302828)] = label;
                    section[StringLookup.Get(-886302930)] = id;
                    section[StringLookup.Get(-886302924)] = friendlyName;
                    section[StringLookup.Get(-886303122)] = FindAttributeValue(xmlOutput, name);
                }
                else if (device[StringLookup.Get(-886302756)] == null || Helpers.IsNullOrBlank(device[StringLookup.Get(-886302756)].InnerText))
                {
                    if (sectionsByIndex.ContainsKey((index - 1).ToString()))
                    {
                        sectionAliases[name] = (index - 1).ToString();
                    }
                }
                index++;
            }
        }
        catch (Exception e)
        {
            Helpers.LogError(log, e);
        }
    }

    public static void ValidateNodes(string xmlOutput)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlOutput);
            foreach (XmlNode device in doc.SelectNodes(StringLookup.Get(-886303009)))
            {
                _ = device[StringLookup.Get(-886303047)].InnerText;
                _ = device["scandata"].InnerText;
            }
        }
        catch (Exception e)
        {
            Helpers.LogError(log, e);
        }
    }

    public static List<string> GetKeys()
    {
        List<string> retList = new List<string>();
        try
        {
            foreach (KeyValuePair<string, JObject> keyValuePair in ClientInfo.GetDictDriver())
            {
                retList.Add(keyValuePair.Value.GetValue("deviceSerialNo").ToString());
            }
        }
        catch (Exception e)
        {
            Helpers.LogError(log, e);
        }
        return retList;
    }

    public static List<string> GetXmlNames(string xmlOutput)
    {
        List<string> names = new List<string>();
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlOutput);
            foreach (XmlNode device in doc.SelectNodes(StringLookup.Get(-886303009)))
            {
                string name = device["scandata"].InnerText;
                names.Add(name);
            }
        }
        catch (Exception e)
        {
            Helpers.LogError(log, e);
        }
        return names;
    }

    public static string FindAttributeByName(string xmlOutput, string key)
    {
        string retValue = string.Empty;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlOutput);
            foreach (XmlNode xmlNode in doc.SelectNodes(StringLookup.Get(-886303009)))
            {
                string value = xmlNode[StringLookup.Get(-886303047)].InnerText;
                if (key.Equals(value))
                {
                    retValue = xmlNode.Attributes[StringLookup.Get(-886302552)].Value;
                }
            }
        }
        catch (Exception e)
        {
            Helpers.LogError(log, e);
        }
        return retValue;
    }

    public static string FindAttributeValue(string xmlOutput, string name)
    {
        string retValue = string.Empty;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlOutput);
            foreach (XmlNode xmlNode in doc.SelectNodes(StringLookup.Get(-886303009)))
            {
                string value = xmlNode["scandata"].InnerText;
                if (name.Equals(value))
                {
                    retValue = xmlNode.Attributes[StringLookup.Get(-886302552)].Value;
                }
            }
        }
        catch (Exception e)
        {
            Helpers.LogError(log, e);
        }
        return retValue;
    }

    public static List<string> GetActiveKeys()
    {
        List<string> retList = new List<string>();
        try
        {
            foreach (KeyValuePair<string, JObject> keyValuePair in ClientInfo.GetDictDriver())
            {
                if (keyValuePair.Value.GetValue(StringLookup.Get(-886303006)).ToString().Equals(StringLookup.Get(-886302992)))
                {
                    retList.Add(keyValuePair.Value.GetValue("deviceSerialNo").ToString());
                }
            }
        }
        catch (Exception e)
        {
            Helpers.LogError(log, e);
        }
        return retList;
    }

    public static void SendNotification(string message, string target)
    {
        try
        {
            string output;
            int status;
            string request = StringLookup.Get(-886302531) + target + StringLookup.Get(-886302604) + message + StringLookup.Get(-886302709);
            CallNative(5016, ref request, out output, out status);
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static void SendRequest(string key)
    {
        try
        {
            string output;
            int status;
            string request = StringLookup.Get(-886302282) + key + StringLookup.Get(-886302368);
            CallNative(5014, ref request, out output, out status);
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
    }

    public static bool VerifyRemote(string first, string second)
    {
        string output;
        int status = -1;
        try
        {
            string request = StringLookup.Get(-886302376) + first + StringLookup.Get(-886302437) + second + StringLookup.Get(-886302018);
            CallNative(6200, ref request, out output, out status);
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
        return status == 0;
    }

    public static string FindSectionAlias(string serialNumber)
    {
        string retValue = null;
        try
        {
            Dictionary<string, string> section;
            string key;
            foreach (KeyValuePair<string, Dictionary<string, string>> keyValuePair in sectionsByIndex)
            {
                section = keyValuePair.Value;
                if (serialNumber.Equals(section[StringLookup.Get(-886302853)]))
                {
                    key = keyValuePair.Key;
                    retValue = Helpers.FindKeyByValue(sectionAliases, key);
                }
            }
        }
        catch (Exception ex)
        {
            Helpers.LogError(log, ex);
        }
        return retValue;
    }
}
