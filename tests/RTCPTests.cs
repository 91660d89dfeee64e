using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RTCP;
using Xunit;

// The libraries keep process-wide static state (tokens, config paths), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class RTCPTests
    {
        [Fact]
        public void TcpRequestReply()
        {
            var server = new TcpServerManage();
            // Complete maps the request bytes to the reply bytes. It is set before Start here,
            // although a later test sets it after Start.
            server.Complete = request =>
            {
                string text = Encoding.UTF8.GetString(request);
                // "long" asks for a reply that needs several 1024-byte reads.
                return Encoding.UTF8.GetBytes(text == "long" ? new string('x', 3000) : "echo:" + text);
            };
            server.Start("127.0.0.6", 6671);
            try
            {
                var client = new TcpClientManage("127.0.0.6", 6671);
                Assert.Equal("echo:你好", Encoding.UTF8.GetString(client.Send("你好")));
                // 3000 reply bytes take three 1024-byte reads (1024, 1024, 952), so the client has
                // to keep reading past full buffers.
                Assert.Equal(new string('x', 3000), Encoding.UTF8.GetString(client.Send("long")));
                // A request of exactly 1024 bytes gives no short read to end on.
                Task<byte[]> exact = Task.Run(() => client.Send(new string('y', 1024)));
                // The wait is limited to five seconds, so a client stuck waiting for data that
                // never comes fails the test instead of hanging it.
                Assert.True(exact.Wait(5000));
                Assert.Equal("echo:" + new string('y', 1024), Encoding.UTF8.GetString(exact.Result));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TcpPiecesAreReadWhole()
        {
            var server = new TcpServerManage();
            server.Complete = request => request;
            server.Start("127.0.0.6", 6673);
            // A plain listener plays the server here, so the test controls when each piece of the
            // reply is written.
            var reply = new TcpListener(IPAddress.Parse("127.0.0.6"), 6674);
            reply.Start();
            try
            {
                // A request written in two pieces reaches Complete whole.
                using (var raw = new TcpClient("127.0.0.6", 6673))
                {
                    NetworkStream ns = raw.GetStream();
                    ns.Write(Encoding.UTF8.GetBytes("first "), 0, 6);
                    // The 200 ms pause makes it likely that the two writes arrive as separate
                    // reads on the server.
                    Thread.Sleep(200);
                    ns.Write(Encoding.UTF8.GetBytes("second"), 0, 6);
                    // Shutting down the send side ends the request. ReadToEnd then reads the echo
                    // until the server closes the connection.
                    raw.Client.Shutdown(SocketShutdown.Send);
                    Assert.Equal("first second", new StreamReader(ns).ReadToEnd());
                }
                // A reply written in two pieces reaches the client whole.
                Task<byte[]> sent = Task.Run(() => new TcpClientManage("127.0.0.6", 6674).Send("hi"));
                using (TcpClient peer = reply.AcceptTcpClient())
                {
                    NetworkStream ns = peer.GetStream();
                    // Reads the client's "hi" (up to 16 bytes) before replying.
                    ns.Read(new byte[16], 0, 16);
                    ns.Write(Encoding.UTF8.GetBytes("abc"), 0, 3);
                    Thread.Sleep(200);
                    ns.Write(Encoding.UTF8.GetBytes("def"), 0, 3);
                }
                // Leaving the using block closes the peer, which ends the client's reading. The
                // result must include both three-byte pieces.
                Assert.Equal("abcdef", Encoding.UTF8.GetString(sent.Result));
            }
            finally
            {
                server.Stop();
                reply.Stop();
            }
        }

        [Fact]
        public void TcpServerWithoutCompleteCallsErrorAndGoesOn()
        {
            Exception error = null;
            var server = new TcpServerManage();
            server.Error = ex => error = ex;
            server.Start("127.0.0.6", 6675);
            try
            {
                var client = new TcpClientManage("127.0.0.6", 6675);
                // With no Complete set, the client gets an empty reply rather than null, and Error
                // receives the library's message.
                Assert.Empty(client.Send("hello"));
                Assert.Equal("还未定义Complete", error.Message);
                // Complete is set after Start, and the next request must use it, so the server
                // reads the callback on every request.
                server.Complete = request => request;
                Assert.Equal("again", Encoding.UTF8.GetString(client.Send("again")));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TcpSendWithoutServerCallsError()
        {
            Exception error = null;
            // Nothing listens on 6672, so Send returns null and reports the connection failure
            // through Error.
            var client = new TcpClientManage("127.0.0.6", 6672);
            client.Error = ex => error = ex;
            Assert.Null(client.Send("hello"));
            Assert.NotNull(error);
        }

        [Fact]
        public void RsaEncodeDecryptLongText()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                // The text is about 600 bytes in UTF-8, far beyond one 1024-bit (128-byte) RSA
                // block, so Encode must split it.
                string text = string.Concat(Enumerable.Repeat("长文本 long text ", 30));
                // Encode uses the public key XML and Decrypt uses the private key XML.
                string cipher = RSACrypto.Encode(text, rsa.ToXmlString(false));
                Assert.Equal(text, RSACrypto.Decrypt(cipher, rsa.ToXmlString(true)));
            }
        }

        [Fact]
        public void RsaSignVerSign()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                string sign = RSACrypto.Sign("订单123", rsa.ToXmlString(true));
                Assert.True(RSACrypto.VerSign("订单123", sign, rsa.ToXmlString(false)));
                // A one-character change in the signed text must make verification fail.
                Assert.False(RSACrypto.VerSign("订单124", sign, rsa.ToXmlString(false)));
            }
        }
    }
}
