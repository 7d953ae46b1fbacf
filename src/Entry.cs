/*
 * Each frame draws three stacked buttons with the immediate-mode GUI, and clicking one loads the
 * scene whose name is passed to Application.LoadLevel.
 */
using UnityEngine;

public class Entry : MonoBehaviour
{

    void OnGUI() {
        if (GUI.Button(new Rect(150, 100, 500, 100), "AnalyticsEntry")) {
            Application.LoadLevel ("AnalyticsEntry");
        }
        if (GUI.Button(new Rect(150, 300, 500, 100), "Push")) {
            Application.LoadLevel ("PushDemo");
        }
        if (GUI.Button(new Rect(150, 500, 500, 100), "Social")) {
            Application.LoadLevel ("SocialDemo");
        }
    }
}
