/*
 * Transition kinds, whose attributes supply an icon file and a description key to the converters.
 */
#region using
using System;
using GalaSoft.MvvmLight;
#endregion

namespace TruckManagerPlugin.Common.SessionEntity
{
    #region Class .
    /// <summary>
    /// transition type
    /// </summary>
    [Serializable]
    public enum TransitionTypes
    {
        /// <summary>
        /// Carries no attribute, so both converters return null for it.
        /// </summary>
        NULL = -1,
        [Transition("", "None")]
        None = -2,
        [Transition("Cut_16.png", "CUT")]
        CUT = 1,
        [Transition("Mix_16.png", "MIX")]
        MIX = 2,
        [Transition("WipeLR_16.png", "WIPE")]
        WIPE = 3,
        [Transition("FadeFromWhite_16.png", "FADE FROM COLOR <")]
        FADEFROMCOLOR = 5,
        /// <summary>
        /// Numbered 4, below FADEFROMCOLOR's 5 despite being listed after it.
        /// </summary>
        [Transition("FadeToWhite_16.png", "FADE TO COLOR >")]
        FADETOCOLOR = 4,
        [Transition("VFade_White_16.png", "FADE FROM/TO COLOR (VIDEO FADE)")]
        FADEFROMTO = 6
    }
    #endregion
}
