/*
 * Runs an admission handshake between a Mirror host and its clients over a Steam lobby, then
 * carries vote intents from clients to the server and run snapshots back. On the server,
 * HoldServerConnect parks each new remote connection, TickAdmission sends it a one-time challenge
 * token once the lobby is private, and ReceiveProof checks the echoed token and build data before
 * replaying the native connect and replying Admitted. On the client, native connect and
 * scene-change callbacks are held until ReceiveAdmission accepts that reply, and the host is
 * rejected if none arrives before the deadline. After admission, Update publishes lobby tokens and
 * repeats Hello until a snapshot arrives. The per-connection tables are keyed by Mirror connection
 * id, pruned by Disconnect and cleared by StopServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RogueGolf.Core;
using Mirror;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

namespace RogueGolf.Plugin;

internal sealed class NetworkBridge : IDisposable
{
    private readonly RogueGolfPlugin plugin;
    /// <summary>
    /// Leading part of both lobby tokens; a peer whose tokens carry a different prefix fails the
    /// StartsWith check in Update and the equality in MemberMatches.
    /// </summary>
    private static readonly string Capability = "10/1.1.5/";
    /// <summary>
    /// Lobby-wide key the host writes; MemberKey below is per-member data each client writes.
    /// </summary>
    private const string HostKey = "roguegolf_host_v1";
    private const string MemberKey = "roguegolf_peer_v1";
    /// <summary>
    /// Raised by each Vote and reset in StartClient, so the first vote of a client session carries
    /// sequence 1.
    /// </summary>
    private long intentSequence;
    private double pollAt, helloAt;
    /// <summary>
    /// replayConnect is true only while ReceiveProof re-runs the native connect; the two held flags
    /// record callbacks deferred until admission; rejectingHost stops repeated RejectHost calls.
    /// </summary>
    private bool serverRegistered, clientRegistered, replayConnect, clientAdmitted, heldClientConnect, heldClientScene, rejectingHost;
    /// <summary>
    /// Both are measured in Now (real time), not NetworkTime.
    /// </summary>
    private double clientDeadline, admissionPoll;
    /// <summary>
    /// Connection id to its admission token; membership makes a remote connection eligible for
    /// snapshots, intents and CanStart.
    /// </summary>
    private readonly Dictionary<int, string> ready = [];
    private readonly IntentGuard guard = new();
    internal readonly Replica Replica = new();
    internal string Session { get; private set; } = "";
    private string expectedHost = "", nonce = "";
    private readonly AdmissionGate admission = new();
    /// <summary>
    /// Remote connections held by HoldServerConnect until ReceiveProof or RejectPeer removes them.
    /// </summary>
    private readonly Dictionary<int, NetworkConnectionToClient> pendingConnections = [];
    /// <summary>
    /// Challenge packets waiting to be sent; each is removed after its single send in
    /// TickAdmission.
    /// </summary>
    private readonly Dictionary<int, Packet> challenges = [];
    private string challenge = "";

    internal NetworkBridge(RogueGolfPlugin owner) => plugin = owner;

    /// <summary>
    /// Yields 0 when no local host connection exists.
    /// </summary>
    internal int HostId
        => NetworkServer.localConnection is NetworkConnectionToClient c ? c.connectionId : 0;

    /// <summary>
    /// ToArray fixes the result at the time of reading, so later changes to ready do not affect an
    /// enumeration in progress.
    /// </summary>
    internal IEnumerable<int> Eligible
        => NetworkServer.connections.Values
            .Where(c => c.isAuthenticated && (c == NetworkServer.localConnection || ready.ContainsKey(c.connectionId)))
            .Select(c => c.connectionId)
            .ToArray();

    /// <summary>
    /// Throws if Mirror already maps this message's id to a different type, rather than letting two
    /// types share one handler slot.
    /// </summary>
    private static void CheckId<T>() where T : struct, NetworkMessage
    {
        var id = NetworkMessages.GetId<T>();
        if (NetworkMessages.Lookup.TryGetValue(id, out var type) && type != typeof(T)) throw new InvalidOperationException("Mirror message ID collision with " + type.FullName);
    }
    /// <summary>
    /// Frames a payload as an int length followed by the bytes; null or oversized payloads throw
    /// before anything is written.
    /// </summary>
    private static void Write(NetworkWriter w, byte[] bytes)
    { if (bytes == null || bytes.Length > Wire.MaxBytes) throw new InvalidDataException("Invalid RogueGolf message length"); w.WriteInt(bytes.Length); w.WriteBytes(bytes, 0, bytes.Length); }
    /// <summary>
    /// Rejects a length that is negative, above Wire.MaxBytes or beyond the unread bytes, e.g. a
    /// declared 10 with 4 remaining throws InvalidDataException, which the receive handlers catch.
    /// </summary>
    private static byte[] Read(NetworkReader r)
    { var length = r.ReadInt(); if (length < 0 || length > Wire.MaxBytes || length > r.Remaining) throw new InvalidDataException("Invalid RogueGolf message length"); return r.ReadBytes(length); }
    /// <summary>
    /// Sets Mirror's static writer and reader delegates; called on every start, each call
    /// overwrites the previous delegates with the same framing.
    /// </summary>
    private static void RegisterSerializers()
    {
        Writer<RogueClientMessage>.write = (w, m) => Write(w, m.Data);
        Reader<RogueClientMessage>.read = r => new RogueClientMessage { Data = Read(r) };
        Writer<RogueServerMessage>.write = (w, m) => Write(w, m.Data);
        Reader<RogueServerMessage>.read = r => new RogueServerMessage { Data = Read(r) };
    }

    internal void StartServer()
    {
        CheckId<RogueClientMessage>(); RegisterSerializers();
        // A "N"-format Guid is 32 hex characters, the length Update and Matches demand of a
        // session.
        ready.Clear(); guard.Clear(); Session = Guid.NewGuid().ToString("N");
        // The true argument makes Mirror drop this message from connections it has not
        // authenticated.
        NetworkServer.RegisterHandler<RogueClientMessage>(ReceiveClient, true);
        serverRegistered = true;
        BeginServerAdmission();
        plugin.NetLog("Server handlers ready");
    }

    internal void StartClient()
    {
        CheckId<RogueServerMessage>(); RegisterSerializers();
        // A fresh nonce per client session; ReceiveAdmission later replaces it with the host's
        // challenge token.
        nonce = Guid.NewGuid().ToString("N"); expectedHost = ""; intentSequence = 0; helloAt = 0;
        NetworkClient.RegisterHandler<RogueServerMessage>(ReceiveServer, true);
        clientRegistered = true;
        BeginClientAdmission();
        plugin.NetLog("Client handlers ready");
        // On a host's own client, admission is already granted by BeginClientAdmission, so the
        // session is taken directly and snapshots from the local server pass the expectedHost
        // check.
        if (NetworkServer.active) { expectedHost = Session; Replica.Reset(Session); }
    }

    internal void Update()
    {
        TickAdmission();
        // TickAdmission runs before this throttle, keeping its own 0.25 s pace; the lobby work
        // below runs at most every 0.5 s of network time.
        if (NetworkTime.time < pollAt) return; pollAt = NetworkTime.time + .5;
        if (!BNetworkManager.TryGetSteamLobby(out var lobby)) return;
        if (NetworkServer.active && serverRegistered)
        {
            // Host token: prefix, the host's Steam id, "/", session; it is rewritten only when the
            // stored value differs.
            var token = Capability + SteamClient.SteamId.Value + "/" + Session;
            if (lobby.GetData(HostKey) != token) lobby.SetData(HostKey, token);
        }
        else if (clientRegistered && clientAdmitted && NetworkClient.isConnected && NetworkClient.connection != null && NetworkClient.connection.isAuthenticated)
        {
            var raw = lobby.GetData(HostKey);
            var prefix = Capability + lobby.Owner.Id.Value + "/";
            // The suffix must be exactly the 32-character session, e.g. prefix length 30 requires
            // raw length 62; any other value is skipped silently this tick.
            if (!raw.StartsWith(prefix, StringComparison.Ordinal) || raw.Length != prefix.Length + 32) return;
            var host = raw.Substring(prefix.Length);
            // A session differing from the one learned from the challenge is treated as a host
            // change.
            if (expectedHost != host) { RejectHost("Host verification changed during the session."); return; }
            // Member token; the server's MemberMatches rebuilds the same string from its own
            // session and the Hello nonce.
            var me = Capability + host + "/" + nonce;
            if (lobby.GetMemberData(new Friend(SteamClient.SteamId), MemberKey) != me) lobby.SetMemberData(MemberKey, me);
            // Hello is repeated every 2 s until Replica holds a snapshot.
            if (Replica.Current == null && NetworkTime.time >= helloAt)
            {
                helloAt = NetworkTime.time + 2;
                NetworkClient.Send(new RogueClientMessage { Data = Wire.Encode(new Packet { Kind = PacketKind.Hello, Session = host, Nonce = nonce, Capabilities = plugin.Capabilities }) });
            }
        }
    }

    internal bool CanStart(out string reason)
    {
        reason = "";
        if (!serverRegistered || !BNetworkManager.TryGetSteamLobby(out var lobby)) { reason = "RogueGolf requires a private Steam host lobby."; return false; }
        // The count includes the host's local connection.
        if (NetworkServer.connections.Count > 64) { reason = "RogueGolf supports at most 64 connections."; return false; }
        if (!CompatibilityPolicy.PrivateLobby(lobby.GetData("sbg_lobbyMode"))) { reason = "Set lobby mode to Invite Only or Friends Only for RogueGolf."; return false; }
        // Each remote connection must be authenticated and listed in ready before a run can start.
        if (NetworkServer.connections.Values.Any(c => c != NetworkServer.localConnection && (!c.isAuthenticated || !ready.ContainsKey(c.connectionId)))) { reason = "Waiting for every player to connect with RogueGolf 1.1.5 with matching physics hooks."; return false; }
        return true;
    }

    internal bool TryPlayerGuid(int connectionId, out ulong guid)
    {
        guid = 0;
        return NetworkServer.connections.TryGetValue(connectionId, out var c)
            && NetworkManager.singleton is BNetworkManager m && m.TryGetSteamPlayerGuid(c, out guid) && guid != 0;
    }

    private bool MemberMatches(NetworkConnectionToClient c, string clientNonce)
    {
        // The nonce must be 32 characters and the connection must resolve to a Steam id in a
        // lobby; otherwise the Hello is ignored.
        if (clientNonce.Length != 32 ||
            NetworkManager.singleton is not BNetworkManager m ||
            !m.TryGetSteamPlayerGuid(c, out var guid) ||
            !BNetworkManager.TryGetSteamLobby(out var lobby)) return false;
        return lobby.GetMemberData(new Friend((SteamId)guid), MemberKey) == Capability + Session + "/" + clientNonce;
    }

    private void ReceiveClient(NetworkConnectionToClient c, RogueClientMessage message)
    {
        try
        {
            var p = Wire.Decode(message.Data);
            // Proofs arrive before admission, so they bypass the session and readiness checks;
            // ReceiveProof does its own.
            if (p.Kind == PacketKind.Proof) { ReceiveProof(c, p); return; }
            if (p.Session != Session) return;
            if (p.Kind == PacketKind.Hello)
            {
                // Hello counts only from an admitted connection whose lobby member data echoes the
                // same nonce.
                if (!admission.Verified(c.connectionId) || !MemberMatches(c, p.Nonce)) return;
                if (p.Capabilities != plugin.Capabilities) { plugin.NetLog("Peer physics capabilities differ; excluded from readiness"); return; }
                // A connection already in ready, from ReceiveProof or an earlier Hello, is left as
                // is and triggers no new Publish.
                if (ready.ContainsKey(c.connectionId)) return;
                ready[c.connectionId] = p.Nonce;
                plugin.NetLog("Compatible peer ready connection=" + c.connectionId);
                plugin.Publish();
                return;
            }
            // Intents are accepted only from the host's local connection or ready peers.
            if (c != NetworkServer.localConnection && !ready.ContainsKey(c.connectionId)) return;
            // IntentGuard filters by connection, sequence and network time before the plugin sees
            // the intent.
            if (!guard.Accept(c.connectionId, p.Sequence, NetworkTime.time)) return;
            plugin.AcceptIntent(c.connectionId, p);
        }
        catch (Exception e) when (e is System.IO.IOException or System.IO.InvalidDataException or ArgumentException)
        {
            // Only the listed exception types are caught; a verified peer is just logged, an
            // unverified one is disconnected.
            plugin.NetLog("Rejected malformed client packet: " + e.GetType().Name);
            if (!admission.Verified(c.connectionId)) RejectPeer(c, "Incompatible RogueGolf protocol.");
        }
    }

    private void ReceiveServer(RogueServerMessage message)
    {
        try
        {
            var p = Wire.Decode(message.Data);
            // Admission packets are handled before the clientAdmitted gate, since they are what
            // sets it.
            if (p.Kind == PacketKind.Challenge || p.Kind == PacketKind.Admitted) { ReceiveAdmission(p); return; }
            if (!clientAdmitted) return;
            // Only snapshots carrying the session learned during admission are considered.
            if (p.Kind != PacketKind.Snapshot || p.Session != expectedHost) return;
            // The plugin is notified only when Replica accepts the snapshot.
            if (Replica.Accept(p.Snapshot)) plugin.SnapshotReceived(p.Snapshot);
        }
        catch (Exception e) when (e is System.IO.IOException or System.IO.InvalidDataException or ArgumentException)
        {
            plugin.NetLog("Rejected malformed server snapshot: " + e.GetType().Name);
            if (!clientAdmitted) RejectHost("Incompatible RogueGolf protocol.");
        }
    }
    internal void SendSnapshot(RunSnapshot source)
    {
        // Uses the same eligibility as Eligible, and sends to the local connection only while the
        // host's own client is connected.
        if (!serverRegistered) return;
        foreach (var c in NetworkServer.connections.Values.Where(c =>
                     c.isAuthenticated && (c == NetworkServer.localConnection || ready.ContainsKey(c.connectionId)))
                     .Where(c => c != NetworkServer.localConnection || (clientRegistered && NetworkClient.active && NetworkClient.isConnected)))
        { source.Recipient = c.connectionId; c.Send(new RogueServerMessage { Data = Wire.Encode(new Packet { Kind = PacketKind.Snapshot, Session = Session, Snapshot = source }) }); }
    }

    internal void Vote(string option, bool breakTie = false)
    {
        // Votes need a current snapshot, whose session, run and vote ids tie the intent to that
        // state.
        if (Replica.Current is not { } snapshot || !clientRegistered) return;
        var packet = new Packet
        {
            Kind = breakTie ? PacketKind.BreakTie : PacketKind.Vote,
            Session = snapshot.Session, RunId = snapshot.RunId, VoteId = snapshot.VoteId, Option = option,
            Sequence = ++intentSequence
        };
        NetworkClient.Send(new RogueClientMessage { Data = Wire.Encode(packet) });
    }

    internal void Disconnect(int id)
    {
        // Removes the id from every per-connection table, then tells the plugin.
        admission.Remove(id);
        pendingConnections.Remove(id);
        challenges.Remove(id);
        ready.Remove(id);
        guard.Remove(id);
        plugin.PeerDisconnected(id);
    }
    internal void StopServer()
    {
        if (serverRegistered) NetworkServer.UnregisterHandler<RogueClientMessage>();
        // Only the lobby owner deletes the host token.
        if (SteamClient.IsValid && BNetworkManager.TryGetSteamLobby(out var lobby) && lobby.IsOwnedBy(SteamClient.SteamId)) lobby.DeleteData(HostKey);
        serverRegistered = false; admission.Clear(); pendingConnections.Clear(); challenges.Clear(); ready.Clear(); guard.Clear(); Session = ""; pollAt = 0;
    }

    internal void StopClient()
    {
        if (clientRegistered) NetworkClient.UnregisterHandler<RogueServerMessage>();
        // Clearing member data prevents the server's MemberMatches from matching this client's
        // last token.
        if (SteamClient.IsValid && BNetworkManager.TryGetSteamLobby(out var lobby)) lobby.SetMemberData(MemberKey, "");
        clientRegistered = false; clientAdmitted = false; challenge = ""; expectedHost = ""; Replica.Reset(""); pollAt = 0;
    }
    public void Dispose() { StopClient(); StopServer(); }

    internal bool IsPrivateSession
        => BNetworkManager.TryGetSteamLobby(out var lobby) && CompatibilityPolicy.PrivateLobby(lobby.GetData("sbg_lobbyMode"));

    internal bool ClientVerified
        => clientRegistered && clientAdmitted && NetworkClient.isConnected;

    /// <summary>
    /// The host's local connection passes without admission while the server is active.
    /// </summary>
    internal bool Verified(int id) => serverRegistered && NetworkServer.active && ((NetworkServer.localConnection as NetworkConnectionToClient)?.connectionId == id || admission.Verified(id));

    /// <summary>
    /// Real time since startup, separate from NetworkTime used in Update.
    /// </summary>
    private static double Now => Time.realtimeSinceStartupAsDouble;

    private Packet AdmissionPacket(PacketKind kind, string token)
        => new()
        {
            Kind = kind, Session = Session, Nonce = token,
            Build = plugin.BuildFingerprint,
            Policy = CompatibilityPolicy.Version,
            Capabilities = plugin.Capabilities
        };

    /// <summary>
    /// Requires 32-character nonce and session, then leaves build, wire version, policy and
    /// capability comparison to CompatibilityPolicy.Matches.
    /// </summary>
    private bool Matches(Packet p)
        => p.Nonce.Length == 32 && p.Session.Length == 32 &&
           CompatibilityPolicy.Matches(
               p.Build, plugin.BuildFingerprint, Wire.Version,
               p.Policy, p.Capabilities, plugin.Capabilities);

    private void BeginServerAdmission()
    {
        admission.Clear(); pendingConnections.Clear(); challenges.Clear();
        admissionPoll = 0;
    }

    private void BeginClientAdmission()
    {
        // A client started alongside an active server is admitted at once, so the handshake runs
        // only for remote clients.
        clientAdmitted = NetworkServer.active;
        heldClientConnect = heldClientScene = false;
        rejectingHost = false;
        challenge = "";
        // Fixes the time by which the Admitted reply must arrive.
        clientDeadline = Now + CompatibilityPolicy.AdmissionTimeout;
    }

    internal bool HoldServerConnect(NetworkConnectionToClient c)
    {
        // True lets the native connect proceed; the replay from ReceiveProof and the local
        // connection always pass.
        if (replayConnect || c == NetworkServer.localConnection) return true;
        if (!serverRegistered || !plugin.enabled) { RejectPeer(c, "RogueGolf admission unavailable."); return false; }
        // A repeated connect for a pending id is held again without issuing a new token.
        if (pendingConnections.ContainsKey(c.connectionId)) return false;
        var token = Guid.NewGuid().ToString("N");
        admission.Begin(c.connectionId, token, Now);
        pendingConnections[c.connectionId] = c;
        challenges[c.connectionId] = AdmissionPacket(PacketKind.Challenge, token);
        plugin.NetLog("Admission pending connection=" + c.connectionId + "; native player registration held");
        return false;
    }

    /// <summary>
    /// Records the deferred callback so ReceiveAdmission can replay it.
    /// </summary>
    internal bool HoldClientConnect()
    {
        if (clientAdmitted) return true;
        heldClientConnect = true;
        return false;
    }

    /// <summary>
    /// Same deferral as HoldClientConnect, for the scene-change callback.
    /// </summary>
    internal bool HoldClientScene()
    {
        if (clientAdmitted) return true;
        heldClientScene = true;
        return false;
    }

    /// <summary>
    /// Player registration is refused and the connection dropped unless Verified holds.
    /// </summary>
    internal bool AllowPlayer(NetworkConnectionToClient c)
    {
        if (Verified(c.connectionId)) return true;
        RejectPeer(c, "Matching RogueGolf required before gameplay.");
        return false;
    }

    private void TickAdmission()
    {
        // Runs at most every 0.25 s of real time.
        if (Now < admissionPoll) return;
        admissionPoll = Now + 0.25;
        if (serverRegistered && NetworkServer.active)
        {
            // ToArray is needed because RejectPeer removes entries from pendingConnections during
            // the loop.
            foreach (var pending in pendingConnections.ToArray())
            {
                // An expired connection is dropped; otherwise its challenge is sent once, and only
                // while the lobby is private.
                if (admission.Expired(pending.Key, Now)) RejectPeer(pending.Value, "RogueGolf verification timed out.");
                else if (IsPrivateSession && challenges.TryGetValue(pending.Key, out var challengePacket))
                {
                    pending.Value.Send(new RogueServerMessage { Data = Wire.Encode(challengePacket) });
                    challenges.Remove(pending.Key);
                }
            }
            // A lobby that turns non-private disconnects every remote connection, admitted ones
            // included.
            if (BNetworkManager.TryGetSteamLobby(out var lobby) &&
                !CompatibilityPolicy.PrivateLobby(lobby.GetData("sbg_lobbyMode")))
                foreach (var c in NetworkServer.connections.Values.Where(c2 => c2 != NetworkServer.localConnection).ToArray()) RejectPeer(c, "RogueGolf requires a private lobby.");
        }
        else if (clientRegistered && NetworkClient.active)
        {
            // An admitted client leaves a lobby that stops being private; an unadmitted one leaves
            // at the deadline.
            if (clientAdmitted && !IsPrivateSession) { RejectHost("RogueGolf requires a verified private host."); return; }
            if (!clientAdmitted && Now >= clientDeadline)
                RejectHost("This host did not verify matching RogueGolf. Vanilla lobbies are unavailable with this mod loaded.");
        }
    }

    private void ReceiveProof(NetworkConnectionToClient c, Packet p)
    {
        // Admission.Verify is given the echoed token, so a proof must answer the challenge issued
        // for this connection.
        if (!IsPrivateSession || p.Session != Session || !Matches(p) || !admission.Verify(c.connectionId, p.Nonce, true, Now))
        {
            RejectPeer(c, "RogueGolf build, capabilities or policy mismatch."); return;
        }
        pendingConnections.Remove(c.connectionId);
        challenges.Remove(c.connectionId);
        // The stored token is the challenge, which the client adopts as its nonce, so its later
        // Hello and member data match this entry.
        ready[c.connectionId] = p.Nonce;
        try
        {
            // Lets the re-entered HoldServerConnect pass; finally clears the flag even if
            // OnServerConnect throws.
            replayConnect = true;
            ((BNetworkManager)NetworkManager.singleton).OnServerConnect(c);
        }
        finally
        {
            replayConnect = false;
        }
        // The reply echoes the token, which the client compares with the challenge it answered.
        c.Send(new RogueServerMessage { Data = Wire.Encode(AdmissionPacket(PacketKind.Admitted, p.Nonce)) });
        plugin.NetLog("Admission verified connection=" + c.connectionId);
        plugin.Publish();
    }

    private void ReceiveAdmission(Packet p)
    {
        // The host's own client is already admitted and ignores admission traffic.
        if (NetworkServer.active) return;
        if (!IsPrivateSession || !Matches(p)) { RejectHost("Matching RogueGolf private host required."); return; }
        if (p.Kind == PacketKind.Challenge)
        {
            // A challenge after admission means the host restarted or changed its session.
            if (clientAdmitted)
            {
                RejectHost("Host verification changed during the session.");
                return;
            }
            // Session and token are stored before the proof is sent, so the Admitted reply can be
            // checked against them.
            expectedHost = p.Session; challenge = p.Nonce; Replica.Reset(expectedHost);
            NetworkClient.Send(new RogueClientMessage { Data = Wire.Encode(new Packet
            {
                Kind = PacketKind.Proof, Session = expectedHost, Nonce = challenge,
                Build = plugin.BuildFingerprint, Policy = CompatibilityPolicy.Version,
                Capabilities = plugin.Capabilities
            }) });
            return;
        }
        // Duplicate Admitted packets are ignored.
        if (clientAdmitted) return;
        if (Now >= clientDeadline || p.Session != expectedHost || p.Nonce != challenge || challenge == "")
        { RejectHost("Invalid RogueGolf admission acknowledgement."); return; }
        clientAdmitted = true;
        // Adopting the challenge makes the nonce in Hello and member data equal the token the
        // server stored in ready.
        nonce = challenge;
        var m = NetworkManager.singleton as BNetworkManager;
        if (m == null) { RejectHost("Native session unavailable."); return; }
        plugin.NetLog("Host verified; releasing native client readiness");
        // Held callbacks are replayed connect first, then scene change.
        if (heldClientConnect) { heldClientConnect = false; m.OnClientConnect(); }
        if (heldClientScene) { heldClientScene = false; m.OnClientSceneChanged(); }
    }

    private void RejectPeer(NetworkConnectionToClient c, string reason)
    {
        plugin.NetLog("Admission rejected connection=" + c.connectionId + ": " + reason);
        // Drops the id from the admission and readiness tables before disconnecting it.
        admission.Remove(c.connectionId); pendingConnections.Remove(c.connectionId);
        challenges.Remove(c.connectionId); ready.Remove(c.connectionId); c.Disconnect();
    }

    private void RejectHost(string reason)
    {
        // Latched until BeginClientAdmission, so repeated failures stop the client only once.
        if (rejectingHost) return;
        rejectingHost = true;
        plugin.AdmissionNotice();
        plugin.NetLog("Host rejected: " + reason);
        NetworkManager.singleton?.StopClient();
    }
}
