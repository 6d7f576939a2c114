using System;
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
        private readonly string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.info");
        private readonly string settingPath = Path.Combine(Directory.GetCurrentDirectory(), "ServicesSetting.info");

        public void Dispose()
        {
            File.Delete(configPath);
            File.Delete(settingPath);
        }

        private static void Invoke(WebSererService service, string name, params object[] args)
        {
            try
            {
                typeof(WebSererService).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private void WriteConfig(string folder, string port, string virtualPath)
        {
            File.WriteAllText(configPath, folder + "\r\n" + port + "\r\n" + virtualPath + "\r\n");
        }

        [Fact]
        public void ServesTheSiteFolder()
        {
            string site = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(site, "sub"));
            File.WriteAllText(Path.Combine(site, "index.html"), "<p>home</p>");
            File.WriteAllBytes(Path.Combine(site, "sub", "data.bin"), new byte[] { 0, 1, 2, 255 });
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            WriteConfig(site, port.ToString(), "/");

            Invoke(new WebSererService(), "OnStart", new object[] { new string[0] });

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
        public void RefusesAPortThatIsNotANumber()
        {
            WriteConfig(Path.GetTempPath(), "eighty", "/");

            Exception ex = Assert.Throws<Exception>(() => Invoke(new WebSererService(), "OnStart", new object[] { new string[0] }));

            Assert.StartsWith("RCPweb服务因为错误而停止。错误信息：", ex.Message);
        }

        [Fact]
        public void InstallerTakesServicesSettingOrTheDesignerValues()
        {
            ProjectInstaller installer = new ProjectInstaller();
            ServiceInstaller service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal("webhost", service.ServiceName);

            File.WriteAllText(settingPath, "mysvc\r\nMy service\r\nServes my site\r\n");
            service = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();

            Assert.Equal("mysvc", service.ServiceName);
            Assert.Equal("My service", service.DisplayName);
            Assert.Equal("Serves my site", service.Description);
        }
    }
}
