/*
 * Grows the object's scale by four units per second on every axis.
 */
using UnityEngine;

namespace RogueGolf.CustomItems.Assets
{
    internal sealed class PulseVisual : MonoBehaviour
    {
        private void Update()
        {
            transform.localScale += Vector3.one * Time.deltaTime * 4f;
        }
    }
}
