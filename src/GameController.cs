using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Класс GameController. Основной класс игры.
/// </summary>

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Основной контроллер.
    /// </summary>
    public static GameController data = null;
    /// <summary>
    /// Материал, указывающий на то, что игрок успешно прошел уровень.
    /// </summary>
    public Material good;
    /// <summary>
    /// Материал, указывающий на то, что игрок проиграл.
    /// </summary>
    public Material bad;
    /// <summary>
    /// Контроллер ивентов Unity.
    /// </summary>
    public GameObject eventSystem;
    /// <summary>
    /// Платформа, с которой катается игрок.
    /// </summary>
    public GameObject platform;
    /// <summary>
    /// Базовый коллайдер пуль и препятствий.
    /// </summary>
    public baseCollider bc;
    /// <summary>
    /// Свет на уровне.
    /// </summary>
    public Light svet;
    /// <summary>
    /// Main ball.
    /// </summary>
    public Toucher t;
    /// <summary>
    /// Обучающий префаб.
    /// </summary>
    public GameObject tutor;
    /// <summary>
    /// Завершен ли уровень?
    /// </summary>
    public static bool completed = false;
    /// <summary>
    /// UI меню.
    /// </summary>
    GameObject MenuUI;
    /// <summary>
    /// Открыто ли меню?
    /// </summary>
    public bool menuActive = false;
    /// <summary>
    /// Объекты UI, указывающие сколько есть ещё снарядов.
    /// </summary>
    public List<GameObject> uiBullets;
    /// <summary>
    /// Пуля, является префабом UI объекта.
    /// </summary>
    public GameObject uiBullet;
    /// <summary>
    /// UI отображения награды.
    /// </summary>
    GameObject Reward;
    /// <summary>
    /// UI иконка звезды.
    /// </summary>
    GameObject uiStar;
    /// <summary>
    /// UI запроса оценки игры.
    /// </summary>
    GameObject rateMeUI;
    /// <summary>
    /// Текущий уровень.
    /// </summary>
    int currentLevel;
    /// <summary>
    /// Период запроса пользователю об отзыве.
    /// </summary>
    int ratePeriod = 3;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // The static reference is set in Awake so other scripts can reach it from their own Start;
        // if several instances exist, the last to wake wins.
        data = this;
        if (DataController.data == null)
        {
            // Start reads DataController.data, so the data prefab is created here when none exists
            // yet, as when a level scene is opened on its own.
            Instantiate(Resources.Load("Prefabs/Data"));
        }
        // This found object is only a template: Start clones it once per bullet and then destroys
        // it.
        uiBullet = GameObject.FindGameObjectWithTag("uiBullet");
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        currentLevel = SceneManager.GetActiveScene().buildIndex;
        RenderSettings.skybox = DataController.data.skyBox[DataController.data.skyBox_id];
        DataController.data.attempts++;
        RequestInterstitialAd();
        svet.shadows = DataController.data.shadow ? LightShadows.Soft : LightShadows.None;
        SoundController.sc.SetSoundVolume(DataController.data.sound ? 1 : 0);
        SoundController.sc.SetMusicVolume(PlayerPrefs.GetInt("music", 1));

        // completed is static and outlives the scene, so it must be cleared on every load or the
        // next level would ignore its win or loss.
        completed = false;

        MenuUI = GameObject.Find("Menu");
        MenuUI.transform.localScale = Vector3.zero;

        uiStar = GameObject.Find("uiStar");
        for (int i = 1; i <= t.bullets; i++)
        {
            GameObject newUIBullet = Instantiate(uiBullet);
            newUIBullet.SetActive(true);
            newUIBullet.transform.parent = uiBullet.transform.parent;
            newUIBullet.transform.localScale = Vector3.one;
            uiBullets.Add(newUIBullet);

            // The star is reparented after the icon whose index equals bullets minus
            // PerfectBullets, which makes it the last sibling at that point. With 10 bullets and 3
            // perfect, it lands between icons 7 and 8. If PerfectBullets is at least the bullet
            // count, the index is never reached and the star is not moved.
            if (i == t.bullets - t.PerfectBullets)
            {
                uiStar.transform.parent = uiBullet.transform.parent;
            }
        }

        // GameObject.Find skips inactive objects, so Reward is looked up before it is deactivated.
        Reward = GameObject.Find("Reward");
        Reward.transform.position = new Vector3(0f, 0f, 3f);
        Reward.SetActive(false);

        Destroy(uiBullet);

        Instantiate(eventSystem);

        // The key includes the build index, so the tutorial shows at most once per level.
        if (PlayerPrefs.GetInt("showed_tut" + currentLevel, 0) == 0 && tutor != null)
        {
            tutor.transform.localScale = Vector3.zero;
            Invoke("SwitchTutor", t.firstDelay);
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown("escape"))
        {
            SwitchMenu();
        }
    }

    /// <summary>
    /// Метод переключения обучения.
    /// </summary>
    public void SwitchTutor()
    {
        if (tutor.activeInHierarchy)
        {
            iTween.ScaleTo(tutor, iTween.Hash("scale", Vector3.zero, "easeType", iTween.EaseType.easeInOutExpo,
                "time", 0.5f));
            PlayerPrefs.SetInt("showed_tut" + currentLevel, 1);
        }
        else
        {
            tutor.SetActive(true);
            iTween.ScaleTo(tutor, iTween.Hash("scale", Vector3.one, "easeType", iTween.EaseType.easeInOutExpo,
                "time", 0.5f));
        }
    }

    /// <summary>
    /// Level is complet.
    /// </summary>
    public void LevelComplete()
    {
        // The shared flag lets only the first of LevelComplete and LevelFailed take effect.
        if (!completed)
        {
            completed = true;
            platform.GetComponent<Renderer>().material = good;
            SoundController.sc.PlayWin();

            // The stored level only grows, so replaying level 5 never drops it below 6.
            if (DataController.data.lastLevel < (currentLevel + 1))
            {
                DataController.data.lastLevel = currentLevel + 1;
            }

            // Used bullets are counted against PerfectBullets. With StartBullets 10, bullets 7 and
            // PerfectBullets 3, three were used, so the clear is perfect.
            if (t.StartBullets - t.bullets <= t.PerfectBullets)
            {
                if (!DataController.data.perfectLevels.Contains(currentLevel))
                {
                    DataController.data.perfectLevels.Add(currentLevel);
                }
                SoundController.sc.PlayPerfect();
                ShowReward("\uF005");
            }
            else
            {
                ShowReward("\uF006");
            }

            updateData();


            // On every third build index, until the player answers, the rate prompt replaces the
            // menu load. Its buttons then go through LoadMenu.
            if (currentLevel % ratePeriod == 0 && PlayerPrefs.GetInt("rated", 0) == 0)
            {
                StartCoroutine(PopRateMeUI());
            }
            else
            {
                StartCoroutine(LoadMenuScene());
            }
        }
    }

    /// <summary>
    /// Метод отображения награды.
    /// </summary>
    /// <param name="code">Код.</param>
    public void ShowReward(string code)
    {
        Reward.GetComponentInChildren<TextMesh>().text = code;
        Reward.SetActive(true);
        Reward.transform.localScale = Vector3.zero;
        iTween.ScaleTo(Reward, iTween.Hash("scale", Vector3.one, "time", 1f, "easetype", iTween.EaseType.easeOutQuint));
        iTween.RotateAdd(Reward, iTween.Hash("z", -720, "time", 1f, "easetype", iTween.EaseType.easeOutCubic));
    }

    IEnumerator LoadMenuScene()
    {
        yield return new WaitForSeconds(2f);
        TriggerAdShow();
        SceneManager.LoadScene(0);
    }

    IEnumerator PopRateMeUI()
    {
        yield return new WaitForSeconds(2f);

        rateMeUI = Instantiate(Resources.Load("RateUI")) as GameObject;
    }

    /// <summary>
    /// Метод вызывается, когда уровень проигран.
    /// </summary>
    public void LevelFailed()
    {
        if (!completed)
        {
            completed = true;
            platform.GetComponent<Renderer>().material = bad;
            ShowReward("\uF119");
            SoundController.sc.MusicSource.Stop();
            SoundController.sc.PlayFail();
            TriggerAdShow();
            // While completed is true, SwitchMenu can only open the menu.
            Invoke("SwitchMenu", 1f);
        }
    }
    /// <summary>
    /// Подготовляет рекламу.
    /// </summary>
    public void RequestInterstitialAd()
    {
        if (!DataController.data.paid_version && AdmobController.instance != null)
        {
            AdmobController.instance.RequestInterstitial();
        }
    }
    /// <summary>
    /// Вызывает рекламу.
    /// </summary>
    public void TriggerAdShow()
    {
        if (AdmobController.instance != null)
        {
            AdmobController.instance.TriggerInterstitial();
        }
    }
    /// <summary>
    /// Обновляет данные играка и сохраняет их.
    /// </summary>
    void updateData()
    {
        // Levels 1–15 map to zone 1, 16–30 to zone 2 and 31–45 to zone 3. From 46 up, the zone
        // values are left as they were, but the data is still saved.
        if (DataController.data.lastLevel < 16f)
        {
            DataController.data.currentZone = 1;
            DataController.data.zPos = 45f;
            DataController.data.startZPos = 5f;
        }
        else if (DataController.data.lastLevel < 31f)
        {
            DataController.data.currentZone = 2;
            DataController.data.zPos = 90f;
            DataController.data.startZPos = 50f;
        }
        else if (DataController.data.lastLevel < 46f)
        {
            DataController.data.currentZone = 3;
            DataController.data.zPos = 135f;
            DataController.data.startZPos = 95f;
        }
        DataController.data.Save();
    }
    /// <summary>
    /// Обновляет UI пулек.
    /// </summary>
    /// <param name="bulletsLeft">Осталось пулек.</param>
    public void UpdateUIBullets(int bulletsLeft)
    {
        // bulletsLeft is used as a list index, so it must lie between 0 and Count − 1.
        Destroy(uiBullets[bulletsLeft]);
        uiBullets.RemoveAt(bulletsLeft);
        // With StartBullets 10 and PerfectBullets 3, the star is removed on the call with
        // bulletsLeft 7.
        if (bulletsLeft == t.StartBullets - t.PerfectBullets)
        {
            Destroy(uiStar);
        }
    }

    /// <summary>
    /// Метод, отвечающий за переключение меню.
    /// </summary>
    public void SwitchMenu()
    {
        if (completed)
        {
            menuActive = true;
        }
        else
        {
            menuActive = !menuActive;
        }
        // The running tween is stopped so that quick toggles don't fight over the scale.
        iTween.Stop(MenuUI);
        iTween.ScaleTo(MenuUI, iTween.Hash("scale", menuActive ? Vector3.one : Vector3.zero,
            "easeType", iTween.EaseType.easeInOutExpo, "time", 0.5f));
    }

    /// <summary>
    /// Перезагружает уровень.
    /// </summary>
    public void Restart()
    {
        DataController.data.zPos = 0f;
        DataController.data.startZPos = -300f;
        TriggerAdShow();
        SceneManager.LoadScene(currentLevel);
    }

    /// <summary>
    /// Загружает меню.
    /// </summary>
    public void LoadMenu()
    {
        TriggerAdShow();
        updateData();
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Пользователь согласился оценить игру.
    /// </summary>
    public void RateMeYes()
    {
        PlayerPrefs.SetInt("rated", 1);
        Application.OpenURL("market://details?id=" + Application.identifier);
        LoadMenu();
    }
    /// <summary>
    /// Пользователь отказался оценивать игру.
    /// </summary>
    public void RateMeNo()
    {
        // Declining also sets the flag, so the prompt is never offered again.
        PlayerPrefs.SetInt("rated", 1);
        LoadMenu();
    }
}
