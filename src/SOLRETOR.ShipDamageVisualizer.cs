/*
 * Drives two float properties on the ship sprite's material: a health value, refreshed from the
 * parent Ship's NormalizedHealth whenever it changes, and a destruction value set through the
 * public UpdateDestructionVisuals. Both map a 0..1 input linearly between configurable min and max
 * values.
 */
using UnityEngine;

namespace SOLRETOR {
    public class ShipDamageVisualizer : MonoBehaviourExtended {

        /// <summary>
        /// With the defaults, full health maps to 0 and zero health maps to healthShaderParamMin,
        /// 0.5.
        /// </summary>
        public float healthShaderParamMax = 0f;
        public float destrShaderParamMin = 0f;
        public string healthShaderParamName = "_DissolveEdgeRange";
        public float healthShaderParamMin = 0.5f;
        private float lastNormalizedShipHealth;
        public string destrShaderParamName = "_DissolveIntensity";
        public float destrShaderParamMax = 1f;

        private Ship Ship { get { return GetCachedComponentInParent<Ship>(); } }
        private SpriteRenderer SpriteRenderer { get { return GetCachedComponent<SpriteRenderer>(includeInactive: false); } }

        void Start() {
            lastNormalizedShipHealth = this.Ship.NormalizedHealth;
            UpdateHealthVisuals(lastNormalizedShipHealth);
        }

        void Update() {
            float normalizedShipHealth = this.Ship.NormalizedHealth;
            // Material is written only when health actually changed since the last write.
            if (lastNormalizedShipHealth != normalizedShipHealth) {
                UpdateHealthVisuals(normalizedShipHealth);
                lastNormalizedShipHealth = normalizedShipHealth;
            }
        }

        void UpdateHealthVisuals(float normalizedHealth) {
            // Mathf.Lerp clamps its t to 0..1; e.g. health 0.5 with defaults gives 0.25.
            float healthShaderValue = Mathf.Lerp(healthShaderParamMin, healthShaderParamMax, normalizedHealth);
            var spriteRenderer = this.SpriteRenderer;
            if (spriteRenderer != null) {
                // Renderer.material returns this renderer's own material instance, so only this
                // sprite is affected.
                spriteRenderer.material.SetFloat(healthShaderParamName, healthShaderValue);
            }
        }

        public void UpdateDestructionVisuals(float normalizedDestrLevel) {
            // With the defaults the destruction level maps one-to-one, 0 to 0 and 1 to 1.
            float destrShaderValue = Mathf.Lerp(destrShaderParamMin, destrShaderParamMax, normalizedDestrLevel);
            var spriteRenderer = this.SpriteRenderer;
            if (spriteRenderer != null) {
                spriteRenderer.material.SetFloat(destrShaderParamName, destrShaderValue);
            }
        }
    }
}
