/*
 * Turns a physical 3D menu button into a trigger for a named message on the menu controller
 * whenever something collides with it. A restorable button acts half a second after the hit, then
 * becomes a trigger until Restore puts it back where it started, at rest.
 */
using UnityEngine;



public class Button3D : MonoBehaviour
{

    public bool restoreAble;

    public string Message;
    public string MessageArgument;

    Vector3 startPos;
    Quaternion startRot;


    void Start()
    {

        startPos = transform.position;
        startRot = transform.localRotation;
    }


    public void Restore()
    {
        transform.position = startPos;
        transform.localRotation = startRot;
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        GetComponent<BoxCollider>().isTrigger = false;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (restoreAble)
        {
            Invoke("Action", 0.5f);
        }
        else
        {
            Action();
        }
    }


    private void Action()
    {
        // The message name and argument come from the inspector, and DontRequireReceiver means a
        // name that no receiver handles is ignored without error.
        MenuController.mc.BroadcastMessage(Message, MessageArgument, SendMessageOptions.DontRequireReceiver);
        MenuController.mc.RestoreButton();
        MenuController.mc.currentFlyButton = gameObject;
        if (restoreAble)
        {
            // A trigger collider gets no OnCollisionEnter calls, so the button cannot fire again
            // until Restore turns the trigger off.
            GetComponent<BoxCollider>().isTrigger = true;
        }
    }
}
