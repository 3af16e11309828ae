/*
 * Static utility class for text parsing, random keys, network checks, machine identification and
 * logging. Most methods catch their own exceptions, report them through LogError, and return a
 * fallback value such as null, false, an empty string or a default. Log messages go through
 * EncryptToBase64, which derives its DES key and IV from the entry assembly's product name via
 * GetProductNameSeed. So the log holds Base64 ciphertext, not plain text. ParseXmlIntoMap chains
 * RemoveRegexMatches and RemoveMarkers before reading, and GetShortId builds on GetWmiValue.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Management;

internal sealed class Helpers
{
    /// <summary>
    /// Windows API call reporting whether the machine has a connection; IsInternetConnected
    /// discards the flags it returns.
    /// </summary>
    [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
    private static extern bool InternetGetConnectedState(out int flags, int reserved);

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Filled lazily by GetOrCreateKey and then reused; because it is public and checked with
    /// IsNullOrBlank, setting it to a blank value makes the next call generate a fresh key.
    /// </summary>
    public static string CachedKey = string.Empty;

    public static int ParseIntOrDefault(string input, int defaultVal)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return defaultVal;
        }

        // NumberStyles.Any accepts signs, thousands separators, currency symbols and decimal
        // points, but int parsing still rejects a fractional value or an overflowing one such as
        // "3000000000", which then yields defaultVal.
        int tryVal = defaultVal;
        CultureInfo enUS = new CultureInfo(StringLookup.Get(-886306832));
        if (int.TryParse(input, NumberStyles.Any, enUS, out tryVal))
        {
            return tryVal;
        }
        return defaultVal;
    }

    public static bool IsNullOrBlank(String str)
    {
        // Trim catches strings made only of whitespace, so "   " counts as blank.
        if (str == null || str.Equals(String.Empty) || str.Trim().Length == 0)
        {
            return true;
        }
        return false;
    }

    public static void ParseXmlIntoMap(Dictionary<string, List<string>> dict, string xmlStr)
    {
        try
        {
            // A null or failing input comes back from RemoveRegexMatches as an empty string, which
            // ends the parse here without touching dict.
            xmlStr = RemoveRegexMatches(xmlStr);
            if (string.IsNullOrEmpty(xmlStr)) return;
            xmlStr = RemoveMarkers(xmlStr);
            XmlReaderSettings settings = new XmlReaderSettings() { IgnoreWhitespace = true };
            using (MemoryStream byteStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr)))
            {
                byteStream.Position = 0;
                using (XmlReader reader = XmlReader.Create(byteStream))
                {
                    // Keys are the names of the enclosing elements joined with no separator, and
                    // curNodeLens remembers each pushed name's length so the end tag can strip it
                    // again. For example, <a><b>x</b><c/></a> adds "x" under "ab" and an empty
                    // string under "ac".
                    string curNode = string.Empty, curTag = string.Empty;
                    bool KeyFlag = false;
                    List<int> curNodeLens = new List<int>();
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Whitespace) continue;
                        // Self-closing elements produce no EndElement, so they add an empty value
                        // under path plus tag and never push onto curNode.
                        if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement)
                        {
                            curTag = reader.Name;
                            if (!dict.ContainsKey(curNode + curTag))
                            {
                                dict[curNode + curTag] = new List<string>();
                            }
                            dict[curNode + curTag].Add(string.Empty);
                        }
                        else
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // KeyFlag stays true only while an element has seen no text, so
                                // <a></a> still records an empty value under "a" at its end tag.
                                KeyFlag = true;
                                curTag = reader.Name;
                                curNode += curTag;
                                curNodeLens.Add(curTag.Length);
                            }
                            if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                            {
                                KeyFlag = false;
                                // ReadContentAsString advances the reader onto the following node,
                                // usually the EndElement, so the EndElement check below must stay
                                // after this block in the same pass or the next Read would skip
                                // that end tag and leave curNode unpopped.
                                string curText = reader.ReadContentAsString();
                                if (!dict.ContainsKey(curNode))
                                {
                                    dict[curNode] = new List<string>();
                                }
                                // Repeated paths append to the same list, so sibling elements with
                                // the same name keep their values in document order.
                                dict[curNode].Add(curText);
                            }
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (KeyFlag)
                                {
                                    if (!dict.ContainsKey(curNode))
                                    {
                                        dict[curNode] = new List<string>();
                                    }
                                    dict[curNode].Add(string.Empty);
                                }
                                curNode = curNode.Remove(curNode.Length - curNodeLens[curNodeLens.Count - 1], curNodeLens[curNodeLens.Count - 1]);
                                curNodeLens.RemoveAt(curNodeLens.Count - 1);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Malformed XML stops parsing here; entries already added to dict remain.
            LogError(Log, ex);
        }
    }

    public static string RemoveRegexMatches(string input)
    {
        try
        {
            string pattern = StringLookup.Get(-886306876);

            // An input of null makes Regex.Replace throw, and the catch then turns it into an
            // empty string.
            return Regex.Replace(input, pattern, string.Empty, RegexOptions.Compiled);
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return string.Empty;
    }

    public static string RemoveMarkers(string input)
    {
        try
        {
            // Null or whitespace-only input is passed back unchanged.
            if (String.IsNullOrWhiteSpace(input)) return input;
            return input.Replace(StringLookup.Get(-886306861), string.Empty).Replace(StringLookup.Get(-886306901), string.Empty);
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return input;
    }

    public static string GenerateRandomString(int len)
    {
        try
        {
            Random random = new Random();
            char[] stringChars = new char[len];
            for (int i = 0; i < len; i++)
            {
                // random.Next(0, 35) has an exclusive upper bound, so only the first 35 characters
                // of the lookup string are used (indexes 0 to 34). A negative len throws in the
                // array allocation and returns an empty string.
                stringChars[i] = StringLookup.Get(-886306941)[random.Next(0, 35)];
            }
            return new string(stringChars);
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return string.Empty;
    }

    public static string GetOrCreateKey()
    {
        try
        {
            if (IsNullOrBlank(CachedKey))
            {
                // The key is generated once per process and cached in CachedKey, so later calls
                // return the same 10 characters.
                int len = 10;
                char[] stringChars = new char[len];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    byte[] randomBytes = new byte[len];
                    rng.GetBytes(randomBytes);
                    for (int i = 0; i < len; i++)
                    {
                        // Each random byte is reduced modulo 35 to index the same alphabet as
                        // GenerateRandomString, for example a byte of 200 picks index 200 % 35 =
                        // 25.
                        stringChars[i] = StringLookup.Get(-886306941)[randomBytes[i] % 35];
                    }
                }
                CachedKey = new String(stringChars);
            }
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return CachedKey;
    }

    public static bool DownloadFile(string uri, string saveTo)
    {
        try
        {
            uri = uri.Trim();
            Directory.CreateDirectory(uri.Substring(0, uri.LastIndexOf(StringLookup.Get(-886306967))) + StringLookup.Get(-886306967));
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(uri, saveTo);
            }
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
            // Any failure, including a null uri, is logged and reported as false rather than
            // thrown.
            return false;
        }
        return true;
    }

    public static string FindKeyByValue(Dictionary<string, string> dictionary, string value)
    {
        string findKey = null;
        try
        {
            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                // Returns the first key in dictionary enumeration order whose value matches, a
                // null value matches a null entry, and no match leaves the result null.
                if (EqualityComparer<string>.Default.Equals(pair.Value, value))
                {
                    findKey = pair.Key;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            LogError(Log, ex);

        }
        return findKey;
    }

    public static bool IsInternetConnected()
    {
        try
        {
            // Any exception from the native call is logged and treated as no connection.
            return InternetGetConnectedState(out _, 0);
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return false;
    }

    public static string EncryptToBase64(string sInputString)
    {
        try
        {
            byte[] clearBytes = Encoding.ASCII.GetBytes(sInputString);
            // Key and IV are the same 8 ASCII bytes from GetProductNameSeed, which matches DES's
            // 8-byte key and block size; if the seed is null the encoding call throws and null is
            // returned.
            byte[] key = Encoding.ASCII.GetBytes(GetProductNameSeed());
            byte[] iv = Encoding.ASCII.GetBytes(GetProductNameSeed());
            byte[] buffer;
            ICryptoTransform encryptor = new DESCryptoServiceProvider().CreateEncryptor(key, iv);
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(clearBytes, 0, clearBytes.Length);
                    cs.FlushFinalBlock();
                    buffer = new byte[ms.Length];
                    ms.Position = 0;
                    ms.Read(buffer, 0, buffer.Length);
                    return Convert.ToBase64String(buffer);
                }
            }
        }
        catch (Exception ex)
        {
            // Logs the raw exception through Log.Error rather than LogError, so this failure path
            // does not call back into EncryptToBase64.
            Log.Error(ex);
        }
        return null;
    }

    public static string GetProductNameSeed()
    {
        try
        {
            string tempKey = Assembly.GetEntryAssembly()?.GetCustomAttributes(typeof(AssemblyProductAttribute)).OfType<AssemblyProductAttribute>().FirstOrDefault()?.Product;
            // The name is doubled until it reaches 8 characters and then cut, for example "Tool"
            // becomes "ToolTool". A missing product attribute leaves tempKey null, so the Length
            // check throws and the method returns null.
            while (tempKey.Length < 8)
            {
                tempKey += tempKey;
            }
            return tempKey.Substring(0, 8);
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return null;
    }

    public static void LogInfo(ILog logger, string message)
    {
        // The logger receives only the Base64 DES output, so reading these entries needs the same
        // product-name seed.
        logger.Info(EncryptToBase64(message));
    }

    public static void LogError(ILog logger, Exception ex)
    {
        logger.Error(EncryptToBase64(ex.ToString()));
    }

    public static string GetShortId()
    {
        try
        {
            string tempKey = Helpers.GetWmiValue();
            if (string.IsNullOrEmpty(tempKey))
            {
                return null;
            }
            // Same doubling as GetProductNameSeed, for example "ABC" grows to "ABCABCABCABC" and
            // is cut to "ABCABCAB".
            while (tempKey.Length < 8)
            {
                tempKey += tempKey;
            }
            return tempKey.Substring(0, 8);
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return null;
    }

    public static string GetWmiValue()
    {
        string serialNumber = string.Empty;
        try
        {
            ManagementClass managementClass = new ManagementClass(StringLookup.Get(-886306959));
            ManagementObjectCollection moc = managementClass.GetInstances();
            foreach (ManagementObject manObj in moc)
            {
                foreach (PropertyData prop in manObj.Properties)
                {
                    // The first instance having the named property decides the result: a blank
                    // value or one equal to the rejected lookup value returns an empty string
                    // without checking later instances. A null value throws in ToString and is
                    // logged, also giving an empty string.
                    if (prop.Name.Equals(StringLookup.Get(-886306997)))
                    {
                        string tempVal = prop.Value.ToString();
                        serialNumber = !(string.IsNullOrWhiteSpace(tempVal) || tempVal.Equals(StringLookup.Get(-886302503))) ? tempVal : serialNumber;
                        return serialNumber;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return serialNumber;
    }

    public static bool CanPing()
    {
        try
        {
            Ping pingSender = new Ping();
            // Waits at most 1000 ms, and any status other than Success, or an exception such as no
            // network, yields false.
            PingReply reply = pingSender.Send(StringLookup.Get(-886306984), 1000);
            if (reply.Status == IPStatus.Success)
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            LogError(Log, ex);
        }
        return false;
    }

    internal static bool IsBlank(string str)
    {
        // Same result as IsNullOrBlank.
        return IsNullOrBlank(str);
    }
}
