/*
 * Rasterizes a model's meshes in software into a 128-pixel square icon, using a fixed tilt and a
 * yaw chosen by id. A first pass over every vertex finds the rotated bounds that center and scale
 * the image. A second pass draws opaque meshes against a depth buffer, then blends translucent
 * ones over them without writing depth. A last pass rings the silhouette with a pale outline
 * before the pixels are copied into a texture.
 */
using System.Linq;
using UnityEngine;

namespace RogueGolf.CustomItems.Assets
{
    internal static class ItemIconRenderer
    {
        private const int Size = 128;

        internal static Texture2D Render(GameObject model, string id)
        {
            // Ids not listed get a 25 degree yaw, and every id uses the same 17 degree tilt.
            float yaw = id == "leaf_blower" ? 65 : id == "green_protector" ? 35 : id == "capture_ball" ? 20 : 25;
            Quaternion rotation = Quaternion.Euler(17f, yaw, 0f);
            MeshFilter[] filters = model.GetComponentsInChildren<MeshFilter>(true);
            Vector3 low = Vector3.one * float.MaxValue;
            Vector3 high = Vector3.one * float.MinValue;
            foreach (MeshFilter filter in filters)
            {
                foreach (Vector3 point in filter.sharedMesh.vertices)
                {
                    Vector3 transformed = rotation * model.transform.InverseTransformPoint(filter.transform.TransformPoint(point));
                    low = Vector3.Min(low, transformed);
                    high = Vector3.Max(high, transformed);
                }
            }
            Vector3 center = (low + high) * 0.5f;
            // The larger rotated extent is fit to 110 pixels. For bounds 2 wide and 1 tall the
            // scale is 55, giving a 110 by 55 image centered on pixel 64.
            float scale = Mathf.Min(110f / (high.x - low.x), 110f / (high.y - low.y));
            Color[] pixels = new Color[Size * Size];
            float[] depth = new float[pixels.Length];
            for (int index = 0; index < depth.Length; index++) depth[index] = float.MinValue;
            Vector3 light = new Vector3(-0.4f, 0.65f, 0.7f).normalized;
            // Opaque meshes sort first and translucent ones last, so blending sees the finished
            // opaque pixels; OrderBy keeps the original order within each group.
            foreach (MeshFilter filter in filters.OrderBy(f => f.GetComponent<Renderer>().sharedMaterial.color.a < 0.999f ? 1 : 0))
            {
                // Unity returns copies of these arrays, so overwriting them below leaves the
                // shared mesh unchanged.
                Vector3[] vertices = filter.sharedMesh.vertices;
                Vector3[] normals = filter.sharedMesh.normals;
                int[] triangles = filter.sharedMesh.triangles;
                Color color = filter.GetComponent<Renderer>().sharedMaterial.color;
                Matrix4x4 matrix = model.transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                // The inverse transpose keeps normals perpendicular to their surfaces under
                // non-uniform scale.
                Matrix4x4 normalMatrix = matrix.inverse.transpose;
                for (int index = 0; index < vertices.Length; index++)
                {
                    Vector3 transformed = rotation * model.transform.InverseTransformPoint(filter.transform.TransformPoint(vertices[index]));
                    vertices[index] = new Vector3((transformed.x - center.x) * scale + 64f, (transformed.y - center.y) * scale + 64f, transformed.z);
                    normals[index] = (rotation * normalMatrix.MultiplyVector(normals[index])).normalized;
                }
                for (int index = 0; index < triangles.Length; index += 3)
                {
                    Vector3 a = vertices[triangles[index]], b = vertices[triangles[index + 1]], c = vertices[triangles[index + 2]];
                    float denominator = (b.y - c.y) * (a.x - c.x) + (c.x - b.x) * (a.y - c.y);
                    // A signed area that is not positive skips triangles wound the other way on
                    // screen as well as degenerate ones.
                    if (denominator <= 0.00001f) continue;
                    int left = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x))));
                    int right = Mathf.Min(Size - 1, Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))));
                    int bottom = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y))));
                    int top = Mathf.Min(Size - 1, Mathf.CeilToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y))));
                    for (int y = bottom; y <= top; y++)
                    for (int x = left; x <= right; x++)
                    {
                        // Barycentric weights are taken at the pixel center, and a pixel counts as
                        // inside only when all three are non-negative.
                        float w0 = ((b.y - c.y) * (x + .5f - c.x) + (c.x - b.x) * (y + .5f - c.y)) / denominator;
                        float w1 = ((c.y - a.y) * (x + .5f - c.x) + (a.x - c.x) * (y + .5f - c.y)) / denominator;
                        float w2 = 1f - w0 - w1;
                        if (w0 < 0 || w1 < 0 || w2 < 0) continue;
                        float z = w0 * a.z + w1 * b.z + w2 * c.z;
                        // The larger z wins; translucent fragments are tested against the opaque
                        // depth but never write it.
                        int pixel = y * Size + x; if (z <= depth[pixel]) continue;
                        Vector3 normal = (normals[triangles[index]] * w0 + normals[triangles[index + 1]] * w1 + normals[triangles[index + 2]] * w2).normalized;
                        // Lighting only brightens, so shade runs from 0.62 for surfaces facing
                        // away from the light to 1 for surfaces facing it.
                        float shade = 0.62f + .38f * Mathf.SmoothStep(0, 1, Mathf.Max(0, Vector3.Dot(normal, light)));
                        Color shaded = new Color(color.r * shade, color.g * shade, color.b * shade, color.a);
                        if (color.a >= .999f) { depth[pixel] = z; pixels[pixel] = shaded; }
                        else
                        {
                            Color previous = pixels[pixel];
                            // Straight-alpha over blending: alpha 0.5 over an opaque pixel gives
                            // alpha 1 and an even color mix, while over an empty pixel it gives
                            // alpha 0.5 and the plain shaded color.
                            float alpha = color.a + previous.a * (1f - color.a);
                            pixels[pixel] = new Color((shaded.r*color.a+previous.r*previous.a*(1f-color.a))/alpha,(shaded.g*color.a+previous.g*previous.a*(1f-color.a))/alpha,(shaded.b*color.a+previous.b*previous.a*(1f-color.a))/alpha,alpha);
                        }
                    }
                }
            }
            Color[] expanded = (Color[])pixels.Clone();
            for (int y = 1; y < Size - 1; y++) for (int x = 1; x < Size - 1; x++)
            {
                // The edge rows and columns are skipped so the neighbor offsets stay inside the
                // array. Neighbors are read from the pixels as they were before this pass, so the
                // outline is one pixel thick.
                int pixel = y * Size + x; if (pixels[pixel].a > 0) continue;
                for (int yy = -1; yy <= 1; yy++) for (int xx = -1; xx <= 1; xx++) if (pixels[pixel+yy*Size+xx].a>0) expanded[pixel]=new Color(.94f,.97f,1f,.90f);
            }
            Texture2D texture = new Texture2D(Size,Size,TextureFormat.RGBA32,false){name="CustomItems."+id+".icon",filterMode=FilterMode.Bilinear};
            texture.SetPixels(expanded); texture.Apply(); return texture;
        }
    }
}
