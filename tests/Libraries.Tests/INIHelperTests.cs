using System.IO;
using Utility;
using Xunit;

public class INIHelperTests
{
    [Fact]
    public void WriteThenRead_LeavesOtherKeys_MissingKeyIsEmpty()
    {
        var ini = new INIHelper();
        ini.IniWriteValue("config", "appkeyEnc", "abc");
        ini.IniWriteValue("config", "loginRemember", "False");
        ini.IniWriteValue("config", "loginRemember", "True");
        Assert.Equal("True", ini.IniReadValue("config", "loginRemember"));
        Assert.Equal("abc", ini.IniReadValue("config", "appkeyEnc"));
        Assert.Equal("", ini.IniReadValue("config", "nextUpdateTime"));
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(INIHelper).Assembly.Location), "SysaRioSettings.ini")));
    }
}
