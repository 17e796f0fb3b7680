/*
 * Runs a persistent debug overlay that shows the ad period, the ad timer and a frame rate, and
 * offers button hooks into the data, game and ad controllers. Update reads
 * AdmobController.instance every frame, so that controller has to exist while this one runs. The
 * frame rate is averaged over intervals of updateInterval seconds.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class DebugController : MonoBehaviour {

    public static DebugController data;
    public GameObject Panel;
    float accum = 0; // FPS accumulated over the interval
    int frames = 0; // Frames drawn over the interval
    public float updateInterval = 0.5f;

    public Text FPS_text;
    public Text ad_period;
    public Text ad_timer;


    /// <summary>
    /// Seconds left in the current averaging interval; it starts at 0.5 and is refilled from
    /// updateInterval.
    /// </summary>
    private float timeleft = 0.5f;
    void Awake()
    {
        if (data == null)
        {
            DontDestroyOnLoad(gameObject);
            data = this;
        }
        else if (data != this)
        {
            Destroy(gameObject);
        }

        // The panel starts hidden, and D_SwitchPanel toggles it.
        Panel.SetActive(false);
    }

	void Start () {
	}
	
	void Update () {
        // TimeSpan formatting turns, for example, 120 seconds into 00:02:00.
        TimeSpan t = TimeSpan.FromSeconds(AdmobController.instance.GetAdPeriod());
        ad_period.text = t.ToString();

        // The custom format "0:00" places digits around a literal colon after rounding, so 125.3
        // prints as 1:25 and 7 prints as 0:07.
        ad_timer.text = AdmobController.instance.ad_timer.ToString("0:00");

        if (FPS_text == null)
        {
            return;
        }
        // FPS calculation
        timeleft -= Time.deltaTime;
		// Each frame adds its instant rate scaled by timeScale, and the total is later divided by
		// the frame count. For example, frames of 0.02 s and 0.03 s at timeScale 1 add 50 and
		// 33.3, which averages 41.7.
		accum += Time.timeScale/Time.deltaTime;
		++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fps = accum/frames;
            FPS_text.text = System.String.Format("{0:F2} FPS",fps);

            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
	}

    public void D_QuitApp()
    {
        Application.Quit();
    }

    public void D_SwitchPanel()
    {
        Panel.SetActive(!Panel.activeInHierarchy);
    }

    public void D_ClearData()
    {
        DataController.data.Clear();
    }

    public void D_ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }

    public void D_DisableDebug()
    {
        // Disabling keeps the object and its static reference, whereas D_CloseDubugUI destroys the
        // object.
        gameObject.SetActive(false);
    }

    public void D_ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void D_FireComplete()
    {
        if (GameController.data != null)
        {
            GameController.data.LevelComplete();
        }
    }

    public void D_FireFail()
    {
        if (GameController.data != null)
        {
            GameController.data.LevelFailed();
        }
    }

    public void D_ShowRateMeUI()
    {
        if (GameController.data != null)
        {
            // The coroutine is started by name, so this depends on GameController having a
            // coroutine method called PopRateMeUI.
            GameController.data.StartCoroutine("PopRateMeUI");
        }
    }

    public void D_CloseDubugUI()
    {
        Destroy(gameObject);
    }

    public void D_RequestAd()
    {
        AdmobController.instance.RequestInterstitial();
    }

    public void D_TriggerAd()
    {
        AdmobController.instance.TriggerInterstitial();
    }

    public void D_ShowAd()
    {
        AdmobController.instance.ShowInterstitial();
    }
}
