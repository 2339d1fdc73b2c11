/*
 * Drives WebServerService in-process through a subclass that exposes its protected start, stop,
 * custom-command and option-reading members. It then checks over HTTP which port serves page.txt
 * from the WebApp folder. Each test wraps its work in OptionsFile, so the options file starts
 * absent and is restored afterwards. The shared collection stops these tests from running in
 * parallel with ProgramTests.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Jaltavan.WLEWebServ;
using Xunit;

[Collection(OptionsFile.Collection)]
public class WebServerServiceTests
{
    /// <summary>Calls the service as the service control manager would.</summary>
    class Service : WebServerService
    {
        public void Start() { OnStart(null); }
        public void StopNow() { OnStop(); }
        public void Command(int command) { OnCustomCommand(command); }

        public void Read(out string ipAddress, out int port) { ReadOptions(out ipAddress, out port); }
    }

    public WebServerServiceTests()
    {
        // xUnit builds a new instance for each test, so page.txt exists with known text before any
        // service starts.
        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebApp", "page.txt"), "served");
    }

    /// <summary>The file's text from the port, or null when nothing serves it there.</summary>
    static string Fetch(int port, bool waitForServer)
    {
        // With waitForServer it makes 50 tries 100 ms apart, about 5 seconds, for a server still
        // starting. Otherwise it makes one try, so null means nothing answered at that moment.
        for (int attempt = 0; attempt < (waitForServer ? 50 : 1); attempt++)
        {
            try
            {
                // Any WebException, whether refused, timed out or 404, counts as not served.
                return new WebClient().DownloadString("http://127.0.0.1:" + port + "/page.txt");
            }
            catch (WebException)
            {
                Thread.Sleep(100);
            }
        }
        return null;
    }

    [Fact]
    public void WithoutOptionsFile_ServesOnDefaultPort_UntilStopped()
    {
        using (new OptionsFile())
        {
            Service service = new Service();
            service.Start();
            // 9991 is the port used when no options file exists.
            Assert.Equal("served", Fetch(9991, true));
            service.StopNow();
            Assert.Null(Fetch(9991, false));
        }
    }

    [Fact]
    public void ServesOnOptionsPort_Command128MovesItOrStopsItInIISMode()
    {
        using (OptionsFile options = new OptionsFile())
        {
            options.Write("IPAddress=127.0.0.1\nPort=9992");
            Service service = new Service();
            service.Start();
            Assert.Equal("served", Fetch(9992, true));

            options.Write("Port=9993");
            // Command 128 makes the service reread the options, so the page moves from 9992 to
            // 9993 and the old port stops answering.
            service.Command(128);
            Assert.Equal("served", Fetch(9993, true));
            Assert.Null(Fetch(9992, false));

            // With IISMode=1 the same command leaves no port serving the page.
            options.Write("Port=9993\nIISMode=1");
            service.Command(128);
            Assert.Null(Fetch(9993, false));
            service.StopNow();
        }
    }

    [Fact]
    public void OptionsRules()
    {
        using (OptionsFile options = new OptionsFile())
        {
            Service service = new Service();
            string ipAddress;
            int port;

            options.Write("IPAddress=127.0.0.2\nPort=abc");
            service.Read(out ipAddress, out port);
            Assert.Equal("127.0.0.2", ipAddress);
            // A non-numeric Port falls back to 9991, while IPAddress from the same file is still
            // taken.
            Assert.Equal(9991, port);

            // 70000 is above the TCP maximum of 65535, so it also gives 9991. IISMode=on and
            // AuthenticationMode=2 leave both modes off.
            options.Write("Port=70000\nIISMode=on\nAuthenticationMode=2");
            service.Read(out ipAddress, out port);
            Assert.Equal(9991, port);
            Assert.False(WebServerService.IsIISModeUsed());
            Assert.False(WebServerService.IsWinAuthUsed());
        }
    }
}
