/*
 * Drives the player's HUD panel every frame: it reads the local player's data and flagship, then
 * writes resources, health, shield, power, deflection and evasion into UI texts and tiled bars.
 * Each number goes through its own ResourceBlock, which remembers what it last showed. When the
 * number changes, the block rewrites the text, restarts a color flash and, if change reasons were
 * recorded, fires a rising text. Start must build the blocks and find the hover components before
 * Update runs. Tooltips are rebuilt only while hovered, all in the shared SolretorShared
 * StringBuilder. Menus, help and camera switching go through the attached PlayMaker FSM and camera
 * prefabs.
 */
namespace SOLRETOR.UI
{
    using static Ownership;
    using SOLRETOR;
    using SOLRETOR.PlaymakerAction;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;
    using UnityEngine.UI;


    /// <summary>
    /// Needs a PlayMakerFSM on the same object for menu and help calls. It also needs every
    /// serialized text field assigned, since Start reads each text's parent without null checks.
    /// </summary>
    public class PlayerPanel : MonoBehaviourExtended
    {
        /// <summary>
        /// Set in OnEnable and cleared in OnDisable, so it is null while the panel is disabled.
        /// OpenMenuAndChooseExitPanel checks it after waiting a frame for this reason.
        /// </summary>
        public static PlayerPanel Instance { get; private set; }


        public UnityEngine.UI.Text shipDeflection;
        public UnityEngine.UI.Text shipEvasion;
        [Tooltip("RectTransform width is set (= ship.health * tiledHealthBar.sprite.width)")]
        public UnityEngine.UI.Image tiledHealthBar;
        [Tooltip("PreferredWidth is set (= ship.maxHealth * tiledHealthBar.sprite.width)")]
        public UnityEngine.UI.LayoutElement tiledMaxHealthBar;
        [Tooltip("RectTransform width is set (= ship.shield * tiledShieldBar.sprite.width)")]
        public UnityEngine.UI.Image tiledShieldBar;
        [Tooltip("PreferredWidth is set (= ship.maxShield * tiledShieldBar.sprite.width)")]
        public UnityEngine.UI.LayoutElement tiledMaxShieldBar;
        /// <summary>
        /// Sampled horizontally at shield/maxShield by PrivateShow to tint the shield bar. The
        /// health bar is shown without a specter, so its color is never changed this way.
        /// </summary>
        public Texture2D shieldBarSpecter;
        /// <summary>
        /// One instance is spawned into healthPieceLostContainer for each hit point lost, placed at
        /// that point's slot along the health bar. Leaving the prefab unassigned skips the effect.
        /// </summary>
        public Transform healthPieceLostPrefab;
        public Transform healthPieceLostContainer;

        // resource/points texts
        public UnityEngine.UI.Text fuel;
        public UnityEngine.UI.Text organics;
        public UnityEngine.UI.Text explosives;
        public UnityEngine.UI.Text exotics;
        public UnityEngine.UI.Text synthetics;
        public UnityEngine.UI.Text metals;
        public UnityEngine.UI.Text credits;
        public UnityEngine.UI.Text repPoints;

        // ship value texts
        public UnityEngine.UI.Text health;
        public UnityEngine.UI.Text shield;
        public UnityEngine.UI.Text power;

        // continuous resource consumption and production texts
        public UnityEngine.UI.Text fuelCons;
        public UnityEngine.UI.Text organicsCons;
        public UnityEngine.UI.Text creditsCons;

        // research credits bonus
        public UnityEngine.UI.Text researchCreditsBonus;

        // ship value hovers
        public HoverableUI healthDetailsHover;
        public HoverableUI shieldDetailsHover;

        // positions of the rising texts shown on resource changes
        public GameObject fuelChangeShowPos;

        public GameObject organicsChangeShowPos;

        public GameObject explosivesChangeShowPos;

        public GameObject exoticsChangeShowPos;

        public GameObject syntheticsChangeShowPos;

        public GameObject metalsChangeShowPos;

        public GameObject creditsChangeShowPos;

        public GameObject repPointsChangeShowPos;

        public UnityEngine.UI.Button revisitPoiButton;


