// Stand-in for AVPro Video's DisplayUGUI (RenderHeads.Media.AVProVideo): the UI element that shows
// a MediaPlayer's frames; here it only holds the player, nothing is drawn.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MonoBehaviour
    {
        public MediaPlayer CurrentMediaPlayer { get; set; }
    }
}
