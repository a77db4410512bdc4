/*
 * Holds per-platform mirrors of stat values and achievement flags for subclasses. CreateCache
 * replaces both dictionaries, setting every configured stat to 0 and every achievement to false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SDK
{
    public abstract class ILocalCache
    {
        [SerializeField, HideInInspector]
        protected Dictionary<string, int> stats;
        [SerializeField, HideInInspector]
        protected Dictionary<Achievement, bool> achievements;


        protected void CreateCache (SDKSettings settings)
        {
            achievements = new Dictionary<Achievement, bool>();
            stats = new Dictionary<string, int>();


            // Null settings leave both dictionaries empty rather than null.
            if (settings == null)
                return;

            foreach (string statt in settings.Stats)
            {
                stats[statt] = 0;
            }

            foreach (Achievement ach in settings.Achievements)
            {
                // Add throws on a repeated achievement, while repeated stat names above simply
                // overwrite.
                achievements.Add(ach, false);
            }
        }

    }
}
