/*
 * A PlayMaker action that shows a rectangle between two screen positions while the state is
 * active. It creates the selection box from the UI skin on entry, updates its position and size
 * every frame, and destroys it on exit.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class DrawSelectionBox : FsmStateAction
    {
        public FsmVector2 startScreenPos;
        public FsmVector2 endScreenPos;

        public FsmColor color = new FsmColor() {Value = new Color(1f, 1f, 1f, 0.5f)};

        private RectTransform selectionBox;

        public override void OnEnter()
        {
            selectionBox = CreateIfNeeded.Do<RectTransform>(UISkin.Instance.selectionBox);
            UpdatePosition();
        }

        public override void OnExit()
        {
            DestroyIfPresent.Do<RectTransform>(UISkin.Instance.selectionBox);
        }

        public override void OnUpdate()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            Vector2 pos = startScreenPos.Value;
            // Makes the box valid for a drag in any direction. For example, start (100,50) and end
            // (40,80) give size (-60,30); x flips, so the box sits at (40,50) with size 60x30.
            Vector2 size = endScreenPos.Value - startScreenPos.Value;

            if (size.x < 0)
            {
                size.x = -size.x;
                pos.x = endScreenPos.Value.x;
            }

            if (size.y < 0)
            {
                size.y = -size.y;
                pos.y = endScreenPos.Value.y;
            }

            // Screen pixels are divided by the UI scale to get canvas units, e.g. a 60-pixel drag
            // at scale 2 becomes 30 units.
            float scale = Settings.UiScale;
            selectionBox.anchoredPosition = pos / scale;
            selectionBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x / scale);
            selectionBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y / scale);
        }
    }
}
