/*
 * Records a snapshot of every ship's AI reasoning for each rendered frame and lets a debug UI step
 * back and forth through those snapshots. The public RecordShipAiData appends one ship's scored
 * state items and action list to the Frame for the current Time.renderedFrameCount, opening a new
 * Frame when the render frame advances. LateUpdate keeps the slider range in step with the
 * recorded frame count and follows the newest frame while recording. It calls UpdateDisplay only
 * when the slider index changes or a toggle handler resets lastFrame to -1. UpdateDisplay rebuilds
 * the ship and action toggle lists from prototypes and fills per-category text and score fields.
 * CurrentShipIndex and CurrentActionIndex hold the selection across frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    public class ShipAiObserver : MonoBehaviour
    {
        /// <summary>
        /// One captured AI action: name wrapped in a red colour tag when the action is not usable
        /// and lime when it is, with its non-null display params on indented lines.
        /// </summary>
        public class Action
        {
            public string name;
            public string paramsStr;
        }

        /// <summary>
        /// One recorded AI state: its overall score plus the scored items, which UpdateDisplay
        /// sorts into UI categories.
        /// </summary>
        public class State
        {
            public float score;
            public List<StateItem> Items = new List<StateItem> { };
        }

        public class StateItem
        {
            /// <summary>
            /// Runtime type of the source item; UpdateDisplay compares it exactly against known
            /// types to pick a category, so subclasses would not match.
            /// </summary>
            public Type type;
            public string paramsStr;

            public float score;

            /// <summary>
            /// Params followed by the indented signed score, e.g. paramsStr "x" with score 1.5
            /// gives "x\n  &lt;color=lime&gt;+1.50&lt;/color&gt;\n".
            /// </summary>
            public string UiLine
            {
                get
                {
                    return paramsStr + "\n  " + FormatScore(score) + "\n";
                }
            }
        }

        public class Ship
        {
            public string name;
            public List<Action> actions = new List<Action> { };
            public List<State> states = new List<State> { };
        }

        public class Frame
        {
            /// <summary>
            /// Time.renderedFrameCount at recording; every ship recorded during that render frame
            /// is added to the same Frame.
            /// </summary>
            public int renderFrame;

            public List<Ship> ships = new List<Ship> { };
        }

        public Transform shipToggleGroup;
        public Toggle shipToggleProto;

        public Toggle recToggle;

        public Text recFrame;
        public Slider recSlider;

        public Button prevButton;
        public Button nextButton;

        public Text moduleWithAssignedCrewText;
        public Text crewDoesSmthElseText;
        public Text moduleWithoutAssignedCrewText;
        public Text weaponWithoutOrTooOldTargetText;
        public Text shipStateText;

        public Text moduleWithAssignedCrewScore;
        public Text crewDoesSmthElseScore;
        public Text moduleWithoutAssignedCrewScore;
        public Text weaponWithoutOrTooOldTargetScore;
        public Text shipStateScore;

        public Text totalStateScore;

        public Transform actionToggleGroup;
        public Toggle actionToggleProto;

        public Text actionText;

        /// <summary>
        /// Slider value is used directly as an index into this list, which keeps growing while
        /// recording is on.
        /// </summary>
        public List<Frame> frames = new List<Frame> { };
        /// <summary>
        /// -1 is never a valid slider index, so the first LateUpdate always redraws; toggle
        /// handlers set it back to -1 to force a redraw.
        /// </summary>
        private int lastFrame = -1;
        private int CurrentShipIndex;
        /// <summary>
        /// -1 means no action is selected: the display shows "World observation" and the first
        /// recorded state.
        /// </summary>
        private int CurrentActionIndex;

        /// <summary>
        /// Set in OnEnable and cleared in OnDisable, so it is null while the observer is disabled.
        /// </summary>
        public static ShipAiObserver Instance { get; private set; }

        void Start()
        {
            PrepToggleGroup(shipToggleGroup, shipToggleProto);
            PrepToggleGroup(actionToggleGroup, actionToggleProto);

            recToggle.isOn = true;
            recFrame.text = string.Empty;
            recSlider.maxValue = 0;
            recSlider.value = 0;
            prevButton.onClick.AddListener(PrevButtonClicked);
            nextButton.onClick.AddListener(NextButtonClicked);

            moduleWithAssignedCrewText.text = string.Empty;
            crewDoesSmthElseText.text = string.Empty;
            moduleWithoutAssignedCrewText.text = string.Empty;
            weaponWithoutOrTooOldTargetText.text = string.Empty;
            shipStateText.text = string.Empty;

            moduleWithAssignedCrewScore.text = string.Empty;
            crewDoesSmthElseScore.text = string.Empty;
            moduleWithoutAssignedCrewScore.text = string.Empty;
            weaponWithoutOrTooOldTargetScore.text = string.Empty;
            shipStateScore.text = string.Empty;

            totalStateScore.text = string.Empty;

            actionText.text = string.Empty;
        }

        private void PrevButtonClicked()
        {
            // Already at the first frame; nothing to step back to.
            if ((int)recSlider.value <= 0)
            {
                return;
            }
            recSlider.value = recSlider.value - 1;
            // Action lists differ from frame to frame, so stepping clears the action selection
            // while keeping the ship selection.
            CurrentActionIndex = -1;
        }

        private void NextButtonClicked()
        {
            // With no frames, Count - 1 is -1, so the click is ignored.
            if ((int)recSlider.value >= frames.Count - 1)
            {
                return;
            }
            recSlider.value = recSlider.value + 1;
            CurrentActionIndex = -1;
        }

        static void PrepToggleGroup(Transform group, Toggle proto)
        {
            // The prototype is deactivated first so the loop below, which removes only active
            // children, keeps it even when it sits inside the group.
            proto.gameObject.SetActive(false);
            proto.isOn = false;
            foreach (Transform toggle in group)
            {
                if (toggle.gameObject.activeSelf)
                {
                    Destroy(toggle.gameObject);
                }
            }
        }

        void LateUpdate()
        {
            recSlider.maxValue = frames.Count - 1;
            // Auto-follow only when the slider sits exactly one index behind the newest frame,
            // e.g. 10 frames and value 8 moves to 9; a user who has stepped further back stays
            // put.
            if (recSlider.value == frames.Count - 2 && recToggle.isOn)
            {
                recSlider.value = recSlider.maxValue;
            }

            recFrame.text = (int)recSlider.value + " / " + (int)recSlider.maxValue;

            // Rebuilding the UI is skipped unless the shown frame changed or a redraw was forced.
            if (lastFrame != (int)recSlider.value)
            {
                UpdateDisplay();
                lastFrame = (int)recSlider.value;
            }
        }

        public void RecordShipAiData(SOLRETOR.Ship ship)
        {
            if (!recToggle.isOn)
            {
                return;
            }

            // Several ships recorded in the same render frame share one Frame; a later render
            // frame starts a new one.
            if (frames.Count == 0 || frames[frames.Count - 1].renderFrame < Time.renderedFrameCount)
            {
                frames.Add(new Frame {
                    renderFrame = Time.renderedFrameCount
                });
            }

            Frame frame = frames[frames.Count - 1];
            Ship ai = ExtractShipThinkData(ship);
            frame.ships.Add(ai);
        }

        /// <summary>
        /// Builds plain data from the ship's AI: floats, strings and a Type per item, read from the
        /// AI at the time of the call.
        /// </summary>
        Ship ExtractShipThinkData(SOLRETOR.Ship ship)
        {
            Ship shipData = new Ship();
            shipData.name = ship.displayName;

            SimpleAI aiThink = ship.AI.Think;

            foreach (AiState state in aiThink.States)
            {
                // Null states are skipped, so recorded state positions can differ from positions
                // in aiThink.States.
                if (state == null)
                {
                    continue;
                }
                var stateData = new State();
                stateData.score = state.Score;

                foreach (IAiStateItem stateItem in state.Items)
                {
                    var stateItemData = new StateItem();
                    stateItemData.type = stateItem.GetType();
                    // Null params are dropped, then the rest are joined one per indented line.
                    stateItemData.paramsStr = string.Join("\n  ", Array.FindAll(stateItem.GetParamsForDisplay(), p => p != null));
                    stateItemData.score = stateItem.Score;

                    stateData.Items.Add(stateItemData);
                }

                shipData.states.Add(stateData);
            }

            foreach (IAiAction aiAction in aiThink.Actions)
            {
                var actionData = new Action();
                actionData.name = (!aiAction.IsUsable ? "<color=red>" : "<color=lime>") + aiAction.ToString() + "</color>";
                // Leading indent lines the first param up with the rest, which come after "\n  ".
                actionData.paramsStr = "  " + string.Join("\n  ", Array.FindAll(aiAction.GetParamsForDisplay(), p => p != null));
                
                shipData.actions.Add(actionData);
            }

            return shipData;
        }

        void UpdateDisplay()
        {
            if (frames.Count == 0)
            {
                return;
            }

            // Clamp keeps the index within the recorded frames whatever value the slider holds.
            int currentFrame = Mathf.Clamp((int)recSlider.value, 0, frames.Count - 1);
            Frame frame = frames[currentFrame];

            RebuildToggleList(shipToggleGroup, shipToggleProto, frame.ships,
                s => s.name, HandleShipToggleChanged, CurrentShipIndex);

            // A ship index past this frame's ship count yields null, and the action list is
            // cleared below.
            Ship ship = ListSafeGet(frame.ships, CurrentShipIndex);

            moduleWithAssignedCrewText.text = string.Empty;
            crewDoesSmthElseText.text = string.Empty;
            moduleWithoutAssignedCrewText.text = string.Empty;
            weaponWithoutOrTooOldTargetText.text = string.Empty;
            shipStateText.text = string.Empty;
            actionText.text = string.Empty;

            moduleWithAssignedCrewScore.text = string.Empty;
            crewDoesSmthElseScore.text = string.Empty;
            moduleWithoutAssignedCrewScore.text = string.Empty;
            weaponWithoutOrTooOldTargetScore.text = string.Empty;
            shipStateScore.text = string.Empty;

            totalStateScore.text = string.Empty;

            if (ship != null)
            {
                RebuildToggleList(actionToggleGroup, actionToggleProto, ship.actions,
                    a => a.name, HandleActionToggleChanged, CurrentActionIndex);

                Action action = ListSafeGet(ship.actions, CurrentActionIndex);

                // A selected action heads the text with "After" and its name, then its params.
                actionText.text = action == null ? "World observation" : "After " + action.name + "\n" + action.paramsStr;

                // Show the state after the action was performed, or before the first action.
                State state = ListSafeGet(ship.states, CurrentActionIndex + 1) ?? ListSafeGet(ship.states, 0);
                if (state != null)
                {
                    float moduleWithAssignedCrewScoreF = 0;
                    float crewDoesSmthElseScoreF = 0;
                    float moduleWithoutAssignedCrewScoreF = 0;
                    float weaponWithoutOrTooOldTargetScoreF = 0;
                    float shipStateScoreF = 0;

                    // Each item's UiLine is appended to the text of its category and its score
                    // added to that category's sum; items of any other type are not shown.
                    foreach (StateItem item in state.Items)
                    {
                        if (item.type == typeof(ShipAI.ModuleCrewPair))
                        {
                            moduleWithAssignedCrewText.text += item.UiLine;
                            moduleWithAssignedCrewScoreF += item.score;
                        }
                        else if (item.type == typeof(ShipAI.CrewWithCommand))
                        {
                            crewDoesSmthElseText.text += item.UiLine;
                            crewDoesSmthElseScoreF += item.score;
                        }
                        else if (item.type == typeof(ShipAI.ModuleWithoutCrew))
                        {
                            moduleWithoutAssignedCrewText.text += item.UiLine;
                            moduleWithoutAssignedCrewScoreF += item.score;
                        }
                        else if (item.type == typeof(ShipAI.WeaponWithoutOrTooOldTarget))
                        {
                            weaponWithoutOrTooOldTargetText.text += item.UiLine;
                            weaponWithoutOrTooOldTargetScoreF += item.score;
                        }
                        else if (item.type == typeof(ShipAI.ShipState))
                        {
                            shipStateText.text += item.UiLine;
                            shipStateScoreF += item.score;
                        }
                    }

                    moduleWithAssignedCrewScore.text = FormatScore(moduleWithAssignedCrewScoreF);
                    crewDoesSmthElseScore.text = FormatScore(crewDoesSmthElseScoreF);
                    moduleWithoutAssignedCrewScore.text = FormatScore(moduleWithoutAssignedCrewScoreF);
                    weaponWithoutOrTooOldTargetScore.text = FormatScore(weaponWithoutOrTooOldTargetScoreF);
                    shipStateScore.text = FormatScore(shipStateScoreF);

                    // Colour still follows the sign but the sign characters are stripped, e.g.
                    // -3.2 shows as a red "3.20".
                    totalStateScore.text = "Total: " + FormatScore(state.score).Replace("-", string.Empty).Replace("+", string.Empty);
                }
                else
                {
                    // No state was recorded for this ship, so the message goes into the first
                    // category's text.
                    moduleWithAssignedCrewText.text = "OBSERVE WORLD didn't run";
                }
            }
            else
            {
                ClearToggleList(actionToggleGroup);
            }
        }

        private static string FormatScore(float score)
        {
            // Custom format always prints a sign and two decimals; zero uses the first section, so
            // it shows as lime "+0.00".
            return string.Format("<color={0}>{1:+0.00;-0.00}</color>", score < 0 ? "red" : "lime", score);
        }

        private void HandleShipToggleChanged(int index, bool newValue)
        {
            // Unchecking a ship toggle keeps the previous ship index.
            if (newValue)
            {
                CurrentShipIndex = index;
            }
            lastFrame = -1;  // Force update
        }

        private void HandleActionToggleChanged(int index, bool newValue)
        {
            if (newValue)
            {
                CurrentActionIndex = index;
            }
            else
            {
                // Unchecking the selected action returns to the world observation view.
                CurrentActionIndex = -1;
            }
            lastFrame = -1;  // Force update
        }

        private static void ClearToggleList(Transform group)
        {
            foreach (Transform toggle in group)
            {
                if (toggle.gameObject.activeSelf)
                {
                    Destroy(toggle.gameObject);
                }
            }
        }

        /// <summary>
        /// Clears the group, then adds one active prototype clone per item, with the clone's
        /// position matching the list index and its label from getToggleText, or "null" for null
        /// items.
        /// </summary>
        private static void RebuildToggleList<T>(Transform group, Toggle proto, List<T> list, Func<T, string> getToggleText, System.Action<int, bool> onToggleChanged, int selectedIndex)
        {
            ClearToggleList(group);

            int index = 0;
            foreach (var item in list)
            {
                Toggle toggle = Instantiate(proto, group);
                toggle.gameObject.SetActive(true);
                // isOn is set before the listener is attached, so building the list fires no
                // selection callback.
                toggle.isOn = (index == selectedIndex);
                toggle.name = item == null ? "null" : getToggleText(item);
                toggle.GetComponentInChildren<Text>().text = toggle.name;
                int ii = index;  // Must copy to local var so the delegate below can "see" it, otherwise all toggles would get the same index value.
                toggle.onValueChanged.AddListener((bool chk) => { onToggleChanged(ii, chk); });
                index++;
            }
        }

        private static T ListSafeGet<T>(List<T> list, int index) where T : class
        {
            // Returns null for a null list or an index outside 0..Count-1, e.g. -1.
            return list == null || index < 0 || index >= list.Count ? null : list[index];
        }

        void OnEnable()
        {
            Instance = this;
        }

        void OnDisable()
        {
            Instance = null;
        }
    }
}
