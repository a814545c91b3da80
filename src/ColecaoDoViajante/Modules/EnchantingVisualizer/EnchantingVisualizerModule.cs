/*
 * Adds on-table guides for enchanting: a Harmony postfix on EnchantmentTable.StartInit hangs one
 * marker child under each table, and that child holds coloured particle mists, flat ring-sector
 * meshes, or both. The module's Init binds four config entries whatever the enabled flag is, so
 * the static properties read by the patch always have entries behind them, and patching happens
 * only when enabled. EnchantmentTableSectorVisual builds the mists by cloning an FX child from an
 * item prefab and tinting a copy of its material. It builds the sectors as vertex-coloured meshes
 * that share one lazily created material.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ColecaoDoViajante.Modules.EnchantingVisualizer
{
    [HarmonyPatch(typeof(EnchantmentTable), "StartInit")]
    internal static class EnchantmentTableStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix(EnchantmentTable __instance)
        {
            // The Find looks for the same child name that Create gives its parent object, so a
            // table that already has visuals is skipped and a repeated StartInit does not stack a
            // second set; with both options off nothing is built at all.
            if (__instance == null || (!EnchantingVisualizerModule.ShowMists && !EnchantingVisualizerModule.ShowSectors) ||
                __instance.transform.Find("ColecaoDoViajante_EnchantmentSectors") != null) return;
            // Any error while building is caught and logged as a warning, so it does not propagate
            // out of the patched StartInit.
            try { EnchantmentTableSectorVisual.Create(__instance); }
            catch (Exception ex) { Plugin.LogWarning("Visualizador de encantamento nao foi aplicado: " + ex.Message); }
        }
    }

    internal static class EnchantingVisualizerModule
    {
        internal static bool ShowSectors => _showSectors.Value;
        internal static bool ShowMists => _showMists.Value;
        internal static float NearOpacity => _nearOpacity.Value;
        internal static float FarOpacity => _farOpacity.Value;
        private static ConfigEntry<bool> _showSectors;
        private static ConfigEntry<bool> _showMists;
        private static ConfigEntry<float> _nearOpacity;
        private static ConfigEntry<float> _farOpacity;

        /// <summary>
        /// Entries are bound before the enabled check so ShowMists, ShowSectors and the opacities
        /// always have backing entries; AcceptableValueRange keeps both opacities within 0.02 to
        /// 0.5.
        /// </summary>
        internal static void Init(ConfigFile config, Harmony harmony, bool enabled)
        {
            _showMists = config.Bind("Visualizador de encantamento", "Mostrar nevoas", true, "Mostra as tres nevoas coloridas do altar: perto, longe e perto demais. Reinicie ao alterar.");
            _showSectors = config.Bind("Visualizador de encantamento", "Mostrar setores de ajuda", false, "Sobrepoe setores coloridos exatos. Desligado por padrao para manter a aparencia das nevoas. Reinicie ao alterar.");
            _nearOpacity = config.Bind("Visualizador de encantamento", "Opacidade perto", 0.10f, new ConfigDescription("Opacidade da faixa onde o pilar deve ficar perto.", new AcceptableValueRange<float>(0.02f, 0.5f)));
            _farOpacity = config.Bind("Visualizador de encantamento", "Opacidade longe", 0.03f, new ConfigDescription("Opacidade da faixa onde o pilar deve ficar longe.", new AcceptableValueRange<float>(0.02f, 0.5f)));
            if (!enabled) return;
            // Only the table patch is applied, so with the module disabled no table ever gets
            // visuals.
            harmony.PatchAll(typeof(EnchantmentTableStartPatch));
            Plugin.Log.LogInfo("Modulo Visualizador de encantamento ativo.");
        }
    }

    internal static class EnchantmentTableSectorVisual
    {
        /// <summary>
        /// Indexed by the cardinal index that CreateSectors picks for each quadrant; only RGB is
        /// used, and CreateRegion replaces alpha with the near or far opacity.
        /// </summary>
        private static readonly Color[] CardinalColors =
        {
            new Color(1f, 1f, 1f), // North: white
            new Color(1f, 1f, 1f), // East: white
            new Color(0.9f, 0.2f, 0.85f), // South: magenta
            new Color(0.2f, 0.6f, 1f) // West: blue
        };
        /// <summary>
        /// Shared by every sector renderer on every table; created on the first GetMaterial call
        /// and reused afterwards.
        /// </summary>
        private static Material _material;

        internal static void Create(EnchantmentTable table)
        {
            var parent = new GameObject("ColecaoDoViajante_EnchantmentSectors").transform;
            parent.SetParent(table.transform, false);
            // Both the mists and the sectors are children of this object, so they inherit this
            // small upward offset from the table origin.
            parent.localPosition = new Vector3(0f, 0.035f, 0f);
            if (EnchantingVisualizerModule.ShowSectors) CreateSectors(parent, table);
            if (EnchantingVisualizerModule.ShowMists) CreateMists(parent);
        }

        private static void CreateMists(Transform parent)
        {
            // When the prefab or its FX child can't be found, a warning is logged and no mists are
            // made; sectors created earlier in Create are left in place.
            var fxPrefab = GetGhostDrumsFx();
            if (fxPrefab == null)
            {
                Plugin.LogWarning("Visualizador de encantamento: efeito visual nao encontrado.");
                return;
            }
            // The three mists share one vertical offset and differ in horizontal scale, 1.22, 0.64
            // and 0.08, from outermost to innermost; colour components above 1 are passed
            // unchanged to the material colour.
            CreateMist(parent, fxPrefab, "Nevoa_Longe", new Vector3(0f, -0.8f, 0f), new Vector3(1.22f, 1f, 1.22f), new Color(3f, 2f, 2f, 1f));
            CreateMist(parent, fxPrefab, "Nevoa_Perto", new Vector3(0f, -0.8f, 0f), new Vector3(0.64f, 1f, 0.64f), new Color(0f, 3.5f, 1f, 1f));
            CreateMist(parent, fxPrefab, "Nevoa_PertoDemais", new Vector3(0f, -0.8f, 0f), new Vector3(0.08f, 0.75f, 0.08f), new Color(1.6f, 3.1f, 0.7f, 1f));
        }

        /// <summary>
        /// Each step can fail, so a missing item prefab, a null item visual or no child named "FX"
        /// all yield null.
        /// </summary>
        private static GameObject GetGhostDrumsFx()
        {
            var ethereal = ResourcesPrefabManager.Instance.GetItemPrefab(5000301);
            if (ethereal == null) return null;
            var visual = ethereal.GetItemVisual();
            var child = visual == null ? null : visual.Find("FX");
            return child == null ? null : child.gameObject;
        }

        private static void CreateMist(Transform parent, GameObject fxPrefab, string name, Vector3 position,
            Vector3 scale, Color color)
        {
            // Instantiating with worldPositionStays false makes the local position, rotation and
            // scale set below relative to the marker parent.
            var mist = UnityEngine.Object.Instantiate(fxPrefab, parent, false);
            mist.name = name;
            mist.transform.localPosition = position;
            mist.transform.localRotation = Quaternion.identity;
            mist.transform.localScale = scale;
            var renderer = mist.GetComponent<ParticleSystemRenderer>();
            // With no particle renderer or material, the mist keeps the prefab's own look and is
            // not tinted.
            if (renderer == null || renderer.sharedMaterial == null) return;
            // The material is copied before tinting so that the prefab's shared material, and
            // anything else that uses it, keeps its original colour.
            var material = UnityEngine.Object.Instantiate(renderer.sharedMaterial);
            material.color = color;
            renderer.sharedMaterial = material;
        }

        private static void CreateSectors(Transform parent, EnchantmentTable table)
        {
            // Midpoint between the minimum and detection ranges, which splits each quadrant into a
            // near and a far band; for example, min 2 and detection 6 give a middle of 4.
            float middle = table.PillarMinRange + (table.PillarDetectionRange - table.PillarMinRange) * 0.5f;
            // This mesh uses Unity's sine/cosine conventions: Z is angle 0, +X is
            // angle 90 and -X is angle -90. The table transform gives the exact parent orientation.
            float parentAngle = UnityEngineExtensions.AngleWithDir(table.transform.forward,
                Global.CardinalPointDirs[0, 0], Vector3.up);
            // Brings the angle into 0 to 360, so an angle of -30 becomes 330.
            if (parentAngle < 0f) parentAngle += 360f;
            // Maps the loop offset to a colour index; offsets 1 and 2 are swapped, so the quadrant
            // at offset 1 uses CardinalColors[2] and the one at offset 2 uses CardinalColors[1].
            int[] physicalCardinals = { 0, 2, 1, 3 };
            for (int offset = 0; offset < 4; offset++)
            {
                // Each quadrant spans 90 degrees centred on the table's facing plus offset times
                // 90; with parentAngle 10, offset 0 spans -35 to 55 and offset 3 spans 235 to 325.
                float start = parentAngle - 45f + offset * 90f;
                float end = parentAngle + 45f + offset * 90f;
                int cardinal = physicalCardinals[offset];
                // The inner band runs from PillarMinRange to the middle with near opacity, and the
                // outer band from the middle to PillarDetectionRange with far opacity, giving
                // eight regions in all.
                CreateRegion(parent, cardinal, "Perto", start, end, table.PillarMinRange, middle, EnchantingVisualizerModule.NearOpacity);
                CreateRegion(parent, cardinal, "Longe", start, end, middle, table.PillarDetectionRange, EnchantingVisualizerModule.FarOpacity);
            }
        }

        private static void CreateRegion(Transform parent, int cardinal, string distance, float startAngle,
            float endAngle, float innerRadius, float outerRadius, float opacity)
        {
            // Named from the colour index and band label, for example "Setor_2_Longe".
            var region = new GameObject("Setor_" + cardinal + "_" + distance);
            region.transform.SetParent(parent, false);
            var mesh = region.AddComponent<MeshFilter>();
            // Every region gets its own mesh, and the band's opacity travels as the vertex
            // colour's alpha.
            mesh.mesh = BuildSectorMesh(startAngle, endAngle, innerRadius, outerRadius,
                new Color(CardinalColors[cardinal].r, CardinalColors[cardinal].g, CardinalColors[cardinal].b, opacity));
            var renderer = region.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = GetMaterial();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        /// <summary>
        /// Builds a flat annular sector as a strip of 12 quads: 13 angle steps with an inner and an
        /// outer vertex each, so 26 vertices and 72 triangle indices; a 90-degree span gives a step
        /// of 7.5 degrees.
        /// </summary>
        private static Mesh BuildSectorMesh(float startAngle, float endAngle, float innerRadius, float outerRadius, Color color)
        {
            const int Segments = 12;
            var vertices = new Vector3[(Segments + 1) * 2];
            var colors = new Color[vertices.Length];
            int[] triangles = new int[Segments * 6];
            float step = (endAngle - startAngle) / Segments;
            for (int segment = 0; segment <= Segments; segment++)
            {
                float radians = (startAngle + step * segment) * Mathf.Deg2Rad;
                // Sine for X and cosine for Z put angle 0 on +Z and 90 on +X, matching the
                // convention noted in CreateSectors.
                var direction = new Vector3(Mathf.Sin(radians), 0f, Mathf.Cos(radians));
                int vertex = segment * 2;
                vertices[vertex] = direction * innerRadius;
                vertices[vertex + 1] = direction * outerRadius;
                colors[vertex] = color;
                colors[vertex + 1] = color;
                // The last angle step has no next pair to join, so it adds vertices but no
                // triangles.
                if (segment < Segments)
                {
                    int t = segment * 6;
                    // Each quad is two triangles: inner, outer and next inner, then outer, next
                    // outer and next inner.
                    triangles[t] = vertex;
                    triangles[t + 1] = vertex + 1;
                    triangles[t + 2] = vertex + 2;
                    triangles[t + 3] = vertex + 1;
                    triangles[t + 4] = vertex + 3;
                    triangles[t + 5] = vertex + 2;
                }
            }
            var mesh = new Mesh { name = "SetorDeEncantamento", vertices = vertices, colors = colors, triangles = triangles };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private static Material GetMaterial()
        {
            if (_material == null)
            {
                // Sprites/Default multiplies by vertex colour and blends alpha, which is how each
                // mesh's colour and opacity appear.
                _material = new Material(Shader.Find("Sprites/Default"));
                _material.name = "ColecaoDoViajante_EnchantmentSectorMaterial";
            }
            return _material;
        }
    }
}
