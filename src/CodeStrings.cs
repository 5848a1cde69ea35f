/*
 * Load merges JSON tables of the form {method key: {English literal: replacement}} into map. Patch
 * then resolves each method key to reflected methods, records their table in byMethod and attaches
 * a Harmony transpiler. While a method is patched, the transpiler swaps the operand of each ldstr
 * whose literal is a key of that method's table, so the same literal in other methods stays
 * untouched. Load must run before Patch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Newtonsoft.Json.Linq;

namespace GermanTranslation
{
    /// <summary>
    /// Literal strings inside game methods (string concatenation, RPC-triggered messages,
    /// joined lists) are invisible to everything else, so they are matched by IL and rewritten.
    /// Each string is looked up only in the method it is listed under.
    /// </summary>
    internal static class CodeStrings
    {
        private static readonly Dictionary<string, Dictionary<string, string>> map = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Resolved method to its table. Overloads or constructors that share one key share one
        /// table, and the transpiler only receives the method, so it needs this index.
        /// </summary>
        private static readonly Dictionary<MethodBase, Dictionary<string, string>> byMethod = new Dictionary<MethodBase, Dictionary<string, string>>();
        public static int Patched;

        public static void Load(string path)
        {
            var json = DataFiles.Read(path);
            if (json == null)
            {
                Plugin.Log.LogWarning("Missing " + path);
                return;
            }
            foreach (var entry in JObject.Parse(json))
            {
                // Keys beginning with an underscore are skipped, as are non-object values here and
                // non-string values below.
                if (entry.Key.StartsWith("_")) continue;
                if (!(entry.Value is JObject methods)) continue;
                // A method key repeated in a later file extends the existing table. A repeated
                // literal overwrites the earlier replacement.
                if (!map.TryGetValue(entry.Key, out var table)) map[entry.Key] = table = new Dictionary<string, string>();
                foreach (var e in methods)
                {
                    if (e.Value.Type != JTokenType.String) continue;
                    table[e.Key] = (string)e.Value;
                }
            }
        }

        // Keys look like "Namespace.Type/Nested::Method"; "Namespace.Owner/<Method>d__*::MoveNext"
        // finds the compiler-generated nested class whose name starts with the part before the '*'.
        private static Type FindType(string typeName)
        {
            // Example: for "Ns.Owner/<Run>d__*", slash sits before "<Run>" and owner resolves from
            // "Ns.Owner". The prefix is "<Run>d__", without the star, and the first nested type
            // whose name starts with it is returned.
            var star = typeName.IndexOf("d__*", StringComparison.Ordinal);
            if (star < 0)
                return AccessTools.TypeByName(typeName);
            var slash = typeName.LastIndexOf('/', star);
            var owner = AccessTools.TypeByName(typeName.Substring(0, slash).Replace('/', '+'));
            var prefix = typeName.Substring(slash + 1, star + 3 - slash - 1);
            return owner == null ? null : owner.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(t => t.Name.StartsWith(prefix, StringComparison.Ordinal));
        }

        public static void Patch(Harmony harmony)
        {
            var transpiler = new HarmonyMethod(AccessTools.Method(typeof(CodeStrings), nameof(CodeStrings.Transpiler)));
            foreach (var entry in map)
            {
                int i = entry.Key.LastIndexOf("::", StringComparison.Ordinal);
                if (i < 0) continue;
                string typeName = entry.Key.Substring(0, i);
                string methodName = entry.Key.Substring(i + 2);
                // A wildcard key is passed unchanged because FindType converts only its owner
                // part. Otherwise '/' becomes '+', the reflection separator for nested types.
                var type = FindType(typeName.IndexOf("d__*", StringComparison.Ordinal) >= 0 ? typeName : typeName.Replace('/', '+'));
                if (type == null)
                {
                    Plugin.Log.LogWarning("Type not found: " + entry.Key);
                    continue;
                }
                // ".ctor" selects instance constructors and ".cctor" static ones. Any other name
                // selects every non-abstract declared method of that name, so all overloads get
                // the same table.
                IEnumerable<MethodBase> targets =
                    methodName == ".ctor" ? AccessTools.GetDeclaredConstructors(type)
                    : methodName == ".cctor" ? AccessTools.GetDeclaredConstructors(type, true)
                    : AccessTools.GetDeclaredMethods(type).Where(m => m.Name == methodName && !m.IsAbstract).Cast<MethodBase>();
                foreach (var original in targets)
                {
                    // Registered before harmony.Patch because the transpiler runs inside that call
                    // and finds its table only through byMethod.
                    byMethod[original] = entry.Value;
                    try
                    {
                        harmony.Patch(original, transpiler: transpiler);
                        // Counts successful patches only; a failure is logged and the next target
                        // is still tried.
                        Patched++;
                    }
                    catch (Exception e) { Plugin.Log.LogError("Code patch " + entry.Key + ": " + e.Message); }
                }
            }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code, MethodBase original)
        {
            // Methods without a table pass through unchanged. Replacement needs an exact,
            // case-sensitive match of the whole literal.
            byMethod.TryGetValue(original, out var strings);
            foreach (var ci in code)
            {
                if (strings != null && ci.opcode == OpCodes.Ldstr)
                {
                    if (ci.operand is string s && strings.TryGetValue(s, out var target))
                        ci.operand = target;
                }
                yield return ci;
            }
        }
    }
}
