/*
 * Moves HBD from where it starts to Destination's position at constant speed over two seconds.
 * Arrival turns true once the tween completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneLoading : MonoBehaviour
{
    public Transform HBD;
    public Transform Destination;

    Vector3 StartPoint;
    Vector3 EndPoint;

    public bool Arrival { get; private set; }
    // Use this for initialization
    void Start()
    {
        StartPoint = HBD.position;
        EndPoint = Destination.position;

        HBD.DOMove(EndPoint, 2.0f).SetEase(Ease.Linear).OnComplete(HbdArrival);
    }

    void HbdArrival()
    {
        Arrival = true;
    }
}
