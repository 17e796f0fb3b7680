/*
 * Makes a skybox selector that unlocks once the player has at least stars2open perfect levels.
 * Hitting an unlocked button with a snaryad-tagged object applies and saves its skybox. Hitting a
 * locked one shows a tip with the player's current count.
 */
using UnityEngine;

public class buttonSkybox : MonoBehaviour
{

    int this_id;
    bool opened;

    public int stars2open;
    public GameObject lockBlock;
    public Material openedMat;
    public Material closedMat;
    public GameObject Tip;
    public TextMesh haveInt;
    // Use this for initialization
    void Start()
    {
        Tip.SetActive(false);
        if (DataController.data.perfectLevels.Count >= stars2open)
        {
            opened = true;
            GetComponent<Renderer>().material = openedMat;
        }
        else
        {
            opened = false;
            GetComponent<Renderer>().material = closedMat;
        }
        TextMesh tm = gameObject.GetComponentInChildren<TextMesh>();
        if (opened)
        {
            lockBlock.SetActive(false);
        }
        else
        {
            // A locked button shows the number of perfect levels it needs.
            tm.text = stars2open.ToString();
        }
        // Names start at 1 while the skyBox array starts at 0, so an object named 3 selects
        // skyBox[2].
        this_id = int.Parse(name);
        this_id--;
    }

    void OnCollisionEnter(Collision collision)
    {
		if (collision.gameObject.tag == "snaryad")
        {
            Action();
        }

    }

    public void Action()
    {
        if (opened)
        {
            RenderSettings.skybox = DataController.data.skyBox[this_id];
            Tip.SetActive(false);
            DataController.data.skyBox_id = this_id;
            // The choice is saved at once, so the selected index carries over to the next launch.
            DataController.data.Save();
        }
        else
        {
            haveInt.text = DataController.data.perfectLevels.Count.ToString();
            Tip.SetActive(true);
        }

    }
}