        /// <summary>
        /// The default is a flat zero curve, so with defaults the text stays at its normal color.
        /// The curve is evaluated at timer/animDuration, where 0 is the moment a value changed.
        /// </summary>
        public AnimationCurve changingAnim = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 0.0f);
        public Color textChangingColor = new Color(0.0f, 0.0f, 0.0f);
        public Color healthChangingColor = new Color(0.0f, 0.0f, 0.0f);
        public Color shieldChangingColor = new Color(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Copied into each ResourceBlock in Start, so later runtime changes don't reach existing
        /// blocks. It is also used as the lifetime of UI rising texts.
        /// </summary>
        public float animDuration = 1f;
        public float risingTextSpeed = 20;
        [Tooltip("if 0 then global size is used")]
        public int resouceChangeSize = 10;
        /// <summary>
        /// Separate lifetime and speed for the world-space health change number spawned over the
        /// player's fleet in Update.
        /// </summary>
        public float starmapHealthAnimDuration = 1f;
        public float starmapHealthRisingTextSpeed = 20;


        /// <summary>
        /// Found in Start on the parents of the fuel, organics, explosives, exotics, synthetics,
        /// metals and credits texts, in that order. SetResourceHovers fills their hover text.
        /// </summary>
        private HoverableUI fh = null;
        private HoverableUI oh = null;
        private HoverableUI eh = null;
        private HoverableUI xh = null;
        private HoverableUI sh = null;
        private HoverableUI mh = null;
        private HoverableUI ch = null;

        /// <summary>
        /// Found in Start on the parents of the fuelCons, organicsCons and creditsCons texts. Each
        /// shares its tooltip body with the matching resource hover.
        /// </summary>
        private HoverableUI fhc = null;
        private HoverableUI ohc = null;
        private HoverableUI chc = null;

        /// <summary>
        /// Found in Start on the parents of the deflection, evasion, power and research bonus
        /// texts. Update writes their text only while hovered.
        /// </summary>
        private HoverableUI deflectionHover = null;
        private HoverableUI evasionHover = null;
        private HoverableUI powerDetailsHover = null;
        private HoverableUI researchCreditsBonusHover = null;

        /// <summary>
        /// One block per displayed value. Each keeps its own last value and flash timer, so a block
        /// must not be shared between two texts.
        /// </summary>
        private ResourceBlock healthBlock;
        private ResourceBlock shieldBlock;
        private ResourceBlock powerBlock;
        private ResourceBlock creditsBlock;
        private ResourceBlock repBlock;
        private ResourceBlock fuelBlock;
        private ResourceBlock organicsBlock;
        private ResourceBlock exoticsBlock;
        private ResourceBlock explosivesBlock;
        private ResourceBlock syntheticsBlock;
        private ResourceBlock metalsBlock;

        /// <summary>
        /// Last values passed by reference to SetText for the deflection and evasion texts,
        /// alongside the new value.
        /// </summary>
        private float prevDeflectChance;
        private float prevEvasion;
        /// <summary>
        /// Starts at -1, so the first pass of the lost-piece loop spawns nothing and only records
        /// the current health.
        /// </summary>
        private int lastShipHealth = -1;
        /// <summary>
        /// Fire state seen at the previous 10-frame check. The internal view opens only when this
        /// goes from false to true.
        /// </summary>
        private bool lastOnFire;


        /// <summary>
        /// Help, menu and state queries all go through this FSM, using event names and its active
        /// state name.
        /// </summary>
        public PlayMakerFSM Fsm => this.GetCachedComponent<PlayMakerFSM>(true, false);


        /// <summary>
        /// Change detector and animator for one displayed value. It compares the current value and
        /// max against the last ones shown. On a difference it rewrites the text, resizes any bars,
        /// fires a rising text and resets its timer. On every frame it also lerps the text color,
        /// and the bar color if a specter is given, by the curve over the elapsed timer.
        /// </summary>
        class ResourceBlock
        {
            public int resouceChangeSize;
            public float animDuration;
            public UnityEngine.Color textChangingColor;
            public UnityEngine.AnimationCurve changingAnim;
            public float risingTextSpeed;
            public UnityEngine.Color barColor;

            private int lastValue;
            private int lastMaxValue;
            private float timer;


            /// <summary>
            /// The hard-coded values are immediately overwritten by the panel's inspector values.
            /// The exception is barColor, which stays white unless a color is passed in.
            /// </summary>
            public ResourceBlock(PlayerPanel ui, Color? barColor = null)
            {
                resouceChangeSize = 20;
                animDuration = 6f;
                textChangingColor = Color.green;
                changingAnim = AnimationCurve.Linear(0, 0, 1, 0);
                risingTextSpeed = 10;
                this.barColor = Color.white;
                // -1 means nothing shown yet. FireRaisingText returns early on a negative last
                // value, so the first display never fires a rising text.
                lastValue = -1;
                lastMaxValue = -1;

                resouceChangeSize = ui.resouceChangeSize;
                animDuration = ui.animDuration;
                textChangingColor = ui.textChangingColor;
                changingAnim = ui.changingAnim;
                risingTextSpeed = ui.risingTextSpeed;
                if (barColor != null) this.barColor = barColor.Value;
            }
            /// <summary>
            /// Update reads this before calling Show to compute the health delta, because Show
            /// overwrites it.
            /// </summary>
            public int LastValue => lastValue;
            public int LastMaxValue => lastMaxValue;

            /// <summary>
            /// Shows the resource's Total against its SoftMax. Its changeReasons list is emptied by
            /// FireRaisingText once a change is displayed.
            /// </summary>
            public bool Show(PlayerResource r, Text text, GameObject changeShowPos)
            {
                return PrivateShow(r.Total, r.SoftMax, 0, text, changeShowPos,
                    r.changeReasons, null, null, null, r.Name);
            }
            /// <summary>
            /// Values below the threshold are drawn red. For example, synthetics turn red below the
            /// module repair cost.
            /// </summary>
            public bool Show(PlayerResource r, Text text, GameObject changeShowPos, int ifCurValueLowerThanThisThenMakeItRed)
            {
                return PrivateShow(r.Total, r.SoftMax, ifCurValueLowerThanThisThenMakeItRed, text, changeShowPos,
                    r.changeReasons, null, null, null, r.Name);
            }
            /// <summary>
            /// Passes int.MaxValue as max, which PrivateShow treats as "no max", so only the value
            /// is shown.
            /// </summary>
            public bool Show(int curValue, Text text, GameObject changeShowPos, List<string> changeReasons, string name)
            {
                return PrivateShow(curValue, int.MaxValue, 0, text, changeShowPos,
                    changeReasons, null, null, null, name);
            }
            /// <summary>
            /// No reasons list is passed, so FireRaisingText never shows anything here; Update
            /// fires the health rising text itself. The bar gets curValue times the sprite width.
            /// </summary>
            public bool Show(int curValue, int maxValue, Text text, GameObject changeShowPos,
                Image bar, LayoutElement maxBar, Texture2D specter, string name)
            {
                return PrivateShow(curValue, maxValue, 0, text, changeShowPos,
                    null, bar, maxBar, specter, name);
            }
            /// <summary>
            /// Value and max only, with no bar and no rising text; used for power.
            /// </summary>
            public bool Show(int curValue, int maxValue, Text text, GameObject changeShowPos, string name)
            {
                return PrivateShow(curValue, maxValue, 0, text, changeShowPos,
                    null, null, null, null, name);
            }
            /// <summary>
            /// Returns true only on frames where the value or max differs from the last shown.
            /// Example: last shown 5/10, now 3/10 gives text "3 / 10", a rising "-2" if reasons
            /// exist, and timer reset to 0.
            /// </summary>
            private bool PrivateShow(int curValue, int maxValue, int ifCurValueLowerThanThisThenMakeItRed,
                Text text, GameObject changeShowPos, List<string> reasons, Image bar, LayoutElement maxBar,
                Texture2D specter, string name)
            {
                bool changed = false;
                // A null text disables the whole block, including the timer advance and color
                // updates.
                if (text != null)
                {
                    if (lastValue != curValue || lastMaxValue != maxValue)
                    {
                        // Runs before lastValue is updated so it still sees the old value. The
                        // name is passed lowercased, or null when empty.
                        FireRaisingText(changeShowPos, curValue, lastValue, reasons,
                                        !string.IsNullOrEmpty(name) ? SOLRETOR.UI.PlayerPanel.TT(name).ToLowerInvariant() : null);

                        // With threshold 3 and value 2 this gives "<color=red>2</color>". The
                        // default threshold of 0 reddens only negative values.
                        string curString =
                            curValue < ifCurValueLowerThanThisThenMakeItRed
                            ? "<color=red>" + curValue + "</color>"
                            : ("" + curValue);

                        // Shows "cur / max" unless max is the int.MaxValue sentinel.
                        text.text = maxValue != int.MaxValue 
                            ? curString + " / " + maxValue
                            : curString;

                        // Width is points times the sprite's pixel width. For example, 7 health
                        // with an 8-pixel sprite gives 56.
                        if (bar != null)
                            bar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, curValue * bar.sprite.rect.width);

                        if (maxBar != null)
                            maxBar.preferredWidth = maxValue * bar.sprite.rect.width;

                        // Resetting the timer restarts the flash: color is at curve(0) now and
                        // moves along the curve as timer grows toward animDuration.
                        timer = 0;
                        lastValue = curValue;
                        lastMaxValue = maxValue;
                        changed = true;
                    }
                    var vs = VisualSettings.Instance;
                    var defaultTextColor = vs != null ? vs.uiColor : Color.white;
                    // Runs every frame, not only on change, so the color keeps easing. Once timer
                    // passes animDuration, the curve's value beyond 1 sets the resting color.
                    text.color = Color.Lerp(defaultTextColor, textChangingColor, changingAnim.Evaluate(timer / animDuration));
                    if (bar != null && specter != null)
                    {
                        // The specter is sampled at the filled fraction. For example, shield 3 of
                        // 12 samples u = 0.25 on the texture's middle row.
                        var specterColor = specter.GetPixelBilinear((float)curValue / (float)maxValue, 0.5f);
                        bar.color = Color.Lerp(specterColor, barColor, changingAnim.Evaluate(timer / animDuration));
                    }
                    // Unscaled delta time keeps flashes running while game time is paused or
                    // scaled.
                    timer += Time.unscaledDeltaTime;
                }
                return changed;
            }

            /// <summary>
            /// Turns the accumulated change reasons into one deduplicated list and fires a UI
            /// rising text such as "+5 credits (a, b)". It fires only when the value changed and at
            /// least one reason exists.
            /// </summary>
            private void FireRaisingText(GameObject posGO, int value, int lastValue, List<string> reasons, string name)
            {
                if (lastValue < 0) return; // first time assignment like "=0" (ship health for example)

                string reasonsStr = "";
                if (reasons != null)
                {
                    // Deduplicates after TT, so reasons with the same resulting string merge.
                    // Order of first occurrence is kept.
                    var reasonsLocal = new List<string>();
                    foreach (string s in reasons)
                    {
                        string sLocal = SOLRETOR.UI.PlayerPanel.TT(s);
                        if (!reasonsLocal.Contains(sLocal))
                            reasonsLocal.Add(sLocal);
                    }
                    reasonsStr = string.Join(", ", reasonsLocal.ToArray());
                    // Clears the caller's list, so each reason is shown once. This happens even
                    // when the difference is zero.
                    reasons.Clear();
                }

                int diff = value - lastValue;
                if (diff != 0 && !string.IsNullOrEmpty(reasonsStr))
                {
                    var posOffs = new Vector2(0, 1);
                    // The "+0;-0" format gives "+4" for 4 and "-3" for -3, wrapped in a size tag
                    // of resouceChangeSize.
                    var resString = " <size=" + resouceChangeSize + ">" + diff.ToString("+0;-0")
                                    + (string.IsNullOrEmpty(name) ? string.Empty : (" " + name))
                                    + " (" + reasonsStr + ")</size>";
                    // Green for gains and red for losses, offset upward in UI space. Lifetime and
                    // speed come from the block's copied settings.
                    var solretorObj = RisingText.FireAndForget(posGO, Vector2.zero, resString,
                        (diff >= 0) ? Color.green : Color.red, RisingText.Space.UI, posOffs, true);
                    solretorObj.lifetime = animDuration;
                    solretorObj.speed = risingTextSpeed;
                }
            }
        }


