/*
 * Fills one UI row with a damage token's sprite, name, damage and shop repair cost, and keeps the
 * token so the row's buttons can act on it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    public class DamageTokenListItem : MonoBehaviour
    {
        [NonSerialized] public DamageToken DamageToken;

        public Image image;
        public Text displayName;
        public Text damage;
        public Text repairCost;
        public Button selectButton;
        public Button unmarkButton;

        public void FillWithDataFrom(DamageToken dt, int shopHealthPointPrice)
        {
            DamageToken = dt;
            image.sprite = dt.GetSprite(dt.damage);
            displayName.text = dt.DisplayNameLocalized;
            damage.text = dt.damage.ToString();
            // Cost is damage times the per-point shop price; e.g. damage 3 at price 20 shows 60,
            // and permanent tokens show no cost.
            repairCost.text = dt.isPermanent ? String.Empty : (dt.damage * shopHealthPointPrice).ToString();
        }
    }
}
