/*
 * Draws one entry of the distributor's provider–consumer list: a start marker with a '+' produced
 * text at the provider, an end marker with a '-' received text at the consumer, and a line between
 * them. The lists passed in record which providers and consumers already got a marker. Across one
 * rebuild each one is therefore labelled only once, while its further pairs still get their line.
 * Marker colours come from VisualSettings and are scaled when the HoverPanel reports that object
 * as hovered.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SOLRETOR 
{
    public class PowerLine : MonoBehaviour
    {
        public SpriteRenderer startPoint;
        public TextMesh startText;
        public SpriteRenderer endPoint;
        public TextMesh endText;
        public LineRenderer lineRenderer;
        public LineRendererEndpoints lineRendererEndpoints;


        public void FillWithDataFrom(KeyValuePair<IPowerProvider, IPowerConsumer> kv, List<IPowerProvider> powProvidersVisualized, List<IPowerConsumer> powConsumersVisualized) {
            VisualSettings vs= VisualSettings.Instance;

            IPowerProvider pp= kv.Key;
            IPowerConsumer pc= kv.Value;

            // The cast through UnityEngine.Object uses Unity's null check, so both a null key and
            // a destroyed provider count as absent.
            bool haveStart= pp as UnityEngine.Object != null;
            bool showStart= haveStart && !powProvidersVisualized.Contains(pp);
            if (startPoint.gameObject.activeSelf != showStart) {
                startPoint.gameObject.SetActive(showStart);
            }

            if (haveStart) {
                startPoint.transform.rotation= Quaternion.identity;
                // The whole line object sits at the provider whenever there is one.
                transform.position= pp.Position;

                startPoint.transform.position= pp.Position;
                if (showStart) {
                    bool atFullProduction= pp.PowerProduced == pp.PowerCapacity;
                    // E.g. produced 3 of capacity 3 shows '+3', while produced 2 of 3 shows
                    // '+2/3'.
                    startText.text= atFullProduction ? "+" + pp.PowerProduced : "+" + pp.PowerProduced + "/" + pp.PowerCapacity;

                    if (vs != null) {
                        Color startColor= pp.ProvidesPower ? vs.enoughPowerColor : vs.powerOffColor;
                        bool isHovered= IsHovered(((pp as Component).gameObject));
                        startPoint.color= GetColor(startColor, isHovered);
                    }
                    powProvidersVisualized.Add(pp);
                }
            }

            bool haveEnd= pc as UnityEngine.Object != null;
            // A warp module that is not fully supplied gets neither an end marker nor a line.
            bool hideEnd= (pc as ShipModule) != null && (pc as ShipModule).type == ShipModule.Type.Warp && pc.PowerGiven != pc.PowerConsumed;
            bool showEnd= haveEnd && !powConsumersVisualized.Contains(pc) && !hideEnd;
            if (endPoint.gameObject.activeSelf != showEnd) {
                endPoint.gameObject.SetActive(showEnd);
            }

            if (haveEnd) {
                endPoint.transform.rotation= Quaternion.identity;
                endPoint.transform.position= pc.Position;
                if (showEnd) {
                    bool atFullConsumption= pc.PowerGiven == pc.PowerConsumed;
                    endText.text= atFullConsumption ? "-" + pc.PowerGiven : "-" + pc.PowerGiven + "/" + pc.PowerConsumed;

                    if (vs != null) {
                        // Requesting consumers use the enough or not-enough colour depending on
                        // full supply; non-requesting ones use the off colour.
                        Color endColor= pc.RequestsPower ? (atFullConsumption ? vs.enoughPowerColor : vs.notEnoughPowerColor) : vs.powerOffColor;
                        bool isHovered= IsHovered(((pc as Component).gameObject));
                        endPoint.color= GetColor(endColor, isHovered);
                    }
                    powConsumersVisualized.Add(pc);
                }
            }

            // Needs both ends and a requesting consumer; the line copies the end marker's colour.
            bool showLineRenderer = haveStart && haveEnd && pc.RequestsPower && !hideEnd;
            if (lineRenderer.gameObject.activeSelf != showLineRenderer) {
                lineRenderer.gameObject.SetActive(showLineRenderer);
            }
            if (showLineRenderer) {
                lineRenderer.startColor= lineRenderer.endColor= endPoint.color;
            }

            // Runs last, after both markers have been positioned.
            lineRendererEndpoints.Update();
        }

        private static bool IsHovered(GameObject go) {
            return HoverPanel.Instance != null && HoverPanel.Instance.HoveredGo == go;
        }

        /// <summary>
        /// Scales RGB by powerHoverMultiplier and keeps alpha, e.g. a multiplier of 1.5 turns r 0.4
        /// into 0.6. Without VisualSettings, or when not hovered, the colour is returned unchanged.
        /// </summary>
        private static Color GetColor(Color c, bool hovered) {
            VisualSettings vs= VisualSettings.Instance;
            if (vs == null || !hovered) { return c;}
            return new Color(c.r *vs.powerHoverMultiplier, c.g *vs.powerHoverMultiplier, c.b *vs.powerHoverMultiplier, c.a);
        }
    }
}
