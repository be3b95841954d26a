/*
 * A PlayMaker action that opens a POI's shop. It creates the shop UI and, if none exists yet, the
 * shop's internal-view foreground, then switches the player panel to the internal view. Each
 * update it checks whether the shop, its UI or the internal-view camera has gone; when any has, it
 * finishes and fires done. On exit it marks the POI completed, destroys the UI and foreground, and
 * returns the panel to the starmap.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("POI")]
    [Tooltip("Use on POI with Shop component to open up shop UI and visuals in intview")]
    public class DoShop : FsmStateAction
    {
        [Tooltip("This should be POI with Shop component (or this will finish right away)")]
        [CheckForComponent(typeof(Shop))]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [Tooltip("Fired when shop UI is closed or POI with shop dissapears")]
        public FsmEvent done;

        private Shop shop;
        private PlayMakerFSM shopUi;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            shop = go == null ? null : go.GetComponent<Shop>();

            // The shop UI is created even when no Shop component was found; OnUpdate then ends the
            // state on its first frame.
            shopUi = CreateIfNeeded.Do<PlayMakerFSM>(UI.UISkin.Instance.shopPrefab);

            if (shop != null && shop.intviewPrefab != null && ShopForeground.Instance == null)
            {
                PlayerDatas playerDatas = PlayerDatas.Instance;
                // Parented under PlayerDatas when it exists, otherwise created at the scene root.
                Object.Instantiate(shop.intviewPrefab, playerDatas != null ? playerDatas.transform : null);
            }

            UI.PlayerPanel playerPanel = UI.PlayerPanel.Instance;
            if (playerPanel != null)
            {
                playerPanel.OpenInternalView();
            }
        }

        public override void OnUpdate()
        {
            // Closing the shop UI destroys shopUi, and that is how closing the UI ends this state.
            if (shop == null
                || shopUi == null
                || IntviewCamera.Instance == null)
            {
                Finish();
                Fsm.Event(done);
            }
        }

        public override void OnExit()
        {
            // Runs on any exit, so the POI is marked completed even when the state ends by some
            // other transition.
            if (shop != null)
            {
                POI p = shop.GetComponent<POI>();
                if (p != null)
                {
                    p.Completed = true;
                }
            }

            if (shopUi != null)
            {
                Object.Destroy(shopUi.gameObject);
            }

            if (ShopForeground.Instance != null)
            {
                Object.Destroy(ShopForeground.Instance.gameObject);
            }

            UI.PlayerPanel playerPanel = UI.PlayerPanel.Instance;
            if (playerPanel != null)
            {
                playerPanel.OpenStarmapView();
            }
        }
    }
}
