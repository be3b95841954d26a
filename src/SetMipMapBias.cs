/*
 * Sets a mip-map bias on the texture behind this object's sprite, once on Start and again on
 * demand from the inspector context menu.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class SetMipMapBias : MonoBehaviour
    {
        private SpriteRenderer sr;
        public float bias = 1;

        void Start()
        {
            Set();
        }

        [ContextMenu("Set now")]
        void Set()
        {
            // The renderer is looked up once and reused. A missing renderer, sprite or texture
            // makes the call do nothing.
            if (sr == null)
            {
                sr = GetComponent<SpriteRenderer>();
            }
            if (sr != null)
            {
                Sprite spr = sr.sprite;
                if (spr != null)
                {
                    Texture2D sprTex = spr.texture;
                    if (sprTex != null)
                    {
                        // The bias goes on the shared texture asset, so every sprite drawn from
                        // that texture is affected.
                        sprTex.mipMapBias = bias;
                    }
                }
            }
        }
    }
}
