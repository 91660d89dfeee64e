using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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
                Assert.Equal(new string('x', 3000), Encoding.UTF8.GetString(client.Send("long")));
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
                string text = string.Concat(Enumerable.Repeat("长文本 long text ", 30));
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
                Assert.False(RSACrypto.VerSign("订单124", sign, rsa.ToXmlString(false)));
            }
        }
    }
}
