using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    /// <summary>
    /// Shown while a savegame loads; it reports the result and then removes itself. A load with
    /// errors stays longer so the player can read how many objects failed.
    /// </summary>
    public class LoadGameIndicator : MonoBehaviour
    {
        public Text text;
        [Localized] public string successText = "Game loaded";
        [Localized] public string partialText = "Game loaded with {0} errors";
        [Localized] public string failText = "Loading the game failed";
        public float removeDelay = 2f;
        public float removeDelayOnError = 6f;

        public void NotifyAboutSuccess(bool partially, List<Exception> exceptions)
        {
            if (partially)
                Show(string.Format(Localization.TT(partialText), exceptions != null ? exceptions.Count : 0), removeDelayOnError);
            else
                Show(Localization.TT(successText), removeDelay);
        }

        public void NotifyAboutFail()
        {
            Show(Localization.TT(failText), removeDelayOnError);
        }

        void Show(string s, float delay)
        {
            if (text != null)
                text.text = s;
            Destroy(gameObject, delay);
        }
    }
}
