using System; namespace RogueGolf.Core {public enum PacketKind:byte{Hello=1,Snapshot=2,Vote=3,BreakTie=4,Challenge=5,Proof=6,Admitted=7}}
