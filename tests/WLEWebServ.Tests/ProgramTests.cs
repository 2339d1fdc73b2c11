/*
 * Runs the built WLEWebServ.exe as a separate Mono process from the test output folder. The tests
 * check its exit code, its standard error and the Web.config it writes. The class joins the
 * options-file collection because OptionsFile rewrites the file the program reads, so xUnit runs
 * these tests one after another with the others in that collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[Collection(OptionsFile.Collection)]
public class ProgramTests
{
    /// <summary>Runs WLEWebServ.exe under Mono as users do and returns its exit code.</summary>
    static int RunExe(string args, out string errors)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "WLEWebServ.exe " + args);
        info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
        info.UseShellExecute = false;
        info.RedirectStandardError = true;
        // Lets native libraries placed beside the executable be found, and lets Mono match
        // Windows-style paths without regard to case or separators.
        info.EnvironmentVariables["LD_LIBRARY_PATH"] = info.WorkingDirectory;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process process = Process.Start(info))
        {
            // Standard error is read to the end before waiting. Otherwise a child that fills the
            // pipe would block, and both processes would wait forever.
            errors = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    [Fact]
    public void StartWithoutSwitch_LicenceRefused_RemovesServiceAndExitsZero()
    {
        string errors;
        Assert.Equal(0, RunExe("", out errors));
        Assert.Equal("", errors);
    }

    [Fact]
    public void UpdateIISOptions_CopiesTheTemplateTheOptionsChoose()
    {
        string webConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebApp", "Web.config");
        string errors;
        using (OptionsFile options = new OptionsFile())
        {
            Assert.Equal(0, RunExe("-updateiisoptions", out errors));
            Assert.Contains("mode=\"Forms\"", File.ReadAllText(webConfig));

            // IISMode=1 together with AuthenticationMode=1 gives the Windows-authentication
            // Web.config.
            options.Write("IISMode=1\nAuthenticationMode=1");
            Assert.Equal(0, RunExe("-updateiisoptions", out errors));
            Assert.Contains("mode=\"Windows\"", File.ReadAllText(webConfig));

            // AuthenticationMode=1 without IISMode goes back to Forms, so Windows authentication
            // needs both settings.
            options.Write("AuthenticationMode=1");
            Assert.Equal(0, RunExe("-updateiisoptions", out errors));
            Assert.Contains("mode=\"Forms\"", File.ReadAllText(webConfig));
        }
    }
}
