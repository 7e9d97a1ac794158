/*
 * Two Mirror network messages carrying raw byte payloads, plus a four-value stage enum.
 */
using Mirror;

namespace RogueGolf.Plugin;

public struct RogueServerMessage : NetworkMessage { public byte[] Data; }
public struct RogueClientMessage : NetworkMessage { public byte[] Data; }
public enum PrototypeStage { Lifecycle, Intermission, Voting, Modifiers }
