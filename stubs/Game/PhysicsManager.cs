// Stand-in for the game's PhysicsManager (contact modification): plain replacement so RogueGolf runs without the game; not the game's code.
using Unity.Collections;
using UnityEngine;

// Receives the engine's contact-modification callback; the game's own rule: balls never bounce back more than they came in.
public class PhysicsManager : SingletonBehaviour<PhysicsManager>
{
    public static PhysicsManager EnsureInstance() => HasInstance ? Instance : new GameObject("PhysicsManager").AddComponent<PhysicsManager>();
    void OnEnable() => Physics.ContactModifyEvent += OnContactModify;
    void OnDisable() => Physics.ContactModifyEvent -= OnContactModify;
    void OnContactModify(PhysicsScene scene, NativeArray<ModifiableContactPair> pairs) => ModifyContactsInternal(pairs);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void ModifyContactsInternal(NativeArray<ModifiableContactPair> contactPairs)
    {
        for (int p = 0; p < contactPairs.Length; p++)
        {
            var pair = contactPairs[p];
            for (int i = 0; i < pair.contactCount; i++) if (pair.GetBounciness(i) > 1f) pair.SetBounciness(i, 1f);
        }
    }
}
