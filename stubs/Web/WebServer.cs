// Stand-in for the corporate web services that 001's CyvaTec.Web calls. One HttpListener on
// 127.0.0.1 answers every service: SOAP 1.1 requests (the operation is the first element of the
// body, its fields the elements holding text) and JSON posts (the operation is the last segment of
// the path). It answers from its data file (warranty records, unlock codes, board swaps, whisper
// vectors, PCBA serial pools and serials, GPS RSU keys, known devices, token keys) and records
// each update (signing, process logs, dispatches, WeChat/RSU keys, syncs, swaps, dual
// connections, repair data) as one line in its updates file. Signing checks the hardware token's
// signature with the token's key and signs the data block with the server's own key; a device's
// PKI request (type 0x05) is answered with the PKI data the server derives for it, signed the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace Web
{
    public class WebServer
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        readonly XElement data;
        readonly string updatesFile;
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly HashSet<string> transactions = new HashSet<string>();
        int lastTransaction;

        public int Port { get; private set; }

        public WebServer(string dataFile, string updatesFile, int port)
        {
            data = XElement.Load(dataFile);
            this.updatesFile = updatesFile;
            if (port == 0)
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Port = port;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        class Fault : Exception
        {
            public Fault(string message) : base(message) { }
        }

        void Serve(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string reply;
            try
            {
                lock (gate)
                {
                    if ((context.Request.ContentType ?? "").Contains("json"))
                    {
                        context.Response.ContentType = "application/json";
                        reply = ServeJson(context.Request, body);
                    }
                    else
                    {
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        reply = ServeSoap(body);
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                context.Response.StatusCode = 401;
                reply = e.Message;
            }
            catch (Fault e)
            {
                context.Response.StatusCode = 500;
                reply = Envelope(new XElement(XName.Get("Fault", SoapNs), new XElement("faultcode", "s:Client"), new XElement("faultstring", e.Message)));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        string ServeSoap(string body)
        {
            XElement operation = XElement.Parse(body).Element(XName.Get("Body", SoapNs)).Elements().First();
            var fields = new Dictionary<string, string>();
            foreach (XElement field in operation.Descendants().Where(e => !e.HasElements))
            {
                fields[field.Name.LocalName] = field.Value;
            }
            SortedDictionary<string, string> result = Soap(operation.Name.LocalName, fields);
            XNamespace ns = operation.Name.Namespace;
            string name = operation.Name.LocalName;
            return Envelope(new XElement(ns + (name + "Response"), new XElement(ns + (name + "Result"),
                result.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => new XElement(ns + f.Key, f.Value ?? "")))));
        }

        static string Envelope(XElement content)
        {
            return new XElement(XName.Get("Envelope", SoapNs), new XAttribute(XNamespace.Xmlns + "s", SoapNs),
                new XElement(XName.Get("Body", SoapNs), content)).ToString(SaveOptions.DisableFormatting);
        }

        string ServeJson(HttpListenerRequest request, string body)
        {
            var json = new JavaScriptSerializer();
            string operation = request.Url.AbsolutePath.TrimEnd('/').Split('/').Last();
            if (operation != "postRepairToolsData" && string.IsNullOrEmpty(request.Headers["Authorization"]))
            {
                throw new UnauthorizedAccessException("No SOA token");
            }
            var fields = json.Deserialize<Dictionary<string, object>>(body)
                .ToDictionary(f => f.Key, f => f.Value == null ? null : f.Value.ToString());
            return json.Serialize(Rest(operation, fields));
        }

        SortedDictionary<string, string> Soap(string operation, Dictionary<string, string> fields)
        {
            XElement record;
            switch (operation)
            {
                case "warrantyCheck":
                    record = Find(Get(fields, "requestType") == "Unlock" ? "unlock" : "warranty", "sn", Get(fields, "serialNumber"));
                    if (record == null) throw new Fault("Serial number " + Get(fields, "serialNumber") + " not found");
                    return Fields(record);
                case "signDataBlock":
                    return SignDataBlock(fields);
                case "boardSwapService":
                    record = Find("boardswap", "sn", Get(fields, "SerialNo"));
                    if (record == null) return Reply("ResponseCode", "5001", "ResponseMsg", "Serial number not found");
                    var swap = Fields(record);
                    swap["OldSerialNo"] = Get(fields, "SerialNo");
                    swap["MascID"] = Get(fields, "MascID");
                    swap["RsdID"] = Get(fields, "RsdID");
                    swap["RequestType"] = Get(fields, "RequestType");
                    swap["ResponseCode"] = "5000";
                    swap["ResponseMsg"] = "Board swap data found";
                    if (Get(fields, "RequestType") == "D")
                    {
                        if (record.Attribute("dispatched") != null)
                        {
                            swap["ResponseCode"] = "5008";
                            swap["ResponseMsg"] = "Board swap data already dispatched";
                        }
                        record.SetAttributeValue("dispatched", DateTime.Now.ToString("s"));
                        Record(operation, fields);
                    }
                    swap.Remove("dispatched");
                    return swap;
                case "service":
                    if (Get(fields, "requestType") == "01")
                    {
                        record = Find("whisper", "masc", Get(fields, "mascId"));
                        if (record == null) return Reply("responce_code", "1", "responce_desc", "MASC ID not registered");
                        var whisper = Reply("responce_code", "0", "responce_desc", "Semu vector found");
                        whisper["semu_vector"] = (string)record.Attribute("semu_vector");
                        return whisper;
                    }
                    Record(operation, fields);
                    return Reply("responce_code", "0", "responce_desc", "Calibration data stored");
                case "updateProcessLog":
                    if (!transactions.Contains(Get(fields, "txnID"))) return Reply("resCode", "8028", "resMess", "Transaction ID not found");
                    Record(operation, fields);
                    return Reply("resCode", "8027", "resMess", "Process log updated");
                case "pcbaDispatch":
                    record = data.Elements("pcbapool").FirstOrDefault(p => (string)p.Attribute("customer") == Get(fields, "customer") && string.Equals((string)p.Attribute("sntype"), Get(fields, "serialNumberType"), StringComparison.OrdinalIgnoreCase));
                    if (record == null) return Reply("responseCode", "5002", "responseMsg", "No serial numbers for customer " + Get(fields, "customer"));
                    string next = (string)record.Attribute("next");
                    int prefix = next.Length;
                    while (prefix > 0 && char.IsDigit(next[prefix - 1])) prefix--;
                    string number = next.Substring(prefix);
                    record.SetAttributeValue("next", next.Substring(0, prefix) + (decimal.Parse(number) + 1).ToString().PadLeft(number.Length, '0'));
                    fields["newSerialNo"] = next;
                    Record(operation, fields);
                    var dispatch = Reply("responseCode", "0000", "responseMsg", "Serial number dispatched");
                    dispatch["newSerialNo"] = next;
                    return dispatch;
                case "pcbaSerialFetch":
                    record = Find("pcba", "sn", Get(fields, "serialNumber"));
                    if (record == null) return Reply("responseCode", "5014", "responseMsg", "Serial number not found");
                    var fetch = Reply("responseCode", "0000", "responseMsg", "Serial number found");
                    fetch["serialOut"] = (string)record.Attribute("serialout");
                    return fetch;
                case "weChat":
                    return Store(operation, fields, "serialNo", "responseCode", "0000", "5101", "responseMsg", "WeChat key stored");
                case "rsu":
                    return Store(operation, fields, "serialNo", "responseCode", "0000", "5201", "responseMsg", "RSU key stored");
                case "gpsRsu":
                    record = Find("gpsrsu", "sn", Get(fields, "serialNumber"));
                    if (record == null) return Reply("errorCode", "3", "errorMessage", "Serial number not found");
                    var gps = Reply("errorCode", "0", "errorMessage", "");
                    gps["vzwKd"] = (string)record.Attribute("vzwkd");
                    return gps;
            }
            throw new Fault("Unknown operation " + operation);
        }

        SortedDictionary<string, string> Rest(string operation, Dictionary<string, string> fields)
        {
            switch (operation)
            {
                case "postRepairToolsData":
                    return Store(operation, fields, "serialNumber", "responseCode", "0", "1", "responseDescription", "Repair data stored");
                case "validate":
                    return Known(Get(fields, "serialNoIn")) ? Reply("responseCode", "0000", "responseMessage", "Swap is valid")
                        : Reply("responseCode", "4004", "responseMessage", "Serial number not found");
                case "swap":
                    return Store(operation, fields, "serialNoIn", "statusCode", "001", "004", "statusDesc", "Swap recorded");
                case "sync":
                    return Store(operation, fields, "serialNo", "statusCode", "001", "004", "statusDesc", "Unit data updated");
                case "imei_info":
                    return Store(operation, fields, "serialNumber", "responseCode", "0000", "4001", "responseMessage", "Dual connection recorded");
            }
            throw new UnauthorizedAccessException("Unknown operation " + operation);
        }

        /// <summary>
        /// The signed request is "header\0data" and the token's HMAC-SHA256 over it; the header
        /// names the token (second ';' field). The reply carries the data signed with the server's key.
        /// </summary>
        SortedDictionary<string, string> SignDataBlock(Dictionary<string, string> fields)
        {
            XElement token;
            byte[] payload;
            SortedDictionary<string, string> refused = CheckToken(Convert.FromBase64String(Get(fields, "dataBlock")), out token, out payload);
            if (refused != null)
            {
                return refused;
            }
            string transaction = string.Format("TXN{0:D6}", ++lastTransaction);
            transactions.Add(transaction);
            fields["transactionId"] = transaction;
            Record("signDataBlock", fields);
            var result = Reply("statusCode", "8049", "statusData", "Data block signing successfully completed");
            result["transactionId"] = transaction;
            string signer = (string)data.Element("signer").Attribute("key");
            byte[] response = Get(fields, "requestType") == "0x05" && IsPkiRequest(payload) ? PkiResponse(signer, payload, transaction) : payload;
            result["pkiResponse"] = Sealed(response);
            return result;
        }

        /// <summary>
        /// The token that signed the block and the data it carries; else the refusal (8051, 8050).
        /// </summary>
        SortedDictionary<string, string> CheckToken(byte[] block, out XElement token, out byte[] payload)
        {
            payload = null;
            int zero = Array.IndexOf(block, (byte)0);
            string[] header = zero > 0 ? Encoding.ASCII.GetString(block, 0, zero).Split(';') : new string[0];
            token = header.Length > 1 ? Find("token", "id", header[1]) : null;
            if (token == null || block.Length < zero + 33)
            {
                return Reply("statusCode", "8051", "statusData", "Unknown token or malformed data block");
            }
            byte[] signed = block.Take(block.Length - 32).ToArray();
            if (!Hmac((string)token.Attribute("key"), signed).SequenceEqual(block.Skip(block.Length - 32)))
            {
                return Reply("statusCode", "8050", "statusData", "Data block signature not valid");
            }
            payload = signed.Skip(zero + 1).ToArray();
            return null;
        }

        /// <summary>
        /// The signing service for the PKI/DBS TLS front (PkiTlsServer), under the same lock as the web's requests.
        /// </summary>
        public SortedDictionary<string, string> SignRequest(Dictionary<string, string> fields)
        {
            lock (gate)
            {
                return SignDataBlock(fields);
            }
        }

        /// <summary>
        /// The unlock device service of the PKI/DBS TLS front: the request signed by the token carries the IMEI; the
        /// reply (statusCode 8049, the server's signature appended) holds at 330 the 128-byte block encrypted for
        /// that token (AES-256-CBC, the IV first): unlock code, lock code, APC, bluetooth address and service
        /// passcode of the IMEI's unlock record (a_key1, a_key2, apc, wlan_mac_address, evolution_data), each NUL-ended.
        /// </summary>
        public SortedDictionary<string, string> UnlockDevice(string serialNumber, byte[] signedMessage)
        {
            lock (gate)
            {
                XElement token;
                byte[] payload;
                SortedDictionary<string, string> refused = CheckToken(signedMessage, out token, out payload);
                if (refused != null)
                {
                    return refused;
                }
                XElement record = Find("unlock", "sn", serialNumber);
                if (record == null || Encoding.ASCII.GetString(payload) != serialNumber)
                {
                    return Reply("statusCode", "8011", "statusData", "No unlock codes for " + serialNumber);
                }
                string codes = string.Concat(new[] { "a_key1", "a_key2", "apc", "wlan_mac_address", "evolution_data" }.Select(a => (string)record.Attribute(a) + "\0"));
                byte[] response = new byte[458];
                Encoding.ASCII.GetBytes(serialNumber).CopyTo(response, 0);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = FromHex((string)token.Attribute("key"));
                    aes.IV.CopyTo(response, 330);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        byte[] clear = Encoding.ASCII.GetBytes(codes.PadRight(111, '\0').Substring(0, 111));
                        encryptor.TransformFinalBlock(clear, 0, clear.Length).CopyTo(response, 346);
                    }
                }
                Record("unlockDevice", new Dictionary<string, string> { { "serialNumber", serialNumber } });
                var result = Reply("statusCode", "8049", "statusData", "Unlock codes retrieved");
                result["transactionId"] = string.Format("TXN{0:D6}", ++lastTransaction);
                result["pkiResponse"] = Sealed(response);
                return result;
            }
        }

        /// <summary>
        /// A device's PKI request: length (2 bytes), version, message type 01, 00 01, key type (32 bytes), serial
        /// length, serial (64 bytes), the device's key and the startup retries.
        /// </summary>
        static bool IsPkiRequest(byte[] request)
        {
            return request.Length > 39 && (request[0] << 8) + request[1] == request.Length && request[3] == 0x01;
        }

        /// <summary>
        /// The PKI response: length (2 bytes), version, message type 02, status 0000, message (64 bytes), key type
        /// (32 bytes), transaction (37 bytes), uid length and the uid the server derives from key type and serial,
        /// then the device's serial and key as requested; the caller appends the server's signature.
        /// </summary>
        static byte[] PkiResponse(string signer, byte[] request, string transaction)
        {
            byte[] keyType = request.Skip(6).Take(32).ToArray();
            byte[] uid = Hmac(signer, keyType.Concat(request.Skip(38).Take(65)).ToArray()).Take(16).ToArray();
            byte[] response = new byte[] { 0, 0, request[2], 0x02, 0, 0 }
                .Concat(Encoding.ASCII.GetBytes("PKI data generated".PadRight(64, '\0')))
                .Concat(keyType)
                .Concat(Encoding.ASCII.GetBytes(transaction.PadRight(37, '\0')))
                .Concat(new[] { (byte)uid.Length }).Concat(uid)
                .Concat(request.Skip(38)).ToArray();
            response[0] = (byte)(response.Length >> 8);
            response[1] = (byte)response.Length;
            return response;
        }

        /// <summary>
        /// The response followed by the server's signature over it (HMAC-SHA256 with the signer's key), in base64.
        /// </summary>
        string Sealed(byte[] response)
        {
            return Convert.ToBase64String(response.Concat(Hmac((string)data.Element("signer").Attribute("key"), response)).ToArray());
        }

        static byte[] FromHex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        static byte[] Hmac(string hexKey, byte[] data)
        {
            using (var hmac = new HMACSHA256(FromHex(hexKey)))
            {
                return hmac.ComputeHash(data);
            }
        }

        SortedDictionary<string, string> Store(string operation, Dictionary<string, string> fields, string snField, string codeField, string ok, string unknown, string messageField, string message)
        {
            if (!Known(Get(fields, snField)))
            {
                return Reply(codeField, unknown, messageField, "Serial number not found");
            }
            Record(operation, fields);
            return Reply(codeField, ok, messageField, message);
        }

        bool Known(string serialNumber)
        {
            return Find("device", "sn", serialNumber) != null;
        }

        XElement Find(string kind, string key, string value)
        {
            return data.Elements(kind).FirstOrDefault(e => (string)e.Attribute(key) == value);
        }

        static string Get(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : string.Empty;
        }

        static SortedDictionary<string, string> Fields(XElement record)
        {
            var fields = new SortedDictionary<string, string>();
            foreach (XAttribute attribute in record.Attributes().Where(a => a.Name != "sn"))
            {
                fields[attribute.Name.LocalName] = attribute.Value;
            }
            return fields;
        }

        static SortedDictionary<string, string> Reply(string codeField, string code, string messageField, string message)
        {
            return new SortedDictionary<string, string> { { codeField, code }, { messageField, message } };
        }

        /// <summary>
        /// One line per update: time, operation and the request's fields.
        /// </summary>
        void Record(string operation, Dictionary<string, string> fields)
        {
            File.AppendAllText(updatesFile, string.Format("{0:s} {1} {2}{3}", DateTime.Now, operation,
                string.Join(";", fields.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value)), Environment.NewLine));
        }
    }
}
