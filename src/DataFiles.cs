using System.IO;
using System.Reflection;
using System.Text;

namespace GermanTranslation
{
    /// <summary>
    /// Translation files are read from the translations folder, then from the folder above it,
    /// and otherwise from the copies built into the DLL.
    /// </summary>
    internal static class DataFiles
    {
        private static bool reportedEmbedded;
        public static string Read(string path)
        {
            var name = Path.GetFileName(path);
            // For "mod/translations/x.json" the second choice is "mod/x.json". A path without a
            // directory falls back to the bare file name.
            var alongside = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(path)) ?? "", name);
            foreach (var file in new[] { path, alongside })
                if (File.Exists(file)) return File.ReadAllText(file, Encoding.UTF8);
            // No translations folder next to the mod: the dictionaries are built into the DLL.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("translations." + name))
            {
                // Null here makes the loaders log the file as missing.
                if (stream == null) return null;
                if (!reportedEmbedded) { Plugin.Log.LogInfo("translations folder not found, using the dictionaries built into the DLL"); reportedEmbedded = true; }
                using (var reader = new StreamReader(stream, Encoding.UTF8)) return reader.ReadToEnd();
            }
        }
    }
}
