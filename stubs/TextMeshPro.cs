// Stand-in for TextMeshPro: texts, the input field with its character filter, and font assets
// whose atlas holds a fixed set of characters.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        private string m_text;
        public string text { get => m_text; set => m_text = value; }
        public void SetText(string sourceText) { m_text = sourceText; }
    }

    public class TMP_InputField : MonoBehaviour
    {
        public enum CharacterValidation { None, Alphanumeric }

        private string m_Text = "";
        public TMP_Text textComponent;
        public CharacterValidation characterValidation;

        /// <summary>What was typed; the text component shows it.</summary>
        public string text
        {
            get => m_Text;
            set { m_Text = value ?? ""; if (textComponent != null) textComponent.text = m_Text; }
        }

        /// <summary>Typed characters; any validation but None keeps only ASCII letters, digits and spaces.</summary>
        public void Append(string input)
        {
            if (characterValidation != CharacterValidation.None)
                input = new string(input.Where(c => c == ' ' || c < 128 && char.IsLetterOrDigit(c)).ToArray());
            text = m_Text + input;
        }
    }

    public enum AtlasPopulationMode { Static, Dynamic }

    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>The characters that the atlas holds.</summary>
        public string characters = "";
        public List<TMP_FontAsset> fallbackFontAssetTable;
        public FaceInfo faceInfo;
        public int atlasPadding;
        private GlyphRenderMode m_AtlasRenderMode = GlyphRenderMode.SDFAA;
        public GlyphRenderMode atlasRenderMode => m_AtlasRenderMode;
        public Material material;
        public Texture2D atlasTexture;

        /// <summary>
        /// Only this asset's own characters are checked; searchFallbacks and tryAddCharacter are
        /// ignored, unlike TextMeshPro, which can search fallback assets and add glyphs to a
        /// dynamic atlas.
        /// </summary>
        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false) => characters.IndexOf(character) >= 0;

        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode,
            int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic, bool enableMultiAtlasSupport = true)
        {
            return new TMP_FontAsset
            {
                name = font.name, faceInfo = new FaceInfo { pointSize = samplingPointSize }, atlasPadding = atlasPadding,
                m_AtlasRenderMode = renderMode, atlasTexture = new Texture2D(atlasWidth, atlasHeight),
            };
        }
    }

    public static class ShaderUtilities
    {
        public static int ID_MainTex = 1;
    }
}
