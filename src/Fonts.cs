using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;

namespace GermanTranslation
{
    /// <summary>
    /// TextMeshPro renders glyphs from a prebuilt atlas, so characters the translation
    /// needs (ß, €) must be in the atlas or every text using that font drops them.
    /// Font assets that lack them get a dynamic fallback asset built from the game's own font.
    /// </summary>
    internal static class Fonts
    {
        /// <summary>
        /// Glyphs checked in every TMP font asset; any that are missing trigger a fallback.
        /// </summary>
        private const string Needed = "äöüÄÖÜß€";
        private static readonly HashSet<int> done = new HashSet<int>();
        private static readonly Dictionary<string, TMP_FontAsset> fallbacks = new Dictionary<string, TMP_FontAsset>();

        public static void Apply()
        {
            // The game's terminal font supplies the missing glyphs.
            var source = Resources.FindObjectsOfTypeAll<Font>().FirstOrDefault(f => f.name == "3270-Regular");

            var notes = new List<string>();
            foreach (var asset in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                // Each asset is checked once per session, and the fallbacks this class creates are
                // never checked themselves.
                if (fallbacks.ContainsValue(asset) || !done.Add(asset.GetInstanceID())) continue;
                var missing = new string(Needed.Where(c => !asset.HasCharacter(c, false, false)).ToArray());
                if (missing.Length == 0) continue;

                // Without the source font nothing can be added, and the asset is still marked
                // done, so it is not retried on later sweeps.
                if (source == null) { notes.Add(asset.name + " lacks '" + missing + "' (no source font)"); continue; }
                var fallback = FallbackFor(source, asset);
                if (fallback == null) continue;
                if (asset.fallbackFontAssetTable == null) asset.fallbackFontAssetTable = new List<TMP_FontAsset>();
                // Inserted at position 0 so the German glyphs are found before any existing
                // fallback.
                if (!asset.fallbackFontAssetTable.Contains(fallback)) asset.fallbackFontAssetTable.Insert(0, fallback);
                notes.Add(asset.name + " lacks '" + missing + "' -> " + fallback.name);
            }
            if (notes.Count > 0) Plugin.Log.LogInfo("fonts: " + string.Join("; ", notes));
        }

        private static TMP_FontAsset FallbackFor(Font source, TMP_FontAsset like)
        {
            // Point size rounded and at least 8; for example 7.4 becomes 8.
            var size = Mathf.Max(8, Mathf.RoundToInt(like.faceInfo.pointSize));
            var padding = like.atlasPadding > 0 ? like.atlasPadding : 9;
            var mode = like.atlasRenderMode;
            // One fallback per combination of size, padding, render mode and material, so assets
            // that look alike share an atlas.
            var key = size + "/" + padding + "/" + mode + "/" + (like.material != null ? like.material.shader.name : "-") + "/" + like.material?.GetInstanceID();
            if (fallbacks.TryGetValue(key, out var cached) && cached != null) return cached;

            // Created as SDFAA and then switched, since CreateFontAsset is called with a fixed
            // mode here.
            var asset = TMP_FontAsset.CreateFontAsset(source, size, padding, GlyphRenderMode.SDFAA, 1024, 1024, AtlasPopulationMode.Dynamic, true);
            if (asset == null) return null;
            asset.name = "GermanTranslation " + like.name;
            if (mode != GlyphRenderMode.SDFAA)
                AccessTools.Field(typeof(TMP_FontAsset), "m_AtlasRenderMode")?.SetValue(asset, mode);
            // The fallback uses a copy of the original material with its own atlas.
            if (like.material != null)
            {
                var material = new Material(like.material) { name = asset.name + " Material" };
                // The copied material must point at the new atlas, or it would sample the original
                // font's texture.
                material.SetTexture(ShaderUtilities.ID_MainTex, asset.atlasTexture);
                asset.material = material;
            }
            // Kept across scene loads because the cache and the fallback tables still refer to it.
            UnityEngine.Object.DontDestroyOnLoad(asset);
            fallbacks[key] = asset;
            return asset;
        }
    }
}
