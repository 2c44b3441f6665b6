// Stand-in for the PKI/DBS servers that 003's PkiTlsServiceTransport reaches over TLS (the tlspkiservice
// element of the pki service section: server address, pki and dbs ports). It listens on 127.0.0.1 on both
// ports with its own self-signed certificate for 127.0.0.1 (pki.pem/pki.pfx in its folder, made with openssl
// when missing; a station trusts it like its PKI server's CA: cert-sync --user pki.pem). A request frame is a
// 4-byte big-endian length and the data: a header line "kind|field|..." and the token-signed message.
// PING is answered empty; DBS (ip|masc|request type|PROD or TEST|old imei|new imei|password change|log id)
// and UNLOCK (ip|masc|serial) are answered by the web stand-in's signing and unlock services (WebServer).
// The reply frame is a 4-byte status (0 success), the server id (transaction) line and the response data,
// or the service's status code and error text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Web
{
    public class PkiTlsServer
    {
        readonly WebServer web;
        readonly X509Certificate2 certificate;
        readonly List<TcpListener> listeners = new List<TcpListener>();

        public PkiTlsServer(WebServer web, string certificateFolder, params int[] ports)
        {
            this.web = web;
            certificate = Certificate(certificateFolder);
            foreach (int port in ports)
            {
                listeners.Add(new TcpListener(IPAddress.Loopback, port));
            }
        }

        /// <summary>
        /// The server's certificate for 127.0.0.1 from the folder (pki.pfx), made with openssl when missing.
        /// </summary>
        public static X509Certificate2 Certificate(string folder)
        {
            string pfx = Path.Combine(folder, "pki.pfx");
            if (!File.Exists(pfx))
            {
                Directory.CreateDirectory(folder);
                // A subject of its own: Mono's trust store files a certificate under its subject's hash, so another
                // stand-in certificate for 127.0.0.1 does not replace this one there.
                OpenSsl(folder, "req -x509 -newkey rsa:2048 -nodes -keyout pki.key -out pki.pem -days 3650 -subj /O=PKI-standin-" + Guid.NewGuid().ToString("N") + "/CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1");
                OpenSsl(folder, "pkcs12 -export -in pki.pem -inkey pki.key -out pki.pfx -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            }
            return new X509Certificate2(pfx, "");
        }

        static void OpenSsl(string folder, string arguments)
        {
            var start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
            using (Process openssl = Process.Start(start))
            {
                string error = openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                if (openssl.ExitCode != 0)
                {
                    throw new IOException("openssl " + arguments + ": " + error);
                }
            }
        }

        public void Start()
        {
            foreach (TcpListener listener in listeners)
            {
                listener.Start();
                new Thread(() =>
                {
                    while (true)
                    {
                        TcpClient client;
                        try { client = listener.AcceptTcpClient(); }
                        catch (Exception) { return; }
                        ThreadPool.QueueUserWorkItem(_ => Serve(client));
                    }
                }) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            listeners.ForEach(l => l.Stop());
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var tls = new SslStream(client.GetStream()))
            {
                try
                {
                    tls.AuthenticateAsServer(certificate);
                    byte[] request = Read(tls, Length(Read(tls, 4)));
                    int newline = Array.IndexOf(request, (byte)'\n');
                    string[] header = Encoding.UTF8.GetString(request, 0, newline).Split('|');
                    byte[] message = request.Skip(newline + 1).ToArray();
                    byte[] reply = Answer(header, message);
                    tls.Write(new[] { (byte)(reply.Length >> 24), (byte)(reply.Length >> 16), (byte)(reply.Length >> 8), (byte)reply.Length }, 0, 4);
                    tls.Write(reply, 0, reply.Length);
                    tls.Flush();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("PKI stand-in: " + e.Message);
                }
            }
        }

        byte[] Answer(string[] header, byte[] message)
        {
            SortedDictionary<string, string> result;
            switch (header[0])
            {
                case "PING":
                    return Status(0, "PKI-127.0.0.1\n");
                case "DBS":
                    result = web.SignRequest(new Dictionary<string, string>
                    {
                        { "clientIpAddress", header[1] }, { "mascId", header[2] }, { "requestType", header[3] }, { "oldImei", header[5] },
                        { "newImei", header[6] }, { "passwordChangeRequired", header[7] }, { "logId", header[8] }, { "dataBlock", Convert.ToBase64String(message) },
                    });
                    break;
                case "UNLOCK":
                    result = web.UnlockDevice(header[3], message);
                    break;
                default:
                    return Status(1, "Unknown request " + header[0]);
            }
            if (result["statusCode"] != "8049")
            {
                return Status(int.Parse(result["statusCode"]), result["statusData"]);
            }
            return Status(0, result["transactionId"] + "\n").Concat(Convert.FromBase64String(result["pkiResponse"])).ToArray();
        }

        static byte[] Status(int status, string text)
        {
            return new[] { (byte)(status >> 24), (byte)(status >> 16), (byte)(status >> 8), (byte)status }.Concat(Encoding.UTF8.GetBytes(text)).ToArray();
        }

        static int Length(byte[] bytes)
        {
            return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        }

        static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int offset = 0, read; offset < count; offset += read)
            {
                if ((read = stream.Read(buffer, offset, count - offset)) <= 0)
                {
                    throw new IOException("client closed the connection");
                }
            }
            return buffer;
        }
    }
}
