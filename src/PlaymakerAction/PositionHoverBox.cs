/*
 * Keeps a hover box beside the mouse cursor, working in UI reference units (screen pixels divided
 * by Settings.UiScale). Each run does the following: enables the content's LayoutElement only
 * while the attack or starmap-move box is active, rebuilds the content layout and copies its size
 * onto the box. It also drops the offset and flips the pivot on any axis where the box would cross
 * the right or bottom screen edge. References are cached on enter, except aimCircle, which is read
 * on every run.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class PositionHoverBox : FsmStateAction
    {
        [Tooltip("Position, pivot and size of this RectTransform will be driven")]
        [RequiredField]
        [ObjectType(typeof(RectTransform))]
        public FsmObject hoverBox;

        [Tooltip("Size for hoverBox is taken from here. It is Layout element, because LayoutConstraints are turned on or off based whether attackHover is shown or not")]
        [RequiredField]
        [ObjectType(typeof(LayoutElement))]
        public FsmObject hoverContent;

        [Tooltip("HoverBox offset relative to cursor when there's no overflow over right or bottom screen edge")]
        public FsmVector2 hoverOffset;

        [Tooltip("Optional. If attackHoverBox.activeSelf is set then LayoutElement constraints are turned on in hoverContent. Constraining minWidth helps when attackHoverBox is shown and xOverflow is set too")]
        [ObjectType(typeof(RectTransform))]
        public FsmObject attackHoverBox;

        [Tooltip("Optional. If set this is used instead of attackHoverBox if that is not active")]
        [ObjectType(typeof(RectTransform))]
        public FsmObject starmapMoveHoverBox;

        [Tooltip("Optional. Aim circle")]
        [ObjectType(typeof(RectTransform))]
        public FsmObject aimCircle;

        public bool everyFrame;
        RectTransform boxRt;
        RectTransform contentRt;
        LayoutElement contentLayoutElement;
        RectTransform attackBoxRt;
        RectTransform starmapMoveBoxRt;

        public override void OnEnter()
        {
            boxRt = hoverBox.Value as RectTransform;
            // hoverContent must hold a LayoutElement, or this line throws.
            contentRt = (hoverContent.Value as LayoutElement).transform as RectTransform;
            contentLayoutElement = contentRt.GetComponent<LayoutElement>();
            attackBoxRt = attackHoverBox.Value as RectTransform;
            starmapMoveBoxRt = starmapMoveHoverBox.Value as RectTransform;

            DoIt();

            if (!everyFrame) Finish();
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        void DoIt()
        {
            var isAnyHoverBoxActive = (attackBoxRt != null && attackBoxRt.gameObject.activeSelf) || (starmapMoveBoxRt != null && starmapMoveBoxRt.gameObject.activeSelf);

            if (contentLayoutElement.enabled != isAnyHoverBoxActive)
            {
                contentLayoutElement.enabled = isAnyHoverBoxActive;
            }

            float scale = Settings.UiScale;
            float refScreenWidth = Screen.width / scale;
            float refScreenHeight = Screen.height / scale;
            Vector3 mousePos = Input.mousePosition / scale;

            Vector2 offset = hoverOffset.Value;

            // These tests use the box size from before this run's resize. Example with scale 2 on
            // 1920x1080: the reference screen is 960x540 and the mouse at (800, 100) becomes (400,
            // 50). With offset (20, 20) and a 300x100 box, x gives 400 + 20 + 300 = 720 < 960, so
            // there is no overflow. y gives 50 - 20 - 100 = -70 <= 0, so y overflows.
            bool hasOverFlowX = mousePos.x + offset.x + boxRt.sizeDelta.x >= refScreenWidth;
            bool hasOverFlowY = mousePos.y - offset.y - boxRt.sizeDelta.y <= 0;

            offset.x = hasOverFlowX ? 0 : offset.x;
            offset.y = hasOverFlowY ? 0 : offset.y;

            // Rebuilding first makes contentRt.rect reflect the current content rather than the
            // previous layout.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRt);
            if (contentRt.gameObject.activeInHierarchy)
            {
                boxRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentRt.rect.width);
                boxRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentRt.rect.height);
            }
            else
            {
                // We use '.sizeDelta' and not 'rect' because sizeDelta remains from last frame
                float w = attackBoxRt != null && attackBoxRt.gameObject.activeInHierarchy ? attackBoxRt.sizeDelta.x
                            : starmapMoveBoxRt != null && starmapMoveBoxRt.gameObject.activeInHierarchy ? starmapMoveBoxRt.sizeDelta.x
                            : 0f;

                boxRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
                boxRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
            }

            // Without overflow the pivot is the top-left corner, so the box hangs down and to the
            // right of the cursor. An overflowing axis moves the pivot to the opposite edge, so
            // the box extends left or up instead.
            boxRt.pivot = new Vector2(hasOverFlowX ? 1 : 0, hasOverFlowY ? 0 : 1);

            // Subtracting half the reference screen centres the cursor coordinates. In the example
            // this gives (400 + 20 - 480, 50 - 0 - 270) = (-60, -220).
            boxRt.localPosition = new Vector3(mousePos.x + offset.x - 0.5f * refScreenWidth, mousePos.y - offset.y - 0.5f * refScreenHeight, boxRt.localPosition.z);

            RectTransform aim = aimCircle.Value as RectTransform;
            if (aim != null)
            {
                // Unlike the box, the aim circle gets uncentred reference coordinates as its
                // anchoredPosition.
                aim.anchoredPosition = (Vector2)Input.mousePosition / Settings.UiScale;
            }
        }
    }
}
