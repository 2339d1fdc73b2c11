// Stand-in for the CassiniDev web server, which no registry serves: an HttpListener on the given
// address and port that serves the files under physicalPath at virtualPath, and 404 for a
// missing file, until ShutDown or Dispose. It runs no ASP.NET pages.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace CassiniDev
{
    public class Server : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_VirtualPath;
        private readonly string m_PhysicalPath;

        /// <summary>
        /// This stub ignores hostName, timeout, requireAuthentication and disableDirectoryListing,
        /// which CassiniDev applies. A request for a directory gets 404 here rather than a listing.
        /// </summary>
        public Server(int port, string virtualPath, string physicalPath, IPAddress ipAddress, string hostName, int timeout, bool requireAuthentication, bool disableDirectoryListing)
        {
            m_VirtualPath = virtualPath.TrimEnd('/') + "/";
            m_PhysicalPath = physicalPath;
            m_Listener.Prefixes.Add("http://" + ipAddress + ":" + port + m_VirtualPath);
        }

        public void Start()
        {
            m_Listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string relativePath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(m_VirtualPath.Length - 1).TrimStart('/'));
                string filePath = Path.Combine(m_PhysicalPath, relativePath);
                if (File.Exists(filePath))
                {
                    byte[] content = File.ReadAllBytes(filePath);
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void ShutDown()
        {
            if (m_Listener.IsListening)
            {
                m_Listener.Stop();
            }
        }

        public void Dispose()
        {
            ShutDown();
            m_Listener.Close();
        }
    }
}
