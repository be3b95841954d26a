/*
 * Puts a ShipModule or a shop item into one UI grid cell, setting its sprite, its health overlay,
 * its hover data and the GameObject it stands for. The module overload also clears the cell when
 * given null. The buyable overload marks the cell as a shop cell and shows the localized name.
 */
namespace SOLRETOR {
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Fills UI grid elements with data.
/// </summary>
public class ModuleUIGridElement : MonoBehaviour {
	public const string TAG_LOOT = "Loot panel element";
	public const string TAG_STORAGE = "Storage panel element";

	public enum Container { None, Storage, Loot, Shop }
	public Container container;
	public UnityEngine.UI.Image image;
	public UnityEngine.UI.Text text;
	public UnityEngine.UI.Image healthFilledImage;
	public HoverableUIModule hoverable;
	public GameObject itemGo;

	public void FillWithDataFrom(ShipModule m) {
		if(m != null) {
			itemGo = m.gameObject;
			image.sprite = m.image;
			// The fill shows the missing share of health. Health 30 of MaxHealth 120 gives 1 -
			// 0.25 = 0.75.
			if(healthFilledImage != null) healthFilledImage.fillAmount = 1-(float)m.Health/m.MaxHealth;
			image.enabled = m.image!=null;
			text.enabled = false;
			hoverable.DataSource = m.GetCachedComponent<HoverableModule>();
		} else {
			// A null module empties the cell and clears the hover source and hover text, so no
			// earlier item stays visible.
			itemGo = null;
			if(healthFilledImage != null) healthFilledImage.fillAmount = 0;
			image.enabled = false;
			text.enabled = false;
			hoverable.DataSource = null;
			hoverable.hoverText = string.Empty;
		}
	}

	public void FillWithDataFrom(IBuyable b) {
		// Casting to UnityEngine.Object makes the check use Unity's equality, so a destroyed
		// object also counts as null.
		if(b as UnityEngine.Object!=null) {
			container = Container.Shop;
			itemGo = b.gameObject;
			image.sprite = b.Avatar!=null ? b.Avatar.sprite : null;
			image.enabled = true;
			if(healthFilledImage != null && b as IHasHealth != null) {
				var hasHealth = b as IHasHealth;
				// Clamping keeps the fill between 0 and 1. Health 150 of MaxHealth 100 gives 0,
				// not -0.5.
				healthFilledImage.fillAmount = 1-Mathf.Clamp01((float)hasHealth.Health/hasHealth.MaxHealth);
			}
			text.text = b.DisplayNameLocalized;
			if(hoverable != null)
				hoverable.DataSource = b.gameObject.GetComponent<HoverableModule>();
		} else {
			// Only the image is hidden; itemGo, container and the text keep their earlier values.
			image.enabled = false;
		}
	}
}
}
