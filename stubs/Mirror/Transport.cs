// Stand-in for the Mirror networking library (its transport): plain replacement so RogueGolf runs without Mirror; frames over a loopback TCP socket, read on a background thread and queued for the main thread.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Mirror
{
    internal enum NetEventKind { Connected, Data, Disconnected }
    internal struct NetEvent { public NetEventKind Kind; public NetworkConnection Connection; public TcpPeer Peer; public byte[] Frame; }

    /// <summary>One TCP socket: frames are an int length, then the frame (ushort message id + payload).</summary>
    internal sealed class TcpPeer
    {
        internal const int MaxFrame = 1 << 20;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly object sendLock = new object();
        volatile bool closed;
        volatile string error;
        volatile bool remoteClosed;

        internal TcpPeer(TcpClient client) { this.client = client; client.NoDelay = true; stream = client.GetStream(); }
        /// <summary>Why this side dropped the socket (a read/send error, a bad frame), or null for a plain close.</summary>
        internal string Error => error;
        /// <summary>The other side closed the socket (between frames).</summary>
        internal bool RemoteClosed => remoteClosed;

        internal void StartReading(Action<byte[]> onFrame, Action onClosed)
        {
            new Thread(() =>
            {
                try
                {
                    var head = new byte[4];
                    while (!closed)
                    {
                        if (!Fill(head)) { remoteClosed = !closed; break; }
                        int length = BitConverter.ToInt32(head, 0);
                        if (length < 2 || length > MaxFrame) { Close($"bad frame length {length}"); break; }
                        var frame = new byte[length];
                        if (!Fill(frame)) { Close("the peer closed the socket inside a frame"); break; }
                        onFrame(frame);
                    }
                }
                catch (Exception e) { if (!closed) Close("read error: " + e.Message); }
                Close();
                onClosed();
            }) { IsBackground = true, Name = "Mirror stand-in reader" }.Start();
        }

        bool Fill(byte[] into)
        {
            for (int got = 0; got < into.Length;)
            {
                int n = stream.Read(into, got, into.Length - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        internal void Send(byte[] frame)
        {
            if (closed) return;
            try { lock (sendLock) { stream.Write(BitConverter.GetBytes(frame.Length), 0, 4); stream.Write(frame, 0, frame.Length); } }
            catch (Exception e) { Close("send error: " + e.Message); }
        }

        internal void Close(string reason = null)
        {
            if (reason != null && !closed && error == null) error = reason;
            closed = true;
            try { client.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            try { client.Close(); } catch (Exception) { }
        }

        /// <summary>Only loopback: "localhost" or a loopback IP.</summary>
        internal static IPAddress Loopback(string address)
        {
            if (string.IsNullOrEmpty(address) || address == "localhost") return IPAddress.Loopback;
            if (IPAddress.TryParse(address, out var ip) && IPAddress.IsLoopback(ip)) return ip;
            throw new ArgumentException("The Mirror stand-in connects on loopback only, not to " + address);
        }
    }

    internal sealed class TcpServer
    {
        readonly TcpListener listener;
        readonly ConcurrentQueue<NetEvent> inbox;
        internal TcpServer(int port, ConcurrentQueue<NetEvent> inbox)
        {
            this.inbox = inbox;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "Mirror stand-in listener" }.Start();
        }
        internal int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        void Accept()
        {
            try { while (true) inbox.Enqueue(new NetEvent { Kind = NetEventKind.Connected, Peer = new TcpPeer(listener.AcceptTcpClient()) }); }
            catch (Exception) { }
        }
        internal void Stop() { try { listener.Stop(); } catch (Exception) { } }
    }
}
