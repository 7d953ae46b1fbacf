/*
 * Quits the application when the popup's child button is clicked. On the TV build, controller
 * button 0, Enter, Return or Escape presses that same button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup_Net : MonoBehaviour
{

    private Button button_ok;
    void Start()
    {
        button_ok = GetComponentInChildren<Button>();
        button_ok.onClick.AddListener(delegate ()
        {
            Debug.Log("ok");
            Application.Quit();
        });
    }

    // Update is called once per frame
    void Update()
    {
        if (GameMain.Instance.tvVersion)
        {
            if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))
            {
                // Unity's implicit bool is false both when no child button was found in Start and
                // when it has since been destroyed.
                if (button_ok)
                {
                    button_ok.onClick.Invoke();
                }
            }
        }		
	}
}
