// Stand-in for the game's singleton base classes: one live instance per type, found through static Instance; not the game's code.
using Mirror;
using UnityEngine;

// Derived types that need Awake/OnDestroy override these (the base registers the instance).
public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
    static T instance;
    public static T Instance => instance != null ? instance : null;
    public static bool HasInstance => instance != null;
    protected virtual void Awake() => instance = (T)this;
    protected virtual void OnDestroy() { if (ReferenceEquals(instance, this)) instance = null; }
}

public abstract class SingletonNetworkBehaviour<T> : NetworkBehaviour where T : SingletonNetworkBehaviour<T>
{
    static T instance;
    public static T Instance => instance != null ? instance : null;
    public static bool HasInstance => instance != null;
    protected virtual void Awake() => instance = (T)this;
    protected virtual void OnDestroy() { if (ReferenceEquals(instance, this)) instance = null; }
}
