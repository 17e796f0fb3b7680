/*
 * Makes a numbered level-select block that opens its level when hit. The object's name is parsed
 * as the level number, and the label and icon show unlock and perfect status from DataController.
 * A collision loads the scene with that build index half a second later, if the level is unlocked
 * or the cheat pref equals 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class buttonLevel : MonoBehaviour {

    public TextMesh icon;

	int levelNum;

	public bool opened;

	void Start()
	{
		// int.Parse throws unless the object's name is a plain integer such as 7.
		levelNum = int.Parse (name);
		TextMesh tm = gameObject.GetComponentInChildren<TextMesh> ();
		tm.text = name;
		if (DataController.data.lastLevel >= levelNum) {
			opened = true;
			tm.color = Color.white;

            // Perfect levels get one glyph, the latest unlocked level gets none, and other passed
            // levels get a different glyph.
            if (DataController.data.perfectLevels.Contains(levelNum))
            {
                icon.text = "\uF005";
            }else if (DataController.data.lastLevel == levelNum)
            {
                icon.text = "";
            }
            else
            {
                icon.text = "\uF006";
            }
		}
		else {
			opened = false;
			tm.color = Color.black;
            icon.text = "";
		}
	}
	void OnCollisionEnter(Collision collision){
		if (opened || PlayerPrefs.GetInt ("cheat") == 1) {
			Invoke ("loadLevel", 0.5f);
		}
	}

	public void loadLevel(){
		SceneManager.LoadScene (levelNum);
		// LoadScene finishes on a later frame, so the next scene's CameraMover.Start still sees
		// these reset depth values.
		DataController.data.zPos = 0.0f;
        DataController.data.startZPos = -300f;
	}

}
