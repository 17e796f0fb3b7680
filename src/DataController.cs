/*
 * Holds the player's progress and settings in one persistent object, reached through the static
 * data field, and stores them in a binary file under the persistent data path. Awake loads the
 * file, keeps only the first instance, picks a language on first run, counts launches and
 * subscribes to remote settings that pass the ad period to AdmobController. Save copies the fields
 * into a DataFile and serializes it. Load reads them back through a binder that admits only
 * DataFile and List<int>, and Clear writes defaults and then reloads them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine.SceneManagement;

public class DataController : MonoBehaviour {
     public static DataController data;
    public bool showGUI;

    
    /// <summary>
    /// When set, Save returns without writing, but Load and Clear still write the file.
    /// </summary>
    public bool ignoreSaveData;

    /// <summary>
    /// Highest unlocked level; level buttons up to this number open in the menu.
    /// </summary>
    public float lastLevel;
    public bool paid_version;

    /// <summary>
    /// Numbers of the levels finished perfectly; the size of this list unlocks skyboxes.
    /// </summary>
    public List<int> perfectLevels;
    public int currentZone = 1;
    public float zPos;
    public float startZPos = -280f;
    public float xPos;
    public bool sound;
    public bool shadow;
    public int attempts;

    public int skyBox_id;
    public Material[] skyBox;

    public int numLaunch;

    /// <summary>
    /// Used as the fallback when remote settings have no value for the key.
    /// </summary>
    public float ad_time_period = 150f;
    public bool blackColor;

    /// <summary>
    /// Limits deserialization to the two types the save file holds; any other type named in the
    /// stream raises SerializationException instead of being created.
    /// </summary>
    sealed class DataFileBinder : SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
            if (type == typeof(DataFile) || type == typeof(List<int>))
            {
                return type;
            }
            throw new SerializationException("Unexpected type in save data: " + typeName);
        }
    }
	
	void Awake()
	{
        // Load runs before the duplicate check, so a second copy also reads the file before it is
        // destroyed.
        Load();
		
			if (data == null)
			{
				DontDestroyOnLoad(gameObject);
				data = this;
			}
			else if (data != this)
			{
				Destroy(gameObject);
				return;
			}

        // On first run, the language is stored as ru or en based on the system language, and scene
        // 0 is loaded again.
        if (PlayerPrefs.GetString("Language", "") == "")
        {
            if (Application.systemLanguage.ToString() == "Russian")
            {
                PlayerPrefs.SetString("Language", "ru");
            }
            else
            {
                PlayerPrefs.SetString("Language","en");
            }
            PlayerPrefs.Save();
            SceneManager.LoadScene(0);
        }

        // The launch count is kept in PlayerPrefs, and LorleviaPromo compares against it.
        numLaunch = PlayerPrefs.GetInt("numLaunch", 0);
        numLaunch += 1;
        PlayerPrefs.SetInt("numLaunch", numLaunch);

        Application.targetFrameRate = 45;
        RemoteSettings.Completed += HandleRemoteSettings;
	}

    /// <summary>
    /// Runs each time remote settings finish updating. GetFloat keeps the current period when the
    /// key is absent, and the value is passed on only if an ad controller exists.
    /// </summary>
    void HandleRemoteSettings(bool wasUpdatedFromServer, bool settingsChanged, int serverResponse)
    {
        ad_time_period = RemoteSettings.GetFloat("google_play_ad_time_period", ad_time_period);
        Debug.Log("[MyLog] HandleRemoteSettings value is " + ad_time_period);
        if (AdmobController.instance != null)
        {
            AdmobController.instance.ad_time_period = ad_time_period;
        }
    }
	
	void OnGUI()
	{
        if (showGUI)
        {
            if (GUI.Button(new Rect(10, 0, 50, 50), "Save"))
            {
                Save();
            }
            if (GUI.Button(new Rect(10, 50, 50, 50), "Load"))
            {
                Load();
            }
            if (GUI.Button(new Rect(10, 100, 50, 50), "Clear"))
            {
                perfectLevels.Clear();
                Clear();
            }
            if (GUI.Button(new Rect(10, 150, 50, 50), "Clear Prefs"))
            {
                PlayerPrefs.DeleteAll();
            }
        }
	}

    // ------ Save & Load Functions ---------------------

    public void Save()
    {

        if (ignoreSaveData)
        {
            return;
        }

		BinaryFormatter bf = new BinaryFormatter();

		// File.Create overwrites any earlier save in full.
		FileStream file = File.Create (Application.persistentDataPath + "/gameData.dat");

        DataFile df = new DataFile();
        df.lastLevel = lastLevel;
        df.perfectLevels = perfectLevels;
        df.currentZone = currentZone;
        df.paid_version = paid_version;
        df.sound = sound;
        df.shadow = shadow;
        df.attempts = attempts;
        df.skyBox_id = skyBox_id;
        df.blackColor = blackColor;

		bf.Serialize (file, df);
		file.Close();
    }


	public void Load()
	{
        
        if (File.Exists(Application.persistentDataPath + "/gameData.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new DataFileBinder();
            FileStream file = File.Open(Application.persistentDataPath + "/gameData.dat", FileMode.Open);
            DataFile df;
            // The stream is closed even if deserialization throws; the exception still propagates
            // and no field is changed.
            try
            {
                df = (DataFile)bf.Deserialize(file);
            }
            finally
            {
                file.Close();
            }

            lastLevel = df.lastLevel;
            // The list is replaced by the one read from the file, so other references to the old
            // list no longer see changes.
            perfectLevels = df.perfectLevels;
            currentZone = df.currentZone;
            paid_version = df.paid_version;
            sound = df.sound;
            shadow = df.shadow;
            attempts = df.attempts;
            skyBox_id = df.skyBox_id;
            blackColor = df.blackColor;
        }
        else
        {
            // A missing file is created with defaults by Clear, which calls Load again; on that
            // second pass the file exists, so the recursion ends.
            Clear();
        }

	}

    public void Clear()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/gameData.dat");
        DataFile df = new DataFile();
        df.lastLevel = 1.0f;
        // The current list is kept rather than reset, so only the other fields return to defaults;
        // the debug Clear button empties the list before calling this.
        df.perfectLevels = perfectLevels;
        df.currentZone = 1;
        df.paid_version = false;
        df.sound = true;
        df.shadow = true;
        df.attempts = 0;
        df.skyBox_id = 1;
        df.blackColor = false;

        bf.Serialize(file, df);
        file.Close();
        Load();
    }

}
