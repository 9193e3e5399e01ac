/*
 * Callback signatures for delayed calls and for countdowns that report the seconds remaining.
 */
using UnityEngine;

namespace common
{
    public delegate void DelayCallHandler();
    public delegate void CountdownUpdateHandler(float remainSeconds);
    public delegate void CountdownOverHandler();
}
