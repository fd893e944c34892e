/*
 * Pressing F12 toggles full screen; entering it switches to the monitor's current resolution
 * instead of keeping the window size.
 */
using UnityEngine;

namespace GameClient {
public class FullScreenSwitcher : MonoBehaviour {
    // Update is called once per frame
    void Update() {
        if(Input.GetKeyDown(KeyCode.F12)) {
            if(Screen.fullScreen) {
                Screen.fullScreen = false;
            }
            else {
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
            }
        }
    }
}
}
