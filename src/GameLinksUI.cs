/*
 * Shows build details and a website button on a menu, and holds the version helpers the game
 * reads. GameLinksUI fills versionText once at Start by replacing its markers, and wires the
 * button only while enabled. GameVersionManager parses Application.version and the saved version
 * string into Version values, which compare through one packed number. It also reports the
 * platform and whether a store integration is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    public class GameLinksUI : MonoBehaviour
    {
        private const string WEBSITE_URL = "http://www.game-homepage.example/";
        public Button websiteButton;
        [Tooltip("In this textbox [os] and [version] markers are replaced. When running in editor or a build that is not made with BuildManager '+' is added to version")]
        public Text versionText;

        private void Start()
        {
            versionText.text = ReplaceVersionPlaceholders(versionText.text);
        }

        private void OnEnable()
        {
            // Added in OnEnable and removed in OnDisable, so toggling the object never stacks
            // duplicate handlers.
            websiteButton.onClick.AddListener(OpenWebsite);
        }

        private void OnDisable()
        {
            websiteButton.onClick.RemoveListener(OpenWebsite);
        }

        private void OpenWebsite()
        {
            Application.OpenURL(WEBSITE_URL); // no steam overlay
        }

        public static string ReplaceVersionPlaceholders(string template)
        {
            var os = GameVersionManager.ShortOsName;
            // Builds not made by the build manager get "+" appended to the version text.
            var version = GameVersionManager.AppVersion + (GameVersionManager.MadeWithBuildManager ? string.Empty : "+");
            // Every occurrence of each marker is replaced. For example, "v[version] [os]" with
            // version 0.41.2 and ShortOsName win64 becomes "v0.41.2 win64", or "v0.41.2+ win64"
            // outside a build-manager build.
            return template.Replace("[version]", version).Replace("[os]", os);
        }
    }

    public static class GameVersionManager
    {
        public struct Version : IComparable<Version>
        {
            /// <summary>
            /// Invalid is the all-zero version, so IsInvalid is also true for a parsed "0.0".
            /// </summary>
            public static readonly Version Invalid = new Version();

            public uint major, minor, release;

            public Version(uint major, uint minor, uint release)
            {
                this.major = major;
                this.minor = minor;
                this.release = release;
            }

            public static bool operator < (Version a, Version b)
            {
                return a.CompareTo(b) < 0;
            }

            public static bool operator > (Version a, Version b)
            {
                return a.CompareTo(b) > 0;
            }

            public static bool operator == (Version a, Version b)
            {
                return a.CompareTo(b) == 0;
            }

            public static bool operator != (Version a, Version b)
            {
                return a.CompareTo(b) != 0;
            }

            public static bool operator <= (Version a, Version b)
            {
                return a.CompareTo(b) <= 0;
            }

            public static bool operator >= (Version a, Version b)
            {
                return a.CompareTo(b) >= 0;
            }

            /// <summary>
            /// Carries overflow three digits per part: 1.2.999 becomes 1.3.0, 1.999.999 becomes
            /// 2.0.0, and going past 999.999.999 throws. a is a struct copy, so only the returned
            /// value carries the change.
            /// </summary>
            public static Version operator ++ (Version a)
            {
                a.release ++;
                if (a.release >= 1000)
                {
                    a.release = 0;
                    a.minor ++;
                    if (a.minor >= 1000)
                    {
                        a.minor = 0;
                        if (a.major < 999)
                            a.major ++;
                        else
                            throw new Exception("Can't increase major version over 999!");
                    }
                }
                return a;
            }

            public bool IsInvalid
            {
                get
                {
                    return this == Invalid;
                }
            }

            public override bool Equals(object obj)
            {
                if (!(obj is Version))
                    return false;

                return this == (Version) obj;
            }

            public override int GetHashCode()
            {
                // Equal versions pack to the same number, so hashing agrees with ==.
                return (int) AsOneNumber();
            }

            private uint AsOneNumber()
            {
                // Packs the parts into one base-1000 number, so 0.41.2 gives 41002. Ordering holds
                // while minor and release stay below 1000, and 999.999.999 still fits in an int.
                return major * 1000000 + minor * 1000 + release;
            }

            public int CompareTo(Version b)
            {
                return AsOneNumber().CompareTo(b.AsOneNumber());
            }

            public override string ToString()
            {
                // A zero release is omitted, so 1.3.0 prints "1.3", which TryParse reads back to
                // the same value.
                return major + "." + minor + (release > 0 ? "." + release : string.Empty);
            }

            public static bool TryParse(string version, out Version r)
            {
                var parts = version.Split('.');
                if (parts.Length != 2 && parts.Length != 3)
                {
                    r = new Version();
                    return false;
                }

                uint major, minor, release = 0;
                
                if (!uint.TryParse(parts[0], out major) || 
                    !uint.TryParse(parts[1], out minor) || 
                    parts.Length >= 3 && !uint.TryParse(parts[2], out release))
                {
                    r = new Version();
                    return false;
                }

                r = new Version
                {
                    major = major,
                    minor = minor,
                    release = release
                };
                return true;
            }
        }

        private const string VERSION_PATH = "game.es2?tag=version";

        public static Version AppVersion
        {
            get
            {
                Version result;
                return Version.TryParse(Application.version, out result) ? result : Version.Invalid;
            }
        }

        public static Version SaveVersion
        {
            get
            {
                // A stored version string wins. Without one, an existing permanent.txt marks an
                // older save. With neither, the unparsable "invalid" yields Version.Invalid.
                var s = ES2.Exists(VERSION_PATH) ? ES2.Load<string>(VERSION_PATH) : 
                    ES2.Exists("permanent.txt") ? "0.41.2" : // when we added version saving there was 0.41.2 released
                    "invalid";
                Version result;
                return Version.TryParse(s, out result) ? result : Version.Invalid;
            }
            set
            {
                ES2.Save(value.ToString(), VERSION_PATH);
            }
        }

        public static bool MadeWithBuildManager
        {
            get
            {
                // True when either the Steam or the GOG Galaxy manager is enabled.
                return !SteamManager.IsDisabled || !GogGalaxyManager.IsDisabled;
            }
        }
        public static string ShortOsName
        {
            get
            {
                // Checks run in order and the first match wins. Any string containing "win" counts
                // as Windows, and it is win64 only if it also contains "64".
                var os = SystemInfo.operatingSystem.ToLowerInvariant();
                if (os.Contains("win"))
                {
                    if (os.Contains("64"))
                        return "win64";
                    else
                        return "win32";
                }
                else if (os.Contains("osx"))
                {
                    return "osx";
                }
                else if (os.Contains("linux"))
                {
                    return "linux";
                }
                else
                {
                    return "unknown";
                }
            }
        }
    }
}
