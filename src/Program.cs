/*
 * Hands one WebSererService instance to ServiceBase.Run, which runs it as a Windows service until
 * the service control manager stops it.
 */
using System.ServiceProcess;

namespace WebHostServices
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new WebSererService() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
