using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    /// <summary>
    /// A UI row holding effect and skill-bonus texts and a hover area. The first access to
    /// Hoverable records the current hover text as a template, so later changes to hoverText do not
    /// overwrite that stored original.
    /// </summary>
    public class ModuleEffectItem : MonoBehaviourExtended
    {
        public Text effects;
        [SerializeField]
        HoverableUI hoverable;
        public Text skillBonus;

        public string HoverableTextTemplate
        {
            get;
            private set;
        }

        public HoverableUI Hoverable
        {
            get
            {
                if (HoverableTextTemplate == null)
                {
                    HoverableTextTemplate = hoverable.hoverText;
                }
                return hoverable;
            }
        }

        public void SetActiveIfNeeded()
        {
            // Checking activeSelf first avoids calling SetActive when the object is already
            // active.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }
    }
}
