using System;
using UnityEngine;

namespace SOLRETOR.UI
{
    /// <summary>
    /// One item per module slot of the player's flagship. A slot's number key opens the panel,
    /// and with the panel open it selects the module in that slot.
    /// </summary>
    public class QuickSelectPanel : MonoBehaviour
    {
        [Serializable]
        public class SlotKeyBinding
        {
            public int slotNumber;
            public KeyAction key;
            public KeyAction altKey;
        }

        public static QuickSelectPanel Instance { get; private set; }

        public QuickSelectItem itemPrefab;
        public Transform itemContainer;
        public SlotKeyBinding[] slotKeyBindings = DefaultSlotKeyBindings();
        [Tooltip("Gets the \"target\" trigger when the player attacks while hold fire is on")]
        public Animator holdFireAnimator;

        /// <summary>
        /// Does nothing when a panel already exists, so repeated calls never stack copies.
        /// </summary>
        public static void Open()
        {
            if (Instance == null)
            {
                PlaymakerAction.CreateIfNeeded.Do(UISkin.Instance.quickSelectPrefab);
                PlaymakerAction.SwitchView.Do(PlaymakerAction.SwitchView.View.InternalView);
            }
        }

        public static void Close()
        {
            if (Instance != null)
                Destroy(Instance.gameObject);
        }

        /// <summary>
        /// True in the frame a slot key of the prefab's bindings goes down while no panel is open.
        /// </summary>
        public static bool ShouldOpenDueToButtonPress()
        {
            var skin = UISkin.Instance;
            if (Instance != null || skin == null || skin.quickSelectPrefab == null)
                return false;
            return PressedSlotNumber(skin.quickSelectPrefab.slotKeyBindings) >= 0;
        }

        /// <summary>
        /// Slots 1 to 16 on the QuickSelect key actions, which come in pairs: slot n uses
        /// QuickSelect1 + 2 (n - 1) and the alternative right after it.
        /// </summary>
        static SlotKeyBinding[] DefaultSlotKeyBindings()
        {
            var bindings = new SlotKeyBinding[16];
            for (int i = 0; i < bindings.Length; i++)
            {
                var key = KeyAction.QuickSelect1 + 2 * i;
                bindings[i] = new SlotKeyBinding { slotNumber = i + 1, key = key, altKey = key + 1 };
            }
            return bindings;
        }

        static int PressedSlotNumber(SlotKeyBinding[] bindings)
        {
            foreach (var b in bindings)
                if (KeyBindingManager.GetKeyDown(b.key, b.altKey))
                    return b.slotNumber;
            return -1;
        }

        void OnEnable() { Instance = this; }
        void OnDisable() { Instance = null; }

        /// <summary>
        /// Numbers the flagship's slots from 1 in their order, and makes an item for each slot,
        /// empty ones included.
        /// </summary>
        void Start()
        {
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (flagship == null)
                return;
            int slotNumber = 0;
            foreach (var msr in flagship.ModuleSlotRoots)
            {
                if (msr == null)
                    continue;
                msr.slotNumber = ++slotNumber;
                var item = Instantiate(itemPrefab, itemContainer);
                item.FillWithDataFrom(msr, slotKeyBindings);
            }
        }

        void Update()
        {
            int slotNumber = PressedSlotNumber(slotKeyBindings);
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (slotNumber < 0 || flagship == null || SelectionManager.Instance == null)
                return;
            var msr = flagship.ModuleSlotRoots.Find(r => r != null && r.slotNumber == slotNumber);
            if (msr != null && msr.Module != null)
                SelectionManager.Instance.SelectOne(msr.Module.gameObject);
        }
    }
}
