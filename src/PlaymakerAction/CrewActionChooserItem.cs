/*
 * Picks the thing a player command would act on under the mouse, and fires that command's event
 * when the chosen mouse button is released over it. DoIt queries colliders at the mouse point on
 * the configured layers, and DoPostCheckAll walks them in layer-priority order. Each candidate
 * must pass a post-check chosen by the PostCheck enum and an ownership filter. The first match is
 * written to storeGameObject, storeCursor and storeCmdTooltip, and syncCmdChosen is set. Several
 * chooser actions can share one syncCmdChosen variable: once one of them sets it, the others skip
 * their work until it is reset to false. DoIt runs on enter and, if everyFrame is set, on every
 * update.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using BubbleState = SOLRETOR.CrewStatusVisualizers.BubbleState;
using ItemInHand = SOLRETOR.Crewmember.ItemInHand;
using Cursor = SOLRETOR.UI.UISkin.Cursor;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

#pragma warning disable 0660
#pragma warning disable 0661

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class CrewActionChooserItem : FsmStateAction {
        /// <summary>
        /// Left, Right and Middle are passed directly as the button index to
        /// Input.GetMouseButtonUp; LeftOrRight is special-cased in DoIt to accept either button 0
        /// or button 1.
        /// </summary>
        public enum MouseButton: int {
            None      = -1,
            Left      = 0,
            Right     = 1,
            Middle    = 2,
            LeftOrRight = 3
        }
        /// <summary>
        /// Selects which filter PostCheckOne applies to each candidate collider; None accepts every
        /// candidate. Members after None take consecutive values, so inserting a member in the
        /// middle shifts the numbers of all the members after it.
        /// </summary>
        public enum PostCheck {
            None                               = 0,
            IsRepairable,
            IsOperatable,
            NeedsRepairs_CrewCanRepairNow       ,
            IsOperatableNow,
            IsLockable,
            IsSuitableModuleMoveTarget,
            IsInFire,
            NeedsRepaircs_CrewCantRepairNow,
            CantShootNow,
            IsNotOperatableNow
        }
        [UIHint(UIHint.Variable)]
        [ObjectType(typeof(Cursor))]
        public FsmEnum storeCursor;
        /// <summary>
        /// When this variable is left unset (IsNone), the action always evaluates and ignores any
        /// sharing with other choosers.
        /// </summary>
        [UIHint(UIHint.Variable)]
        [Tooltip("Set to false before all CrewActionChooserItem actions. " +
                 "When the first possible cmd is found, no are checked if they all use the same sync variable")]
        public FsmBool syncCmdChosen;
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeGameObject;
        public FsmVector2 mouseScreenPos;
        public Cursor cmdCursor;
        public FsmString cmdTooltip;
        public FsmEvent cmdEvent;
        /// <summary>
        /// Each entry is a single layer index compared against gameObject.layer, and the array
        /// order is the priority order in DoPostCheckAll; the same array is also handed to the
        /// screen-rect query.
        /// </summary>
        [UIHint(UIHint.Layer)]
        public FsmInt[] cmdLayerMask;
        public MouseButton eventMouseButton;
        [Tooltip("For all matching GOs this additional check is done to filter out unsuitable")]
        public PostCheck postCheck;
        /// <summary>
        /// Owner.None turns the ownership filter off entirely; see PostCheckOwnership.
        /// </summary>
        public Ownership.Owner postCheckOwnership;
        [Tooltip("Sometimes post check needs to know the subject of the action " +
                 "(ex does selected module fits to hovered slot)")]
        [ArrayEditor( VariableType.GameObject)]
        public FsmArray selectionForPostCheck;
        [Tooltip("If cmd matches, then this variable is set to cmdTooltip")]
        public FsmString storeCmdTooltip;

        /// <summary>
        /// When false the action finishes right after the first evaluation in OnEnter, so it only
        /// checks the hover state once.
        /// </summary>
        public bool everyFrame;

        public override void OnEnter() {
            DoIt();

            if (!everyFrame) {
                Finish();
            }
        }

        public override void OnUpdate() {
            DoIt();
        }
        private void DoIt() {
            // Skips all work when another chooser sharing this flag has already claimed the
            // command.
            if (syncCmdChosen.IsNone || !syncCmdChosen.Value) {
                // Passing the mouse position as both corners makes the screen-rect query a point
                // query under the cursor.
                List<Collider2D> matchingGOs = AddToSelection.GetCollider2DsByScreenRect(
                    mouseScreenPos.Value, mouseScreenPos.Value, cmdLayerMask
                );
                if (matchingGOs != null && matchingGOs.Count > 0) {
                    GameObject bestMatch = DoPostCheckAll(
                        matchingGOs, cmdLayerMask, postCheck, postCheckOwnership, 
                        selectionForPostCheck, mouseScreenPos
                    );
                    if (bestMatch != null) {
                        // The target, cursor and tooltip are stored on hover, not only on click,
                        // so the cursor and tooltip can reflect the hovered command before any
                        // button is pressed.
                        storeGameObject.Value = bestMatch;
                        storeCursor.Value     = cmdCursor;
                        // Setting the shared flag here is what makes later choosers in the same
                        // pass skip.
                        syncCmdChosen.Value   = true;
                        storeCmdTooltip.Value = cmdTooltip.Value;
                        // Uses button-up, so the command fires on release. With LeftOrRight,
                        // releasing either the left button (0) or the right button (1) counts.
                        bool mouseClick = eventMouseButton == MouseButton.LeftOrRight
                            ? Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)
                            : Input.GetMouseButtonUp((int)eventMouseButton);

                        if (mouseClick) {
                            Fsm.Event(cmdEvent);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The outer loop runs over layers and the inner loop over colliders, so layer priority
        /// outranks collider order. For example, with layers [A, B] and hits ordered B-collider
        /// then A-collider, the A-collider is returned if it passes both checks. Returns null when
        /// nothing passes.
        /// </summary>
        private static GameObject DoPostCheckAll(
            List<Collider2D> colliders, FsmInt[] layerPriority,
            PostCheck postCheck, Ownership.Owner postCheckOwnership, FsmArray selectionForPostCheck,
            FsmVector2 mouseScreenPos
        ) {
            foreach (FsmInt priority in layerPriority) {
                foreach (Collider2D c in colliders) {
                    if (c.gameObject != null && c.gameObject.layer == priority.Value && 
                        PostCheckOne(c, postCheck, selectionForPostCheck, mouseScreenPos) && 
                        PostCheckOwnership(c, postCheckOwnership)) {
                        return c.gameObject;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Dispatches on postCheck. targetGo is null when the collider is null, and each check
        /// treats a null target as a failure or ignores it. Any unhandled value logs an error and
        /// rejects the candidate.
        /// </summary>
        private static bool PostCheckOne(
            Collider2D c, PostCheck postCheck, FsmArray selection, FsmVector2 mouseScreenPos
        ) {
            GameObject targetGo = c == null ? null : c.gameObject;
            switch (postCheck) {
                case PostCheck.None:
                {
                    return true;
                }
                case PostCheck.IsRepairable:
                {
                    return Check_CrewCanRepair(targetGo, selection.Values);
                }
                case PostCheck.IsOperatable:
                {
                    return Check_IsOperatable(targetGo, selection.Values);
                }
                // True requires IsRepairableNow to be true; the NeedsRepaircs_CrewCantRepairNow
                // case below passes false and requires it to be false.
                case PostCheck.NeedsRepairs_CrewCanRepairNow:
                {
                    return Check_NeedsRepairs_CrewCanRepair(targetGo, selection.Values, true);
                }
                case PostCheck.IsOperatableNow:
                {
                    return Check_IsOperatableNow(targetGo, selection.Values);
                }
                case PostCheck.IsNotOperatableNow:
                {
                    return Check_IsNotOperatableNow(targetGo, selection.Values);
                }
                case PostCheck.IsLockable:
                {
                    return Check_IsLockable(targetGo);
                }
                case PostCheck.IsSuitableModuleMoveTarget: {
                    return CheckIsSuitableModuleMoveTarget(c, selection);
                }
                case PostCheck.IsInFire: {
                    return CheckIsBurning(c, mouseScreenPos.Value, selection);
                }
                case PostCheck.NeedsRepaircs_CrewCantRepairNow:
                {
                    return Check_NeedsRepairs_CrewCanRepair(targetGo, selection.Values, false);
                }
                case PostCheck.CantShootNow:
                {
                    // This check ignores the hovered collider and depends only on the selection.
                    return CheckCantShootNow(selection);
                }
                default:
                {
                    Debug.LogError("Post check not implemented: " + postCheck);
                    return false;
                }
            }
        }
        /// <summary>
        /// Vector2.zero is passed as the target position because the command target here is given
        /// as an object.
        /// </summary>
        private static bool Check_CrewCanRepair(GameObject targetGo, object[] selection) {
            return CrewWhoCanExists(selection, Crewmember.Command.Repair, Vector2.zero, targetGo);
        }
        private static bool Check_IsOperatable(GameObject targetGo, object[] selection) {
            return CrewWhoCanExists(selection, Crewmember.Command.Operate, Vector2.zero, targetGo);
        }
        /// <summary>
        /// Passes only when all four conditions hold in order: the target has an IRepairable
        /// component, it needs repairs, its IsRepairableNow equals the requested flag, and some
        /// selected crewmember can accept a Repair command on it.
        /// </summary>
        private static bool Check_NeedsRepairs_CrewCanRepair(GameObject targetGo, object[] selection, bool isRepairableNow) {
            IRepairable r = targetGo == null ? null : targetGo.GetComponent(typeof(IRepairable)) as IRepairable;
            if (r == null) {
                return false;
            }
            if (!r.NeedsRepairs) {
                return false;
            }
            if (r.IsRepairableNow != isRepairableNow) {
                return false;
            }
            if (!CrewWhoCanExists(selection, Crewmember.Command.Repair, Vector2.zero, targetGo)) {
                return false;
            }
            return true;
        }
        private static bool Check_IsOperatableNow(GameObject targetGo, object[] selection) {
            // Only objects tagged Module are considered; anything else yields null and fails the
            // check.
            IOperatable o = targetGo == null || !targetGo.CompareTag("Module") 
                ? null : targetGo.GetComponent(typeof(IOperatable)) as IOperatable;
            if (o == null) {
                return false;
            }
            if (!Check_IsOperatable(targetGo, selection)) {
                return false;
            }
            return o.IsOperatableNow;
        }
        /// <summary>
        /// Mirror of Check_IsOperatableNow with the final result negated. Both still require a
        /// selected crewmember who can operate the target.
        /// </summary>
        private static bool Check_IsNotOperatableNow(GameObject targetGo, object[] selection) {
            IOperatable o = targetGo == null || !targetGo.CompareTag("Module") 
                ? null : targetGo.GetComponent(typeof(IOperatable)) as IOperatable;
            if (o == null) {
                return false;
            }
            if (!Check_IsOperatable(targetGo, selection)) {
                return false;
            }
            return !o.IsOperatableNow;
        }
        /// <summary>
        /// Succeeds as soon as any one selected crewmember can accept the command. Non-GameObject
        /// entries and objects not tagged Crewmember are skipped, and an empty selection returns
        /// false.
        /// </summary>
        private static bool CrewWhoCanExists(object[] selectionValues, Crewmember.Command cmd, Vector2 cmdTargetPos, GameObject cmdTargetGo) {
            for (int q = 0; q < selectionValues.Length; q++) {
                GameObject go = selectionValues[q] as GameObject;
                if (go != null && go.CompareTag("Crewmember") && 
                    go.GetComponent<Crewmember>().CanAcceptCommand(cmd, cmdTargetPos, cmdTargetGo)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns false for a null or empty selection. Otherwise it returns true unless some
        /// selected object has a WeaponModule that can shoot. Entries without a WeaponModule are
        /// ignored, so a non-empty selection with no weapon modules yields true.
        /// </summary>
        private static bool CheckCantShootNow(FsmArray selection) {
            if (selection == null || selection.Length <= 0) {
                return false;
            }
            for (int q = 0; q < selection.Values.Length; q++) {
                GameObject go = selection.Values[q] as GameObject;
                if (go != null) {
                    WeaponModule m = go.GetComponent<WeaponModule>();
                    if (m != null && m.CanMakeAShot) {
                        return false;
                    }
                }
            }
            return true;
        }
        private static bool Check_IsLockable(GameObject targetGo) {
            // A target counts as lockable purely by carrying the Door tag.
            return targetGo != null && targetGo.CompareTag("Door");
        }
        private static bool CheckIsSuitableModuleMoveTarget(Collider2D collider, FsmArray selectionForPostCheck) {
            if (collider == null) {
                return false;
            }
            Transform t;
            // Walks up the parent chain from the collider until an object tagged "Module slot
            // root" is found; t ends up null if no ancestor has that tag.
            for (t = collider.transform; t != null && !t.CompareTag("Module slot root"); t = t.parent){}
            ModuleSlotRoot msr = t == null ? null : t.GetComponent<ModuleSlotRoot>();
            if (msr == null) {
                return false;
            }
            ModuleSlot s = msr.Slot;
            ShipModule.Type[] types = s == null ? null : s.acceptedModuleTypes;
            // Enemy-owned slots and slots with blocking damage tokens are rejected before the
            // module type is considered.
            if (s.Ownership.GetOwner() == Ownership.Owner.Enemy) {
                return false;
            }
            if (s.HasBlockingDamageTokens()) {
                return false;
            }
            // Only the first selected object is used as the module being moved.
            GameObject selected = null;
            if (selectionForPostCheck != null) {
                object[] selectionValues = selectionForPostCheck.Values;
                if (selectionValues != null && selectionValues.Length > 0) {
                    selected = (GameObject)selectionValues[0];
                }
            }
            // The type restriction applies only when there is a selected object with a ShipModule
            // and the slot lists accepted types. For example, a module of type X over a slot
            // accepting [Y] fails, while an empty selection is accepted.
            if (selected != null) {
                ShipModule shipModule = selected.GetComponent<ShipModule>();
                if (shipModule != null && types != null) {
                    return types.Contains(shipModule.type);
                }
            }

            return true;
        }
        /// <summary>
        /// Requires a non-empty selection, a Fire component on the collider, a scene camera, fire
        /// intensity above zero at the mouse's world position, and a selected crewmember able to
        /// use the FightFire skill.
        /// </summary>
        private static bool CheckIsBurning(Collider2D collider, Vector2 mouseScreenPos, FsmArray selectionForPostCheck) {
            if (collider == null) {
                return false;
            }
            if (selectionForPostCheck.Length <= 0) {
                return false;
            }
            Fire fire = collider.GetComponent<Fire>();
            if (fire == null) {
                return false;
            }
            CameraController cc = PerFrameCache.FindSceneCamera(SceneCamera.Any);
            if (cc == null || cc.targetCamera == null) {
                return false;
            }
            // The mouse position is converted to world space so the intensity is sampled at the
            // exact point under the cursor, not at the fire object's origin.
            bool fireIsNotOut = fire.GetIntensity(cc.targetCamera.ScreenToWorldPoint(mouseScreenPos)) > 0;
            if (fireIsNotOut) {
                    foreach (object o in selectionForPostCheck.Values) {
                    GameObject go = o as GameObject;
                    if (go != null && go.CompareTag("Crewmember")) {
                        if (go.GetComponent<Crewmember>().CanUseSkill(Crewmember.Skill.FightFire)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// A collider without an Ownership component passes the filter; only an explicit owner
        /// mismatch rejects.
        /// </summary>
        private static bool PostCheckOwnership(Collider2D collider, Ownership.Owner owner) {
            if (owner == Ownership.Owner.None) {
                return true;
            }
            Ownership o = collider.GetComponent<Ownership>();
            if (o != null) {
                return o.GetOwner() == owner;
            }
            return true;
        }
    }
}
