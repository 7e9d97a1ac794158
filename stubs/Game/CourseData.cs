// Stand-in for the game's course assets (CourseData, HoleData): a named list of holes, each naming its scene; not the game's code.
using Eflatun.SceneReference;
using UnityEngine;

public class CourseData : ScriptableObject
{
    public string DisplayName = "";
    public HoleData[] Holes = new HoleData[0];

    // A course of holeCount holes whose scenes are "<name> Hole 1".."<name> Hole N"; the hole builder lays each out from its number.
    public static CourseData Create(string name, int holeCount)
    {
        var course = CreateInstance<CourseData>();
        course.name = course.DisplayName = name;
        course.Holes = new HoleData[Mathf.Max(1, holeCount)];
        for (int i = 0; i < course.Holes.Length; i++) course.Holes[i] = HoleData.Create($"Assets/Scenes/Holes/{name} Hole {i + 1}.unity", 3 + i % 3);
        return course;
    }
}

public class HoleData : ScriptableObject
{
    public SceneReference Scene;
    public int Par = 3;
    public static HoleData Create(string scenePath, int par)
    {
        var hole = CreateInstance<HoleData>();
        hole.Scene = new SceneReference(scenePath); hole.Par = par; hole.name = hole.Scene.Name;
        return hole;
    }
}

// Order matters: the plug-in treats Countdown <= state < MatchOver as play.
public enum MatchState { None, Loading, Countdown, Ongoing, MatchOver, CourseOver }

// One row of the course leaderboard, kept by the server.
public class PlayerState
{
    public ulong playerGuid;
    public string playerName = "";
    public int connectionId = -1;
    public bool isConnected = true;
    public bool isInSpectatorMode;
    public int strokes;               // this hole
    public int courseStrokes;         // finished holes
    public int holesScored, knockouts, eliminations;
    public PlayerMatchResolution resolution;
    public int score => courseStrokes + strokes;
    public override string ToString() => $"{playerName} ({playerGuid}) strokes={strokes} course={courseStrokes} {resolution}";
}
