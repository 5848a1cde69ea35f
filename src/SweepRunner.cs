using System.Collections.Generic;
using UnityEngine;

namespace GermanTranslation
{
    /// <summary>
    /// Assets (terminal nodes, store catalog, HUD texts) appear after a scene has loaded,
    /// so each scene load schedules sweeps right away and after 1, 3 and 10 seconds.
    /// </summary>
    internal class SweepRunner : MonoBehaviour
    {
        private static SweepRunner instance;
        /// <summary>
        /// Sweep times in ascending order; only the first entry is checked.
        /// </summary>
        private readonly List<float> due = new List<float>();

        public static void Create()
        {
            // Hidden and not saved, so it stays out of the scene and survives loads.
            var go = new GameObject("GermanTranslation_Sweeper") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SweepRunner>();
        }

        public static void Schedule()
        {
            if (instance == null) return;
            float now = Time.unscaledTime;
            // A new scene load replaces the pending sweeps instead of adding to them.
            instance.due.Clear();
            instance.due.AddRange(new[] { now, now + 1f, now + 3f, now + 10f });
        }

        private void Update()
        {
            if (due.Count == 0 || Time.unscaledTime < due[0]) return;
            due.RemoveAt(0);
            // At most one sweep per frame, even if several times are past due.
            Plugin.RunSweep();
        }
    }
}
