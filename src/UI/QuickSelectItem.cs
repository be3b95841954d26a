/*
 * Fills one quick-select slot entry with a module's hover data, its bound slot number and a live
 * camera view of the slot. FillWithDataFrom can run before or after Start, and both paths set the
 * hover data source, so it is linked in either order.
 */
using SOLRETOR.PlaymakerAction;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    public class QuickSelectItem : MonoBehaviour
    {
        public Toggle toggle;
        public RawImage slotCameraImage;
        public Image filledLoadinBarImage;
        public Text slotNumberText;
        public GameObject weaponStatsGroup;
        public GameObject offlineIndicator;
        public GameObject noAmmoIndicator;
        public Text timeValue;
        public GameObject repairGroup;
        [NonSerialized]
        public float prevTimeFloat;

        public GameObject otherModuleStatsGroup;

        [NonSerialized]
        public ShipModule module;

        [NonSerialized]
        public ModuleSlot moduleSlot;

        HoverableUIModule hm;

        void Start()
        {
            hm = GetComponent<HoverableUIModule>();
            if (hm != null && module != null)
            {
                // Covers the case where FillWithDataFrom assigned the module before the hover
                // component was fetched.
                hm.DataSource = module.GetCachedComponent<HoverableModule>(true);
            }
        }

        public void FillWithDataFrom(ModuleSlotRoot msr, QuickSelectPanel.SlotKeyBinding[] slotKeyBindings)
        {
            module = msr.Module;
            if (hm != null)
            {
                hm.DataSource = module == null ? null : module.GetCachedComponent<HoverableModule>(true);
            }
            gameObject.name = module == null ? "empty" : module.GetHashCode().ToString();

            // Array.Find returns null when no binding matches this slot number, which leaves the
            // number text empty.
            var itemKeyBinding = Array.Find(slotKeyBindings, b => b.slotNumber == msr.slotNumber);
            slotNumberText.text = itemKeyBinding != null ? itemKeyBinding.slotNumber.ToString() : string.Empty;

            // A new 64 by 64 texture with no depth buffer serves both as the RawImage's texture
            // and as the slot camera's render target.
            var texture = new RenderTexture(64, 64, 0);
            slotCameraImage.texture = texture;

            var slot = msr.Slot;
            slot.slotCamera.transform.rotation = Quaternion.identity;
            slot.slotCamera.targetTexture = texture;
            slot.slotCamera.gameObject.SetActive(true);
        }
    }
}
