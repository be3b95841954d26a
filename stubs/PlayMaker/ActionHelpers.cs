// Stand-in for PlayMaker (HutongGames.PlayMaker): ActionHelpers, the shared helpers of actions.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public static class ActionHelpers
    {
        static Texture2D whiteTexture;

        /// <summary>A 1x1 white texture, for actions that draw a coloured rectangle.</summary>
        public static Texture2D WhiteTexture
        {
            get
            {
                if (whiteTexture == null) whiteTexture = new Texture2D(1, 1);
                return whiteTexture;
            }
        }
    }
}
