/*
 * Listens on one address and port and handles each connection as a single request and reply. Start
 * binds the listener and posts an asynchronous accept. Each accept callback first posts the next
 * accept, then reads the request until the client shuts down its sending side. It passes the
 * request to Complete and writes back whatever Complete returns before closing the connection.
 * Exceptions from an exchange and from posting the next accept both go to Error. Stop halts the
 * listener.
 */
using System;
using RTCP;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RTCP
{
    /// <summary>
    /// Tcp服务端管理
    /// https://msdn.microsoft.com/zh-cn/library/system.net.sockets.tcplistener(v=vs.110).aspx
    /// https://msdn.microsoft.com/zh-cn/library/system.net.sockets.tcplistener.beginacceptsocket(v=vs.110).aspx
    /// https://msdn.microsoft.com/zh-cn/library/system.net.sockets.tcplistener.begingetstream(v=vs.110).aspx
    /// https://msdn.microsoft.com/zh-cn/library/system.net.sockets.networkstream(v=vs.110).aspx
    /// https://msdn.microsoft.com/zh-cn/library/system.net.sockets.networkstream.closeex(v=vs.110).aspx 
    /// </summary>
    public class TcpServerManage
    {
        /// <summary>
        /// Shared by Start, the accept callback and Stop, and replaced on each Start call.
        /// </summary>
        TcpListener listener;
        public Action<Exception> Error;
        /// <summary>
        /// Maps the request bytes to the reply bytes and must be set before a request arrives. A
        /// null or empty reply sends nothing before the connection is closed.
        /// </summary>
        public Func<byte[], byte[]> Complete;

        /// <summary>
        /// IP地址
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        public Encoding Encoding { get; set; }

        /// <summary>
        /// 开启监听端口
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="backlog"></param>
        public void Start(string ip = "127.0.0.6", int port = 6661, int backlog = Int32.MaxValue)
        {
            IP = ip;
            Port = port;
            Encoding = Encoding.UTF8;
            // IPAddress.Parse throws FormatException for a host name, so ip must be a literal
            // address such as the default.
            listener = new TcpListener(new IPEndPoint(IPAddress.Parse(IP), port));
            // backlog bounds the queue of connections waiting to be accepted; the default passes
            // the largest int.
            listener.Start(backlog);
            // Only one accept is pending at a time, and each callback posts the next one.
            listener.BeginAcceptSocket(new AsyncCallback(clientConnect), listener);
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="ar"></param>
        private void clientConnect(IAsyncResult ar)
        {
            try
            {
                // Posting the next accept first lets another client connect while this one is
                // served. If posting throws, the outer catch reports it and this connection is not
                // handled.
                listener.BeginAcceptSocket(new AsyncCallback(clientConnect), listener);
                TcpClient client = null;
                NetworkStream ns = null;
                try
                {
                    //获得发送数据的客户端
                    var _listener = (TcpListener)ar.AsyncState;
                    // AsyncState is the listener passed to BeginAcceptSocket in Start or in the
                    // previous callback.
                    client = _listener.EndAcceptTcpClient(ar);
                    ns = client.GetStream();

                    //循环读取
                    var bufferLenght = 1024;
                    int n = 0, l = 0;
                    byte[] responseBuffer = new byte[bufferLenght];
                    List<byte> _result = new List<byte>();
                    // Reads until the client shuts down its sending side, so a request that arrives in
                    // pieces, or whose length is a multiple of 1024, is read whole.
                    do
                    {
                        responseBuffer = new byte[bufferLenght];
                        // Returns 0 once the client has shut down its sending side, as
                        // TcpClientManage.Send does after writing.
                        n = ns.Read(responseBuffer, 0, bufferLenght);
                        l += n;
                        _result.AddRange(responseBuffer.Take(n));
                    } while (n > 0);
                    // Thrown here, it goes to Error and the connection is still closed below.
                    if (Complete == null)
                    {
                        throw new Exception("还未定义Complete");
                    }
                    // l equals the byte count in _result, so the whole request reaches Complete.
                    responseBuffer = Complete(_result.Take(l).ToArray());

                    //发送回复信息
                    if (responseBuffer != null && responseBuffer.Length > 0)
                    {
                        // Closing the connection in finally after this write is what ends the
                        // client's read loop.
                        ns.Write(responseBuffer, 0, responseBuffer.Length);
                    }
                }
                catch (Exception ex)
                {
                    if (Error != null) { Error(ex); }
                }
                finally
                {
                    if (ns != null) { ns.Close(); ns.Dispose(); }
                    if (client != null) { client.Close(); }
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions that escape the inner handler, including those from posting
                // the next accept.
                if (Error != null) { Error(ex); }
            }
        }

        /// <summary>
        /// Stops the listening socket so no new connections are accepted.
        /// </summary>
        public void Stop()
        {
            if (listener != null)
            {
                listener.Stop();
            }
        }
    }
}
