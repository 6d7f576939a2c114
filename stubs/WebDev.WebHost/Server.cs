// Stand-in for Visual Studio's WebDev.WebHost (the ASP.NET development server), which is not to be
// had here. It serves the files under the physical folder at http://localhost:port + virtual path,
// sub-folders too, and answers 404 where there is no such file. It runs no ASP.NET pages and takes
// requireAuthentication without using it.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Microsoft.VisualStudio.WebHost
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string virtualPath;
        private readonly string physicalPath;

        public Server(int port, string virtualPath, string physicalPath, bool requireAuthentication)
        {
            this.virtualPath = virtualPath.TrimEnd('/') + "/";
            this.physicalPath = physicalPath;
            listener.Prefixes.Add("http://localhost:" + port + this.virtualPath);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                    string file = Path.Combine(physicalPath, path.Length > virtualPath.Length ? path.Substring(virtualPath.Length) : "");
                    if (File.Exists(file))
                    {
                        byte[] bytes = File.ReadAllBytes(file);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // A client that goes away mid-answer does not stop the server.
                }
            }
        }
    }
}
