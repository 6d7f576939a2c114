/*
 * Windows service that hosts a website with the Microsoft.VisualStudio.WebHost Server. When
 * constructed, it takes its service name from the first line of ServicesSetting.info, the same
 * line the installer reads. It then registers an Application event log source under that name.
 * OnStart reads config.info into strInfo and starts the server from its lines, and OnStop writes a
 * log entry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.VisualStudio.WebHost;
using System.IO;
using System.Reflection;

namespace WebHostServices
{
    public class WebSererService : System.ServiceProcess.ServiceBase
    {
        // 日志
        private EventLog log = new EventLog();

        //接收传递过来的参数
        private string strInfo = string.Empty;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent runs first, so that the name from ServicesSetting.info replaces the
        /// designer default.
        /// </summary>
        public WebSererService()
        {
            InitializeComponent();
            GetServiceName();
            // Runs after GetServiceName because the event source is named after the final
            // ServiceName.
            InitLog();
        }

        private void GetServiceName()
        {
            string strAssembly = Assembly.GetExecutingAssembly().Location;
            string[] aryAssemblyStrings = strAssembly.Split(new string[] { "\\" }, System.StringSplitOptions.None);
            aryAssemblyStrings[aryAssemblyStrings.Length - 1] = "ServicesSetting.info";
            string strFilePath = string.Join("\\", aryAssemblyStrings);
            if (File.Exists(strFilePath))
            {
                string strName = string.Empty;
                using (StreamReader sr = new StreamReader(strFilePath))
                {
                    strName = sr.ReadLine();
                }
                // A blank first line falls back to the designer name, while a missing file leaves
                // the name unchanged.
                if (string.IsNullOrEmpty(strName))
                {
                    strName = "RCPWebService";
                }
                ServiceName = strName;
            }
        }

        private void InitLog()
        {
            // The source is created only when it does not yet exist, so later constructions reuse
            // it.
            if (!EventLog.SourceExists(ServiceName))
            {
                EventLog.CreateEventSource(ServiceName, "Application");
            }
            log.Source = ServiceName;
            log.Log = "Application";
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            //执行开始操作
            if (!GetConfig())
            {
                LogEvent(EventLogEntryType.Error, "配置参数不足！至少需要三个：地址，端口和虚拟路径.");
                // Asks the service control manager to stop the service, and the return skips
                // starting the server.
                Stop();
                return;
            }
            try
            {
                // config.info holds one value per CRLF-separated line: physical path, port,
                // virtual path. For example, the lines C:\site, 8080 and / give a server on port
                // 8080 serving C:\site at /. Fewer than three lines or a non-numeric port throws
                // here and is caught below.
                string[] strArray = strInfo.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
                string strPhysicalPath = strArray[0];
                string strPort = strArray[1];
                string strVirtualPath = strArray[2];
                Server server = new Server(int.Parse(strPort), strVirtualPath, strPhysicalPath, false);
                server.Start();
            }
            catch (Exception ex)
            {
                // The new exception carries only the original message text, and throwing from
                // OnStart makes the service start fail.
                throw (new Exception("RCPweb服务因为错误而停止。错误信息：" + ex.Message));
            }
        }
        private bool GetConfig()
        {
            string strFilePath = AppDomain.CurrentDomain.BaseDirectory + "\\config.info";
            if (!File.Exists(strFilePath))
            {
                return false;
            }
            using (StreamReader sr = new StreamReader(strFilePath)) //实例文本流然后打开文档
            {
                strInfo = sr.ReadToEnd();
            }
            // An existing but empty file is treated the same as a missing one.
            if (strInfo.Length == 0)
            {
                return false;
            }
            return true;
        }
        
        private void LogEvent(EventLogEntryType type, string message)
        {
            log.WriteEntry(message, type);
        }

        protected override void OnStop()
        {
            // The stop time is logged as a year-month-day, 24-hour timestamp.
            LogEvent(EventLogEntryType.Information, "网站于" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 关闭！");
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
            // 
            // WebSererService
            // 
            this.ServiceName = "RCPWebService";

        }

        #endregion
    }
}
