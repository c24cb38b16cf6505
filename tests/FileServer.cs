/*
 * Starts a Python http.server child process on a free loopback port for a fresh temporary folder,
 * and returns only once the port accepts connections. Tests put files under Root, fetch them
 * through Url and dispose the server to stop it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A plain file server with a directory listing (python3 -m http.server) on 127.0.0.1, serving a temporary folder.
    /// </summary>
    public sealed class FileServer : IDisposable
    {
        private readonly Process _process;

        public FileServer()
        {
            Root = Directory.CreateTempSubdirectory("lcs-server-").FullName;
            // Port 0 makes the OS pick a free port, which is read and then released for the server
            // to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _process = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{Root}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Up to 100 tries 100 ms apart, about ten seconds, before giving up.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The file server did not start");
        }

        public string Root { get; }

        public string Url { get; }

        public void Dispose()
        {
            // Waits for the exit before the served folder is deleted.
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
