/*
 * Cooldown timer: StartCD records Time.time, and IsCDing stays true for CD seconds. CancelCD
 * zeroes the start time, which IsCDing treats as not started.
 */
using UnityEngine;

public class MonoBehaviourWithCD : MonoBehaviour
{
    public float CD = 0.5f;
    private float cdStartTime = 0;
    public void StartCD()
    {
        cdStartTime = Time.time;
    }
    public void CancelCD()
    {
        cdStartTime = 0;
    }
    public bool IsCDing
    {
        get
        {
            if (cdStartTime == 0)
            {
                return false;
            }
            return Time.time - cdStartTime < CD;
        }
    }
}
