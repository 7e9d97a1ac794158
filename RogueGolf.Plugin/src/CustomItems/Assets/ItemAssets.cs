/*
 * Builds and caches the procedural art for a set of custom golf items. This covers per-id model
 * templates assembled from primitive meshes, icons rendered from those templates, a two-layer
 * translucent dome with a matching thick collision shell, and the materials they share. Materials
 * are cached by name, and every mesh, texture, material, sprite and template created through the
 * helpers is appended to one ownership list so that Dispose can destroy them together. Template
 * runs a Build method and then CombineStatic merges the parts per material. Create and Barrier
 * clone or assemble new objects from those caches and hand them to the caller. Animate and
 * TintBarrier change visible state by finding children through the names given at build time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RogueGolf.CustomItems.Assets
{
    sealed class ItemAssets : System.IDisposable
    {
        readonly Dictionary<string, GameObject> templates = new();
        readonly Dictionary<string, Sprite> icons = new();
        /// <summary>
        /// Templates, part meshes, textures, materials, sprites and the physics material all land
        /// here, and Dispose walks this list to destroy them.
        /// </summary>
        readonly List<Object> owned = new();
        /// <summary>
        /// Keyed by logical name. The first request for a name fixes its color and settings, and a
        /// later request with a different color gets the cached material unchanged.
        /// </summary>
        readonly Dictionary<string, Material> materials = new();
        /// <summary>
        /// On first use, builds a 256×256 repeating texture of 8×8 panels, each 32 pixels wide, and
        /// wraps it in the transparent "field panels" material. Material stores that material under
        /// the same key, so later reads return it at the first line without rebuilding the texture.
        /// </summary>
        Material FieldPanels
        {
            get
            {
                if (materials.TryGetValue("field panels", out Material cached)) return cached;
                var texture = new Texture2D(256, 256, TextureFormat.RGBA32, false)
                {
                    name = "CustomItems cyan mosaic", wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Bilinear
                };
                var pixels = new Color32[256 * 256];
                for (int y = 0; y < 256; y++)
                    for (int x = 0; x < 256; x++)
                    {
                        // Individually judged bright panels, repeated over the dome. A
                        // coordinate-derived value keeps the pattern stable without noise.
                        int panel = x / 32, row = y / 32;
                        // The hash is cast to uint so negative XOR results wrap instead of going
                        // negative; mod 997 gives 0..996, so dividing by 996 keeps tone in 0..1
                        // and the same panel always gets the same shade.
                        float tone = (uint)(panel * 73856093 ^ row * 19349663 ^ 83492791) % 997u / 996f;
                        Color color = Color.Lerp(new(0.52f, 0.59f, 0.63f), new(0.66f, 0.85f, 0.96f), tone);
                        // The first two pixel rows and columns of every panel form a faint cyan
                        // grout line. For example, x = 64 or 65 falls on the line and x = 66 does
                        // not.
                        if (x % 32 < 2 || y % 32 < 2) color = new(0.2f, 0.78f, 1f, 0.28f);
                        else
                        {
                            // Brightens each panel toward its low-coordinate corner: at (2,2)
                            // inside a panel the factor is 1 + 0.06 × (1 − 4/62) ≈ 1.056, and at
                            // (31,31) it is exactly 1. The multiply also scales alpha, so alpha is
                            // reset afterwards.
                            float panelShading = 1f + 0.06f * (1f - (x % 32 + y % 32) / 62f);
                            color *= panelShading;
                            color.a = 0.76f;
                        }
                        pixels[y * 256 + x] = color;
                    }
                texture.SetPixels32(pixels);
                // Uploads without mipmaps and marks the texture no longer readable, which releases
                // the CPU-side pixel copy.
                texture.Apply(false, true);
                owned.Add(texture);
                Material material = Material("field panels", new(1, 1, 1, 0.3f), true);
                material.mainTexture = texture;
                // This is one above the Transparent queue (3000) that Material gives the cyan
                // layer, so the panels draw after the cyan surface.
                material.renderQueue = 3001;
                return material;
            }
        }
        /// <summary>
        /// Height grows with the radius but never drops below 7: radius 20 gives 13, while radius 8
        /// gives 5.2, which is raised to 7.
        /// </summary>
        internal static float DomeHeight(float radius) => Mathf.Max(7f, radius * .65f);
        /// <summary>
        /// Builds a half-ellipsoid as a 26×65 grid of 1690 vertices. Row 0 repeats the base ring
        /// but drops it to y = −4, forming a skirt below the base, and rows 1 to 25 climb from the
        /// rim to the apex. Column 64 duplicates column 0's position so u can run on to the full
        /// circumference instead of wrapping to 0.
        /// </summary>
        Mesh FieldDome(float radius, float height, bool textured)
        {
            const int rings = 25, sectors = 64;
            var vertices = new Vector3[(rings + 1) * (sectors + 1)];
            var normals = new Vector3[vertices.Length]; var uv = new Vector2[vertices.Length];
            var indices = new List<int>();
            for (int r = 0; r <= rings; r++)
                for (int s = 0; s <= sectors; s++)
                {
                    float theta = s * Mathf.PI * 2 / sectors;
                    // Rows 0 and 1 both get angle 0. Row 25 reaches 24 × π/48 = π/2, where the
                    // cosine is 0, so all its vertices collapse onto the apex.
                    float vertical = Mathf.Max(0, r - 1) * Mathf.PI / ((rings - 1) * 2);
                    float ring = Mathf.Cos(vertical), y = Mathf.Sin(vertical);
                    int i = r * (sectors + 1) + s;
                    vertices[i] = new(Mathf.Cos(theta) * radius * ring, r == 0 ? -4f : height * y, Mathf.Sin(theta) * radius * ring);
                    // This is the gradient of x²/r² + y²/h² + z²/r², so normals stay correct when
                    // height differs from radius.
                    normals[i] = new Vector3(Mathf.Cos(theta) * ring / radius, y / height, Mathf.Sin(theta) * ring / radius).normalized;
                    // Coordinates are world distance divided by 6.4, so the mosaic repeats every
                    // 6.4 units at any dome size. Here u is arc length around the rim, v is the
                    // meridian angle times the radius, and the skirt row gets −4/6.4 = −0.625 to
                    // match its drop.
                    uv[i] = new(s / (float)sectors * 2 * Mathf.PI * radius / 6.4f, (r == 0 ? -.625f : vertical * radius / 6.4f));
                    if (r < rings && s < sectors)
                    {
                        int n = i + sectors + 1;
                        indices.Add(i); indices.Add(n); indices.Add(i + 1);
                        // In the top band n and n+1 are the same apex point, so only the first
                        // triangle of each quad is added there.
                        if (r < rings - 1) { indices.Add(i + 1); indices.Add(n); indices.Add(n + 1); }
                    }
                }
            // The textured flag only changes the mesh name; geometry and UVs are identical either
            // way.
            var mesh = new Mesh
            {
                name = textured ? "CustomItems field mosaic layer" : "CustomItems field cyan layer",
                vertices = vertices, normals = normals, uv = uv
            };
            mesh.SetTriangles(indices, 0);
            mesh.RecalculateBounds();
            return mesh;
        }
        /// <summary>
        /// Builds a closed shell 0.24 thick for collision. It merges an outer dome that is 0.12
        /// larger and an inner dome that is 0.12 smaller, in both radius and height, into one
        /// vertex list.
        /// </summary>
        internal Mesh BarrierCollision(float radius)
        {
            float wallHeight = DomeHeight(radius);
            var outside = FieldDome(radius + .12f, wallHeight + .12f, false);
            var inside = FieldDome(radius - .12f, wallHeight - .12f, false);
            var vertices = new List<Vector3>(outside.vertices);
            vertices.AddRange(inside.vertices);
            int innerStart = outside.vertexCount;
            var triangles = new List<int>(outside.triangles);
            var innerTriangles = inside.triangles;
            // Swapping the second and third index reverses each inner triangle so it faces
            // opposite to the outer ones. The innerStart offset is needed because the inner
            // vertices follow the outer ones in the list.
            for (int i = 0; i < innerTriangles.Length; i += 3)
            { triangles.Add(innerTriangles[i] + innerStart); triangles.Add(innerTriangles[i + 2] + innerStart); triangles.Add(innerTriangles[i + 1] + innerStart); }
            // Closes the base of the shell. Each of the 64 columns of skirt row 0 on the outer
            // dome is joined to the same column on the inner dome with two triangles, 128 in all.
            for (int i = 0; i < 64; i++)
            { triangles.Add(i); triangles.Add(i + 1); triangles.Add(innerStart + i); triangles.Add(i + 1); triangles.Add(innerStart + i + 1); triangles.Add(innerStart + i); }
            var mesh = new Mesh { name = "CustomItems two-way dome shell" };
            mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateBounds();
            // The temporary domes are only read for their arrays. The returned mesh is not in the
            // ownership list.
            Object.Destroy(outside); Object.Destroy(inside);
            return mesh;
        }
        /// <summary>
        /// Assembles a new, uncached dome visual on each call: two dome layers, a rim ring, eight
        /// seams and a device model. All their renderers are registered with GreenFieldVisual so
        /// TintBarrier can adjust them together.
        /// </summary>
        internal GameObject Barrier(float radius)
        {
            float height = DomeHeight(radius);
            var root = new GameObject("CustomItems.GreenProtector.Visual");
            var visual = root.AddComponent<GreenFieldVisual>();
            for (int layerIndex = 0; layerIndex < 2; layerIndex++)
            {
                var layer = new GameObject(layerIndex == 0 ? "Cyan energy surface" : "Translucent mosaic panels");
                layer.transform.SetParent(root.transform, false);
                // The mosaic layer sits 0.015 outside the cyan one, so the two surfaces do not
                // coincide.
                var mesh = FieldDome(radius + layerIndex * 0.015f, height + layerIndex * 0.015f, layerIndex == 1);
                layer.AddComponent<MeshFilter>().sharedMesh = mesh;
                // Each layer's mesh is built per call and handed to OwnedMesh rather than to the
                // ownership list.
                layer.AddComponent<OwnedMesh>().Mesh = mesh;
                var renderer = layer.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = layerIndex == 0
                    ? Material("field cyan", new(.12f, .65f, 1f, .12f), true)
                    : FieldPanels;
                renderer.shadowCastingMode = ShadowCastingMode.Off; renderer.receiveShadows = false;
                visual.Add(renderer);
            }
            var cyanEdge = Material("field edge", new(.22f, .85f, 1f, .65f), true);
            var outline = Ring(root, "perimeter", radius, cyanEdge); visual.Add(outline.GetComponent<Renderer>());
            for (int i = 0; i < 8; i++)
            {
                var seam = new GameObject("energy seam").AddComponent<LineRenderer>();
                seam.transform.SetParent(root.transform, false);
                // Material caches "field seam", so all eight seams share one material.
                seam.useWorldSpace = false; seam.sharedMaterial = Material("field seam", new(.28f, .8f, 1f, .25f), true);
                seam.positionCount = 25; seam.startWidth = seam.endWidth = .015f;
                // Each seam follows the dome profile from the rim (angle 0) to the apex (24 × π/48
                // = π/2) at a fixed bearing of i × 45°. It uses FieldDome's curve without the
                // skirt.
                for (int s = 0; s <= 24; s++)
                {
                    float vertical = s * Mathf.PI / 48, theta = i * Mathf.PI / 4;
                    seam.SetPosition(s, new(
                        Mathf.Cos(theta) * radius * Mathf.Cos(vertical), height * Mathf.Sin(vertical),
                        Mathf.Sin(theta) * radius * Mathf.Cos(vertical)));
                }
                visual.Add(seam);
            }
            var device = Create("green_protector");
            // The device is a live clone from Create, placed half a unit outside the rim.
            device.transform.SetParent(root.transform, false); device.transform.localPosition = new(radius + .5f, .2f, 0);
            return root;
        }
        /// <summary>
        /// Does nothing when the object has no GreenFieldVisual.
        /// </summary>
        internal void TintBarrier(GameObject go, float opacity, float pulse)
        {
            var visual = go.GetComponent<GreenFieldVisual>();
            if (visual != null) visual.Apply(opacity, pulse);
        }
        PhysicsMaterial physics;
        internal PhysicsMaterial BarrierPhysics
        {
            get
            {
                if (physics == null)
                {
                    // With Maximum combine, a contact uses the higher bounciness of the two
                    // materials, so anything hitting the barrier bounces with at least 0.75.
                    physics = new PhysicsMaterial("CustomItems energy bounce") { bounciness = 0.75f, dynamicFriction = 0.1f, staticFriction = 0.1f, bounceCombine = PhysicsMaterialCombine.Maximum };
                    owned.Add(physics);
                }
                return physics;
            }
        }

        /// <summary>
        /// Returns the cached material for a name, or creates it on first request. An opaque
        /// material copies the golf ball prefab's first renderer material when that item data is
        /// available; otherwise it uses the first shader found in the fallback chain. A transparent
        /// material always uses Sprites/Default.
        /// </summary>
        Material Material(string name, Color color, bool transparent = false)
        {
            if (materials.TryGetValue(name, out Material existing)) return existing;
            Material template = null;
            if (!transparent && GameManager.AllItems != null &&
                GameManager.AllItems.TryGetItemData(ItemType.GolfBall, out ItemData ball) && ball.Prefab != null)
            {
                Renderer source = ball.Prefab.GetComponentInChildren<Renderer>(true);
                if (source != null) template = source.sharedMaterial;
            }
            var shader = Shader.Find("Custom/ToonShader") ?? Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color");
            Material material = template != null ? new Material(template) : new Material(transparent ? Shader.Find("Sprites/Default") : shader);
            material.name = "CustomItems." + name; material.color = color;
            if (!transparent)
            {
                // A copied ball material would keep the ball's textures. So the main texture
                // becomes white, letting the color alone decide the tint, emission becomes black,
                // and the tint mask and normal map are cleared.
                if (material.HasProperty("_MainTex")) material.SetTexture("_MainTex", Texture2D.whiteTexture);
                if (material.HasProperty("_EmissiveTex")) material.SetTexture("_EmissiveTex", Texture2D.blackTexture);
                if (material.HasProperty("_TintMask")) material.SetTexture("_TintMask", null);
                if (material.HasProperty("_NormalMap")) material.SetTexture("_NormalMap", null);
            }
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", color);
            // Emission is a quarter of the color, alpha included; for example, amber (1, .7, .08)
            // glows at (.25, .175, .02).
            if (material.HasProperty("_EmissionColor")) { material.EnableKeyword("_EMISSION"); material.SetColor("_EmissionColor", color * .25f); }
            if (transparent)
            {
                // These blend, depth-write and surface keys follow several shader conventions and
                // are set without checking which of them the shader declares.
                material.SetOverrideTag("RenderType", "Transparent");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.SetFloat("_Surface", 1);
                material.SetFloat("_Mode", 3);
                material.EnableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            }
            // Both the cache and the ownership list receive the material, so Dispose destroys it
            // and clears the key.
            materials[name] = material; owned.Add(material);
            return material;
        }

        /// <summary>
        /// Each named color reads through the cache, so every part using Dark shares one graphite
        /// material.
        /// </summary>
        Material Dark => Material("graphite", new(.055f, .085f, .13f));
        Material Light => Material("ivory", new(.95f, .95f, .88f));
        Material Green => Material("mint", new(.32f, .77f, .16f));
        Material Orange => Material("amber", new(1f, .7f, .08f));
        Material Energy => Material("core", new(.2f, .9f, 1f));
        /// <summary>
        /// Builds a model once per id and caches it. The root survives scene loads and stays
        /// inactive, so the template itself never shows and Create's clones start inactive. An
        /// unrecognized id throws ArgumentException before anything is cached.
        /// </summary>
        internal GameObject Template(string id)
        {
            if (templates.TryGetValue(id, out GameObject existing)) return existing;
            var root = new GameObject("CustomItems." + id);
            Object.DontDestroyOnLoad(root); root.SetActive(false);
            switch (id)
            {
                case "leaf_blower": BuildLeaf(root); break;
                case "green_protector": BuildGreen(root); break;
                case "capture_ball": BuildCapture(root); break;
                case "gravity_swapper": BuildGravity(root); break;
                default: throw new System.ArgumentException("Unknown custom item asset: " + id, nameof(id));
            }
            CombineStatic(root);
            templates[id] = root; owned.Add(root);
            return root;
        }
        /// <summary>
        /// Replaces the primitive parts with one mesh per material, expressed in root's local
        /// space. Each part's matrix maps its vertices to world space and root's inverse maps them
        /// back. The groups are materialized with ToArray before the loop adds and removes
        /// children.
        /// </summary>
        void CombineStatic(GameObject root)
        {
            // Merge static meshes per material; the gyro rings stay separate so
            // they can still be rotated.
            foreach (var byMaterial in root.GetComponentsInChildren<MeshFilter>(true)
                .Where(f => !f.name.StartsWith("gyro", System.StringComparison.Ordinal))
                .GroupBy(f => f.GetComponent<Renderer>().sharedMaterial).ToArray())
            {
                var filters = byMaterial.ToArray();
                var mesh = new Mesh { name = "CustomItems combined " + byMaterial.Key.name };
                mesh.CombineMeshes(filters.Select(f => new CombineInstance
                {
                    mesh = f.sharedMesh,
                    transform = root.transform.worldToLocalMatrix * f.transform.localToWorldMatrix
                }).ToArray(), true, true);
                // The merged mesh goes through MeshPart at the root origin, so it is owned and
                // carries the group's material.
                MeshPart(root, "casing " + byMaterial.Key.name, mesh, Vector3.zero, byMaterial.Key);
                // DestroyImmediate removes the originals at once rather than at frame end, leaving
                // the template with only merged parts. Their meshes stay in the ownership list
                // until Dispose.
                foreach (var filter in filters) Object.DestroyImmediate(filter.gameObject);
            }
        }
        /// <summary>
        /// Instantiate copies the inactive template, so the clone is renamed to drop the "(Clone)"
        /// suffix and then activated. The clone is not tracked here.
        /// </summary>
        internal GameObject Create(string id)
        {
            var spawned = Object.Instantiate(Template(id));
            spawned.name = "CustomItems." + id;
            spawned.SetActive(true);
            return spawned;
        }
        /// <summary>
        /// Draws a closed circle of 48 points, π/24 (7.5°) apart, in the parent's local XZ plane at
        /// y = 0.
        /// </summary>
        GameObject Ring(GameObject root, string name, float radius, Material material)
        {
            var ring = new GameObject(name); ring.transform.SetParent(root.transform, false);
            var line = ring.AddComponent<LineRenderer>(); line.useWorldSpace = false; line.loop = true;
            line.sharedMaterial = material; line.startWidth = line.endWidth = .025f; line.positionCount = 48;
            for (int i = 0; i < 48; i++) line.SetPosition(i, new(Mathf.Cos(i * Mathf.PI / 24) * radius, 0, Mathf.Sin(i * Mathf.PI / 24) * radius));
            return ring;
        }
        internal GameObject Rings(string name, Color color, float radius)
        {
            var root = new GameObject(name);
            // The ring material is cached under the ring name and color, so each color keeps its own.
            Ring(root, "wave", radius, Material(name + color, color, true));
            return root;
        }
        /// <summary>
        /// Every pose is computed from Time.time, so this is meant to be called each frame. It
        /// toggles BuildCapture's "occupied" ring and BuildLeaf's "air" streaks and spins
        /// BuildGravity's gyro rings, skipping any child the model lacks.
        /// </summary>
        internal void Animate(GameObject model, bool occupied, bool blowing)
        {
            var occupiedRing = model.transform.Find("occupied");
            if (occupiedRing != null)
            {
                occupiedRing.gameObject.SetActive(occupied);
                occupiedRing.localRotation = Quaternion.Euler(Time.time * 75, 0, 45);
                // Scale swings between 0.85 and 1.15 at 12 rad/s, about 1.9 times a second.
                occupiedRing.localScale = Vector3.one * (1 + .15f * Mathf.Sin(Time.time * 12));
            }
            var air = model.transform.Find("air");
            if (air != null) { air.gameObject.SetActive(blowing); air.localRotation = Quaternion.Euler(0, 0, Time.time * 100); }
            for (int i = 0; i < 3; i++)
            {
                var gyro = model.transform.Find("gyro" + i);
                // At time 0 each ring's rotation equals the (i × 60, 0, i × 30) it was built with.
                // After that, ring i turns 20 + 10i degrees per second about x, so the larger
                // rings spin faster.
                if (gyro != null) gyro.localRotation = Quaternion.Euler(i * 60 + Time.time * (20 + i * 10), Time.time * 15, i * 30);
            }
        }
        /// <summary>
        /// Renders the template to a texture once per id and wraps it in a sprite with a centered
        /// pivot at 128 pixels per unit. Both the sprite and the texture are owned.
        /// </summary>
        internal Sprite Icon(string id)
        {
            if (icons.TryGetValue(id, out Sprite cached)) return cached;
            var texture = ItemIconRenderer.Render(Template(id), id);
            var icon = Sprite.Create(texture, new(0, 0, texture.width, texture.height), new(.5f, .5f), 128);
            icons[id] = icon; owned.Add(icon); owned.Add(texture);
            return icon;
        }
        /// <summary>
        /// Spawns a 0.6-radius ring animated by PulseVisual and schedules its destruction after 0.6
        /// seconds. Its material is cached per color under "Capture pulse" plus that color.
        /// </summary>
        internal void Pulse(Vector3 position, Color color)
        {
            var pulse = Rings("Capture pulse", color, .6f);
            pulse.transform.position = position; pulse.AddComponent<PulseVisual>();
            Object.Destroy(pulse, .6f);
        }
        /// <summary>
        /// Object.Destroy is deferred to the end of the frame. Roots returned by Create, Barrier
        /// and Rings, and the mesh from BarrierCollision, are not in the list.
        /// </summary>
        public void Dispose()
        {
            foreach (var o in owned) if (o != null) Object.Destroy(o);
            owned.Clear(); templates.Clear(); icons.Clear(); materials.Clear();
        }
        Material Silver => Material("silver", new(.72f, .8f, .85f));
        Material Blue => Material("cobalt", new(.12f, .36f, .78f));
        Material Red => Material("coral", new(.94f, .23f, .22f));
        Material Rubber => Material("rubber", new(.14f, .18f, .23f));
        /// <summary>
        /// Every primitive passes through here. It registers the mesh for disposal, places the part
        /// under root with a local position and Euler rotation, and turns shadow casting off.
        /// </summary>
        GameObject MeshPart(GameObject root, string name, Mesh mesh, Vector3 position, Material material, Vector3 rotation = default)
        {
            owned.Add(mesh);
            var part = new GameObject(name);
            part.transform.SetParent(root.transform, false);
            part.transform.localPosition = position; part.transform.localRotation = Quaternion.Euler(rotation);
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = part.AddComponent<MeshRenderer>(); renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            return part;
        }
        GameObject Box(GameObject root, string name, Vector3 p, Vector3 size, Material mat, Vector3 rotation = default)
            => MeshPart(root, name, ItemMeshes.Box(size, .025f), p, mat, rotation);
        GameObject Rounded(GameObject root, string name, Vector3 p, Vector3 size, float radius, Material mat)
            => MeshPart(root, name, ItemMeshes.RoundedBox(size, radius), p, mat);
        /// <summary>
        /// Makes a bevelled cylinder: the lathe profile steps in to 90% of the radius at each face
        /// and keeps the full radius only over the middle 60% of the height.
        /// </summary>
        GameObject Disc(GameObject root, string name, Vector3 p, float radius, float height, Material mat, Vector3 rotation = default)
            => MeshPart(root, name, ItemMeshes.Lathe(new[] {
                new Vector2(0,-height/2), new Vector2(radius*.9f,-height/2), new Vector2(radius,-height*.3f),
                new Vector2(radius,height*.3f), new Vector2(radius*.9f,height/2), new Vector2(0,height/2)}, 32), p, mat, rotation);
        GameObject Orb(GameObject root, string name, Vector3 p, float radius, Material mat)
            => MeshPart(root, name, ItemMeshes.Sphere(radius, 48, 24), p, mat);
        GameObject Hoop(GameObject root, string name, Vector3 p, float radius, float thickness, Material mat, Vector3 rotation = default)
            => MeshPart(root, name, ItemMeshes.Torus(radius, thickness, 64, 12), p, mat, rotation);
        /// <summary>
        /// The slot is offset 0.007 along the rotated up axis. For the 0.012-thick disc, whose
        /// faces lie at ±0.006, this leaves the slot just proud of the face whichever way the bolt
        /// is turned.
        /// </summary>
        void Bolt(GameObject root, Vector3 p, Vector3 rotation = default)
        {
            Disc(root, "hex fastener", p, .016f, .012f, Silver, rotation);
            Box(root, "fastener slot", p + Quaternion.Euler(rotation) * Vector3.up * .007f, new(.016f,.003f,.004f), Rubber, rotation);
        }
        /// <summary>
        /// Builds the leaf blower model, including the "air" child that Animate toggles.
        /// </summary>
        void BuildLeaf(GameObject root)
        {
            // Reference Leaf Blower: bright oblong motor casing, lighter cobalt lower deck,
            // separate hinged handle with brackets/trigger, and knockabout snout.
            Rounded(root, "yellow oblong motor casing", new(0,.015f,.13f), new(.36f,.28f,.46f), .095f, Orange);
            Box(root, "cobalt lower chassis", new(0,-.14f,.1f), new(.31f,.085f,.3f), Blue);
            Box(root, "handle", new(0,.245f,.06f), new(.25f,.065f,.08f), Rubber);
            for (int side = -1; side <= 1; side += 2) Box(root, "handle bracket", new(side * .095f,.18f,.06f), new(.06f,.14f,.07f), Blue);
            Box(root, "trigger", new(0,.19f,.08f), new(.055f,.04f,.07f), Red);
            Disc(root, "intake collar", new(0,0,-.115f), .15f, .045f, Blue, new(90,0,0));
            Disc(root, "intake grille backing", new(0,0,-.141f), .125f, .018f, Rubber, new(90,0,0));
            // Five bars sit 0.045 apart, with heights of 0.2, 0.175 and 0.15 from the centre
            // outward, which shortens them toward the edges of the round backing.
            for (int bar = -2; bar <= 2; bar++) Box(root, "intake grille bar", new(bar * .045f,0,-.155f), new(.017f,.2f - Mathf.Abs(bar)*.025f,.012f), Silver);
            // A real, supporting, tapered snout rather than a flat turbine disc.
            MeshPart(root, "tapered barrel", ItemMeshes.Lathe(new[] {
                new Vector2(0,-.22f), new Vector2(.095f,-.22f), new Vector2(.068f,.17f),
                new Vector2(.075f,.22f), new Vector2(.052f,.22f), new Vector2(.049f,.12f), new Vector2(0,.12f)}, 32), new(0,-.045f,.52f), Rubber, new(90,0,0));
            // The barrel profile spans ±0.22 about z = 0.52, that is z 0.30 to 0.74. The collar at
            // 0.37 sits near its base and the muzzle lip at 0.743 caps its far end.
            Hoop(root, "barrel collar", new(0,-.045f,.37f), .086f, .015f, Silver, new(90,0,0));
            Hoop(root, "muzzle lip", new(0,-.045f,.743f), .064f, .012f, Blue, new(90,0,0));
            Disc(root, "dark muzzle interior", new(0,-.045f,.707f), .046f, .01f, Dark, new(90,0,0));
            for (int side = -1; side <= 1; side += 2) { Box(root, "side badge", new(side*.181f,.015f,.1f), new(.009f,.1f,.13f), Light); Box(root, "air arrow", new(side*.188f,.015f,.1f), new(.01f,.024f,.07f), Blue); Box(root, "air arrow head", new(side*.188f,.015f,.142f), new(.011f,.039f,.039f), Blue, new(45,0,0)); Bolt(root, new(side*.175f,-.055f,.23f), new(0,0,side*-90)); }
            var air = new GameObject("air"); air.transform.SetParent(root.transform, false); air.transform.localPosition = new(0,-.045f,.79f);
            // Seven streaks sit at angles of 0 to 6 radians, each fanning from radius 0.08 at the
            // muzzle to 0.5 two units ahead. They start hidden until Animate enables the group.
            for (int i = 0; i < 7; i++)
            {
                var streak = new GameObject("air streak").AddComponent<LineRenderer>();
                streak.transform.SetParent(air.transform, false); streak.useWorldSpace = false; streak.sharedMaterial = Material("air", new(.8f,.95f,1,.3f), true); streak.positionCount = 2; streak.startWidth = .02f; streak.endWidth = .005f;
                streak.SetPosition(0,new(Mathf.Cos(i)*.08f,Mathf.Sin(i)*.08f,0)); streak.SetPosition(1,new(Mathf.Cos(i)*.5f,Mathf.Sin(i)*.5f,2));
            }
            air.SetActive(false);
        }
        /// <summary>
        /// Parts stack upward: the green disc at 0.087 with height 0.024 spans 0.075 to 0.099,
        /// resting on the mound whose top is 0.078, and the cup spans 0.099 to 0.103.
        /// </summary>
        void BuildGreen(GameObject root)
        {
            // Reference: a practical turf base, molded dish, bright miniature green,
            // a pinned red pennant and an explicit clear glass locking dome.
            Disc(root, "rubber foot", new(0,-.055f,0), .235f, .055f, Rubber);
            Disc(root, "snowglobe pedestal", new(0,-.01f,0), .25f, .07f, Light);
            Hoop(root, "blue glass retaining rim", new(0,.035f,0), .24f, .014f, Blue);
            var earth = Material("miniature earth", new(.5f,.29f,.12f));
            MeshPart(root, "raised earth mound", ItemMeshes.Lathe(new[] {
                new Vector2(0,.02f), new(.185f,.02f), new(.175f,.05f), new(.15f,.078f), new(0,.078f)}, 32), Vector3.zero, earth);
            Disc(root, "putting green", new(0,.087f,0), .15f, .024f, Green);
            Hoop(root, "fringe", new(0,.086f,0), .15f, .012f, Material("green fringe", new(.17f,.5f,.09f)));
            Disc(root, "miniature cup", new(0,.101f,0), .014f, .004f, Dark);
            // The pin runs from 0.100 to 0.228, so the pennant at 0.208 hangs near its top.
            Disc(root, "white pin", new(0,.164f,0), .004f, .128f, Light);
            MeshPart(root, "red pin pennant", ItemMeshes.Pennant(.067f,.045f), new(0,.208f,0), Red, new(0,10,0));
            Box(root, "white flag stripe", new(.012f,.208f,.002f), new(.015f,.025f,.004f), Light, new(0,10,0));
            var glassMaterial = Material("snowglobe glass", new(.35f,.78f,1,.16f), true);
            // Material is cached by name, so this cull setting applies to every later user of
            // "snowglobe glass".
            glassMaterial.SetInt("_Cull", (int)CullMode.Back);
            // Only the upper hemisphere of the globe is built, with back faces culled.
            MeshPart(root, "clear blue dome", ItemMeshes.SpherePatch(.237f, 0, 90, 0, 360, 64, 24), new(.0f,.037f,0), glassMaterial);
            var reflectionMaterial = Material("glass reflection", new(.85f,.97f,1,.48f), true);
            reflectionMaterial.SetInt("_Cull", (int)CullMode.Back);
            // A narrow patch from 25° to 68° latitude and 68° to 73° longitude, at radius 0.239
            // just outside the 0.237 dome, forms a highlight stripe.
            MeshPart(root, "glass reflection streak", ItemMeshes.SpherePatch(.239f, 25, 68, 68, 73, 4, 16), new(0,.037f,0), reflectionMaterial);
            Box(root, "front status bezel", new(0,-.014f,.249f), new(.14f,.04f,.017f), Rubber);
            for (int i=-1;i<=1;i++) Box(root, "status lamp", new(i*.036f,-.012f,.262f), new(.02f,.02f,.008f), i==0?Energy:Blue);
        }
        /// <summary>
        /// The front catch stacks outward along z: bezel at 0.178, recess at 0.204 and core at
        /// 0.217. The "occupied" ring is added hidden, and Animate shows it when occupied is true.
        /// </summary>
        void BuildCapture(GameObject root)
        {
            // Capture ball: bottom white hemisphere, top red hemisphere, dark belt,
            // raised locking band, top mechanical cap and front catch.
            // The red/white panels sit slightly outside the inner shell and leave
            // small gaps between quadrants so no faces are coplanar.
            MeshPart(root, "inner shell", ItemMeshes.Sphere(.176f, 24, 12), Vector3.zero, Rubber);
            for (int i = 0; i < 4; i++)
            {
                // Quadrant i covers longitudes i × 90 + 1 to i × 90 + 89; for example, i = 1 gives
                // 91° to 179°.
                MeshPart(root, "red upper panel", ItemMeshes.SpherePatch(.182f, 2, 90, i*90 + 1, i*90 + 89, 16, 16), Vector3.zero, Red);
                MeshPart(root, "white lower panel", ItemMeshes.SpherePatch(.182f, -90, -2, i*90 + 1, i*90 + 89, 16, 16), Vector3.zero, Light);
            }
            Hoop(root, "locking seam", new(0,0,0), .177f, .012f, Rubber);
            Hoop(root, "locking band", new(0,0,0), .184f, .006f, Silver);
            Disc(root, "top mechanical cap", new(0,.177f,0), .057f, .035f, Silver);
            Disc(root, "cap button", new(0,.199f,0), .033f, .014f, Red);
            Disc(root, "front lock bezel", new(0,0,.178f), .07f, .038f, Light, new(90,0,0));
            Disc(root, "lock dark recess", new(0,0,.204f), .05f, .012f, Rubber, new(90,0,0));
            Disc(root, "occupiedCore", new(0,0,.217f), .032f, .014f, Energy, new(90,0,0));
            for (int side = -1; side <= 1; side += 2) Box(root, "lock latch", new(side*.065f,0,.183f), new(.028f,.075f,.032f), Silver);
            Ring(root, "occupied", .24f, Energy).SetActive(false);
        }
        /// <summary>
        /// The three gyro rings surround the energy core at y = 0.04. Only parts named with the
        /// "gyro" prefix escape CombineStatic, so they stay separate objects that Animate can
        /// rotate.
        /// </summary>
        void BuildGravity(GameObject root)
        {
            // Reference Gravity Swapper: red technical grip, orange instrument housing,
            // exposed gyro rings, orange yoke struts, pivot screws, red switch.
            Rounded(root, "remote grip", new(0,-.215f,0), new(.16f,.27f,.11f), .027f, Red);
            Box(root, "grip inset", new(0,-.25f,.059f), new(.105f,.13f,.016f), Rubber);
            // Places ribs at y −0.295, −0.255 and −0.215 over the grip inset.
            for (int rib = 0; rib < 3; rib++) Box(root, "grip rib", new(0,-.295f + rib * .04f,.07f), new(.112f,.012f,.02f), Silver);
            Rounded(root, "instrument housing", new(0,-.115f,0), new(.25f,.12f,.15f), .027f, Orange);
            Box(root, "gauge bezel", new(0,-.11f,.081f), new(.18f,.083f,.02f), Rubber);
            Box(root, "gauge screen", new(0,-.11f,.094f), new(.146f,.055f,.008f), Light);
            Box(root, "gauge needle", new(0,-.11f,.101f), new(.055f,.012f,.008f), Red, new(0,0,35));
            Orb(root, "energy core", new(0,.04f,0), .074f, Energy);
            // Ring radii are 0.145, 0.167 and 0.189, with the middle ring red. The names must stay
            // "gyro0" to "gyro2" for Animate to find them.
            for (int i=0;i<3;i++) Hoop(root, "gyro" + i, new(0,.04f,0), .145f + i * .022f, .013f, i==1 ? Red : Silver, new(i*60,0,i*30));
            for (int side=-1;side<=1;side+=2)
            {
                Box(root, "yoke arm", new(side*.205f,-.025f,0), new(.055f,.24f,.08f), Orange);
                Disc(root, "pivot", new(side*.211f,.055f,0), .032f, .03f, Rubber, new(0,0,90));
                Bolt(root, new(side*.231f,.055f,0), new(0,0,side*-90));
            }
            Box(root, "red activation switch", new(.14f,-.11f,.055f), new(.04f,.04f,.03f), Red);
        }
    }
}
