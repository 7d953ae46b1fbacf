using UnityEngine;

namespace CameraTransitions
{
    /// <summary>
    /// A group of transition effect ID's.
    /// </summary>
    public enum CameraTransitionEffects
    {
        /// <summary>
        /// Values follow declaration order from Cube = 0 up to PageFlip = 22. Adding a member
        /// anywhere but the end renumbers the members after it.
        /// </summary>
        Cube,
        Doom,
        Fade,
        FadeToColor,
        FadeToGrayscale,
        Flash,
        Flip,
        Fold,
        Gate,
        Glitch,
        LinearBlur,
        Mosaic,
        PageCurl,
        PageCurlAdvanced,
        Pixelate,
        Radial,
        RandomGrid,
        SmoothCircle,
        SmoothLine,
        Swap,
        Valentine,
        WarpWave,
        PageFlip,
    }

    /// <summary>
    /// An enum indicating the mode to play a transition effect.
    /// </summary>
    public enum EaseMode
    {
        /// <summary>The begin image will change to the end image.</summary>
        In,
        /// <summary>The end image will change to the begin image.</summary>
        Out,
        /// <summary>The begin image changes to the end image and then change back.</summary>
        InOut
    }
}
