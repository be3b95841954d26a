/*
 * Provides a profile id that is loaded lazily from the profile save. When none is saved, 16
 * characters are drawn from a 64-character set and the result is saved.
 */
using System.Text;

namespace SOLRETOR
{
    public static class PlayerProfile
    {
        const string UID_PATH = "profile.es2?tag=uid";
        static string uid = null;
        public static string UID
        {
            get
            {
                if (uid == null && !LoadUID()) { GenAndSaveUID(); }
                return uid;
            }
        }

        static bool LoadUID()
        {
            if (!ES2.Exists(UID_PATH)) { return false; }
            uid = ES2.Load<string>(UID_PATH);
            return true;
        }
        static void GenAndSaveUID()
        {
            const string availableChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 16; i++) { sb.Append(availableChars[SolretorRandom.Range(0, availableChars.Length)]); }
            uid = sb.ToString();
            ES2.Save(uid, UID_PATH);
        }

        /// <summary>
        /// Writes the given id to the save only. The cached uid field is left unchanged, so UID
        /// keeps returning the old value in this session.
        /// </summary>
        public static void ReSaveUID(string uid)
        {
            ES2.Save(uid, UID_PATH);
        }
    }
}
