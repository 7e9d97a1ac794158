/*
 * Two Mirror network message types, each carrying an opaque byte-array payload.
 */
using Mirror;

namespace RogueGolf.CustomItems
{
    public struct CustomItemsServerMessage : NetworkMessage
    {
        public byte[] Data;
    }

    public struct CustomItemsClientMessage : NetworkMessage
    {
        public byte[] Data;
    }
}
