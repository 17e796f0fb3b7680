using System.Collections.Generic;

/// <summary>
/// The saved progress and settings that DataController writes to gameData.dat.
/// </summary>
[System.Serializable]
public class DataFile
{
    public float lastLevel;
    public List<int> perfectLevels;
    public int currentZone;
    public bool paid_version;
    public bool sound;
    public bool shadow;
    public int attempts;
    public int skyBox_id;
    public bool blackColor;
}
