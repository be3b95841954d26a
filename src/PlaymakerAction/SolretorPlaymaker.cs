/*
 * PlayMaker actions that tie scene objects to UI widgets: they destroy instances found by a
 * prefab's tag, fill choice buttons and report the clicked index, and show crew data, name, role
 * and wake-up state. Others show a damage token and toggle a weapon module's auto mode. Most UI
 * actions follow one pattern: OnEnter reads widget components from FSM variables and subscribes
 * listeners, OnUpdate re-syncs the widgets from the game component each frame, and OnExit
 * unsubscribes. Active flags, toggle states and interactability are usually written only when they
 * differ from the current value.
 */
using System.Linq;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("Destroys prefab inscance(s) in a scene. Instances are found by prefab tag")]
    public class DestroyIfPresent : FsmStateAction
    {
        /// <summary>
        /// Only the prefab's tag is used, so every scene object with that tag is destroyed, not
        /// just copies of this prefab.
        /// </summary>
        [RequiredField]
        public FsmGameObject prefab;

        public override void Reset()
        {
            prefab = null;
        }

        public override void OnEnter()
        {
            // Finish only marks the action done; Do still runs in this same call.
            Finish();
            Do(prefab.Value);
        }

        /// <summary>
        /// Overload for callers holding a component of the prefab; it resolves to that component's
        /// GameObject and uses its tag.
        /// </summary>
        public static void Do<T>(T prefabComponent) where T : Component
        {
            Do(prefabComponent.gameObject);
        }

        public static void Do(GameObject prefab)
        {
            // No matches means nothing is destroyed.
            var prefabsFound = UnityEngine.GameObject.FindGameObjectsWithTag(prefab.tag);
            foreach (var go in prefabsFound) Extensions.Destroy(go);
        }
    }

    [ActionCategory("SOLRETOR"), Tooltip("Destroys prefab inscance(s) in a scene. Instances are found by prefab tag")]
    public class DestroyIfPresentMultiple : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject[] prefabs;

        public override void Reset()
        {
            prefabs = null;
        }

        public override void OnEnter()
        {
            Finish();

            // Each prefab is handled by tag as in DestroyIfPresent.Do. Deferred Destroy is used
            // while playing, and DestroyImmediate in the editor, where Unity refuses deferred
            // Destroy.
            foreach (var p in prefabs)
            {
                var prefabsFound = UnityEngine.GameObject.FindGameObjectsWithTag(p.Value.tag);
                foreach (var go in prefabsFound) 
                {
                    if (Application.isPlaying) GameObject.Destroy(go);
                    else GameObject.DestroyImmediate(go);
                }
            }
        }
    }

    /// <summary>
    /// Shows one button per choice text under a container; a click stores the button's index and
    /// sends an event.
    /// </summary>
    [Tooltip("...")]
    public class DoChoiceButtons : FsmStateAction
    {
        [RequiredField, ArrayEditor(VariableType.String)]
        public FsmArray choiceTexts;

        [RequiredField]
        public FsmGameObject buttonsContainer;

        /// <summary>
        /// Receives the zero-based index of the clicked button, in the same order as choiceTexts.
        /// </summary>
        [UIHint(UIHint.Variable)]
        public FsmInt storeButtonIndex;

        public FsmEvent buttonClicked;

        public override void OnEnter()
        {
            var allChoices = new List<string>();
            // Each text is passed through Localization.TT. An empty array falls back to a single
            // "OK" choice, so one button still shows when the container has a child.
            foreach (string ct in choiceTexts.Values) allChoices.Add(Localization.TT(ct));
            if (allChoices.Count <= 0) allChoices.Add(Localization.TT("OK"));

            var bcTr = buttonsContainer.Value.transform;
            // Buttons are the container's existing children, matched to choices by index. With 5
            // children and 2 choices, children 0 and 1 are shown and 2 to 4 hidden; choices beyond
            // the child count get no button.
            for (var i = 0; i < bcTr.childCount; i++)
            {
                var btnTr = bcTr.GetChild(i);
                var active = i < allChoices.Count;
                if (btnTr.gameObject.activeSelf != active) btnTr.gameObject.SetActive(active);

                if (!active) continue;

                // Copied into a per-iteration local so each listener captures its own index rather
                // than the shared loop variable, which would read as the child count by click
                // time.
                var index = i;
                var btn = btnTr.GetComponent<UnityEngine.UI.Button>();
                btn.onClick.AddListener(delegate { BtnClicked(index); });
                btnTr.GetComponentInChildren<Text>().text = allChoices[i];
            }
        }

        /// <summary>
        /// Clears every child, hidden ones included. RemoveAllListeners also drops any other
        /// listeners added to these buttons from code.
        /// </summary>
        public override void OnExit()
        {
            foreach (Transform btnTr in buttonsContainer.Value.transform)
            {
                var btn = btnTr.GetComponent<UnityEngine.UI.Button>();
                btn.onClick.RemoveAllListeners();
            }
        }

        void BtnClicked(int index)
        {
            storeButtonIndex.Value = index;
            // The index is stored before the event is sent, so the state the event leads to can
            // read it at once.
            Fsm.Event(buttonClicked);
        }
    }

    /// <summary>Use it for displaying crew data subpanel prefab</summary>
    [ActionCategory("SOLRETOR"), Tooltip("Use it for displaying crew data subpanel prefab")]
    public class DoCrewDataSubpanel : FsmStateAction
    {
        [RequiredField, CheckForComponent(typeof(Crewmember))] 
        public FsmGameObject crewmemberGo;

        [RequiredField, CheckForComponent(typeof(CrewDataSubpanel))] 
        public FsmGameObject crewDataSubpanelPrefab;

        [RequiredField]
        public FsmGameObject crewDataSubpanelParent;

        /// <summary>
        /// Created in OnEnter and destroyed in OnExit; null until OnEnter has run.
        /// </summary>
        CrewDataSubpanel subpanelInstance;

        public override void OnEnter()
        {
            subpanelInstance = GameObject.Instantiate(crewDataSubpanelPrefab.Value, 
                crewDataSubpanelParent.Value.transform).GetComponent<CrewDataSubpanel>();

            // Called directly so the new subpanel gets its crewmember in the same frame instead of
            // after the first update.
            OnUpdate();
        }

        public override void OnExit()
        {
            if (subpanelInstance != null) GameObject.Destroy(subpanelInstance.gameObject);
        }

        public override void OnUpdate()
        {
            if (subpanelInstance == null) return;
            // Reassigned every frame so a change of the crewmember variable is followed; a null
            // variable gives the subpanel null.
            subpanelInstance.Crewmember = crewmemberGo.Value != null ? crewmemberGo.Value.GetComponent<Crewmember>() : null;
        }
    }

    /// <summary>Use it for displaying a functional crew display name input field</summary>
    [ActionCategory("SOLRETOR"), Tooltip("Use it for displaying a functional crew display name input field")]
    public class DoCrewNameInput : FsmStateAction
    {
        #region inspector
        [RequiredField, CheckForComponent(typeof(Crewmember)), Tooltip("Crewmember whos name we are editing")] 
        public FsmOwnerDefault gameObject;

        [Tooltip("If set then the input field is marked read-only")] 
        public FsmBool readOnly;

        [ObjectType(typeof(InputField)), Tooltip("Crew name input field. When changed crew name is changed too")] 
        public FsmObject displayNameInput;
        #endregion

        InputField input;
        /// <summary>
        /// Last crew name written into the field, compared each frame to detect a change made
        /// elsewhere.
        /// </summary>
        string prevName;

        /// <summary>Inputfield on this page currently has focus and it's text is being edited by player</summary>
        public static bool BeingEdited;

        public override void OnEnter()
        {
            input = displayNameInput.Value as InputField;
            // Subscribed before the crew check, so OnExit's RemoveListener matches even when no
            // crewmember was found.
            input.onEndEdit.AddListener(HandleEndEdit);

            var crew = GetCrew();
            if (crew == null) return;

            input.text = crew.displayName;
            prevName = crew.displayName;
        }

        public override void OnUpdate()
        {
            var crew = GetCrew();
            if (crew == null) return;

            // Only set true here; it is cleared by HandleEndEdit or OnExit, not by a frame without
            // focus.
            if (input.isFocused) BeingEdited = true;

            // The field is overwritten only when the crew's name changed since the last sync, so
            // text being typed isn't reset every frame.
            if (prevName != crew.displayName)
            {
                input.text = crew.displayName;
                prevName = crew.displayName;
            }
        }

        public override void OnExit()
        {
            input.onEndEdit.RemoveListener(HandleEndEdit);

            BeingEdited = false;
            // Saving on exit keeps an edit still in progress when the state is left.
            SaveName();
        }

        void HandleEndEdit(string newDisplayName)
        {
            BeingEdited = false;
            SaveName();
        }

        Crewmember GetCrew()
        {
            var ownerTarget = Fsm.GetOwnerDefaultTarget(gameObject);
            return ownerTarget != null ? ownerTarget.GetComponent<Crewmember>() : null;
        }

        void SaveName()
        {
            var crew = GetCrew();
            if (crew == null || readOnly.Value) return;

            // Trimmed text is saved even when empty, e.g. " Alpha " becomes "Alpha". Read-only
            // mode or a missing crewmember skips the save.
            var newName = input.text.Trim();
            crew.displayName = newName;
        }
    }

    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class DoCrewRoleDropdownUI : FsmStateAction
    {
        #region inspector
        [RequiredField, ArrayEditor(VariableType.GameObject)] 
        public FsmArray selection;

        [ObjectType(typeof(SolretorDropdown))] 
        public FsmObject roleDropdown;

        [UIHint(UIHint.Variable)] 
        public FsmBool storeRoleIsIntruder;
        #endregion

        SolretorDropdown dd;

        public override void OnEnter()
        {
            var crew = GetOneCrewFromSelection(selection);

            dd = roleDropdown.Value as SolretorDropdown;
            if (dd != null) 
            {
                dd.onValueChanged.AddListener(DropdownChanged);
                UpdateDropdown(crew);
                dd.Refresh();
            }

            UpdateIsIntruder(crew);
        }

        public override void OnUpdate()
        {
            var crew = GetOneCrewFromSelection(selection);
            if (dd != null) UpdateDropdown(crew);
            UpdateIsIntruder(crew);
        }

        public override void OnExit()
        {
            if (dd != null) dd.onValueChanged.RemoveListener(DropdownChanged);
        }

        /// <summary>
        /// The dropdown index is cast directly to Crewmember.Role, so item order must follow the
        /// enum values; index 2 sets the role whose value is 2.
        /// </summary>
        void DropdownChanged(int newValue)
        {
            var crew = GetOneCrewFromSelection(selection);
            if (crew != null) 
            {
                crew.role = (Crewmember.Role) newValue;
                // Re-applied at once so interactivity and selection reflect the new role without
                // waiting for OnUpdate.
                UpdateDropdown(crew);
            }
        }

        void UpdateDropdown(Crewmember crew)
        {
            // Without a single selected crewmember the dropdown resets to item 0 and hides.
            if (crew == null)
            {
                dd.selectedItemIndex = 0;
                if (dd.gameObject.activeSelf) dd.gameObject.SetActive(false);
                return;
            }
           
            MultipleCrewmemberInfoItem.UpdateRoleDropdownItemInteractivity(dd, crew);
            if (!dd.gameObject.activeSelf) dd.gameObject.SetActive(true);
            dd.selectedItemIndex = (int) crew.role;
        }

        void UpdateIsIntruder(Crewmember crew)
        {
            storeRoleIsIntruder.Value = crew != null && crew.role == Crewmember.Role.Intruder;
        }

        /// <summary>
        /// Returns a crewmember only when the selection holds exactly one object tagged
        /// "Crewmember"; empty, multiple or other selections give null.
        /// </summary>
        static Crewmember GetOneCrewFromSelection(FsmArray selection)
        {
            if (selection.Length != 1) return null;

            var selGo = selection.Get(0) as GameObject;
            return selGo != null && selGo.CompareTag("Crewmember") ?
                selGo.GetComponent<Crewmember>() :
                null;
        }
    }

    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class DoCrewUnresponsiveUI : FsmStateAction
    {
        #region inspecor
        [RequiredField, ArrayEditor(VariableType.GameObject)] 
        public FsmArray selection;

        public FsmGameObject someCrewUnresponsiveGroup;

        public FsmGameObject oneWakingUpGroup;

        [ObjectType(typeof(Image))] 
        public FsmObject oneWakingUpBar;

        [ObjectType(typeof(Text))] 
        public FsmObject oneWakingUpPercent;

        public FsmGameObject manyWakingUpGroup;

        [ObjectType(typeof(Text))] 
        public FsmObject manyWakingUpStatus;
        #endregion

        Image oneBar;
        Text onePercent;
        Text manyStatus;

        /// <summary>
        /// Kept across frames and passed by reference to SetText together with each new progress
        /// value.
        /// </summary>
        float prevWakeupProgress;

        public override void OnEnter()
        {
            oneBar = oneWakingUpBar.Value as Image;
            onePercent = oneWakingUpPercent.Value as Text;
            manyStatus = manyWakingUpStatus.Value as Text;

            DoIt();
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        void DoIt()
        {
            var selCount = 0;
            var sleepingCount = 0;
            var wakingUpCount = 0;
            Crewmember oneWakingUp = null;

            // Entries that aren't GameObjects or lack a Crewmember are skipped and don't count
            // toward selCount.
            foreach (object go in selection.Values)
            {
                var crewGo = go as GameObject;
                var crew = crewGo != null ? crewGo.GetComponent<Crewmember>() : null;
                if (crew != null) 
                {
                    // A crewmember can count as both waking and sleeping. oneWakingUp ends as the
                    // last waking crewmember in the selection.
                    if (crew.WakingUp)
                    {
                        ++wakingUpCount;
                        oneWakingUp = crew;
                    }
                    if (crew.Sleeping) 
                    {
                        ++sleepingCount;
                    }

                    ++selCount;
                }
            }

            // With 3 selected, one waking and one sleeping: any is true, one is false because
            // selCount is 3, and many is true, so the outer and many groups show. A sleeping
            // crewmember alone shows only the outer group.
            var anyUnresponsive = sleepingCount > 0 || wakingUpCount > 0;
            var oneUnresponsive = selCount == 1 && wakingUpCount == 1;
            var manyUnresponsive = selCount > 1 && wakingUpCount >= 1;

            if (someCrewUnresponsiveGroup.Value.activeSelf != anyUnresponsive) someCrewUnresponsiveGroup.Value.SetActive(anyUnresponsive);
            if (oneWakingUpGroup.Value.activeSelf != oneUnresponsive) oneWakingUpGroup.Value.SetActive(oneUnresponsive);
            if (manyWakingUpGroup.Value.activeSelf != manyUnresponsive) manyWakingUpGroup.Value.SetActive(manyUnresponsive);

            // With no valid crewmember the groups were just hidden and no text needs updating.
            if (selCount <= 0) return;
            if (oneUnresponsive) 
            {
                var wp = oneWakingUp.WakingUpProgress;
                oneBar.fillAmount = wp;
                // Formatted as a whole percentage, e.g. 0.375 shows "38%".
                onePercent.SetText(wp, ref prevWakeupProgress, (wp_) => wp_.ToString("0%"));
            }

            if (manyUnresponsive)
            {
                // With exactly one crewmember waking, the status names it instead of giving a
                // count.
                if (wakingUpCount == 1)
                {
                    manyStatus.text = string.Format(Localization.TT("Defreezing {0} ..."), oneWakingUp.displayName);
                }
                else 
                {
                    manyStatus.text = string.Format(Localization.TT("Defreezing {0} crewmembers..."), wakingUpCount);
                }
            }
        }
    }

    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class DoDamageTokenUI : FsmStateAction
    {
        #region inspector
        [RequiredField, CheckForComponent(typeof(DamageToken))] 
        public FsmOwnerDefault gameObject;

        [RequiredField, ObjectType(typeof(Image))] 
        public FsmObject icon;

        [RequiredField, ObjectType(typeof(Image))] 
        public FsmObject image;

        [RequiredField, ObjectType(typeof(Text))] 
        public FsmObject damageText;

        [RequiredField, ObjectType(typeof(Text))] 
        public FsmObject displayNameText;

        [RequiredField, ObjectType(typeof(Text))] 
        public FsmObject descriptionText;

        [RequiredField]
        public FsmGameObject markToggleGroup;

        [RequiredField, ObjectType(typeof(Toggle))] 
        public FsmObject markToggle;

        /// <summary>
        /// When false the action finishes after one refresh in OnEnter, so OnUpdate doesn't run;
        /// OnExit still unsubscribes.
        /// </summary>
        public bool everyFrame;
        #endregion

        DamageToken dt;
        Image ic, img;
        Text damageTxt, displayNameTxt, descriptionTxt;
        Toggle markTgl;

        public override void OnEnter()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            dt = go == null ? null : go.GetComponent<DamageToken>();
            ic = icon.Value as Image;
            img = image.Value as Image;
            damageTxt = damageText.Value as Text;
            displayNameTxt = displayNameText.Value as Text;
            descriptionTxt = descriptionText.Value as Text;
            markTgl = markToggle.Value as Toggle;

            // The toggle is seeded from the token before subscribing, so this write never reaches
            // MarkToggleChanged.
            if (dt != null) markTgl.isOn = dt.isMarked;
            markTgl.onValueChanged.AddListener(MarkToggleChanged);

            DoIt();

            if (!everyFrame) Finish();
        }

        public override void OnExit()
        {
            markTgl.onValueChanged.RemoveListener(MarkToggleChanged);
        }

        void MarkToggleChanged(bool newValue)
        {
            if (dt != null) dt.isMarked = newValue;
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        private void DoIt()
        {
            // A missing token ends the action even when everyFrame is set.
            if (dt == null) 
            {
                Finish();
                return;
            }

            if (markToggleGroup.Value.activeSelf != !dt.isPermanent) markToggleGroup.Value.SetActive(!dt.isPermanent);
            // Marking works only while a ShopPanelTabbedUI instance exists and the token isn't
            // permanent; otherwise an existing mark is cleared and the toggle locked.
            var markTglActive = ShopPanelTabbedUI.Instance != null && !dt.isPermanent;
            if (!markTglActive && dt.isMarked) dt.isMarked = false;
            if (markTgl.interactable != markTglActive) markTgl.interactable = markTglActive;

            ic.sprite = dt.icon;
            img.sprite = dt.GetSprite(dt.damage);
            damageTxt.text = dt.damage.ToString();
            displayNameTxt.text = dt.DisplayNameLocalized;
            descriptionTxt.text = Localization.TT(dt.description);
            // Synced last so the toggle reflects a mark cleared just above.
            if (markTgl.isOn != dt.isMarked) markTgl.isOn = dt.isMarked;
        }
    }

    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class DoModuleAutoToggleUI : FsmStateAction
    {
        #region inspector
        [RequiredField, CheckForComponent(typeof(ShipModule))] 
        public FsmOwnerDefault gameObject;

        [RequiredField, ObjectType(typeof(Toggle))] 
        public FsmObject onOffToggle;
        #endregion

        Toggle toggle;

        public override void OnEnter()
        {
            toggle = onOffToggle.Value as Toggle;
            toggle.onValueChanged.AddListener(ToggleChanged);

            // With false, the module's autoOn is copied into the toggle rather than the reverse.
            DoIt(false);
        }

        public override void OnUpdate()
        {
            DoIt(false);
        }

        public override void OnExit()
        {
            toggle.onValueChanged.RemoveListener(ToggleChanged);
        }

        void ToggleChanged(bool newValue)
        {
            // A toggle change passes true, so the toggle state is written into the module.
            DoIt(true);
        }

        private void DoIt(bool toggleChanged)
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            var sm = go == null ? null : go.GetComponent<ShipModule>();

            if (go == null || sm == null || toggle == null) return;

            // Only weapon modules show the toggle; for other types it is hidden but the sync below
            // still runs.
            var active = sm.type == ShipModule.Type.Weapon;
            if (toggle.gameObject.activeSelf != active) toggle.gameObject.SetActive(active);

            // Editable only when the module is not packed and its owner is Me.
            toggle.interactable = !sm.IsPacked && sm.Ownership.GetOwner() == Ownership.Owner.Me;
            if (!toggleChanged)
            {
                // Setting isOn fires ToggleChanged when the value differs, which calls DoIt(true)
                // and copies the same value back into autoOn.
                if (toggle.isOn != sm.autoOn) toggle.isOn = sm.autoOn;
            }
            else
            {
                sm.autoOn = toggle.isOn;
            }
        }
    }
}
