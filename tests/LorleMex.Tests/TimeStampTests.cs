/*
 * Runs the time stamp and validation tests against stubs/TsaServer, started once for the class.
 * The fixture finds a free loopback port, starts the server on it under mono and waits for the
 * server's first output line. Each test reaches the /tsa and /va paths under that URL. The tests
 * cover the request, send, decode and verify steps, the VA verdict on PKCS#7 data, and the
 * combined call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LorleMex;
using Xunit;

namespace LorleMex.Tests
{
    /// <summary>The TSA and VA stand-in (stubs/TsaServer) on a free loopback port.</summary>
    public sealed class TsaServerFixture : IDisposable
    {
        private readonly Process server;
        public readonly string Url;

        public TsaServerFixture()
        {
            // Port 0 makes the system pick a free port, which is read back before the listener is
            // released for the server.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TsaServer.exe") + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server prints its first line, so no test sends before then.
            server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }
    }

    /// <summary>
    /// xUnit makes one fixture for all tests of this class and disposes it after the last one.
    /// </summary>
    public class TimeStampTests : IClassFixture<TsaServerFixture>
    {
        private readonly string tsa, va;
        private readonly AtxClient client = new AtxClient();

        public TimeStampTests(TsaServerFixture server)
        {
            tsa = server.Url + "/tsa";
            va = server.Url + "/va";
        }

        [Fact]
        public void TimeStampOnATextIsRequestedSentDecodedAndVerified()
        {
            string request = "", response = "", time = "", cert = "", token = "";
            Assert.Equal(0, client.EncodeTSRequest("stamped text", ref request, "3"));
            Assert.Equal(0, client.SendTSRequestToTSServer(tsa, request, ref response));
            Assert.Equal(0, client.decodeTSResponse(response, ref time, ref cert, ref token));
            // The stamped time is taken as UTC and must lie within five minutes of now.
            Assert.True(Math.Abs((DateTime.UtcNow - DateTime.ParseExact(time, "yyyy/MM/dd HH:mm:ss", null)).TotalMinutes) < 5, time);
            Assert.Contains("Time Stamp", new Org.BouncyCastle.X509.X509Certificate(Convert.FromBase64String(cert)).SubjectDN.ToString());
            Assert.True(client.VerifyTSResponse(response, "stamped text", "3"), client.errorMessage);
            // The same response fails to verify against a different text.
            Assert.False(client.VerifyTSResponse(response, "changed text", "3"));

            string again = "";
            Assert.Equal(0, client.SendTSRequestToTSServer(tsa, request, ref again));
            // A second response to the same request has the same length; its content is not
            // compared.
            Assert.Equal(response.Length, again.Length);
        }

        [Fact]
        public void ValidationServerJudgesPkcs7()
        {
            Assert.True(client.EncodeP7SignedDataByPFX(TestPki.Alice.PfxPath, TestPki.Password, "judged"), client.errorMessage);
            // The signed data arrives as hex, and the VA is sent the same bytes as Base64.
            byte[] p7 = TestPki.Hex((string)client.BRAMERO_p7SignedData);
            string verdict = "";
            Assert.Equal(0, client.VerifyB64SignedDataByVAServer(Convert.ToBase64String(p7), va, "a comment", ref verdict));
            Assert.StartsWith("OK", verdict);

            byte[] changed = (byte[])p7.Clone();
            // ASCII decoding maps each byte to one character, so the text index is also the byte
            // index of the signed content.
            int at = System.Text.Encoding.ASCII.GetString(changed).IndexOf("judged");
            changed[at] = (byte)'J';
            // The call still returns 0, and the result of the check is in verdict.
            Assert.Equal(0, client.VerifyB64SignedDataByVAServer(Convert.ToBase64String(changed), va, "", ref verdict));
            Assert.StartsWith("FAIL", verdict);
        }

        [Fact]
        public void EncodeAndVerifyTsReturnsTheValidationAnswer()
        {
            string verdict = "";
            Assert.Equal(0, client.encodeAndVerifyTS("stamp and check", tsa, va, "both", ref verdict));
            // The verdict gives the signature count and repeats the comment in parentheses.
            Assert.Equal("OK: 1 signature(s) verify (both)", verdict);
        }
    }
}
