// Stand-in for Eflatun.SceneReference: plain replacement so RogueGolf runs without the engine's scene assets; holds a scene path and its name.
namespace Eflatun.SceneReference
{
    public class SceneReference
    {
        public SceneReference() : this("") { }
        public SceneReference(string path) { Path = path ?? ""; }
        public string Path { get; }
        /// <summary>The scene's name: the path's file name without folder or extension.</summary>
        public string Name => System.IO.Path.GetFileNameWithoutExtension(Path);
        public override string ToString() => Path;
    }
}
