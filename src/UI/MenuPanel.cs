/*
 * Sets up the menu panel each time it is enabled. The new-game button label depends on whether the
 * player's flagship exists. The background image is stretched to cover its parent at the texture's
 * aspect ratio, and one background prefab from a pool is spawned, with the pool index kept in a
 * static field so the first pick is reused. A PlayMakerFSM on the same object drives panel states:
 * quitting is detected by its active state name, and the exit panel is reached by sending it an
 * event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    public class MenuPanel : MonoBehaviourExtended
    {
        public const string TAG = "Menu panel";

        [Tooltip("Manually does what AspectRatioFitter should do, but doesn't")]
        public Image bgImage = null;

        public GameObjectPool bgPool = null;
        public Instantiate bgInstantiator = null;
        public Text newGameToggleText = null;

        public PlayMakerFSM Fsm
        {
            get
            {
                return GetCachedComponent<PlayMakerFSM>(true, false);
            }
        }

        public bool IsInQuittableState
        {
            get
            {
                return Fsm.ActiveStateName == "Quit";
            }
        }

        public void SwitchToExitPanel()
        {
            Fsm.SendEvent("exit game");
        }

        private static float GetSizeDeltaToProduceSize(RectTransform rectTransform, float size, int axis)
        {
            // With anchors spanning 0 to 1 and sizeDelta zeroed, the subtracted term equals the
            // current size, so the result is the extra size needed; wanting 1000 on an 800-wide
            // rect gives 200.
            return size - rectTransform.rect.size[axis] * (rectTransform.anchorMax[axis] - rectTransform.anchorMin[axis]);
        }

        public static void Open()
        {
            PlayerPanel panel = PlayerPanel.Instance;
            // Opening is handed to the PlayerPanel singleton and does nothing when none exists.
            if (panel != null) panel.OpenMenu();
        }

        public static void Close()
        {
            Debug.LogError("Can't close menu with this method");
        }

        public static bool GameInProgress
        {
            get
            {
                // Check to see if the player has opened an existing game for this save profile.
                Ship flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
                return flagship != null;
            }
        }

        private static int chosenBgIndex = -1;

        private void OnEnable()
        {
            newGameToggleText.text = GameInProgress ? TT("Retire\n(starts a new game)") : TT("New game");

            if(bgImage != null)
            {
                float bgTextureAspectRatio = (float)bgImage.sprite.texture.width / bgImage.sprite.texture.height;
                AspectRatioFitter.AspectMode bgAspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                RectTransform bgTransform = bgImage.transform as RectTransform;
                bgTransform.anchorMin = Vector2.zero;
                bgTransform.anchorMax = Vector2.one;
                bgTransform.anchoredPosition = Vector2.zero;
                bgTransform.sizeDelta = Vector2.zero;
                Vector2 newSizeDelta = Vector2.zero;
                Vector2 currentSize = bgTransform.rect.size;
                // With EnvelopeParent the XOR leaves the comparison unchanged. For a 2:1 texture
                // on an 800x600 rect, 600*2=1200 is not less than 800, so the width grows by 400
                // and the image covers the parent.
                if (currentSize.y * bgTextureAspectRatio < currentSize.x ^ bgAspectMode == AspectRatioFitter.AspectMode.FitInParent)
                {
                    newSizeDelta.y = GetSizeDeltaToProduceSize(bgTransform, currentSize.x / bgTextureAspectRatio, 1);
                }
                else
                {
                    newSizeDelta.x = GetSizeDeltaToProduceSize(bgTransform, currentSize.y * bgTextureAspectRatio, 0);
                }
                bgTransform.sizeDelta = newSizeDelta;
            }

            // Random.Range with ints excludes the upper bound, so any pool index can be picked.
            if (chosenBgIndex < 0) chosenBgIndex = Random.Range(0, bgPool.items.Count);
            bgInstantiator.prefab = bgPool.items[chosenBgIndex];
            bgInstantiator.DoInstantiate();
            // Instance points here only while the panel is enabled.
            Instance = this;
        }

        private void OnDisable()
        {
            Instance = null;
        }

        public static MenuPanel Instance { get; private set; }
    }
}
