/*
 * Counts green and bad objects inside a trigger volume and decides the level outcome from those
 * counts. Trigger enter and exit keep the greens and reds counts current. Once any green object
 * has entered and the level is not complete, LateUpdate checks every frame: the level completes
 * when no greens remain, and fails when an object tagged snaryad entered while bullets was 0.
 */
using UnityEngine;
public class baseCollider : MonoBehaviour {

    public int greens;
    public int reds;
    public bool isSleep;
    bool lastOne;
    bool greensHere;
    float timerCheck;


    void Start()
    {
        isSleep = true;
    }
    void OnHUI()
    {
        GUI.Label(new Rect(10, 20, 1000, 20), "isSleep =  " + isSleep.ToString());
        GUI.Label(new Rect(10, 40, 1000, 20), "greens =  " + greens.ToString());
    }
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "greenOne")
        {

            greens++;
            greensHere = true;

        }
        if (other.gameObject.tag == "badOne")
        {
            reds++;
        }
        if (other.gameObject.tag == "snaryad")
        {
            // lastOne is set to true when a snaryad-tagged object enters after the shot count
            // reaches 0, and nothing resets it.
            if (GameController.data.t.bullets == 0)
            {
                lastOne = true;
            }
        }
    }
    void FixedUpdate()
    {

        // Nothing sets isSleep false, so LateUpdate checks every frame once greens are present.
        isSleep = true;
    }

    void LateUpdate()
    {
        if (greensHere && !GameController.completed)
        {
            if (greens == 0 && reds == 0 || isSleep)
            {
                CheckCubes();
            }
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "greenOne")
        {

            greens--;

        }
        if (other.gameObject.tag == "badOne")
        {
            reds--;
        }


    }
    void CheckCubes()
    {
        // Both checks run in one call, so with no greens left and lastOne set, LevelComplete is
        // called before LevelFailed.
        if (greens == 0)
        {
            GameController.data.LevelComplete();
        }
        if (lastOne)
        {
            GameController.data.LevelFailed();
        }
    }
}
