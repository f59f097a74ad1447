/*
 * Polled TCP server for a single CU950 client. StartListener must come first: until it succeeds,
 * CheckConnection returns Closed, Read returns empty and Write returns false. Each CheckConnection
 * call accepts a waiting client without blocking. Read then returns at most one STX/ETX-framed
 * ASCII message per call, keeping a partial frame across calls. Write sends the string as given.
 * StopListener closes the client before stopping the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace CALRIVEX.Lib.Cu950
{
    internal class Cu950TcpTransport : IDisposable
    {
        /// <summary>
        /// Frame delimiters. Only the bytes between them form a message.
        /// </summary>
        public const char STX = '\x02';
        public const char ETX = '\x03';

        private TcpListener _listener = null;
        private TcpClient _tcp = null;
        // A frame's bytes read so far, kept from one poll to the next until its ETX arrives.
        private List<byte> _readBytes = new List<byte>();
        /// <summary>
        /// True between an STX and the ETX that closes it. Bytes outside a frame are discarded.
        /// </summary>
        private bool _dataFlag = false;

        /// <summary>
        /// LISTEN状態に移行する
        /// </summary>
        /// <remarks>
        /// 実行結果として、LISTEN状態遷移開始か、エラー種別を返す
        /// </remarks>
        public TcpListenerStatus StartListener(int port)
        {
            // A second call keeps the existing listener and ignores the port argument.
            if (_listener != null)
            {
                return TcpListenerStatus.Listen;
            }

            try
            {
                _listener = new TcpListener(IPAddress.Any, port);
                // A backlog of one allows a single pending connection.
                _listener.Start(1);
                return TcpListenerStatus.ListenStart;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // ポート番号の設定が異常
                _listener = null;
                // The TcpListener constructor throws this for a port outside 0 to 65535.
                return TcpListenerStatus.PortNumberError;
            }
            catch (SocketException se)
            {
                // ポート番号が使用中を示す
                _listener = null;
                // Every SocketException from Start is reported as a port in use.
                return TcpListenerStatus.PortRepeatError;
            }
        }

        /// <summary>
        /// Listener を停止する
        /// </summary>
        public bool StopListener()
        {
            if (_listener == null)
            {
                return false;
            }

            // クライアント通信を終了する
            CloseTcpClient();

            try
            {
                // 待ち受け終了
                _listener.Stop();
                _listener = null;
                return true;
            }
            catch (SocketException ex)
            {
                // The listener is dropped even when Stop throws, so StartListener can create a new
                // one.
                _listener = null;
                return false;
            }
        }


        /// <summary>
        /// クライアント通信終了する
        /// </summary>
        public void CloseTcpClient()
        {
            if (_tcp != null)
            {
                _tcp.Close();
                _tcp = null;
                _dataFlag = false;
            }
        }

        /// <summary>
        /// TCPクライアント接続を確立
        /// </summary>
        /// <returns></returns>
        public TcpListenerStatus CheckConnection()
        {
            if (_listener == null)
            {
                // 未起動
                return TcpListenerStatus.Closed;
            }
            if (_tcp == null)
            {
                // 未接続
                if (_listener.Pending())
                {
                    CloseTcpClient();
                    // This accept does not block because Pending has already reported a waiting
                    // client.
                    _tcp = _listener.AcceptTcpClient();
                    _tcp.ReceiveBufferSize = 128;   // 受信バッファサイズを設定する。
                    // EstablishedStart is returned only on the poll that accepts the client. Later
                    // polls return Established.
                    return TcpListenerStatus.EstablishedStart;
                }
                else
                {
                    // 接続要求なし
                    return TcpListenerStatus.Listen;
                }
            }
            else
            {
                // 接続済
                return TcpListenerStatus.Established;
            }
        }

        /// <summary>
        /// 通信でデータ読込
        /// </summary>
        /// <returns></returns>
        public string Read()
        {
            if (_listener == null)
            {
                return string.Empty;
            }
            if (_tcp == null)
            {
                return string.Empty;
            }

            try
            {
                int readByte;
                NetworkStream ns = _tcp.GetStream();
                // Reads only what has already arrived, so the call never blocks; a frame split
                // across polls is completed by the next poll.
                while (ns.DataAvailable)
                {
                    readByte = ns.ReadByte();
                    switch (readByte)
                    {
                        // A new STX restarts the frame and discards any unfinished bytes.
                        case STX:
                            _dataFlag = true;
                            _readBytes.Clear();
                            break;
                        case ETX:
                            // An ETX with no open frame is ignored.
                            if (_dataFlag)
                            {
                                _dataFlag = false;
                                byte[] buffer = new byte[_readBytes.Count];
                                for (int i = 0; i < _readBytes.Count; i++)
                                {
                                    buffer[i] = _readBytes[i];
                                }
                                Encoding enc = Encoding.ASCII;
                                string msg = enc.GetString(buffer);
                                // Returning here leaves any further bytes in the stream for the
                                // next call. For example, bytes 02 'A' '1' '+' 03 give "A1+".
                                return msg;
                            }
                            break;
                        default:
                            if (_dataFlag)
                            {
                                _readBytes.Add((byte)readByte);
                            }
                            break;
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                // The client is dropped, so CheckConnection can accept a new one.
                CloseTcpClient();
            }

            // Empty means no complete frame has arrived yet.
            return string.Empty;
        }

        /// <summary>
        /// 通信でデータ送信
        /// </summary>
        public bool Write(string data)
        {
            if (_listener == null)
            {
                return false;
            }
            if (_tcp == null)
            {
                return false;
            }

            try
            {
                NetworkStream ns = _tcp.GetStream();
                // No STX or ETX is added here. The writer is flushed but not disposed, since
                // disposing it would also close the network stream.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(ns, Encoding.ASCII);
                sw.Write(data);
                sw.Flush();

                return true;
            }
            catch (ObjectDisposedException ex)
            {
                CloseTcpClient();
            }
            catch (IOException ex)
            {
                // A failed send drops the client, so a later connection can be accepted.
                CloseTcpClient();
            }

            return false;
        }

        /// <summary>
        /// IDisposable members
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_tcp != null)
                {
                    _tcp.Close();
                    _tcp = null;
                }

                if (_listener != null)
                {
                    _listener.Stop();
                    _listener = null;
                }
            }
        }

        /// <summary>
        /// デバッグ
        /// </summary>
        public void Display()
        {
            if (_listener != null) { ; }
            if (_tcp != null) { ; }
        }
    }
}
