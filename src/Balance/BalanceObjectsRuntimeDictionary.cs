/*
 * Maps balance assets to and from string ids and names, and is loaded as a Resources asset named
 * after the class. Three parallel serialized lists hold the names, ids and objects.
 * CheckDictionary builds the lookup dictionaries lazily on the first query and reuses them
 * afterwards, so later edits to the lists on the same instance are not seen by lookups.
 */
using Logs;
using System.Collections.Generic;
using UnityEngine;

namespace Balance {
    public class BalanceObjectsRuntimeDictionary : ScriptableObject, IBalanceObjectsDictionary {
        [SerializeField]
        private List<string> Names;

        [SerializeField]
        private List<string> Guilds;

        [SerializeField]
        private List<BalanceObject> Objects;

        private Dictionary<string, BalanceObject> ObjectsByGuids;
        private Dictionary<BalanceObject, string> GuidsByObjects;
        private Dictionary<BalanceObject, string> NameByObjects;

        public static BalanceObjectsRuntimeDictionary Load() {
            return Resources.Load<BalanceObjectsRuntimeDictionary>(nameof(BalanceObjectsRuntimeDictionary));
        }

        public string GetGuid(BalanceObject obj) {
            // Unity's overloaded bool test also treats destroyed objects as null.
            if(!obj) {
                return null;
            }

            CheckDictionary();

            return GuidsByObjects.TryGetOrDefault(obj);
        }

        public string GetName(BalanceObject obj) {
            if(!obj) {
                return null;
            }

            CheckDictionary();

            return NameByObjects.TryGetOrDefault(obj);
        }

        public BalanceObject Get(string guid) {
            CheckDictionary();

            return ObjectsByGuids.TryGetOrDefault(guid);
        }

        public T Get<T>(string guid) where T : BalanceObject {
            // Returns null and logs an error both when the id is unknown and when the found object
            // is of another type.
            T val = Get(guid) as T;
            if (!val)
                Logger.Log.e("Failed to find object by guid {0} and type {1}", new object[2] {
                    guid,
                    typeof (T).FullName
                });
            return val;
        }

        /// <summary>
        /// Returns a new list on each call, in serialized order, holding every object that casts to
        /// T.
        /// </summary>
        public List<T> Get<T>() where T : BalanceObject {
            CheckDictionary();

            var result = new List<T>();

            foreach(var o in Objects) {
                var r = o as T;
                if (r) {
                    result.Add(r);
                }
            }

            return result;
        }

        private void CheckDictionary() {
            if(ObjectsByGuids == null) {
                ObjectsByGuids  = new Dictionary<string, BalanceObject>();
                GuidsByObjects  = new Dictionary<BalanceObject, string>();
                NameByObjects   = new Dictionary<BalanceObject, string>();

                int i = 0;
                // Entry i of Objects pairs with Guilds[i] and Names[i], so Guilds and Names need
                // at least as many entries as Objects, in the same order. A duplicate id or a
                // duplicate object makes Add throw.
                foreach(var obj in Objects) {
                    ObjectsByGuids.Add(Guilds[i], obj);
                    GuidsByObjects.Add(obj, Guilds[i]);
                    NameByObjects.Add(obj, Names[i]);
                    i++;
                }
            }
        }
    }
}
