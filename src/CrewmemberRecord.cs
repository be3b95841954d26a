/*
 * Holds what is remembered about a crewmember: its status, type, display name, missing time and
 * message, savegame identifiers, a seed, and references to its avatar, hand weapon and animator. A
 * serializable avatar made of a base sprite and two tinted layers is applied to three UI images by
 * a static method.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{
    public class CrewmemberRecord : IHasRandomizedCrewmemberNonSavegameFields
    {
        public enum Status
        {
            None,
            Alive,
            Died,
            Left
        }

        /// <summary>
        /// Stays None until a status is assigned.
        /// </summary>
        public Status status = Status.None;

        public Crewmember.Type crewType;
        public string crewDisplayName;

        public float missingSinceTime;

        [Localized]
        public string missingMessage;

        public MultipartAvatar Avatar
        {
            get;
            set;
        }

        public HandWeapon HandWeaponPrefab
        {
            get;
            set;
        }

        public RuntimeAnimatorController AnimController
        {
            get;
            set;
        }

        public int crewSavegameInstanceId;

        public int crewSavegamePrefabId;

        public int crewSeed = 0;

        public bool forgotten;
    }

    [Serializable]
    public class MultipartAvatar
    {
        public Sprite sprite;
        public Sprite coloredSprite;
        public Sprite coloredSprite2;

        public Color color;
        public Color color2;

        public static void Apply(MultipartAvatar avatar, UnityEngine.UI.Image renderer, UnityEngine.UI.Image coloredRenderer, UnityEngine.UI.Image coloredRenderer2)
        {
            // A null avatar hides all three images, but the images themselves are still used and
            // must be non-null.
            if (avatar == null)
            {
                renderer.enabled = false;
                coloredRenderer.enabled = false;
                coloredRenderer2.enabled = false;
                return;
            }

            renderer.sprite = avatar.sprite;
            // Each layer is shown only when it has a sprite, so a missing layer leaves its image
            // hidden rather than drawn blank.
            renderer.enabled = avatar.sprite != null;

            coloredRenderer.sprite = avatar.coloredSprite;
            coloredRenderer.enabled = avatar.coloredSprite != null;
            // The tint is set even on a hidden layer, and the base image keeps its own colour.
            coloredRenderer.color = avatar.color;

            coloredRenderer2.sprite = avatar.coloredSprite2;
            coloredRenderer2.enabled = avatar.coloredSprite2 != null;
            coloredRenderer2.color = avatar.color2;
        }
    }
}
