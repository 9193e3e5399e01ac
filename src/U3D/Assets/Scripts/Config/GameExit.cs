/*
 * Calls ProcessGuard.Kill and quits when Escape is pressed twice within half a second.
 */
using UnityEngine;
public class GameExit : MonoBehaviour {
    float EscKeyTime;

    void Start () {
    }

    bool ShutdownWaiting;
    void Update () {
        if (Input.GetKeyDown (KeyCode.Escape)) {
            if(EscKeyTime > 0 && Time.time - EscKeyTime < 0.5f)
            {
                ProcessGuard.Kill();
                Application.Quit();
                return;
            }
            EscKeyTime = Time.time; 
        }
    }
}
