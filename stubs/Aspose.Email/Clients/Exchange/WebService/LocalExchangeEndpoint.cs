// Stand-in for the Exchange server's EWS endpoint (https://<host>/EWS/Exchange.asmx) for the SOAP requests that the code
// sends itself over HttpWebRequest (GetSearchableMailboxes); own code, not Aspose's or Microsoft's code.
//
// Once a client has signed in to a host of the local store (see EWSClient.cs), a web request to https://<host>/ goes
// through a proxy on 127.0.0.1 to this endpoint. Like an Exchange server fresh from setup it speaks HTTPS with a
// self-signed certificate (a client accepts it only when told to ignore certificate errors), asks for Basic
// credentials and checks them against the mailbox's account file, and answers from the store: GetSearchableMailboxes
// lists the host's mailboxes. Any other operation gets ErrorInvalidRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Text;
using System.Threading;

namespace Aspose.Email.Clients.Exchange.WebService
{
    internal static class LocalExchangeEndpoint
    {
        private static readonly object gate = new object();
        private static readonly Dictionary<string, X509Certificate2> certificates = new Dictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);
        private static TcpListener proxy;

        // Sends the web requests to https://<host>/ to this endpoint.
        internal static void Serve(string host)
        {
            lock (gate)
            {
                if (proxy == null)
                {
                    proxy = new TcpListener(IPAddress.Loopback, 0);
                    proxy.Start();
                    new Thread(Accept) { IsBackground = true, Name = "EWS stand-in endpoint" }.Start();
                }
            }
            WebRequest.RegisterPrefix("https://" + host + "/", new Creator());
        }

        private sealed class Creator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                var request = WebRequest.CreateHttp(uri);
                request.Proxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/");
                return request;
            }
        }

        private static void Accept()
        {
            while (true)
            {
                var client = proxy.AcceptTcpClient();
                new Thread(() => Connection(client)) { IsBackground = true }.Start();
            }
        }

        // One proxy tunnel (CONNECT host:443), then one HTTPS request on it.
        private static void Connection(TcpClient client)
        {
            try
            {
                using (client)
                using (var tunnel = client.GetStream())
                {
                    var connect = ReadHead(tunnel);
                    string host = connect[0].Split(' ')[1].Split(':')[0];
                    Write(tunnel, "HTTP/1.1 200 Connection established\r\n\r\n");
                    using (var tls = new SslStream(tunnel))
                    {
                        tls.AuthenticateAsServer(Certificate(host));
                        Answer(tls, host);
                    }
                }
            }
            catch (Exception)
            {
                // The client gave up on the connection (e.g. it refused the certificate).
            }
        }

        private static void Answer(Stream stream, string host)
        {
            var head = ReadHead(stream);
            string Header(string name) => head.Skip(1).Where(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                .Select(h => h.Substring(name.Length + 1).Trim()).FirstOrDefault();
            if (string.Equals(Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
                Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            // Only a Content-Length body is read, so a chunked request body, which an HTTP/1.1
            // server has to accept, is taken here as empty and gets the ErrorInvalidRequest
            // answer.
            var body = new byte[int.Parse(Header("Content-Length") ?? "0")];
            for (int read = 0, n; read < body.Length; read += n)
            {
                if ((n = stream.Read(body, read, body.Length - read)) == 0)
                    throw new EndOfStreamException();
            }

            string root = Environment.GetEnvironmentVariable("EWS_STANDIN_ROOT");
            string hostDir = string.IsNullOrEmpty(root) ? null : Path.Combine(root, host);
            string mailbox = null;
            string authorization = Header("Authorization") ?? string.Empty;
            if (hostDir != null && Directory.Exists(hostDir) && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                if (colon > 0)
                    mailbox = LocalExchangeClient.SignIn(hostDir, pair.Substring(0, colon), pair.Substring(colon + 1), null);
            }
            if (mailbox == null)
            {
                Write(stream, "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"" + host + "\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                return;
            }

            string request = Encoding.UTF8.GetString(body);
            // Any body that merely contains the text GetSearchableMailboxes gets every mailbox of
            // the host, with its address also used as the display name. Unlike Exchange, the stub
            // applies no search filter and no group expansion from the request.
            string response = request.Contains("GetSearchableMailboxes")
                ? Envelope("GetSearchableMailboxesResponse", "GetSearchableMailboxesResponseMessage", "NoError",
                    "<m:SearchableMailboxes>" + string.Concat(Directory.GetDirectories(hostDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal)
                        .Select(n => "<t:SearchableMailbox><t:PrimarySmtpAddress>" + SecurityElement.Escape(n) + "</t:PrimarySmtpAddress><t:DisplayName>"
                            + SecurityElement.Escape(n) + "</t:DisplayName><t:IsExternalMailbox>false</t:IsExternalMailbox><t:IsMembershipGroup>false</t:IsMembershipGroup></t:SearchableMailbox>"))
                    + "</m:SearchableMailboxes>")
                : Envelope("Response", "ResponseMessage", "ErrorInvalidRequest", "<m:MessageText>The request is not supported by this server.</m:MessageText>");
            var bytes = Encoding.UTF8.GetBytes(response);
            Write(stream, "HTTP/1.1 " + (request.Contains("GetSearchableMailboxes") ? "200 OK" : "500 Internal Server Error")
                + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Envelope(string response, string message, string code, string content)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                + "<m:" + response + " xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">"
                + "<m:" + message + " ResponseClass=\"" + (code == "NoError" ? "Success" : "Error") + "\"><m:ResponseCode>" + code + "</m:ResponseCode>"
                + content + "</m:" + message + "></m:" + response + "></s:Body></s:Envelope>";
        }

        // The request line and header lines, up to the empty line.
        private static List<string> ReadHead(Stream stream)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    string text = line.ToString().TrimEnd('\r');
                    if (text.Length == 0)
                        return lines;
                    lines.Add(text);
                    line.Clear();
                }
                else
                {
                    line.Append((char)b);
                }
            }
            throw new EndOfStreamException();
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        // A self-signed certificate for the host, made once.
        private static X509Certificate2 Certificate(string host)
        {
            lock (gate)
            {
                if (!certificates.TryGetValue(host, out var certificate))
                {
                    using (var key = RSA.Create(2048))
                    {
                        var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                        var names = new SubjectAlternativeNameBuilder();
                        names.AddDnsName(host);
                        request.CertificateExtensions.Add(names.Build());
                        using (var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                            certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
                    }
                    certificates[host] = certificate;
                }
                return certificate;
            }
        }
    }
}
