using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HelpersTests
{
    [Fact]
    public void ParseXmlIntoMapKeysValuesByJoinedTagPath()
    {
        Dictionary<string, List<string>> map = new Dictionary<string, List<string>>();
        Helpers.ParseXmlIntoMap(map, "<zsb><device><scandata>S1</scandata></device><device><scandata>S2</scandata><label/><model></model></device></zsb>");
        Assert.Equal(new List<string> { "S1", "S2" }, map["zsbdevicescandata"]);
        Assert.Equal(new List<string> { string.Empty }, map["zsbdevicelabel"]);
        Assert.Equal(new List<string> { string.Empty }, map["zsbdevicemodel"]);
    }

    [Fact]
    public void ParseIntOrDefaultFallsBackOnBlankOrUnparsableInput()
    {
        Assert.True(Helpers.IsNullOrBlank(" \t"));
        Assert.False(Helpers.IsNullOrBlank("1"));
        Assert.Equal(7, Helpers.ParseIntOrDefault("  ", 7));
        Assert.Equal(7, Helpers.ParseIntOrDefault("twelve", 7));
        Assert.Equal(1883, Helpers.ParseIntOrDefault("1883", 7));
    }

    [Fact]
    public void EncryptToBase64DecryptsBackWithProductNameSeed()
    {
        byte[] key = Encoding.ASCII.GetBytes(Helpers.GetProductNameSeed());
        byte[] cipher = Convert.FromBase64String(Helpers.EncryptToBase64("device S1 attached"));
        using (DES des = DES.Create())
        {
            byte[] clear = des.CreateDecryptor(key, key).TransformFinalBlock(cipher, 0, cipher.Length);
            Assert.Equal("device S1 attached", Encoding.ASCII.GetString(clear));
        }
    }

    [Fact]
    public void FindKeyByValueGivesFirstMatchingKeyOrNull()
    {
        Dictionary<string, string> aliases = new Dictionary<string, string> { { "a", "0" }, { "b", "1" }, { "c", "1" } };
        Assert.Equal("b", Helpers.FindKeyByValue(aliases, "1"));
        Assert.Null(Helpers.FindKeyByValue(aliases, "2"));
    }

    [Fact]
    public void DownloadFileCopiesFileUriIntoExistingFolder()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string source = Path.Combine(folder, "source.txt");
        string target = Path.Combine(folder, "target.txt");
        File.WriteAllText(source, "firmware");
        Assert.True(Helpers.DownloadFile(new Uri(source).AbsoluteUri, target));
        Assert.Equal("firmware", File.ReadAllText(target));
        Assert.False(Helpers.DownloadFile(new Uri(Path.Combine(folder, "missing.txt")).AbsoluteUri, Path.Combine(folder, "other.txt")));
    }
}
