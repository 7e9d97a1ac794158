// Stand-in for the game's scene handle value: an int scene handle with its conversions; not the game's code.
public readonly struct SceneHandle : System.IEquatable<SceneHandle>
{
    public readonly int Value;
    public SceneHandle(int value) { Value = value; }
    public static explicit operator SceneHandle(int value) => new SceneHandle(value);
    public static implicit operator int(SceneHandle handle) => handle.Value;
    public static SceneHandle Of(UnityEngine.SceneManagement.Scene scene) => new SceneHandle(scene.handle);
    public bool Equals(SceneHandle other) => Value == other.Value;
    public override bool Equals(object obj) => obj is SceneHandle other && Equals(other);
    public override int GetHashCode() => Value;
    public override string ToString() => Value.ToString();
}
