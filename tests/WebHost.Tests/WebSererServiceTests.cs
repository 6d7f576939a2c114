/*
 * Tests a Windows-service web host and its installer through the files they read. Each test writes
 * config.info (site folder, port, virtual path) or ServicesSetting.info, starts the service by
 * calling its non-public OnStart through reflection, and checks HTTP answers, thrown messages or
 * event log entries. The constructor points the event log at a fresh temporary folder, and Dispose
 * deletes both setting files and that folder. This keeps one test's files and log entries out of
 * the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using WebHostServices;
using Xunit;

namespace WebHost.Tests
{
    // One class, so the tests that write config.info and ServicesSetting.info never run together.
    public class WebSererServiceTests : IDisposable
    {
        /// <summary>
        /// The two setting files sit under different bases: the application base directory and the
        /// current working directory.
        /// </summary>
        private readonly string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.info");
        private readonly string settingPath = Path.Combine(Directory.GetCurrentDirectory(), "ServicesSetting.info");
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty log folder.
        /// </summary>
        private readonly string eventLogFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// This runs before any test body touches EventLog, so every entry written during the test
        /// lands in this test's folder.
        /// </summary>
        public WebSererServiceTests()
        {
            // Mono's EventLog keeps each entry as a file under this folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLogFolder);
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so tests that never wrote one
            // still dispose cleanly.
            File.Delete(configPath);
            File.Delete(settingPath);
            if (Directory.Exists(eventLogFolder))
            {
                Directory.Delete(eventLogFolder, true);
            }
        }

        private static EventLogEntry[] Entries()
        {
            return new EventLog("Application").Entries.Cast<EventLogEntry>().ToArray();
        }

        private static int FreePort()
        {
            // Port 0 makes the system choose a free loopback port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // The probe is stopped so the service under test can bind the same port.
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Reflection reaches non-public instance methods such as OnStart and OnStop.
        /// </summary>
        private static void Invoke(WebSererService service, string name, params object[] args)
        {
            try
            {
                typeof(WebSererService).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
            }
            catch (TargetInvocationException ex)
            {
                // The inner exception is rethrown because Assert.Throws matches the exact type,
                // and a TargetInvocationException wrapper would never match Exception.
                throw ex.InnerException;
            }
        }

        private static void Start(WebSererService service)
        {
            // The string array is wrapped in an object array so it reaches OnStart as its single
            // argument, instead of being spread out as the reflection argument list.
            Invoke(service, "OnStart", new object[] { new string[0] });
        }

        private void WriteConfig(string folder, string port, string virtualPath)
        {
            // One value per CRLF-ended line, in the order folder, port, virtual path.
            File.WriteAllText(configPath, folder + "\r\n" + port + "\r\n" + virtualPath + "\r\n");
        }

        [Fact]
        public void ServesTheSiteFolder()
        {
            string site = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(site, "sub"));
            File.WriteAllText(Path.Combine(site, "index.html"), "<p>home</p>");
            File.WriteAllBytes(Path.Combine(site, "sub", "data.bin"), new byte[] { 0, 1, 2, 255 });
            int port = FreePort();
            WriteConfig(site, port.ToString(), "/");

            Start(new WebSererService());

            using (WebClient client = new WebClient())
            {
                string root = "http://localhost:" + port + "/";
                Assert.Equal("<p>home</p>", client.DownloadString(root + "index.html"));
                Assert.Equal(new byte[] { 0, 1, 2, 255 }, client.DownloadData(root + "sub/data.bin"));
                WebException missing = Assert.Throws<WebException>(() => client.DownloadData(root + "missing.html"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            }
            Directory.Delete(site, true);
        }

        [Fact]
        public void RefusesAPortThatIsNotANumberOrTooFewLines()
        {
            WriteConfig(Path.GetTempPath(), "eighty", "/");

            Exception ex = Assert.Throws<Exception>(() => Start(new WebSererService()));

            Assert.StartsWith("RCPweb服务因为错误而停止。错误信息：", ex.Message);

            // The same three values with LF-only line endings must also be refused with the same
            // message prefix.
            File.WriteAllText(configPath, Path.GetTempPath() + "\n" + FreePort() + "\n/\n");
            ex = Assert.Throws<Exception>(() => Start(new WebSererService()));
            Assert.StartsWith("RCPweb服务因为错误而停止。错误信息：", ex.Message);
        }

        [Fact]
        public void LogsAMissingConfigAndStops()
        {
            // No config file exists here, so starting must not throw and must instead log an error
            // entry followed by an information entry.
            Start(new WebSererService());

            EventLogEntry[] entries = Entries();
            Assert.Contains(entries, e => e.EntryType == EventLogEntryType.Error && e.Message.StartsWith("配置参数不足"));
            Assert.Contains(entries, e => e.EntryType == EventLogEntryType.Information && e.Message.StartsWith("网站于"));
        }

        [Fact]
        public void LogsTheStop()
        {
            WriteConfig(Path.GetTempPath(), FreePort().ToString(), "/");
            WebSererService service = new WebSererService();
            Start(service);

            Invoke(service, "OnStop");

            // Starting with a valid config logs nothing, so the stop entry is the only one in this
            // test's fresh log.
            EventLogEntry stop = Assert.Single(Entries());
            Assert.Equal("RCPWebService", stop.Source);
            Assert.Equal(EventLogEntryType.Information, stop.EntryType);
            Assert.Matches("^网站于.+ 关闭！$", stop.Message);
        }

        [Fact]
        public void ServiceTakesItsNameFromServicesSetting()
        {
            File.WriteAllText(settingPath, "mysvc\r\n");
            Assert.Equal("mysvc", new WebSererService().ServiceName);

            // An empty first line falls back to the default service name.
            File.WriteAllText(settingPath, "\r\nMy service\r\n");
            Assert.Equal("RCPWebService", new WebSererService().ServiceName);
        }

        [Fact]
        public void InstallerTakesServicesSettingOrTheDesignerValues()
        {
            // With no ServicesSetting.info present, the installer keeps its built-in account,
            // start mode and name.
            ProjectInstaller installer = new ProjectInstaller();
            ServiceInstaller service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal("webhost", service.ServiceName);

            // Three lines supply the name, display name and description, in that order.
            File.WriteAllText(settingPath, "mysvc\r\nMy service\r\nServes my site\r\n");
            service = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();

            Assert.Equal("mysvc", service.ServiceName);
            Assert.Equal("My service", service.DisplayName);
            Assert.Equal("Serves my site", service.Description);
        }
    }
}