        /// <summary>
        /// Blocks must exist before Update runs, so Start creates them first. It then takes hover
        /// components from each text's parent, hides the revisit button and calls Update once so
        /// values show on the first frame.
        /// </summary>
        void Start()
        {
            // Health and shield blocks get their own bar colors; the others keep white.
            healthBlock = new ResourceBlock(this, healthChangingColor);
            shieldBlock = new ResourceBlock(this, shieldChangingColor);
            powerBlock = new ResourceBlock(this);
            creditsBlock = new ResourceBlock(this);
            repBlock = new ResourceBlock(this);
            fuelBlock = new ResourceBlock(this);
            organicsBlock = new ResourceBlock(this);
            exoticsBlock = new ResourceBlock(this);
            explosivesBlock = new ResourceBlock(this);
            syntheticsBlock = new ResourceBlock(this);
            metalsBlock = new ResourceBlock(this);

            fh = fuel.transform.parent.GetComponent<HoverableUI>();
            oh = organics.transform.parent.GetComponent<HoverableUI>();
            eh = explosives.transform.parent.GetComponent<HoverableUI>();
            xh = exotics.transform.parent.GetComponent<HoverableUI>();
            sh = synthetics.transform.parent.GetComponent<HoverableUI>();
            mh = metals.transform.parent.GetComponent<HoverableUI>();
            ch = credits.transform.parent.GetComponent<HoverableUI>();
            fhc = fuelCons.transform.parent.GetComponent<HoverableUI>();
            ohc = organicsCons.transform.parent.GetComponent<HoverableUI>();
            chc = creditsCons.transform.parent.GetComponent<HoverableUI>();

            evasionHover = shipEvasion.transform.parent.GetComponent<HoverableUI>();
            deflectionHover = shipDeflection.transform.parent.GetComponent<HoverableUI>();
            powerDetailsHover = power.transform.parent.GetComponent<HoverableUI>();
            researchCreditsBonusHover = researchCreditsBonus.transform.parent.GetComponent<HoverableUI>();

            revisitPoiButton.gameObject.SetActive(false);

            Update();
        }
        /// <summary>
        /// Exits if there is no player data. Player resources, hover texts and the research bonus
        /// are shown even without a flagship. Everything after the flagship check needs a ship.
        /// </summary>
        void Update()
        {
            var pData = PerFrameCache.FindPlayerData(Owner.Me);
            if (pData == null) return;

            // player stuff
            creditsBlock.Show(pData.Credits, credits, creditsChangeShowPos, pData.creditsChangeReasons, tt("credits"));
            repBlock.Show(pData.RepPoints, repPoints, repPointsChangeShowPos, pData.repPointsChangeReasons, tt("fate points"));
            fuelBlock.Show(pData.Fuel, fuel, fuelChangeShowPos);
            organicsBlock.Show(pData.Organics, organics, organicsChangeShowPos);
            explosivesBlock.Show(pData.Explosives, explosives, explosivesChangeShowPos);
            exoticsBlock.Show(pData.Exotics, exotics, exoticsChangeShowPos);
            // Synthetics turn red below the module HP repair cost, and metals below the usual ship
            // HP repair cost.
            syntheticsBlock.Show(pData.Synthetics, synthetics, syntheticsChangeShowPos, WorldRules.RepairSkillEffects.moduleHpRepairCostSynthetics);
            metalsBlock.Show(pData.Metals, metals, metalsChangeShowPos, WorldRules.RepairSkillEffects.usualShipHpRepairCostMetals);

            // flagship stuff
            var ship = pData.Flagship;

            // Hover strings are built only while the pointer is on their element.
            if (healthDetailsHover != null && healthDetailsHover.hover)
                healthDetailsHover.hoverText = BuildHealthHoverTextLocalized(pData.Flagship);
            if (shieldDetailsHover != null && shieldDetailsHover.hover)
                shieldDetailsHover.hoverText = BuildShieldHoverText(pData.Flagship);
            if (deflectionHover != null && deflectionHover.hover)
                deflectionHover.hoverText = BuildDeflectionHover(ship);
            if (evasionHover != null && evasionHover.hover)
                evasionHover.hoverText = BuildEvasionHoverText(ship);
            if (powerDetailsHover != null && powerDetailsHover.hover)
                powerDetailsHover.hoverText = BuildPowerHoverText(ship);

            // Shown as "+N"; the same value feeds the bonus tooltip.
            int researchCreditsBonus = WorldRules.ScienceSkillEffects.EffectiveCreditsBonus(Owner.Me);
            this.researchCreditsBonus.text = "+" + researchCreditsBonus;
            if (researchCreditsBonusHover != null && researchCreditsBonusHover.hover)
                researchCreditsBonusHover.hoverText = BuildResearchCreditsBonusHover(researchCreditsBonus);

            // The revisit button, consumption rates, bars and fire check below all need a
            // flagship.
            if (ship == null) return;

            UpdateRevisitButton(revisitPoiButton, ship.Fleet);

            SetResourceHovers(ship, fh, oh, eh, xh, sh,
                mh, ch,
                fuelCons, organicsCons, creditsCons, fhc, ohc, chc);

            if (healthPieceLostPrefab != null)
            {
                int curHealth = ship.Health;
                // Example: last 10, now 7 spawns pieces at slots 9, 8 and 7, each at slot × sprite
                // width. A rise in health spawns nothing and only updates the stored value.
                while (lastShipHealth > curHealth)
                {
                    --lastShipHealth;
                    var piece = Instantiate(healthPieceLostPrefab, healthPieceLostContainer);
                    piece.localPosition = new Vector3(lastShipHealth * tiledHealthBar.sprite.rect.width, 0, 0);
                }
                lastShipHealth = curHealth;
            }

            shipDeflection.SetText(ship.deflectChance, ref prevDeflectChance, SolretorUtil.FormatChanceValue);
            // Evasion is displayed as 1 minus ship.Evasion.
            shipEvasion.SetText(1f - ship.Evasion, ref prevEvasion, SolretorUtil.FormatChanceValue);

            powerBlock.Show(ship.PowerUsefullyConsumedNow, ship.PowerCapacity,
                power, null, tt("power"));

            shieldBlock.Show(ship.shield.ShieldPoints, ship.shield.MaxShieldPoints,
                shield, null, tiledShieldBar, tiledMaxShieldBar, shieldBarSpecter, tt("shield"));

            // Captured before Show overwrites the block's last value.
            int lastHealth = healthBlock.LastValue;
            if (healthBlock.Show(ship.Health, ship.MaxHealth, health, null,
                                 tiledHealthBar, tiledMaxHealthBar, null, null))
            {
                int healthChange = ship.Health - lastHealth;
                // lastHealth >= 0 skips the very first display. The world-space number spawns at
                // the fleet's risingTextSpawnPos, or at the fleet object if that is unset.
                if (lastHealth >= 0 && healthChange != 0)
                {
                    var ps = PlayerFleet.Instance;
                    if (ps != null)
                    {
                        var target = (ps.risingTextSpawnPos != null) ? ps.risingTextSpawnPos : ps.gameObject;
                        var solretorObj = RisingText.FireAndForget(target,
                            healthChange.ToString("+0;-0"),
                            healthChange >= 0 ? Color.green : Color.red, RisingText.Space.World);
                        solretorObj.lifetime = starmapHealthAnimDuration;
                        solretorObj.speed = starmapHealthRisingTextSpeed;
                    }
                }
            }



            // Internal view auto-open on fire.
            if (Time.renderedFrameCount % 10 == 0)
            {
                // Checked only every 10th rendered frame. The view opens once when a fire starts;
                // while the fire keeps burning it is not reopened.
                var hull = (ship != null) ? ship.Fire : null;
                var fireNowBurning = (hull != null) && hull.IsOnFire();
                if (fireNowBurning && !lastOnFire)
                    OpenInternalView();
                lastOnFire = fireNowBurning;
            }

            // Quick select panel open on button press.
            if (QuickSelectPanel.ShouldOpenDueToButtonPress())
                QuickSelectPanel.Open();
        }
        /// <summary>
        /// The page variable is set before the event so it is already in place when the FSM handles
        /// "show help page".
        /// </summary>
        public void ShowHelp(string page)
        {
            Fsm.FsmVariables.GetFsmString("help page").Value = page;
            Fsm.SendEvent("show help page");
        }
        /// <summary>
        /// Does nothing if the internal view camera already exists. Otherwise it replaces the
        /// starmap camera prefab with the internal view one.
        /// </summary>
        public void OpenInternalView()
        {
            if (IntviewCamera.Instance != null) return;
            DestroyIfPresent.Do<CameraController>(WorldRules.StarmapCameraPrefab);
            CreateIfNeeded.Do<CameraController>(WorldRules.IntviewCameraPrefab);
        }
        /// <summary>
        /// Mirror of OpenInternalView. It also pans to the player fleet, closes the storage and
        /// quick select panels and clears the selection.
        /// </summary>
        public void OpenStarmapView()
        {
            if (StarmapCamera.Instance != null) return;
            DestroyIfPresent.Do<CameraController>(WorldRules.IntviewCameraPrefab);
            CreateIfNeeded.Do<CameraController>(WorldRules.StarmapCameraPrefab);

            var pf = PlayerFleet.Instance;
            pf.PanTo(true, true);

            StoragePanel.Close();
            QuickSelectPanel.Close();

            if (SelectionManager.Instance != null)
                SelectionManager.Instance.DeselectAll();
        }
        public void OpenMenu()
        {
            Fsm.SendEvent("MENU open");
        }
        public void OpenMenuExitPanel()
        {
            Fsm.SendEvent("MENU open EXIT");
        }
        /// <summary>
        /// Destroys the menu panel object directly rather than sending an FSM event.
        /// </summary>
        public void CloseMenu()
        {
            if (MenuPanel.Instance != null)
                Destroy(MenuPanel.Instance.gameObject);
        }

