using System.IO;
using Xunit;

[Collection(OptionsFile.Collection)]
public class ProgramTests
{
    [Fact]
    public void StartWithoutSwitch_LicenceRefused_RemovesServiceAndExitsZero()
    {
        string errors;
        Assert.Equal(0, OptionsFile.RunExe("", out errors));
        Assert.Equal("", errors);
    }

    [Fact]
    public void UpdateIISOptions_CopiesTheTemplateTheOptionsChoose()
    {
        string webConfig = Path.Combine(OptionsFile.OutputDir, "WebApp", "Web.config");
        string errors;
        using (OptionsFile options = new OptionsFile())
        {
            Assert.Equal(0, OptionsFile.RunExe("-updateiisoptions", out errors));
            Assert.Contains("mode=\"Forms\"", File.ReadAllText(webConfig));

            options.Write("IISMode=1\nAuthenticationMode=1");
            Assert.Equal(0, OptionsFile.RunExe("-updateiisoptions", out errors));
            Assert.Contains("mode=\"Windows\"", File.ReadAllText(webConfig));

            options.Write("AuthenticationMode=1");
            Assert.Equal(0, OptionsFile.RunExe("-updateiisoptions", out errors));
            Assert.Contains("mode=\"Forms\"", File.ReadAllText(webConfig));
        }
    }
}
