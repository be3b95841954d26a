/*
 * Drives the attack preview shown while a player-owned weapon module is selected and the cursor
 * hovers an object with an Ownership component. It sizes and places an aim circle, an aim sector
 * and a rotating area-damage image, and writes deflect, critical and damage texts into FSM
 * variables. OnEnter runs DoIt once, and with everyFrame set OnUpdate repeats it each frame;
 * OnExit hides all three visuals. DoIt computes the visuals and texts first, then sets
 * storeShouldShow, and only afterwards toggles the visuals, so they stay hidden whenever the text
 * conditions fail.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Reads HoverInfoData")]
    public class GetAttackHoverInfo : FsmStateAction
    {
        /// <summary>
        /// DoIt only proceeds when this object carries an Ownership component.
        /// </summary>
        public FsmGameObject hoveredGo;

        /// <summary>
        /// Every run sets this; it is true only when the whole chain of checks in DoIt passes and
        /// the texts were written.
        /// </summary>
        [UIHint(UIHint.Variable)]
        public FsmBool storeShouldShow;

        [UIHint(UIHint.Variable)]
        public FsmString storeDeflectPercentText;

        [UIHint(UIHint.Variable)]
        public FsmString storeDamageText;

        [UIHint(UIHint.Variable)]
        public FsmString storeCriticalPercentText;

        /// <summary>
        /// Optional: null-checked wherever it is used, and sized from the hit-sector depth.
        /// </summary>
        [ObjectType(typeof(Image))]
        public FsmObject aimCircle;

        /// <summary>
        /// Optional like aimCircle, and shown and hidden together with it.
        /// </summary>
        [ObjectType(typeof(SectorVisualizer))]
        public FsmObject aimSector;

        /// <summary>
        /// Unlike the two aim visuals, this one is dereferenced without a null check in DoIt and
        /// OnExit, so it must be assigned.
        /// </summary>
        [Tooltip("This GO will visualizer weapon damageAreaRadius. Its anchoredPosition, rotation, size and sprite will be updated")]
        [ObjectType(typeof(Image))]
        public FsmObject areaDamageVisualizer;

        /// <summary>
        /// The index comes from the magazine size and is clamped to the array, as traced in DoIt.
        /// </summary>
        [Tooltip("First item will be shown (using areaDamageVisualizer) when the weapon magazine size is 1. Seconds item ...")]
        [ArrayEditor(typeof(Sprite), "", 0, 0, 65536)]
        public FsmArray areaDamageSprites;

        public bool everyFrame;

        /// <summary>
        /// Used as a divisor for the area image size; see the worked size in DoIt.
        /// </summary>
        [Tooltip("If 1 then areaDamageSprite will be displayed with the same size as weapon AOE. If 0.4 then a circle diameter drawn on any areaDamageSprite should be 40% of sprite width and height")]
        public FsmFloat areaDamageCoverRatio = new FsmFloat { Value = 0.3f };

        public override void OnEnter()
        {
            DoIt();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        /// <summary>
        /// Hides the visuals whatever shouldShow was; storeShouldShow and the text variables keep
        /// their last values.
        /// </summary>
        public override void OnExit()
        {
            Image circle = aimCircle.Value as Image;
            if (circle != null)
            {
                circle.gameObject.SetActive(false);
            }
            SectorVisualizer sector = aimSector.Value as SectorVisualizer;
            if (sector != null)
            {
                sector.gameObject.SetActive(false);
            }
            Image img  = areaDamageVisualizer.Value as Image;
            img.gameObject.SetActive(false);
        }

        void DoIt()
        {
            // Output
            var shouldShow = false;
            var showCircle = false;
            var showDamageArea = false;

            // Testing for preconditions
            var go = hoveredGo.Value ? hoveredGo.Value.GetComponent<Ownership>() : null;
            var cur = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            if (go != null && cur != null)
            {
                // The selected UI object must itself be a weapon or nuke ShipModule, and a scene
                // camera with a target camera must exist.
                var module = cur.GetComponent<ShipModule>();
                var cameraController = PerFrameCache.FindSceneCamera(SceneCamera.Any);
                if (module != null &&
                    (module.type == ShipModule.Type.Weapon || module.type == ShipModule.Type.Weapon_Nuke) &&
                    cameraController != null &&
                    cameraController.targetCamera != null)
                {
                    var weapon = module.Weapon;
                    // Damage figures come from the projectile or beam prefab evaluated for this
                    // weapon, not from a live shot.
                    var prefabDamage = weapon.projectileOrBeamPrefab.GetDamage(weapon);

                    var cam = cameraController.targetCamera;

                    var mouseV3 = cam.ScreenToWorldPoint(Input.mousePosition);
                    // Both points are cast to Vector2, so the camera depth from ScreenToWorldPoint
                    // drops out and only the planar offset counts.
                    var toMouseVector = (Vector2)mouseV3 - (Vector2)module.transform.position;
                    // Degrees counterclockwise from +x: a cursor straight above the module gives
                    // 90, and one straight to its left gives 180.
                    var aimDir = Mathf.Atan2(toMouseVector.y, toMouseVector.x) * Mathf.Rad2Deg;
                    var aimDistance = toMouseVector.magnitude;
                    var targetRadius = weapon.CalculateHitSectorDepth(aimDistance, null, mouseV3);

                    // A zero or negative depth hides the circle and the sector, while the area
                    // visual is requested whenever this branch is reached.
                    showCircle = targetRadius > 0;
                    showDamageArea = true;

                    var uiScale = Settings.UiScale;

                    // This is world units per screen pixel times uiScale: orthographicSize 5,
                    // height 1000 and uiScale 1 give 2*5/1000 = 0.01.
                    var unitsPerPixel = 2 * cam.orthographicSize / Screen.height * uiScale;

                    // Update circle
                    var circle = aimCircle.Value as Image;
                    if (circle != null && showCircle)
                    {
                        // The circle is drawn 10% larger than the depth: a depth of 2 at 0.01
                        // units per pixel gives a side of 2.2/0.01 = 220.
                        var circleDiameter = targetRadius * 1.1f;
                        var circleSize = circleDiameter / unitsPerPixel;

                        var rt = circle.rectTransform;
                        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, circleSize);
                        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, circleSize);
                    }

                    // Update sector
                    var sector = aimSector.Value as SectorVisualizer;
                    if (sector != null && showCircle)
                    {
                        // World distances are turned into UI units with pixels per unit
                        // (height/2/orthographicSize) divided by uiScale. Distance 10, depth 2,
                        // height 1000 and orthographicSize 5 give an inner radius of 8*100 = 800
                        // and an outer radius of 12*100 = 1200.
                        sector.closerRadius = (aimDistance - targetRadius) * (Screen.height * 0.5f) / cam.orthographicSize / uiScale;
                        sector.fartherRadius = (aimDistance + targetRadius) * (Screen.height * 0.5f) / cam.orthographicSize / uiScale;
                        sector.angleDeg = weapon.CalculateAimAngle(null, mouseV3);
                        sector.directionDeg = aimDir;
                        sector.hasFocus = true;

                        // The module position is converted to screen pixels and divided by uiScale
                        // to match the anchored coordinates used for the other sizes.
                        var moduleScreen = cam.WorldToScreenPoint(module.transform.position); moduleScreen /= uiScale;
                        var sectorPos = (sector.transform as RectTransform);
                        sectorPos.anchoredPosition = moduleScreen;
                        sector.transform.rotation = Quaternion.Euler(0, 0, sector.directionDeg);
                    }

                    // Update area damage visualizer
                    if (showDamageArea)
                    {
                        // The radius is converted straight to a UI diameter: radius 1,
                        // orthographicSize 5, height 1000 and uiScale 1 give 1/5*1000 = 200, which
                        // is twice the 100 pixels per unit.
                        var areaDiameter = prefabDamage.damageAreaRadius / cam.orthographicSize * Screen.height / uiScale;
                        // Unscaled time keeps the spin at the same rate when timeScale is slowed
                        // or zero.
                        var angularVelocity = Time.unscaledDeltaTime * VisualSettings.Instance.areaDamageVisualizerRotationSpeed;

                        var areaImage = areaDamageVisualizer.Value as Image;
                        var areaRT = areaImage.transform as RectTransform;
                        // Magazine 1 selects item 0; magazine 5 with three sprites is clamped to
                        // item 2.
                        areaImage.sprite = areaDamageSprites.Get(Mathf.Clamp(weapon.magazineSize - 1, 0, areaDamageSprites.Length - 1)) as Sprite;

                        var mouseScreen = cam.WorldToScreenPoint(mouseV3); mouseScreen /= uiScale;
                        areaRT.anchoredPosition = mouseScreen;
                        // The step is added to the current z angle, so the rotation accumulates
                        // across frames and across entries into the state.
                        areaRT.rotation = Quaternion.Euler(0, 0, areaRT.rotation.eulerAngles.z + angularVelocity);

                        // The image is enlarged so the circle painted on the sprite matches the
                        // AOE: a diameter of 200 with ratio 0.3 gives about 667 per side.
                        var areaScreenSize = areaDiameter / areaDamageCoverRatio.Value;
                        areaRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, areaScreenSize);
                        areaRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, areaScreenSize);
                    }

                    // Update text
                    var sm = SelectionManager.Instance;
                    // Texts are produced only for the player's own weapon, and only when hovering
                    // something not owned by the player or while the selection manager waits for
                    // an attack target.
                    if (module.Ownership.GetOwner() == Ownership.Owner.Me)
                    {
                        if (go.GetOwner() != Ownership.Owner.Me ||
                            (sm != null && sm.IsWaitingAttackTarget))
                        {
                            storeDeflectPercentText.Value = SolretorUtil.FormatChanceValue(weapon.projectileOrBeamPrefab.CalculateDeflectChance(mouseV3));
                            storeCriticalPercentText.Value = SolretorUtil.FormatChanceValue(weapon.CritChance);

                            var damageText = SolretorShared.StringBuilder;

                            if (prefabDamage.ignoresShield)
                            {
                                damageText.Append(Localization.TT("Ignores shield").ToUpperInvariant()).Append('\n');
                            }

                            // shipDmg
                            if (prefabDamage.shipDmg != 0)
                            {
                                // Each line ends in a newline; for example "SHIP 3x10" means
                                // magazine size 3 and per-shot ship damage 10.
                                damageText.Append(Localization.TT("Ship").ToUpperInvariant()).Append(' ').Append(weapon.magazineSize).Append('x').Append(prefabDamage.shipDmg).Append('\n');
                            }

                            // moduleDmg
                            if (prefabDamage.moduleDmg != 0)
                            {
                                damageText.Append(Localization.TT("Module").ToUpperInvariant()).Append(' ').Append(weapon.magazineSize).Append('x').Append(prefabDamage.moduleDmg).Append('\n');
                            }

                            // shieldDmg
                            if (prefabDamage.shieldDmg != 0)
                            {
                                damageText.Append(Localization.TT("Shield").ToUpperInvariant()).Append(' ').Append(weapon.magazineSize).Append('x').Append(prefabDamage.shieldDmg).Append('\n');
                            }
                            // EMP
                            if (prefabDamage.moduleOverloadSeconds != 0)
                            {
                                // EMP shows seconds without the magazine multiplier and, unlike
                                // the damage labels, is not upper-cased here.
                                damageText.Append(Localization.TT("EMP")).Append(' ').Append(prefabDamage.moduleOverloadSeconds).Append("s\n");
                            }

                            if (!weapon.CanMakeAShot)
                            {
                                damageText.Append(Localization.TT("CAN'T SHOOT")).Append('\n');
                            }

                            // Drops the final character, which is the newline ending the last
                            // appended line.
                            storeDamageText.Value = damageText.ToString(0, damageText.Length - 1);

                            shouldShow = true;
                        }
                    }
                }
            }

            storeShouldShow.Value = shouldShow;

            // The visuals follow the text condition, so they are hidden when the ownership check
            // failed even though their sizes were updated above.
            showCircle &= shouldShow;
            showDamageArea &= shouldShow;

            var circle2 = aimCircle.Value as Image;
            // SetActive is only called when the state actually changes.
            if (circle2 != null && circle2.gameObject.activeSelf != showCircle)
            {
                circle2.gameObject.SetActive(showCircle);
            }
            var sector2 = aimSector.Value as SectorVisualizer;
            if (sector2 != null && sector2.gameObject.activeSelf != showCircle)
            {
                sector2.gameObject.SetActive(showCircle);
            }
            var aoe = areaDamageVisualizer.Value as Image;
            if (aoe.gameObject.activeSelf != showDamageArea)
            {
                aoe.gameObject.SetActive(showDamageArea);
            }
        }
    }
}
