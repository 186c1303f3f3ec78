using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Notification;
using Xunit;

namespace IXVEVO.Fms.Common.Notification.Tests
{
    public class EmailNotificationTests
    {
        // SmtpClientWrapper names only the host, so the client uses SMTP's default port 25, with STARTTLS.
        private const int SmtpPort = 25;

        [Fact]
        public async Task SendsTheMessageOverStartTlsToTheSmtpServer()
        {
            // A loopback address of its own, so that no other run listening on port 25 (or its
            // TIME_WAIT) meets this one.
            var random = new Random();
            var address = new IPAddress(new[] { (byte)127, (byte)random.Next(1, 255), (byte)random.Next(1, 255), (byte)random.Next(2, 255) });
            var listener = new TcpListener(address, SmtpPort);
            listener.Start();
            var received = ServeOneMessage(listener, CreateCertificate());
            var previous = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            try
            {
                new EmailNotification(new SmtpClientWrapper()).SendEmail(address.ToString(), "admin@example.com", "Device offline", "Alert");

                var transcript = await received;
                Assert.Contains("STARTTLS", transcript.Before);
                Assert.Contains("RCPT TO:<admin@example.com>", transcript.After);
                Assert.Contains("Subject: Alert", transcript.After);
                Assert.Contains("Device offline", transcript.After);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = previous;
                listener.Stop();
            }
        }


        private static async Task<(string Before, string After)> ServeOneMessage(TcpListener listener, X509Certificate2 certificate)
        {
            using (var client = await listener.AcceptTcpClientAsync())
            {
                Stream stream = client.GetStream();
                var log = new StringBuilder();
                string before = null;
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost ESMTP");
                var inData = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    log.AppendLine(line);
                    if (inData)
                    {
                        if (line == ".")
                        {
                            inData = false;
                            writer.WriteLine("250 queued");
                        }

                        continue;
                    }

                    var command = line.ToUpperInvariant();
                    if (command.StartsWith("EHLO"))
                    {
                        writer.WriteLine(before == null ? "250-localhost\r\n250 STARTTLS" : "250 localhost");
                    }
                    else if (command.StartsWith("STARTTLS"))
                    {
                        writer.WriteLine("220 ready");
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate);
                        before = log.ToString();
                        log.Clear();
                        reader = new StreamReader(ssl, Encoding.ASCII);
                        writer = new StreamWriter(ssl, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    }
                    else if (command.StartsWith("DATA"))
                    {
                        inData = true;
                        writer.WriteLine("354 go ahead");
                    }
                    else if (command.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }

                return (before ?? string.Empty, log.ToString());
            }
        }

        private static X509Certificate2 CreateCertificate()
        {
            var rsa = new RSACryptoServiceProvider(2048);
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = new byte[] { 1 },
                IssuerName = "CN=localhost",
                SubjectName = "CN=localhost",
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(1),
                SubjectPublicKey = rsa,
            };
            var pkcs12 = new Mono.Security.X509.PKCS12 { Password = "test" };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(rsa)));
            pkcs12.AddPkcs8ShroudedKeyBag(rsa);
            return new X509Certificate2(pkcs12.GetBytes(), "test");
        }
    }
}
