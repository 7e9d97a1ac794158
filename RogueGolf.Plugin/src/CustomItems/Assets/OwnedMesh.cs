/*
 * Destroys the assigned mesh when this component is destroyed.
 */
using UnityEngine;

namespace RogueGolf.CustomItems.Assets
{
    internal sealed class OwnedMesh : MonoBehaviour
    {
        internal Mesh Mesh;

        private void OnDestroy()
        {
            if (Mesh != null) Destroy(Mesh);
        }
    }
}