        /// <summary>
        /// These strings must match the FSM's state names exactly.
        /// </summary>
        public bool IsInMainState => Fsm.ActiveStateName == "State 1";
        public bool WarpMapOpen => Fsm.ActiveStateName == "Open warp map";



        /// <summary>
        /// Hooked to Application.wantsToQuit, where returning false cancels the quit. Quitting is
        /// allowed only when the menu is open and in a quittable state. Otherwise the exit panel is
        /// opened, either right away or through a coroutine when the menu isn't open yet.
        /// </summary>
        private bool WantsToQuit()
        {
            if (MenuPanel.Instance != null)
            {
                if (MenuPanel.Instance.IsInQuittableState)
                {
                    return true;
                }
                else
                {
                    OpenMenuExitPanel();
                    return false;
                }
            }
            else
            {
                StartCoroutine(OpenMenuAndChooseExitPanel());
                return false;
            }
        }
        /// <summary>
        /// Waits one frame, then goes through Instance because the panel may have been disabled in
        /// between.
        /// </summary>
        private IEnumerator OpenMenuAndChooseExitPanel()
        {
            yield return null;
            if (PlayerPanel.Instance != null)
                PlayerPanel.Instance.OpenMenuExitPanel();
        }
        /// <summary>
        /// Pairs with OnDisable so the quit hook and Instance exist only while the panel is
        /// enabled.
        /// </summary>
        void OnEnable()
        {
            Application.wantsToQuit += WantsToQuit;
            Instance = this;
        }

