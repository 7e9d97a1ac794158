// Stand-in for the game's hole scenes (namespace Course.Background): there are no scene files, so each hole (and the driving range) is laid out in code when its scene loads; nothing is rendered.
using System.Text.RegularExpressions;
using Course.RandomBag;
using Course.Splines;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Course.Background
{
    public static class HoleBuilder
    {
        public const string DrivingRangeScene = "Driving Range";
        static bool hooked;

        // Builds the layout for every hole or range scene that loads (server and clients).
        public static void Hook() { if (hooked) return; hooked = true; SceneManager.sceneLoaded += (scene, mode) => Build(scene.name); }

        public static bool TryGetHoleNumber(string sceneName, out int number)
        {
            var m = Regex.Match(sceneName ?? "", @"Hole (\d+)$");
            number = m.Success ? int.Parse(m.Groups[1].Value) : 0;
            return m.Success;
        }

        public static void Build(string sceneName)
        {
            bool range = sceneName == DrivingRangeScene;
            if (!range && !TryGetHoleNumber(sceneName, out _)) return;
            ThunderstormManager.EnsureInstance();
            PhysicsManager.EnsureInstance();
            if (range) { BuildRange(); return; }
            TryGetHoleNumber(sceneName, out int number);
            BuildHole(number - 1);
            if (NetworkServer.active && CourseManager.HasInstance) CourseManager.Instance.ServerOnHoleLoaded();
        }

        // Hole i: tee at the origin facing +z, the cup `length` metres away, water 5 m under the ground.
        static void BuildHole(int index)
        {
            float length = 70f + 25f * (index % 4), cupX = (index % 3 - 1) * 12f;
            var root = new GameObject("Hole " + (index + 1)).transform;
            var cup = new Vector3(cupX, 0f, length);
            BuildGround(root, new Vector3(-50f, 0f, -30f), new Vector3(100f, 20f, length + 60f));
            BuildTee(root, Vector3.zero);
            var hole = BuildCup(root, cup);
            root.gameObject.AddComponent<GolfHoleManager>().SetMainHole(hole);
            var green = GreenContour.Create(root, cup, 9f, 7f);
            var bounds = new Bounds(new Vector3(0f, 20f, length / 2f), new Vector3(90f, 80f, length + 50f));
            root.gameObject.AddComponent<BoundsManager>().Setup(bounds, green);
            BuildWater(root, -5f);
            var settings = MatchSetupRules.HasInstance ? MatchSetupRules.Instance.itemSpawnerSettings : ItemSpawnerSettings.CreateDefault();
            var side = new RandomBag<float>(new[] { -14f, -7f, 7f, 14f }, 1000 + index);
            if (MatchSetupRules.GetValue(MatchSetupRules.Rule.ItemsEnabled) > 0f)
                foreach (float t in new[] { .3f, .55f, .8f }) ItemSpawner.Create(new Vector3(side.Next(), .5f, length * t), settings, root);
            if (index % 3 == 1) TrafficSpawner.Create(new Vector3(-45f, 0f, length * .45f), new Vector3(45f, 0f, length * .45f), root);
        }

        static void BuildRange()
        {
            var root = new GameObject("Driving Range").transform;
            root.gameObject.AddComponent<DrivingRangeManager>();
            BuildGround(root, new Vector3(-60f, 0f, -30f), new Vector3(120f, 20f, 250f));
            BuildTee(root, Vector3.zero);
            var target = BuildCup(root, new Vector3(0f, 0f, 120f));
            root.gameObject.AddComponent<GolfHoleManager>().SetMainHole(target);
            var green = GreenContour.Create(root, target.transform.position, 10f, 10f);
            root.gameObject.AddComponent<BoundsManager>().Setup(new Bounds(new Vector3(0f, 20f, 95f), new Vector3(110f, 80f, 240f)), green);
            BuildWater(root, -5f);
            var settings = MatchSetupRules.HasInstance ? MatchSetupRules.Instance.mobilityItemSpawnerSettings : ItemSpawnerSettings.CreateMobility();
            // The range's dispensers stand on the tee at the first two spawn spots, so players waiting there pick items up.
            ItemSpawner.Create(new Vector3(0f, .5f, 0f), settings, root);
            ItemSpawner.Create(new Vector3(2.5f, .5f, 0f), settings, root);
        }

        static void BuildGround(Transform root, Vector3 origin, Vector3 size)
        {
            var data = new TerrainData { heightmapResolution = 33, size = size };
            var go = Terrain.CreateTerrainGameObject(data);
            go.name = "Terrain";
            go.transform.SetParent(root, false);
            go.transform.position = origin;
            go.layer = GameManager.LayerSettings != null ? GameManager.LayerSettings.TerrainLayer : 0;
            var terrain = go.GetComponent<Terrain>();
            root.gameObject.AddComponent<TerrainManager>().Setup(terrain);
        }

        static void BuildTee(Transform root, Vector3 position)
        {
            var go = new GameObject("Tee");
            go.transform.SetParent(root, false);
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(8f, .2f, 4f); box.center = new Vector3(0f, -.1f, 0f);
            go.AddComponent<GolfTeeingPlatform>().SetMain(true);
        }

        // The cup: a renderer and a collider on the hole, a small trigger inside it for the ball, the green's trigger around it.
        static GolfHole BuildCup(Transform root, Vector3 position)
        {
            var go = new GameObject("Golf Hole");
            go.transform.SetParent(root, false);
            go.transform.position = position;
            go.AddComponent<MeshRenderer>();
            var cupCollider = go.AddComponent<CapsuleCollider>();
            cupCollider.isTrigger = true; cupCollider.radius = .12f; cupCollider.height = .3f; cupCollider.center = new Vector3(0f, -.15f, 0f);
            var hole = go.AddComponent<GolfHole>();
            var trigger = new GameObject("Ball Trigger");
            trigger.transform.SetParent(go.transform, false);
            var sphere = trigger.AddComponent<SphereCollider>();
            sphere.isTrigger = true; sphere.radius = .12f;
            trigger.AddComponent<GolfHoleTrigger>().Setup(sphere);
            var green = new GameObject("Green");
            green.transform.SetParent(go.transform, false);
            green.AddComponent<GolfHoleGreenTrigger>();
            var greenArea = new GameObject("Green Area");
            greenArea.transform.SetParent(green.transform, false);
            var box = greenArea.AddComponent<BoxCollider>();
            box.isTrigger = true; box.size = new Vector3(18f, 2f, 14f);
            return hole;
        }

        static void BuildWater(Transform root, float height)
        {
            var go = new GameObject("Out Of Bounds Water");
            go.transform.SetParent(root, false);
            go.transform.position = new Vector3(0f, height, 0f);
            go.AddComponent<MainOutOfBoundsHazard>();
        }
    }
}
