// Stand-in for the phone's diag port as the station sees it over USB: a serial device. It is a
// pseudo-terminal whose slave is linked to the path given (the DIAGNOSTIC device path of the station's
// device settings file), in raw mode; the diag frames arriving on it are answered by DiagServer's
// frame handling, so one phone offers test commands on TCP and diag on this port at once.
//   new DiagPty(diagServer, "/tmp/phone-diag").Start()
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Phone
{
    public class DiagPty
    {
        private const int ReadWrite = 2;
        private const int NoControllingTerminal = 0x100;

        private readonly DiagServer server;
        private readonly string link;

        public DiagPty(DiagServer server, string link)
        {
            this.server = server;
            this.link = link;
        }

        /// <summary>
        /// Opens the pseudo-terminal, links its slave to the path and serves it. The phone keeps the
        /// slave open too, so the port and its raw mode outlive the station's opens and closes.
        /// </summary>
        public void Start()
        {
            int master = posix_openpt(ReadWrite | NoControllingTerminal);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new IOException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            string slavePath = Marshal.PtrToStringAnsi(ptsname(master));
            int slave = open(slavePath, ReadWrite | NoControllingTerminal);
            byte[] line = new byte[256];
            if (slave < 0 || tcgetattr(slave, line) != 0)
            {
                throw new IOException("pseudo-terminal " + slavePath + ": errno " + Marshal.GetLastWin32Error());
            }
            cfmakeraw(line);
            tcsetattr(slave, 0, line);
            File.Delete(this.link);
            if (symlink(slavePath, this.link) != 0)
            {
                throw new IOException("link " + this.link + ": errno " + Marshal.GetLastWin32Error());
            }
            PtyStream stream = new PtyStream(master);
            new Thread(() =>
            {
                // Serve ends when the phone powers off; the port stays and serves again.
                while (true)
                {
                    this.server.Serve(stream);
                }
            }) { IsBackground = true, Name = "Diag pty" }.Start();
        }

        /// <summary>
        /// The master side of the pseudo-terminal, read and written unbuffered. Closing it ends
        /// nothing: the port belongs to the phone.
        /// </summary>
        private class PtyStream : Stream
        {
            private readonly int fd;

            public PtyStream(int fd)
            {
                this.fd = fd;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override unsafe int Read(byte[] buffer, int offset, int count)
            {
                fixed (byte* data = buffer)
                {
                    int n = read(this.fd, data + offset, (IntPtr)count).ToInt32();
                    if (n < 0)
                    {
                        throw new IOException("diag port read: errno " + Marshal.GetLastWin32Error());
                    }
                    return n;
                }
            }

            public override unsafe void Write(byte[] buffer, int offset, int count)
            {
                fixed (byte* data = buffer)
                {
                    for (int done = 0; done < count;)
                    {
                        int n = write(this.fd, data + offset + done, (IntPtr)(count - done)).ToInt32();
                        if (n < 0)
                        {
                            throw new IOException("diag port write: errno " + Marshal.GetLastWin32Error());
                        }
                        done += n;
                    }
                }
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int when, byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string link);

        [DllImport("libc", SetLastError = true)]
        private static extern unsafe IntPtr read(int fd, byte* buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern unsafe IntPtr write(int fd, byte* buffer, IntPtr count);
    }
}