        void OnDisable()
        {
            Application.wantsToQuit -= WantsToQuit;
            Instance = null;
        }

        /// <summary>
        /// Lists hull max health, modules that are unpacked or unpacking with maxHealthAdd, slots
        /// with shipMaxHealthAdd, and permanent damage tokens. Every line ends in '\n', and the
        /// final ToString drops the last one.
        /// </summary>
        private static string BuildHealthHoverTextLocalized(Ship ship)
        {
            if (ship == null) return null;

            // The shared StringBuilder is handed out by SolretorShared. These builders start
            // appending at once, so they count on getting it empty.
            StringBuilder sb = SolretorShared.StringBuilder;
            sb.Append(TT("Ship hitpoints - can be repaired by crew and in stations")).Append('\n');

            sb.Append("  ").AppendFormat(TT("{0} ship hull (max health +{1})"), ship.displayName, ship.MaxHealthAdd).Append('\n');

            foreach (var m in ship.Modules)
            {
                // Packed modules count only while unpacking.
                if (m != null && (!m.IsPacked || m.IsUnpacking))
                {
                    if (m.maxHealthAdd != 0)
                        sb.Append("  ").Append(m.DisplayNameLocalized).Append(' ').AppendFormat(TT("(max health +{0})"), m.maxHealthAdd).Append('\n');
                }
            }

            foreach (var s in ship.ModuleSlotRoots)
            {
                if (s != null)
                {
                    var slot = s.Slot;
                    if (slot != null && slot.shipMaxHealthAdd != 0)
                        sb.Append("  ").Append(slot.DisplayNameLocalized).Append(' ').AppendFormat(TT("(max health +{0})"), slot.shipMaxHealthAdd).Append('\n');
                }
            }

            foreach (var t in ship.DamageTokens)
            {
                if (t != null && t.isPermanent)
                    sb.Append("  ").Append(t.DisplayNameLocalized).Append(' ').AppendFormat(TT("(max health -{0})"), t.damage).Append('\n');
            }

            return sb.ToString(0, sb.Length - 1);
        }
        private static string BuildShieldHoverText(Ship ship)
        {
            if (ship == null) return null;

            StringBuilder sb = SolretorShared.StringBuilder;
            // The header ends with two line breaks. headerLength records the builder length after
            // it, so an unchanged length later means no module line was added.
            sb.AppendLine(TT("Shield points - regenerated by shield modules")).Append('\n');
            int headerLength = sb.Length;

            foreach (var m in ship.Modules)
            {
                // Any packed module is skipped, including one that is unpacking.
                if (m == null || m.IsPacked) continue;
                if (m.maxShieldAdd != 0)
                    sb.Append("  ").Append(m.DisplayNameLocalized).Append(' ').AppendFormat(TT("(max shield +{0})"), m.maxShieldAdd).Append('\n');
            }

            if (sb.Length == headerLength)
            {
                sb.Append("  ").Append(TT("No shield modules")).Append('\n');
            }

            return sb.ToString(0, sb.Length - 1);
        }
        private static string BuildDeflectionHover(Ship ship)
        {
            if (ship == null) return null;

            StringBuilder sb = SolretorShared.StringBuilder;
            sb.Append(TT("Ship deflection - chance of beam and projectiles to deflect")).Append('\n');
            // deflectChance is a fraction truncated to a percent: 0.257 gives 25, shown "+25%".
            // The third format section prints zero as "+0".
            sb.Append("  ").AppendFormat(TT("{0} ship hull (deflection {1:+0;-0;+0}%)"), ship.displayName, (int)(ship.deflectChance * 100));
            // No trailing newline is appended here, so the whole string is returned.
            return sb.ToString();
        }
        private static string BuildEvasionHoverText(Ship ship)
        {
            if (ship == null) return null;

            StringBuilder sb = SolretorShared.StringBuilder;
            sb.Append(TT("Ship evasion - enemy shots deviate more from target")).Append('\n');

            // evasionPercentAdd is already a percent and is printed as-is, e.g. "+10%".
            sb.Append("  ").AppendFormat(TT("{0} ship hull (evasion {1:+0;-0;+0}%)"), ship.displayName, ship.evasionPercentAdd).Append('\n');

            foreach (var m in ship.Modules)
            {
                if (m != null)
                {
                    var bonus = m.ShipEvasionPercentBonus;
                    if (bonus != 0)
                        sb.Append("  ").Append(m.DisplayNameLocalized).Append(' ').AppendFormat(TT("(evasion {0:+0;-0;+0}%)"), bonus).Append('\n');
                }
            }

            return sb.ToString(0, sb.Length - 1);
        }
        /// <summary>
        /// Same layout as the evasion tooltip, using the hull's accuracyPercentAdd and each
        /// module's ShipAccuracyPercentBonus.
        /// </summary>
        public static string BuildAccuracyHoverText(Ship ship)
        {
            if (ship == null) return null;

            StringBuilder sb = SolretorShared.StringBuilder;
            sb.Append(TT("Shipwide accuracy bonus - makes weapons more accurate")).Append('\n');

            sb.Append("  ").AppendFormat(TT("{0} ship hull (accuracy {1:+0;-0;+0}%)"), ship.displayName, ship.accuracyPercentAdd).Append('\n');

            foreach (var m in ship.Modules)
            {
                if (m != null)
                {
                    var bonus = m.ShipAccuracyPercentBonus;
                    if (bonus != 0)
                        sb.Append("  ").Append(m.DisplayNameLocalized).Append(' ').AppendFormat(TT("(accuracy {0:+0;-0;+0}%)"), bonus).Append('\n');
                }
            }

            return sb.ToString(0, sb.Length - 1);
        }
        /// <summary>
        /// Returns an empty string, not null, when there is no ship or power distributor.
        /// </summary>
        private static string BuildPowerHoverText(Ship ship)
        {
            var powerDistributor = (ship != null) ? ship.PowerDistributor : null;
            if (powerDistributor == null) return string.Empty;

            StringBuilder sb = SolretorShared.StringBuilder;


            // LastPower is enumerated as provider–consumer pairs, one per connection. An empty
            // collection gives only the placeholder line.
            if (powerDistributor.LastPower.Count <= 0)
            {
                sb.Append(TT("No power providers or consumers")).Append('\n');
            }
            else
            {
                // Contains checks keep first-seen order and list a provider feeding several
                // consumers only once.
                var providers = new List<IPowerProvider>();
                var consumers = new List<IPowerConsumer>();

                // Gather unique providers and consumers that have a power connection between them.
                foreach (KeyValuePair<IPowerProvider, IPowerConsumer> pair in powerDistributor.LastPower)
                {
                    var provider = pair.Key;
                    var consumer = pair.Value;
                    if (provider != null && !providers.Contains(provider)) providers.Add(provider);
                    if (consumer != null && !consumers.Contains(consumer)) consumers.Add(consumer);
                }

                // "Max power production: X" from the ship's power capacity.
                sb.Append("<b>").AppendFormat(TT("Max power production: {0}"), ship.PowerCapacity).Append("</b>\n");

                // "  Name +Y" for each provider.
                foreach (IPowerProvider provider in providers)
                    sb.Append("  ").Append(provider.DisplayNameLocalized).Append(" +").Append(provider.PowerProduced).Append(' ').AppendFormat(TT("(max {0})"), provider.PowerCapacity).Append('\n');

                // *Consumption* numbers.
                int totalPowerConsumptionProposal = 0;
                int totalPowerConsumptionGiven = 0;

                // Accumulate totals for both the total consumption proposal and the power actually given (total of all consumers).
                foreach (var consumer in consumers)
                {
                    totalPowerConsumptionProposal += consumer.PowerConsumed;
                    totalPowerConsumptionGiven += consumer.PowerGiven;
                }

                // "Current power consumption: X" from the power usefully consumed now.
                sb.Append("<b>").AppendFormat(TT("Current power consumption: {0}"), ship.PowerUsefullyConsumedNow).Append("</b>\n");

                // "(power needed if all modules on: Y)"
                if (totalPowerConsumptionProposal != totalPowerConsumptionGiven)
                    sb.AppendFormat(TT("(power needed if all modules on: {0})"), totalPowerConsumptionProposal).Append('\n');

                // "  Name -Z" per consumer
                foreach (var consumer in consumers)
                {
                    // Given power is printed negated. "(needs N)" is added when a consumer
                    // received less than it asked for.
                    sb.Append("  ").Append(consumer.DisplayNameLocalized).Append(' ').Append(-consumer.PowerGiven, IntFormat.PlusMinus_ZeroIsMinus);
                    if (consumer.PowerGiven < consumer.PowerConsumed)
                        sb.Append(' ').AppendFormat(TT("(needs {0})"), consumer.PowerConsumed);
                    sb.Append('\n');
                }
            }

            // Drops the trailing newline; the length check keeps an empty builder from producing a
            // negative length.
            return sb.Length > 0 ? sb.ToString(0, sb.Length - 1) : string.Empty;
        }
        /// <summary>
        /// The bonus value comes from the caller. The lines list every living cached crew member
        /// with science above zero.
        /// </summary>
        private static string BuildResearchCreditsBonusHover(int researchCreditsBonus)
        {
            StringBuilder sb = SolretorShared.StringBuilder;

            sb.Append(TT("External research operations bonus")).Append('\n');
            sb.Append("<b>").AppendFormat(TT("Credits bonus given for researching planets, warplife, etc (sum of crew science skills): +{0}"), researchCreditsBonus).Append("</b>\n");

            foreach (var c in PerFrameCache.CachedCrewmembers)
            {
                if (c != null && !c.IsDead && c.skills.science > 0)
                    sb.Append("  ").Append(c.displayName).Append(" +").Append(c.skills.science).Append("\n");
            }

            return sb.ToString(0, sb.Length - 1);
        }

