using System.Collections.Generic;

namespace SOLRETOR
{
    /// <summary>
    /// ES2 calls for values kept outside savegames, such as the permanent unlock lists, where a
    /// value never saved is normal.
    /// </summary>
    public static class SolretorES2
    {
        /// <summary>
        /// The saved value, or default(T) when nothing is saved at path.
        /// </summary>
        public static T LoadOrDefault<T>(string path)
        {
            return ES2.Exists(path) ? ES2.Load<T>(path) : default(T);
        }

        /// <summary>
        /// Whether the list saved at path holds item; false when no list is saved.
        /// </summary>
        public static bool ListContains<T>(string path, T item)
        {
            return ES2.Exists(path) && ES2.LoadList<T>(path).Contains(item);
        }

        /// <summary>
        /// Adds item to the list saved at path, creating the list. An item already in the list is
        /// not added again.
        /// </summary>
        public static void ListAdd<T>(string path, T item)
        {
            List<T> list = ES2.Exists(path) ? ES2.LoadList<T>(path) : new List<T>();
            if (list.Contains(item)) return;
            list.Add(item);
            ES2.Save(list, path);
        }
    }
}
