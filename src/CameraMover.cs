/*
 * Eases the camera each frame toward target coordinates held in static fields, so other code moves
 * it by writing newX, newY and newZ. Start places the camera at the saved start depth and sets the
 * saved depth as the target. Outside lookMode, each axis is smoothed with SmoothDamp and left
 * alone once it is within tolerance, and rotation is reset to zero. The moving flag reports
 * whether a zoom is still in progress.
 */
using UnityEngine;

public class CameraMover : MonoBehaviour {
    public float MaxZ;

    public float smoothTimeZoom;


    public static float newZ;
    public static float newY;
    public static float newX;

    public bool inMenu;
    float newZPos;
    float newXPos;
    float newYPos;
    float xVelocity;
    float yVelocity;
    Swiper swiper;

    bool introZoom;

    public bool zooming;
    bool rotationAround;

    public static bool lookMode;

    public bool moving;

    /// <summary>
    /// Dead band around each target, set to 0.00095 in Start; a distance within it counts as
    /// arrived.
    /// </summary>
    float tolerance;
	float zVelocity;

	// Use this for initialization
	void Start () {

        transform.position = new Vector3(0,0, DataController.data.startZPos);
        newZ = DataController.data.zPos;

        swiper = GetComponent<Swiper>();

        introZoom = false;
        zooming = true;
        tolerance = 0.00095f;
        lookMode = false;
    }
	
	// Update is called once per frame
	void Update () {



        if (!lookMode)
        {
            // SmoothDamp keeps each axis's current speed in its velocity field between frames, so
            // those fields must persist across Update calls.
            newZPos = Mathf.SmoothDamp(transform.position.z, newZ, ref zVelocity, smoothTimeZoom);
            // Reaching the z target clears zooming. Only Start sets it true.
            if (transform.position.z < newZ - tolerance || transform.position.z > newZ + tolerance)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, newZPos);
            }
            else
            {
                zooming = false;
            }


            newXPos = Mathf.SmoothDamp(transform.position.x, newX, ref xVelocity, smoothTimeZoom);
            if (transform.position.x < newX - tolerance || transform.position.x > newX + tolerance)
            {
                transform.position = new Vector3(newXPos, transform.position.y, transform.position.z);
            }

            newYPos = Mathf.SmoothDamp(transform.position.y, newY, ref yVelocity, smoothTimeZoom);
            if (transform.position.y < newY - tolerance || transform.position.y > newY + tolerance)
            {
                transform.position = new Vector3(transform.position.x, newYPos, transform.position.z);
            }


            // Rotation is forced back to zero every frame outside lookMode, before any spin below
            // is applied.
            transform.eulerAngles = new Vector3(0, 0, 0);
        }

        if (introZoom)
        {
            if (inMenu)
            {
                transform.Rotate(0, 0, newZPos * 8);
            }
            else
            {
                transform.Rotate(0, 0, -newZPos);
            }

            if (newZPos < newZ + tolerance && newZPos > newZ - tolerance)
            {
                introZoom = false;
            }

            if (Mathf.Ceil(transform.eulerAngles.z) == 0)
            {
                introZoom = false;
            }
        }

       

        // For example, once z is within 0.00095 of newZ and no intro spin is running, moving turns
        // false.
        if (introZoom || zooming)
        {
            moving = true;
        }
        else
        {
            moving = false;
        }

    }

}
