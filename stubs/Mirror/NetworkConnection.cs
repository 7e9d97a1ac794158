// Stand-in for the Mirror networking library (NetworkConnection and its server, client and host-local kinds): plain replacement so RogueGolf runs without Mirror.
using System.Collections.Generic;

namespace Mirror
{
    public abstract class NetworkConnection
    {
        public const int LocalConnectionId = 0;
        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }
        public readonly int connectionId;
        public bool isAuthenticated;
        public bool isReady;
        public double lastMessageTime;
        /// <summary>The player object of this connection, once added.</summary>
        public NetworkIdentity identity { get; internal set; }
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();

        public void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage => SendFrame(NetworkMessages.Pack(message));
        internal abstract void SendFrame(byte[] frame);
        /// <summary>Closes the connection; the disconnect is handled on the next network update.</summary>
        public abstract void Disconnect();
        public override string ToString() => $"connection({connectionId})";
    }

    /// <summary>The server's side of one client.</summary>
    public class NetworkConnectionToClient : NetworkConnection
    {
        internal TcpPeer peer;
        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }
        internal override void SendFrame(byte[] frame) => peer?.Send(frame);
        public override void Disconnect() { isReady = false; peer?.Close(); }
    }

    /// <summary>The client's side of its server.</summary>
    public class NetworkConnectionToServer : NetworkConnection
    {
        internal TcpPeer peer;
        public NetworkConnectionToServer() : base(0) { }
        internal override void SendFrame(byte[] frame) => peer?.Send(frame);
        public override void Disconnect() { isReady = false; peer?.Close(); NetworkClient.QueueDisconnect(this); }
    }

    /// <summary>The host's own client as the server sees it (connection id 0): frames go straight to the in-process client's queue.</summary>
    public class LocalConnectionToClient : NetworkConnectionToClient
    {
        internal LocalConnectionToServer connectionToServer;
        public LocalConnectionToClient() : base(LocalConnectionId) { }
        internal override void SendFrame(byte[] frame) { if (connectionToServer != null) NetworkClient.Enqueue(new NetEvent { Kind = NetEventKind.Data, Connection = connectionToServer, Frame = frame }); }
        public override void Disconnect()
        {
            isReady = false;
            if (connectionToServer != null) NetworkClient.QueueDisconnect(connectionToServer);
            NetworkServer.QueueDisconnect(this);
        }
    }

    /// <summary>The host's own client's side: frames go straight to the server's queue as coming from connection 0.</summary>
    public class LocalConnectionToServer : NetworkConnectionToServer
    {
        internal LocalConnectionToClient connectionToClient;
        internal override void SendFrame(byte[] frame) { if (connectionToClient != null) NetworkServer.Enqueue(new NetEvent { Kind = NetEventKind.Data, Connection = connectionToClient, Frame = frame }); }
        public override void Disconnect()
        {
            isReady = false;
            NetworkClient.QueueDisconnect(this);
            if (connectionToClient != null) NetworkServer.QueueDisconnect(connectionToClient);
        }
    }
}
