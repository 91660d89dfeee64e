/*
 * Sends one request over a new TCP connection and returns the full reply as bytes, or null when an
 * exception occurs. Send(string) encodes the text with Encoding and passes it to Send(byte[]).
 * That method connects, writes the bytes and shuts down its sending side so the server's read loop
 * sees the end of the request. It then reads until the server closes. The reply is passed to
 * Complete and exceptions to Error before returning, and the connection is closed in the finally
 * block.
 */
using RTCP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace RTCP
{
    /// <summary>
    /// Tcp客户端管理
    /// </summary>
    public class TcpClientManage
    {
        /// <summary>
        /// Receives any exception from connecting, writing or reading in Send(byte[]). Send then
        /// returns null, so a null result marks failure.
        /// </summary>
        public Action<Exception> Error;
        /// <summary>
        /// Called with the whole reply just before Send returns the same array.
        /// </summary>
        public Action<byte[]> Complete;
        public string IP { get; set; }
        public int Port { get; set; }
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Encoding defaults to UTF-8 and can be replaced before Send(string) is called.
        /// </summary>
        public TcpClientManage(string ip = "127.0.0.6", int port = 6661)
        {
            IP = ip;
            Port = port;
            Encoding = Encoding.UTF8;
        }

        /// <summary>
        /// 发送消息，并返回结果
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public byte[] Send(string text)
        {
            return Send(Encoding.GetBytes(text));
        }

        /// <summary>
        /// 发送消息，并返回结果
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public byte[] Send(byte[] buffer)
        {
            var client = new TcpClient();
            NetworkStream ns = null;
            try
            {
                //连接服务器
                client.Connect(IP, Port);
                ns = client.GetStream();

                //发送数据
                ns.Write(buffer, 0, buffer.Length);
                // Marks the end of the request for the server's read loop.
                client.Client.Shutdown(SocketShutdown.Send);

                //每次读取1024
                var bufferLenght = 1024;
                var n = 0;
                int l = 0;
                // The parameter variable is reused here because the request bytes are no longer
                // needed after the write.
                buffer = new byte[bufferLenght];
                List<byte> _result = new List<byte>();
                // Reads 1024-byte chunks until the server closes the connection after its reply.
                do
                {
                    buffer = new byte[bufferLenght];
                    // Read returns 0 only after the server closes its side. It blocks until then
                    // if the server keeps the connection open.
                    n = ns.Read(buffer, 0, bufferLenght);
                    _result.AddRange(buffer.Take(n));
                    l += n;
                } while (n > 0);
                // l counts the same bytes added to _result, so this copies the whole reply; 1024 +
                // 300 bytes read gives a 1324-byte array.
                buffer = _result.Take(l).ToArray();
                if (Complete != null)
                {
                    Complete(buffer);
                }
                return buffer;
            }
            catch (Exception ex)
            {
                if (Error != null)
                {
                    Error(ex);
                }
                return null;
            }
            finally
            {
                if (ns != null) { ns.Close(); ns.Dispose(); }
                if (client != null) { client.Close(); }
            }
        }

    }
}
