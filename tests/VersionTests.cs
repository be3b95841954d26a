/*
 * Checks version handling: GameLinksUI replaces [version] in its text with the app version
 * followed by a plus sign, and incrementing a Version of 999.999.999 throws.
 */
using System;
using SOLRETOR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class VersionTests : GameTest
    {
        [Fact]
        public void VersionTextOfAHomeBuildGetsAPlus()
        {
            var go = new GameObject("Links");
            var links = go.AddComponent<GameLinksUI>();
            links.versionText = new GameObject("Version").AddComponent<Text>();
            links.versionText.text = "v[version]";
            links.websiteButton = new GameObject("Website").AddComponent<Button>();

            RunFrames(1);

            Assert.Equal("v" + GameVersionManager.AppVersion + "+", links.versionText.text);
        }

        [Fact]
        public void VersionCannotGrowPastMajor999()
        {
            var v = new GameVersionManager.Version(999, 999, 999);
            // The increment is expected to throw Exception because the major part cannot go past
            // 999.
            Assert.Throws<Exception>(() => v++);
        }
    }
}
