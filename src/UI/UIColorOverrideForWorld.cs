/*
 * Applies VisualSettings.uiColor to a Renderer's material color and keeps the material's alpha. It
 * writes only when the setting differs from the last applied value, and unlike UIColorOverride it
 * does not run in edit mode.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
    public class UIColorOverrideForWorld : MonoBehaviour
    {
        Renderer rendr;
        Color lastUiColor;


        void Start()
        {
            rendr = GetComponent<Renderer>();

            UpdateColor();
        }


        void Update()
        {
            UpdateColor();
        }


        void UpdateColor()
        {
            var vs = VisualSettings.Instance;

            if (vs != null && rendr != null)
            {
                var newUiColor = vs.uiColor;

                if (lastUiColor != newUiColor)
                {
                    Color newColor = newUiColor;
                    newColor.a = rendr.material.color.a;
                    rendr.material.color = newColor;

                    lastUiColor = newUiColor;
                }
            }
        }
    }
}
