/*
 * Rotates the object in its own space each frame from the Horizontal and Vertical input axes.
 */
using UnityEngine;

public class RotateCube : MonoBehaviour
{
    private float Radius = 2f;
    private float LenghtZ = 1.8f;//相机距离模型原点的距离，默认为1.8f
    private float Height = 1.7f;

    private float sensitivityHor = 3f;
    private float sensitivityVert = 5f;

    private float minimumVert = -45f;
    private float maximumVert = 145f;
    private float RotationX;
    private float RotationY = 0.1f;

    void Start()
    {
        // Height and LenghtZ are copied from the main camera; LenghtZ is negated, so a camera at
        // negative z gives a positive distance.
        Height = Camera.main.transform.position.y;
        LenghtZ = -Camera.main.transform.position.z;
        Radius = 1.5f;
       
    }
    void Update()
    {
        float moveX = Input.GetAxis("Horizontal");
        float moveZ = Input.GetAxis("Vertical");

        if (moveX != 0 || moveZ != 0)
        {
			// Vertical input turns around local X and horizontal input around local Y, by the raw
			// axis value in degrees per frame.
			transform.Rotate(new Vector3(moveZ, moveX, 0), Space.Self);
        }

    }
}