        /// <summary>
        /// Shows the revisit button only on the starmap with no event lock. It shows only for a
        /// scanned, discovered POI that is waiting for the player at the fleet's position, and
        /// keeps the button at the fleet's screen position.
        /// </summary>
        private static void UpdateRevisitButton(UnityEngine.UI.Button button, Fleet pFleet)
        {
            if (pFleet == null) return;

            Vector2 pPos = pFleet.transform.position;
            var starmapCam = StarmapCamera.Instance;
            POI showRevisitButtonFor = null;
            if (starmapCam != null && SolretorShared.eventLockHolder == null)
            {
                // Show revisit button only for a scanned and discovered POI at the fleet's position
                // that is waiting for the player.
                foreach (var poi in PerFrameCache.CachedPOIs)
                {
                    if (poi != null && poi.ScannedAndDiscovered && poi.IsWaitingForPlayer)
                    {
                        Vector2 poiPos = poi.transform.position;
                        // Positions closer than 0.01 world units count as the same spot; the first
                        // match wins.
                        if ((poiPos - pPos).magnitude < 0.01f)
                        {
                            showRevisitButtonFor = poi;
                            break;
                        }
                    }
                }
            }
            bool show = (showRevisitButtonFor != null);

            // Listeners are rebuilt only when the button turns on. The click handler captures the
            // POI found on that frame.
            if (button.gameObject.activeSelf != show)
            {
                button.gameObject.SetActive(show);
                if (show)
                {
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() =>
                    {
                        // Unpauses by setting timeScale to 1 before marking the visit pending.
                        if (SolretorTime.IsPaused) SolretorTime.timeScale = 1f;
                        showRevisitButtonFor.SetVisitIsPending();
                    });
                }
            }
            if (show)
            {
                // Show revisit button as a screen position in UI, not as a world position as markers.
                var rt = (button.transform as RectTransform);
                // WorldToScreenPoint measures y up from the bottom. Subtracting Screen.height
                // turns it into an offset from the top edge: height 1080 and y 800 give -280.
                // Dividing by UiScale converts pixels to UI units.
                Vector3 screenPosUp = starmapCam.targetCamera.WorldToScreenPoint(pPos);
                screenPosUp.y -= Screen.height;
                rt.anchoredPosition = screenPosUp / Settings.UiScale;
            }
        }
        /// <summary>
        /// Previous values for SetText of the consumption texts. Being static, they are shared by
        /// all panel instances.
        /// </summary>
        private static float pFuel;
        private static float pOrganics;
        private static float pCredits;
        /// <summary>
        /// Sums consumption (negated) and production over the ship's registered
        /// IResourcesPerDistance sources and scales them to per 100 range units. It writes the net
        /// fuel, organics and credits rates into the consumption texts, then fills whichever
        /// resource hovers are active.
        /// </summary>
        private static void SetResourceHovers(Ship ps, HoverableUI fh, HoverableUI oh, HoverableUI eh, HoverableUI xh, HoverableUI sh, HoverableUI mh, HoverableUI ch,
                                              UnityEngine.UI.Text fuelCons, UnityEngine.UI.Text organicsCons, UnityEngine.UI.Text creditsCons, HoverableUI fhc, HoverableUI ohc, HoverableUI chc)
        {
            if (ps == null) return;

            var consSum = new ResourceValueGroup();
            var prodSum = new ResourceValueGroup();

            var rs = ps.GetRegisteredChildren<IResourcesPerDistance>();
            foreach (var r in rs)
            {
                if (r as UnityEngine.Object != null)
                {
                    // && binds before ||, so a source counts when it is consuming, or when it is
                    // an engine module whose module is not packed.
                    if (r.IsConsumingPerDistance || r is EngineModule && !(r as EngineModule).Module.IsPacked)
                        consSum -= r.ConsumedPerDistance;

                    if (r.IsProducingPerDistance)
                        prodSum += r.ProducedPerDistance;
                }
            }

            // Scaling by 100 gives per-100-unit rates: 0.034 per unit becomes 3.4. The net gMin is
            // production plus the negated consumption, then rounded.
            consSum *= 100f;
            prodSum *= 100f;
            var gMin = consSum + prodSum;
            gMin.RoundSelf();

            // Achievements unlock at a net organics production of 10 and 60 per 100 range units.
            if (gMin.organics >= 10)
                SteamAchievements.Set(SteamAchievements.Enum.THE_GARDENING_DABBLER_1);
            if (gMin.organics >= 60)
                SteamAchievements.Set(SteamAchievements.Enum.THE_MASTER_ECOLOGIST_1);

            // A zero rate prints as "-0" for fuel and organics but "+0" for credits, via the third
            // format section.
            fuelCons.SetText(gMin.fuel, ref pFuel, f => f.ToString("+0;-0;-0"));
            organicsCons.SetText(gMin.organics, ref pOrganics, o => o.ToString("+0;-0;-0"));
            creditsCons.SetText(gMin.credits, ref pCredits, c => c.ToString("+0;-0;+0"));

            var sb = SolretorShared.StringBuilder;

            // Hovering either the resource text or its consumption text builds both strings, since
            // they share the same body. The hover texts use the unrounded scaled sums.
            if ((fh != null && fh.hover) || (fhc != null && fhc.hover))
            {
                string fuelStr = BuildResourceHoverTextLocalized(rs, consSum, prodSum, TT("Fuel"), g => g.fuel, false);
                fhc.hoverText = TT("Ship engine") + "\n" + fuelStr;
                fh.hoverText = fuelStr + "\n" + TT("(fuel is used by engines and warpdrive for moving)");
            }

            if ((oh != null && oh.hover) || (ohc != null && ohc.hover))
            {
                string organicsStr = BuildResourceHoverTextLocalized(rs, consSum, prodSum, TT("Organics"), g => g.organics, false);
                ohc.hoverText = TT("Life support") + "\n" + organicsStr;
                oh.hoverText = organicsStr + "\n" + TT("(organics are used for food and healing)");
            }

            if ((ch != null && ch.hover) || (chc != null && chc.hover))
            {
                string creditsStr = BuildResourceHoverTextLocalized(rs, consSum, prodSum, TT("Credits"), g => g.credits, true);
                chc.hoverText = TT("Continuous research") + "\n" + creditsStr;
                ch.hoverText = creditsStr + "\n" + TT("(XenoData is used as currency (credits))");
            }

            if (eh != null && eh.hover)
                eh.hoverText = BuildResourceHoverTextLocalized(rs, consSum, prodSum, TT("Explosives"), g => g.explosives, false) + "\n" + TT("(explosives are used as ammo)");

            if (xh != null && xh.hover)
                xh.hoverText = BuildResourceHoverTextLocalized(rs, consSum, prodSum, TT("Exotics"), g => g.exotics, false) + "\n" + TT("(exotics are most useful for upgrades, crafting and bartering)");

            if (sh != null && sh.hover)
            {
                // The note turns red when the ship's synthetics are below the repair cost; the
                // metals note works the same way.
                int repairCost = WorldRules.RepairSkillEffects.moduleHpRepairCostSynthetics;
                sh.hoverText = BuildResourceHoverTextLocalized(rs, consSum, prodSum, TT("Synthetics"), g => g.synthetics, false) + "\n" +
                               SolretorUtil.ColorWrap(string.Format(TT("(repairing 1 module hitpoint costs {0} synthetics)"), repairCost),
                                                 ps.Synthetics < repairCost ? "red" : null);
            }

            if (mh != null && mh.hover)
            {
                int repairCost = WorldRules.RepairSkillEffects.usualShipHpRepairCostMetals;
                mh.hoverText = BuildResourceHoverTextLocalized(rs, consSum, prodSum, TT("Metals"), g => g.metals, false) + "\n" +
                               SolretorUtil.ColorWrap(string.Format(TT("(repairing 1 ship HP with crew costs usually {0} metals)"), repairCost),
                                                 ps.Metals < repairCost ? "red" : null);
            }
        }
        /// <summary>
        /// The getter picks one resource from each group, and the totals are truncated by the int
        /// cast: fuel consSum -4.7 shows as -4. For credits, the "not consumed" lines are skipped.
        /// </summary>
        private static string BuildResourceHoverTextLocalized(List<IResourcesPerDistance> rs,
                                                              ResourceValueGroup consSum, ResourceValueGroup prodSum,
                                                              string resourceNameLocalized, System.Func<ResourceValueGroup, float> getter, bool isCredits)
        {
            StringBuilder sb = SolretorShared.StringBuilder;

            int cons = (int)getter(consSum);
            int prod = (int)getter(prodSum);



            // For a non-credit resource with nothing consumed or produced, only one line is
            // written, and it has no newline to trim.
            if (!isCredits && cons == 0 && prod == 0)
            {
                sb.AppendFormat(TT("{0} not consumed/produced while moving"), resourceNameLocalized);
                return sb.ToString();
            }

            // Build consumers text.
            if (cons != 0)
            {
                sb.Append("<b>").AppendFormat(TT("{0} consumed per 100 range units: {1:+0;-0;-0}"), resourceNameLocalized, (int)getter(consSum)).Append("</b>\n");
            }
            else if (!isCredits)
            {
                sb.AppendFormat(TT("{0} not consumed while moving"), resourceNameLocalized).Append('\n');
            }

            foreach (IResourcesPerDistance r in rs)
            {
                if (r as UnityEngine.Object != null)
                {
                    IHasModule r2 = r as IHasModule;
                    // Sources with a module count only when that module exists and is unpacked.
                    // Sources without a module always count.
                    if (r2 == null || (r2.Module != null && !r2.Module.IsPacked))
                    {
                        // The sign is flipped and scaled by 100, so 0.03 per unit shows as -3. A
                        // source that is not consuming shows "-0" with its nominal rate in
                        // parentheses.
                        int rCons = Mathf.RoundToInt(-getter(r.ConsumedPerDistance) * 100);
                        if (rCons != 0)
                        {
                            sb.Append("  ").Append(r.DisplayNameLocalized).Append(' ');
                            if (r.IsConsumingPerDistance)
                                sb.Append(rCons, IntFormat.PlusMinus_ZeroIsMinus).Append('\n');
                            else
                                sb.Append("-0 ").AppendFormat(TT("(nominal consumption is {0:+0;-0;-0})"), rCons).Append('\n');
                        }
                    }
                }
            }

            // Build producers text.
            if (prod != 0)
            {
                sb.Append("<b>").AppendFormat(TT("{0} produced per 100 range units: {1:+0;-0;+0}"), resourceNameLocalized, prod).Append("</b>\n");
            }
            else
            {
                sb.AppendFormat(TT("{0} not produced while moving"), resourceNameLocalized).Append('\n');
            }

            // Unlike the consumption loop, this one doesn't filter by packed modules.
            foreach (IResourcesPerDistance r in rs)
            {
                if (r as UnityEngine.Object != null)
                {
                    // Scaled by 100 and rounded; inactive producers show "+0" followed by their
                    // nominal rate.
                    int rProd = Mathf.RoundToInt(getter(r.ProducedPerDistance) * 100);
                    if (rProd != 0)
                    {
                        sb.Append("  ").Append(r.DisplayNameLocalized).Append(' ');
                        if (r.IsProducingPerDistance)
                            sb.Append(rProd, IntFormat.PlusMinus_ZeroIsPlus).Append('\n');
                        else
                            sb.Append("+0 ").AppendFormat(TT("(nominal production is {0:+0;-0;+0})"), rProd).Append('\n');
                    }
                }
            }

            // Drops the trailing newline left by the last appended line.
            return sb.ToString(0, sb.Length - 1);
        }
    }
}
