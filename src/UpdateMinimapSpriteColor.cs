/*
 * Colors a minimap sprite by owner, found through the nearest Ownership on this object or its
 * parents. Me uses mine, Enemy uses enemy, and any other owner uses neutral. It checks on enable
 * and every frame, and writes only when the color differs.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class UpdateMinimapSpriteColor : MonoBehaviourExtended
    {
        SpriteRenderer SpriteRenderer { get { return this.GetCachedComponent<SpriteRenderer>(true, false); } }
        Ownership ow;


        void OnEnable()
        {
            // Looked up once per enable, so a new parent's Ownership applies only after
            // re-enabling.
            ow = GetComponentInParent<Ownership>();

            DoIt();
        }


        void Update()
        {
            DoIt();
        }


        void DoIt()
        {
            var vs = VisualSettings.Instance;

            if (ow != null && vs != null)
            {
                switch (ow.GetOwner())
                {
                    case Ownership.Owner.Me:
                        SetColor(vs.minimapColors.mine);
                        break;

                    case Ownership.Owner.Enemy:
                        SetColor(vs.minimapColors.enemy);
                        break;

                    default:
                        SetColor(vs.minimapColors.neutral);
                        break;
                }
            }
        }


        void SetColor(Color c)
        {
            var sr = SpriteRenderer;

            if (sr != null && sr.color != c)
                sr.color = c;
        }
    }
}
