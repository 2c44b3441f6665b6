// Part of the phone stand-in: the TCP listener its servers share (test commands, test app socket,
// diag port). It listens on 127.0.0.1 (port 0 takes a free one; Port tells which) and serves each
// connection on a thread of its own until Stop.
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Phone
{
    public abstract class Listener
    {
        private readonly TcpListener listener;
        private readonly string name;

        protected Listener(int port, string name)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.name = name;
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = this.listener.AcceptTcpClient();
                        new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // Stop() closed the listener.
                }
            }) { IsBackground = true, Name = this.name + " accept" }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
        }

        /// <summary>
        /// One connection, served until the host closes it.
        /// </summary>
        protected abstract void Serve(TcpClient client);
    }
}
