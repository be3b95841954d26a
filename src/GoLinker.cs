/*
 * Saves references to scene GameObjects as hierarchy path strings through ES2 and restores them in
 * two phases. The static save methods write each object's path under a save key, using an empty
 * string for a null object. On load, an instance first reads those paths into its two
 * dictionaries. Later, the Link methods turn each path back into an object with GameObject.Find,
 * so a key must be loaded or set before it is linked. A missing key or an unresolved path is
 * logged and gives null instead of throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    public class GoLinker
    {
        /// <summary>
        /// Maps saveKeys to paths that are later linked up to their GO.
        /// </summary>
        private readonly Dictionary<string, string> pathMap;

        /// <summary>
        /// Maps saveKeys to lists of paths that are later linked up to their GOs.
        /// </summary>
        private readonly Dictionary<string, List<string>> pathMapList;

        public string fsmState;

        private static Converter<GameObject, string> vm;

        public GoLinker()
        {
            pathMap = new Dictionary<string, string>();
            pathMapList = new Dictionary<string, List<string>>();
        }

        public GoLinker(Dictionary<string, string> pathMap, string fsmState = null)
        {
            // The caller's dictionary is kept by reference, so later Load and Set calls add to
            // that same dictionary.
            this.pathMap = pathMap;
            pathMapList = new Dictionary<string, List<string>>();
            this.fsmState = fsmState;
        }

        // SAVE

        public static void SaveGoRef(ES2Writer w, GameObject go, string saveKey)
        {
            // An empty string marks a null reference. LinkGoRef turns it back into null without
            // logging an error.
            w.Write(go == null ? string.Empty : go.transform.GetPath(), saveKey);
        }

        public static void SaveGoRef<T>(ES2Writer w, T componentOnSavedGo, string saveKey) where T : Component
        {
            w.Write(componentOnSavedGo == null ? string.Empty : componentOnSavedGo.transform.GetPath(), saveKey);
        }

        public static void SaveGoRefList(ES2Writer w, List<GameObject> list, string saveKey)
        {
            // Null entries become empty strings so positions are preserved: [a, null, b] saves as
            // [pathA, "", pathB], and LinkGoRefList later returns three entries with null in the
            // middle.
            List<string> paths = list.ConvertAll(
                go => go != null ? go.transform.GetPath() : string.Empty);

            w.Write(paths, saveKey);
        }


        // LOAD, LINK

        public void LoadGoRef(ES2Reader r, string saveKey)
        {
            // Dictionary.Add throws if this saveKey was already loaded or set on this instance.
            pathMap.Add(saveKey, r.Read<string>(saveKey));
        }

        public void LoadGoRefList(ES2Reader r, string saveKey)
        {
            List<string> paths = r.ReadList<string>(saveKey);
            pathMapList.Add(saveKey, paths);
        }

        public GameObject LinkGoRef(string saveKey)
        {
            GameObject go = null;
            if (pathMap.TryGetValue(saveKey, out string goPath))

            {
                if (!string.IsNullOrEmpty(goPath))
                {
                    // GameObject.Find does not return inactive objects, so a path to a disabled
                    // object also lands in the error branch.
                    go = GameObject.Find(goPath);
                    if (go == null)
                    {
                        Debug.LogError("Scene path \"" + goPath + "\" for saveKey \"" + saveKey + "\" not found during Link. Skipping. (scene save problem?)");

                    }

                }
            }
            else
            {
                Debug.LogError("Save key \"" + saveKey + "\" not found during Link. Skipping. (saveKeys mismatch between Save and Load?)");

            }

            return go;
        }

        public T LinkGoRef<T>(string saveKey) where T : Component
        {
            GameObject go = LinkGoRef(saveKey);
            // Gives null both when the object is not found and when it lacks a component of type
            // T.
            return go != null ? go.GetComponent<T>() : default;
        }

        public List<GameObject> LinkGoRefList(string saveKey)
        {
            var goList = new List<GameObject>();
            if (pathMapList.TryGetValue(saveKey, out List<string> goPaths))
            {
                foreach (string goPath in goPaths)
                {
                    if (!string.IsNullOrEmpty(goPath))
                    {
                        GameObject go = GameObject.Find(goPath);
                        // A failed lookup still adds null, so the result stays index-aligned with
                        // the saved list.
                        goList.Add(go);

                        if (go == null)
                        {
                            Debug.LogError("Scene path \"" + goPath + "\" for saveKey \"" + saveKey + "\" not found during LinkList. Skipping. (scene save problem?)");

                        }
                    }
                    else
                    {
                        goList.Add(null);
                    }
                }

            }
            else
            {
                // An unknown key returns an empty list, not null.
                Debug.LogError("Save key \"" + saveKey + "\" not found during LinkList. Skipping. (saveKeys mismatch between Save and Load?)");
            }

            return goList;
        }


        public void SetPathMap(string saveKey, string path)
        {
            // The indexer overwrites an existing entry, unlike LoadGoRef, which throws on a
            // repeated key.
            pathMap[saveKey] = path;
        }

        public void SetPathMapListItem(string saveKey, List<string> paths)
        {
            pathMapList[saveKey] = paths;
        }
    }
}
