/*
 * Installer that the installation tool finds through RunInstaller(true) and uses to register the
 * service to run as LocalSystem with automatic start. The designer sets a default service name,
 * display name and description. The constructor then overwrites them from a ServicesSetting.info
 * file beside the assembly, so one build can be installed under different names.
 */
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
namespace WebHostServices
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
      
        public ProjectInstaller()
        {
            // Must come first: GetServiceName writes into serviceInstaller1, which only exists
            // once this has run.
            InitializeComponent();
            //找到设定服务显示名称
            GetServiceName();
        }

        //找到设定服务显示名称
        private void GetServiceName() 
        {
            string strAssembly =Assembly.GetExecutingAssembly().Location;
            // The settings path is the assembly path with its last backslash-separated segment
            // replaced, e.g. C:\svc\WebHostServices.exe becomes C:\svc\ServicesSetting.info.
            string[] aryAssemblyStrings = strAssembly.Split(new string[] { "\\" },System.StringSplitOptions.None);
            aryAssemblyStrings[aryAssemblyStrings.Length - 1] = "ServicesSetting.info";
            string strFilePath = string.Join("\\",aryAssemblyStrings);
            // Without the file, the designer values stay as set.
            if (File.Exists(strFilePath))
            {
                using (StreamReader sr = new StreamReader(strFilePath))
                {
                    // The lines are read in order: service name, display name, description.
                    // A line the file lacks keeps the designer's value.
                    serviceInstaller1.ServiceName = sr.ReadLine() ?? serviceInstaller1.ServiceName;
                    // An empty line is read as an empty string, not null, so it does replace the
                    // default.
                    serviceInstaller1.DisplayName = sr.ReadLine() ?? serviceInstaller1.DisplayName;
                    serviceInstaller1.Description = sr.ReadLine() ?? serviceInstaller1.Description;
                }
            }
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "RCP平台提供的小型Web服务程序。";
            this.serviceInstaller1.DisplayName = "RCPweb服务";
            this.serviceInstaller1.ServiceName = "webhost";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }

        #endregion
    }
}
