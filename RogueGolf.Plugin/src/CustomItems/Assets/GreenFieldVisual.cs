/*
 * Tints a set of renderers by pulse and opacity through one reused property block, leaving their
 * shared materials untouched; Add captures each base color once, and Apply always recomputes from
 * those stored colors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RogueGolf.CustomItems.Assets
{
    internal sealed class GreenFieldVisual : MonoBehaviour
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private readonly List<Renderer> renderers = new List<Renderer>();
        private readonly List<Color> colors = new List<Color>();
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        internal void Add(Renderer renderer)
        {
            renderers.Add(renderer);
            colors.Add(renderer.sharedMaterial.color);
        }

        internal void Apply(float opacity, float pulse)
        {
            for (int index = 0; index < renderers.Count; index++)
            {
                Color color = Color.Lerp(colors[index], new Color(0.65f, 0.94f, 1f, colors[index].a), pulse * 0.6f);
                // At pulse 1 the color blends 60% toward pale cyan, and its alpha becomes the base
                // alpha times opacity times 2.25.
                color.a = colors[index].a * opacity * (1f + pulse * 1.25f);
                block.SetColor(ColorId, color);
                renderers[index].SetPropertyBlock(block);
            }
        }
    }
}
