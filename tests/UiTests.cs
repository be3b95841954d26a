/*
 * Tests UI behaviour: toggle effects, the starmap log panel, comchannel tips fed by fuel warnings,
 * rising text, and localized text read from a language file. Components are assembled from bare
 * GameObjects. The object is often kept inactive while its fields are filled and activated
 * afterwards, so its start-up code finds them set. The localization test switches the working
 * directory and uses reflection to clear Localization's private static dict, and it restores both
 * in a finally block so that later tests read the normal table.
 */
using System.IO;
using System.Reflection;
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UiTests : GameTest
    {
        [Fact]
        public void ButtonFxTracksTheToggleAndPlaysTheClick()
        {
            var audio = new GameObject("Audio");
            audio.AddComponent<AudioSource>();
            var manager = audio.AddComponent<SolretorAudioManager>();
            // The default click clip has a length of 1, so there is a clip to play when the toggle
            // changes.
            manager.defaultButtonClick = new AudioClip { length = 1f };

            var go = new GameObject("Toggle");
            var animator = go.AddComponent<Animator>();
            var toggle = go.AddComponent<Toggle>();
            go.AddComponent<ButtonFx>().toggleIsOnAnimatorParameter = "on";

            // Setting isOn sets the animator bool and starts the audio without any RunFrames, so
            // the asserts show that both happen during the change itself.
            toggle.isOn = true;

            Assert.True(animator.GetBool("on"));
            Assert.True(audio.GetComponent<AudioSource>().isPlaying);
            Assert.Empty(errors);
        }

        [Fact]
        public void LogOpensForABadLineAndAnAutoOpenEntry()
        {
            var go = new GameObject("Log panel");
            // The panel stays inactive until its text, scroll rect and expand toggle are assigned.
            go.SetActive(false);
            var log = go.AddComponent<StarmapLogPanelUI>();
            log.text = go.AddComponent<Text>();
            log.scrollRectForText = new GameObject("Scroll", typeof(RectTransform)).AddComponent<ScrollRect>();
            log.expandToggle = new GameObject("Expand").AddComponent<Toggle>();
            go.SetActive(true);
            RunFrames(1);

            // A Bad line must switch the expand toggle on and set the scroll rect's height to
            // expandedHeight at once.
            StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Bad, "Hull breach");
            Assert.True(log.expandToggle.isOn);
            Assert.Equal(log.expandedHeight, ((RectTransform)log.scrollRectForText.transform).sizeDelta.y);

            log.expandToggle.isOn = false;
            // With the toggle closed again, a log entry added with autoOpen must reopen it after a
            // frame.
            new GameObject("POI FSM").AddComponent<PlayMakerFSM>().Fsm.AddState("Log",
                new StarmapLogAddEntry { texts = new FsmString[] { "A derelict" }, autoOpen = true });
            RunFrames(1);
            Assert.True(log.expandToggle.isOn);
            Assert.Empty(errors);
        }

        [Fact]
        public void LowFuelReachesTheComchannelOnceWhileTipsAreOn()
        {
            // Three fuel counts as low, so the warnings report low fuel on every frame.
            NewPlayerData().Fuel.Add(3, "found");
            var comtip = new GameObject("Comchannel tip").AddComponent<ComchannelTip>();
            var fsm = comtip.Fsm;
            // The main state dequeues the next tip and moves to Low fuel on the low fuel event,
            // and a click returns it to the main state.
            fsm.Fsm.AddState(ComchannelTip.MAIN_STATE, new DequeueNextComtip
            {
                storeFsmEvent = new FsmString(), storeCustomTipText = new FsmString(), storeCustomTipHelpPage = new FsmString(),
            }).AddTransition("low fuel", "Low fuel");
            fsm.Fsm.AddState("Low fuel").AddTransition("click", ComchannelTip.MAIN_STATE);
            var go = new GameObject("Warnings");
            go.SetActive(false);
            var warnings = go.AddComponent<WarningsVisualizer>();
            foreach (var g in new[] { warnings.fuel, warnings.organics, warnings.explosives, warnings.exotics, warnings.synthetics, warnings.metals })
            {
                g.leak = new GameObject(); g.low = new GameObject(); g.almostFull = new GameObject();
                g.full = new GameObject(); g.none = new GameObject();
            }
            warnings.intrudersOnBoard = warnings.intrudersIncoming = warnings.enemyShipsPresent = warnings.nukeIncoming = new GameObject();
            warnings.bossWeaponGroup.group = new GameObject();
            warnings.enemyWarpGroups = warnings.enemySelfDestructGroups = new WarningsVisualizer.EnemyWarpGroup[0];

            // The warnings notify on every frame the fuel stays low.
            Settings.ShowTips = false;
            go.SetActive(true);
            RunFrames(2);
            // While tips are off, two frames pass with the FSM left in the main state; once tips
            // are on it reaches Low fuel, and after the click it stays in the main state for three
            // frames although the fuel is still low.
            var stateWhileOff = fsm.ActiveStateName;
            Settings.ShowTips = true;
            RunFrames(2);
            Assert.Equal(ComchannelTip.MAIN_STATE, stateWhileOff);
            Assert.Equal("Low fuel", fsm.ActiveStateName);
            fsm.SendEvent("click");
            RunFrames(3);
            Assert.True(comtip.IsInMainState);
            Assert.Empty(errors);
        }

        [Fact]
        public void SpawnedRisingTextRisesAboveTheUiFadesAndGoes()
        {
            var canvas = new GameObject("Canvas").AddComponent<UICanvas>();
            canvas.textAboveUIContainer = new GameObject("Texts above UI").transform;
            var fuel = new GameObject("Fuel");
            // The target starts at y 4, which the expected height of the text is measured from.
            fuel.transform.position = new Vector3(3, 4, 0);
            var fsm = new GameObject("Event").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Tell", new SpawnRisingText
            {
                text = new FsmString { Value = "+5 fuel" }, color = new FsmColor { Value = Color.green },
                target = new FsmGameObject { Value = fuel }, space = RisingText.Space.UI,
            });
            RunFrames(1);
            var text = canvas.textAboveUIContainer.GetComponentInChildren<Text>();
            RunFrames(45);

            Assert.Equal("+5 fuel", text.text);
            Assert.Equal(0.5f, text.color.a, 0.02f);
            // After 45 frames the text is expected at half alpha, within 0.02, and at a y of about
            // 34, within 1; after 50 more frames the container must be empty.
            Assert.Equal(4f + 40f * 0.75f, text.transform.position.y, 1f);
            RunFrames(50);
            Assert.Equal(0, canvas.textAboveUIContainer.childCount);
            Assert.Empty(errors);
        }

        [Fact]
        public void TextsComeFromTheLanguageTableInTheWorkingDirectory()
        {
            // A folder whose lang_base.txt has rows; the table is read once, so it is read again here and after.
            var dict = typeof(Localization).GetField("dict", BindingFlags.NonPublic | BindingFlags.Static);
            var shipped = Directory.GetCurrentDirectory();
            // The file has a header row starting with #, a row translating Start game, and a row
            // with a singular|plural pair, all split by tabs.
            File.WriteAllLines(Path.Combine(dataPath, "lang_base.txt"), new[] { "#id\tsource\ttranslation", "1\tStart game\tSpiel starten", "2\tship|ships\tSchiff|Schiffe" });
            Directory.SetCurrentDirectory(dataPath);
            // Clearing dict makes Localization read the table again from the new working
            // directory.
            dict.SetValue(null, null);
            try
            {
                var text = new GameObject("Start button").AddComponent<Text>();
                text.text = "Start game";
                text.gameObject.AddComponent<LocalizedText>();
                RunFrames(1);
                Assert.Equal("Spiel starten", text.text);
                // A count of 3 selects the plural form of the pair.
                Assert.Equal("3 Schiffe", Localization.TT(3, "ship|ships"));
            }
            finally
            {
                Directory.SetCurrentDirectory(shipped);
                // Clearing dict again makes the next lookup read from the restored directory and
                // not from the test's table.
                dict.SetValue(null, null);
            }
            Assert.Empty(errors);
        }
    }
}
