/*
 * Tints this MaskableGraphic with VisualSettings.uiColor and keeps the graphic's own alpha, in
 * edit mode too. The color is written only when the setting changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    [ExecuteInEditMode] // For editor preview
    public class UIColorOverride : MonoBehaviour
    {
        MaskableGraphic graphic;
        Color lastUiColor;


        void Start()
        {
            graphic = GetComponent<MaskableGraphic>();

            UpdateColor();
        }


        void Update()
        {
            UpdateColor();
        }


        void UpdateColor()
        {
            var vs = VisualSettings.Instance;

            if (vs != null && graphic != null)
            {
                var newUiColor = vs.uiColor;

                // The check compares against the last applied setting, not graphic.color. Other
                // code's color changes therefore last until the setting next changes.
                if (lastUiColor != newUiColor)
                {
                    Color newColor = newUiColor;
                    newColor.a = graphic.color.a;
                    graphic.color = newColor;

                    lastUiColor = newUiColor;
                }
            }
        }
    }
}
