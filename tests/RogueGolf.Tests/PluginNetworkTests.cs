/*
 * Runs the plug-in host in this process and a joined client as a second process, then checks
 * admission, voting and run start across the connection. Every wait uses RunReal on wall-clock
 * time. Host state is read through the plug-in's voting field and log, and client state through
 * its printed output.
 */
using System.Linq;
using Core.Session;
using Mirror;
using RogueGolf.Core;
using UnityEngine.InputSystem;
using Xunit;

namespace RogueGolf.Tests;

// Host in this process, a joined client in a second process (the example's join), over loopback.
public class PluginNetworkTests
{
    static VoteSession Vote(PluginHost host) => host.Field<VoteCoordinator>("voting")?.Vote;

    [Fact]
    public void AdmittedClientVotesAndAppliesTheWinnerFromTheSnapshot()
    {
        using var host = new PluginHost();
        using var client = host.Join();
        // Both sides must confirm verification before the course starts.
        Assert.True(host.RunReal(() => client.Printed("[NET] Host verified") && host.Log.Contains("[NET] Admission verified connection=1"), 30));
        host.Game.StartCourse(2);
        Assert.True(host.RunReal(() => Vote(host) is { Winner: "" } v && v.Eligible.Length == 2 && client.Printed("state=Voting"), 40));
        // The client's ballot for option 2 is recorded under connection 1 before the host presses
        // 1. The votes can differ, so the winner may be either of the first two options.
        client.Send("2"); Assert.True(host.RunReal(() => Vote(host).Ballots.ContainsKey(1), 5));
        host.Press(Key.Digit1);
        var vote = Vote(host);
        Assert.True(host.RunReal(() => vote.Winner != "", 5));
        Assert.Contains(vote.Winner, new[] { vote.Options[0].Id, vote.Options[1].Id });
        Assert.True(host.RunReal(() => client.Printed("winner=" + vote.Winner), 10));
        // The admitted connection is expected to have a [RATE] Relaxed log line.
        Assert.Contains(host.Log, l => l.StartsWith("[RATE] Relaxed") && l.EndsWith("connection=1"));
        // The client's PlayingHole line is expected to carry the vote id plus one.
        Assert.True(host.RunReal(() => host.Plugin.Run.State == RunState.PlayingHole && client.Printed("state=PlayingHole vote=" + (vote.Id + 1)), 40));
    }

    [Fact]
    public void ClientWithoutTheModIsRefusedAndALeaverIsDroppedFromTheVote()
    {
        using var host = new PluginHost();
        // A client started with --vanilla must be rejected as connection 1, which makes the modded
        // client that follows connection 2.
        using (var vanilla = host.Join("--vanilla"))
            Assert.True(host.RunReal(() => host.Log.Any(l => l.StartsWith("[NET] Admission rejected connection=1")), 30));
        using var client = host.Join();
        Assert.True(host.RunReal(() => host.Log.Contains("[NET] Admission verified connection=2"), 30));
        host.Game.StartCourse(2);
        Assert.True(host.RunReal(() => Vote(host) is { Winner: "" } v && v.Eligible.Length == 2, 40));
        client.Dispose();
        // Disposing the client must drop it from the open vote's eligible players. The host's lone
        // vote for option 1 then decides it.
        Assert.True(host.RunReal(() => Vote(host).Eligible.Length == 1, 10));
        host.Press(Key.Digit1);
        Assert.Equal(Vote(host).Options[0].Id, Vote(host).Winner);
        Assert.True(host.RunReal(() => host.Log.Any(l => l.StartsWith("[RATE] Restored")), 10));
    }

    [Fact]
    public void PublicLobbyRefusesToStartARun()
    {
        using var host = new PluginHost(LobbyMode.Public);
        host.Game.StartCourse(2);
        // In a public lobby the run stays inactive and the match never starts, leaving hole index
        // -1 and MatchState None.
        Assert.False(host.Plugin.Run.Active); host.Run(1);
        Assert.Equal((-1, MatchState.None), (GameHost.HoleIndex, GameHost.MatchState));
        Assert.Contains(host.Log, l => l == "[RUN] Course start blocked: Set lobby mode to Invite Only or Friends Only for RogueGolf.");
    }
}
