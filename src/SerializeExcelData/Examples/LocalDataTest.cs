/*
 * Unity component that calls LocalDataUtil.Init from its Start method.
 */
using UnityEngine;

public class LocalDataTest : MonoBehaviour {
    private void Start() {
        LocalDataUtil.Init();
    }
}
