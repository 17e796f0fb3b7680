/*
 * These tests start the game in a temporary data directory through Game.Launch, drive it with text
 * commands passed to Game.Do (hit, touch, wait, click, key, enter, exit, remote, gui), and check
 * scenes, saved data, PlayerPrefs and console output. Each test instance redirects the console to
 * its own writers, and Dispose fails the test if anything reached the error stream. The static
 * constructor points http_proxy at a loopback port chosen once, so the promo banner's request
 * reaches a server only while the promo test runs one there. Parallel runs are disabled because
 * the tests share static game state, console redirection and environment variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the game as the example builds it, driven by the lines a player would type.
public class GameTests : IDisposable
{
    // The promo address is reached through a proxy on a loopback port: only the promo test starts a
    // server there, so elsewhere the banner's request fails at once.
    static readonly int promoPort = FreePort();
    /// <summary>
    /// xUnit creates a new instance for each test, so these writers only ever hold one test's
    /// output.
    /// </summary>
    readonly StringWriter output = new StringWriter(), errors = new StringWriter();

    /// <summary>
    /// Static field initializers run before this body, so promoPort is already chosen when the
    /// proxy variable is set.
    /// </summary>
    static GameTests() => Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + promoPort);

    public GameTests()
    {
        // Set before every test so that assertions on output see everything the game prints during
        // that test.
        Console.SetOut(output);
        Console.SetError(errors);
    }

    // No script may throw.
    public void Dispose() => Assert.Equal("", errors.ToString());

    /// <summary>
    /// Binding to port 0 lets the system pick an unused loopback port. The listener is stopped at
    /// once so that the promo server can bind the same port later.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Success means something accepts connections on the promo port. A refused connection raises
    /// SocketException and yields false, which the promo test uses to poll for its server.
    /// </summary>
    static bool Listening()
    {
        try
        {
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, promoPort);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// LANG is set before launch so the first-launch language choice sees it. A null dir gives a
    /// fresh directory and so a first launch; passing a returned dir relaunches over that save. The
    /// 0.1 s wait lets startup run before the caller inspects the scene.
    /// </summary>
    static string Launch(string dir = null, string lang = "en_US.UTF-8")
    {
        Environment.SetEnvironmentVariable("LANG", lang);
        dir ??= Directory.CreateTempSubdirectory().FullName;
        Game.Launch(dir);
        Play("wait 0.1");
        return dir;
    }

    static void Play(params string[] lines) => Array.ForEach(lines, Game.Do);
    /// <summary>
    /// The 2.5 s wait covers the level's load, which the tests rely on before touching the ball.
    /// </summary>
    static void Open(int level) => Play("hit Levels/" + level, "wait 2.5");
    /// <summary>
    /// Both green objects leaving the Base completes the level.
    /// </summary>
    static void Win() => Play("exit Base Green1", "exit Base Green2");
    static T Find<T>(string path) where T : Component => GameObject.Find(path).GetComponent<T>();
    static string Text(string path) => Find<TextMesh>(path).text;
    static string Scene => SceneManager.GetActiveScene().name;
    static DataController Data => DataController.data;
    static GameController Level => GameController.data;
    static AudioSource Sound => SoundController.sc.SoundSource;

    [Fact]
    public void ProgressIsSavedLoadedAndRefusedWhenForeign()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // Host.Start without Game.Launch, so only the DataController under test touches the save
        // file.
        Host.Start(dir, Game.Identifier);
        DataController first = new GameObject("Data").AddComponent<DataController>();
        Assert.True(File.Exists(Path.Combine(dir, "gameData.dat")));
        Assert.Equal((1f, 1, 1, true, true), (first.lastLevel, first.currentZone, first.skyBox_id, first.sound, first.shadow));
        first.lastLevel = 4;
        first.perfectLevels.Add(2);
        first.blackColor = true;
        first.Save();

        // A second controller on the same directory must read back what the first saved.
        DataController second = new GameObject("Data").AddComponent<DataController>();
        Assert.Equal(4f, second.lastLevel);
        Assert.Equal(new List<int> { 2 }, second.perfectLevels);
        Assert.True(second.blackColor);

        using (FileStream file = File.Create(Path.Combine(dir, "gameData.dat")))
        {
            // Overwriting the save with a serialized object of another type makes Load throw
            // SerializationException instead of accepting it.
            new BinaryFormatter().Serialize(file, new List<string> { "level" });
        }
        Assert.Throws<SerializationException>(() => second.Load());
    }

    [Fact]
    public void FirstLaunchPicksTheLanguageAndReloadsTheMenu()
    {
        string dir = Launch(lang: "ru_RU.UTF-8");
        Assert.Equal("ru", PlayerPrefs.GetString("Language"));
        // The reloaded menu's own Data gives way without counting.
        Assert.Equal((1, 1), (Data.numLaunch, PlayerPrefs.GetInt("numLaunch")));
        // Relaunching the same directory counts a second launch. A fresh directory under C.UTF-8
        // then falls back to "en".
        Launch(dir);
        Assert.Equal((2, 2), (Data.numLaunch, PlayerPrefs.GetInt("numLaunch")));
        Launch(lang: "C.UTF-8");
        Assert.Equal("en", PlayerPrefs.GetString("Language"));
    }

    [Fact]
    public void RemoteAdPeriodReplacesBothPeriods()
    {
        Launch();
        // An unrelated remote key leaves the default period of 150. The ad key then sets both the
        // data and the ad controller.
        Play("remote other_key 5");
        Assert.Equal(150f, Data.ad_time_period);
        Play("remote google_play_ad_time_period 30");
        Assert.Equal((30f, 30f), (Data.ad_time_period, AdmobController.instance.ad_time_period));
    }

    [Fact]
    public void SavePanelSavesLoadsAndClears()
    {
        Launch();
        // The value set directly is saved by the Save button, overwritten, then restored by Load.
        // Clear resets to level 1 with no perfect levels.
        Data.lastLevel = 5;
        Data.perfectLevels.Add(1);
        Play("gui Save");
        Data.lastLevel = 2;
        Play("gui Load");
        Assert.Equal(5f, Data.lastLevel);
        Play("gui Clear");
        Assert.Equal(1f, Data.lastLevel);
        Assert.Empty(Data.perfectLevels);
        Play("gui Clear Prefs");
        Assert.Equal("", PlayerPrefs.GetString("Language"));
    }

    [Fact]
    public void AdsWaitForTheirPeriodAndNeverShowWhenPaid()
    {
        // Launch's 0.1 s plus Open's 2.5 s gives about 2.6 s of play. That is short of the 150 s
        // period, so the trigger shows nothing. It exceeds a period of 1, so the trigger then
        // shows the interstitial and resets the timer.
        Launch();
        Open(1);
        Assert.Contains("HandleInterstitialLoaded", output.ToString());
        Play("click Debug D_TriggerAd");
        Assert.DoesNotContain("[Ads] interstitial", output.ToString());
        Play("remote google_play_ad_time_period 1", "click Debug D_TriggerAd");
        Assert.Contains("[Ads] interstitial", output.ToString());
        Assert.True(AdmobController.instance.ad_timer < 0.1f);

        // In the paid version a restart loads no interstitial and the trigger only logs its
        // refusal.
        Data.paid_version = true;
        output.GetStringBuilder().Clear();
        Play("hit Menu/Restart", "wait 2", "click Debug D_TriggerAd");
        Assert.DoesNotContain("HandleInterstitialLoaded", output.ToString());
        Assert.Contains("No ads will be shown", output.ToString());
    }

    [Fact]
    public void LevelStartSetsUpSkyShadowsSoundBulletsAndTutorial()
    {
        Launch();
        // skyBox_id 2 selects the skybox named Sky3. With sound off the effects volume is 0 while
        // music stays at 1.
        Data.skyBox_id = 2;
        Data.shadow = false;
        Data.sound = false;
        Play("hit Levels/1", "wait 0.6");
        Assert.Equal("Sky3", RenderSettings.skybox.name);
        Assert.Equal(LightShadows.None, Find<Light>("Light").shadows);
        Assert.Equal((0f, 1f), (Sound.volume, SoundController.sc.MusicSource.volume));
        // The star stands after the icon of bullets minus PerfectBullets.
        Assert.Equal("Bullet(Clone) Bullet(Clone) Bullet(Clone) uiStar Bullet(Clone) Bullet(Clone)",
            string.Join(" ", GameObject.Find("UI").transform.children.Select(c => c.name)));
        Assert.Null(GameObject.Find("Reward"));
        Assert.Equal(Vector3.zero, GameObject.Find("Menu").transform.localScale);
        Assert.Null(GameObject.Find("Tutorial"));
        // Added to the earlier 0.6 s, the tutorial is at full scale after about 2.2 s.
        Play("wait 1.6");
        Assert.Equal(Vector3.one, GameObject.Find("Tutorial").transform.localScale);
    }

    [Fact]
    public void TouchSpendsABulletAndTheStarGoesWithThePerfectLimit()
    {
        Launch();
        Open(1);
        // One touch takes the count from 5 to 4. A second touch brings it to 3, and the star is
        // removed.
        Play("touch Ball");
        Assert.Equal((4, 4), (Level.t.bullets, Level.uiBullets.Count));
        Assert.NotNull(GameObject.Find("uiStar"));
        Play("touch Ball");
        Assert.Null(GameObject.Find("uiStar"));
    }

    [Fact]
    public void WinningRecordsAPerfectClearAndLoadsTheMenu()
    {
        Launch();
        Open(1);
        // Period 0 lets the interstitial show at the end of this level. One touch leaves 4
        // bullets, still within the star limit, so the win counts as perfect.
        Play("remote google_play_ad_time_period 0", "touch Ball");
        Win();
        Assert.Equal("Good", Find<Renderer>("Platform").material.name);
        Assert.Equal("\uF005", Text("Reward/Icon"));
        Assert.Equal("perfect", Sound.lastShot.name);
        Assert.Equal(2f, Data.lastLevel);
        Assert.Contains(1, Data.perfectLevels);
        Assert.Equal((1, 45f, 5f), (Data.currentZone, Data.zPos, Data.startZPos));
        // The level is still loaded at 1.9 s and the menu is up by 2.1 s.
        Play("wait 1.9");
        Assert.Equal("Level1", Scene);
        Play("wait 0.2");
        Assert.Equal("Menu", Scene);
        Assert.Contains("[Ads] interstitial", output.ToString());
    }

    [Fact]
    public void ReplayingAnEarlierLevelKeepsLastLevelAndGivesTheOutlineStar()
    {
        Launch();
        // With lastLevel ahead at 5, winning level 1 leaves it unchanged. Three touches (2 bullets
        // left) lose the star.
        Data.lastLevel = 5;
        Open(1);
        Play("touch Ball", "touch Ball", "touch Ball");
        Win();
        Assert.Equal(5f, Data.lastLevel);
        Assert.Equal("\uF006", Text("Reward/Icon"));
        Assert.Equal("win", Sound.lastShot.name);
        Assert.DoesNotContain(1, Data.perfectLevels);
    }

    [Fact]
    public void ZonesFollowLastLevel()
    {
        Launch();
        // Each row sets lastLevel, then plays a level and returns to the menu, where zone, zPos
        // and startZPos are recomputed. For example, lastLevel 16 gives zone 2, z 90, start 50.
        foreach ((float last, int zone, float z, float start) in new[] { (46f, 1, 0f, -300f), (16f, 2, 90f, 50f), (31f, 3, 135f, 95f) })
        {
            Data.lastLevel = last;
            Open(1);
            Play("hit Menu/ToMenu", "wait 0.1");
            Assert.Equal((zone, z, start), (Data.currentZone, Data.zPos, Data.startZPos));
        }
    }

    [Fact]
    public void LastShotWithGreensLeftFails()
    {
        Launch();
        Open(1);
        // Six touches with five bullets end at 0, not below.
        Play(Enumerable.Repeat("touch Ball", 6).ToArray());
        Assert.Equal(0, Level.t.bullets);
        // The ball landing in the Base with no bullets left while greens remain is a loss. No ad
        // shows because the period has not elapsed, which is logged.
        Play("enter Base Ball");
        Assert.Equal("Bad", Find<Renderer>("Platform").material.name);
        Assert.Equal("\uF119", Text("Reward/Icon"));
        Assert.False(SoundController.sc.MusicSource.isPlaying);
        Assert.Equal("fail", Sound.lastShot.name);
        Assert.Contains("ad_timer < time_period", output.ToString());
        Play("wait 1.6", "key escape", "wait 0.6");
        Assert.Equal(Vector3.one, GameObject.Find("Menu").transform.localScale);
    }

    [Fact]
    public void OnlyTheFirstOfWinAndLossCounts()
    {
        Launch();
        Open(1);
        // Complete arrives first, so the later Fail neither changes the platform nor stops the
        // music.
        Play("click Debug D_FireComplete", "click Debug D_FireFail");
        Assert.Equal("Good", Find<Renderer>("Platform").material.name);
        Assert.True(SoundController.sc.MusicSource.isPlaying);
    }

    [Fact]
    public void EscapeTogglesTheLevelMenuWhoseButtonsRestartAndLeave()
    {
        Launch();
        Open(1);
        Play("key escape", "wait 0.6");
        Assert.Equal(Vector3.one, GameObject.Find("Menu").transform.localScale);
        Play("key escape", "wait 0.6");
        Assert.Equal(Vector3.zero, GameObject.Find("Menu").transform.localScale);
        // Restart reloads Level1 with all 5 bullets and the camera back at its far start within
        // 0.05 s. ToMenu needs no wait.
        Play("touch Ball", "hit Menu/Restart", "wait 0.05");
        Assert.Equal(("Level1", 5), (Scene, Level.t.bullets));
        Assert.True(GameObject.Find("Camera").transform.position.z < -250);
        Play("hit Menu/ToMenu");
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void RatePromptComesOnEveryThirdLevelUntilAnswered()
    {
        Launch();
        // The cheat flag lets level 3 open although lastLevel is 1.
        PlayerPrefs.SetInt("cheat", 1);
        Open(3);
        Win();
        Play("wait 2.1", "hit RateUI(Clone)/Yes");
        Assert.Contains("[OpenURL] market://details?id=" + Game.Identifier, output.ToString());
        Assert.Equal(("Menu", 1), (Scene, PlayerPrefs.GetInt("rated")));
        // Level 6 would also prompt, but rated is now 1, so the game goes straight back to the
        // menu.
        Open(6);
        Win();
        Play("wait 2.1");
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void TutorialTogglesOutAndIsRememberedPerLevel()
    {
        Launch();
        PlayerPrefs.SetInt("cheat", 1);
        Open(1);
        // Ok scales the tutorial to zero. A restart of the same level does not create it again,
        // while level 2 still has its own.
        Play("hit Tutorial/Ok", "wait 1.2");
        Assert.Equal(Vector3.zero, GameObject.Find("Tutorial").transform.localScale);
        Play("hit Menu/Restart", "wait 2");
        Assert.Null(GameObject.Find("Tutorial"));
        Play("hit Menu/ToMenu");
        Open(2);
        Assert.NotNull(GameObject.Find("Tutorial"));
    }

    [Fact]
    public void KillVolumeDestroysWhatEnters()
    {
        Launch();
        Open(1);
        Play("enter Kill Green1");
        Assert.Null(GameObject.Find("Green1"));
    }

    [Fact]
    public void LevelButtonsShowProgressAndOpenWhenAllowed()
    {
        string dir = Launch();
        Data.lastLevel = 3;
        Data.perfectLevels.Add(1);
        Data.Save();
        Launch(dir);
        // Level 1 shows a perfect icon, level 2 a different icon for a plain clear, and level 3,
        // the current one, shows none. Level 4 is black and locked.
        Assert.Equal(("1", "\uF005", "\uF006", ""), (Text("Levels/1"), Text("Levels/1/Icon"), Text("Levels/2/Icon"), Text("Levels/3/Icon")));
        Assert.Equal((Color.black, ""), (Find<TextMesh>("Levels/4").color, Text("Levels/4/Icon")));
        Play("hit Levels/4", "wait 1");
        Assert.Equal("Menu", Scene);
        PlayerPrefs.SetInt("cheat", 1);
        // With the cheat flag level 4 opens, still loading at 0.4 s and shown by 0.6 s.
        Play("hit Levels/4", "wait 0.4");
        Assert.Equal("Menu", Scene);
        Play("wait 0.2");
        Assert.Equal("Level4", Scene);
    }

    [Fact]
    public void SkyboxButtonsOpenWithPerfectLevels()
    {
        string dir = Launch();
        // Skybox 2 starts closed. Hitting it shows a tip with the player's 0 perfect levels.
        // Choosing skybox 1 saves id 0, which survives a relaunch.
        Assert.Equal(("Closed", "2"), (Find<Renderer>("Skyboxes/2").material.name, Text("Skyboxes/2")));
        Play("hit Skyboxes/2");
        Assert.Equal("0", Text("Skyboxes/2/Tip/Have"));
        Play("hit Skyboxes/1");
        Assert.Equal("Sky1", RenderSettings.skybox.name);
        Launch(dir);
        Assert.Equal(0, Data.skyBox_id);
        // Two perfect levels open skybox 2 and remove its lock.
        Data.perfectLevels.AddRange(new[] { 1, 2 });
        Data.Save();
        Launch(dir);
        Assert.Equal("Opened", Find<Renderer>("Skyboxes/2").material.name);
        Assert.Null(GameObject.Find("Skyboxes/2/Lock"));
    }

    [Fact]
    public void RestorableButtonActsLaterAndIsRestoredByTheNextOne()
    {
        Launch();
        Open(1);
        // Resume acts between 0.4 s and 0.6 s after the hit. Its collider stays a trigger until
        // the next button, Ok, restores it and becomes the current one.
        Play("hit Menu/Resume", "wait 0.4");
        Assert.False(Level.menuActive);
        Play("wait 0.2");
        Assert.True(Level.menuActive);
        Assert.True(Find<BoxCollider>("Menu/Resume").isTrigger);
        Play("hit Tutorial/Ok", "wait 0.6");
        Assert.False(Find<BoxCollider>("Menu/Resume").isTrigger);
        Assert.Same(GameObject.Find("Tutorial/Ok"), MenuController.mc.currentFlyButton);
    }

    [Fact]
    public void CameraEasesFromStartToTarget()
    {
        Launch();
        CameraMover camera = Find<CameraMover>("Camera");
        // Right after launch the camera is far back, moving and zooming. By 4 s it has stopped at
        // z 0 within 0.001.
        Assert.True(camera.moving && camera.zooming && camera.transform.position.z < -200);
        Play("wait 4");
        Assert.False(camera.moving);
        Assert.InRange(camera.transform.position.z, -0.001f, 0.001f);
    }

    [Fact]
    public void DebugOverlayShowsTimesAndItsButtonsWork()
    {
        Launch();
        // The overlay texts are read after about 1.1 s of play.
        Play("wait 1", "click Debug D_SwitchPanel");
        Assert.Equal(("00:02:00", "0:01", "45.00 FPS"), (Find<Text>("Debug/AdPeriod").text, Find<Text>("Debug/AdTimer").text, Find<Text>("Debug/FPS").text));
        Assert.NotNull(GameObject.Find("Debug/Panel"));
        Data.lastLevel = 4;
        Play("click Debug D_ClearData", "click Debug D_ClearPlayerPrefs");
        Assert.Equal((1f, ""), (Data.lastLevel, PlayerPrefs.GetString("Language")));
        GameObject camera = GameObject.Find("Camera");
        // Reload builds a new scene, so the Camera found afterwards is a different object.
        Play("click Debug D_ReloadScene");
        Assert.NotSame(camera, GameObject.Find("Camera"));

        Open(1);
        // No still marks the prompt as answered and returns to the menu without opening any
        // address.
        Play("click Debug D_ShowRateMeUI", "wait 2.1", "hit RateUI(Clone)/No");
        Assert.DoesNotContain("[OpenURL]", output.ToString());
        Assert.Equal(("Menu", 1), (Scene, PlayerPrefs.GetInt("rated")));
        // Request then Show displays an interstitial although the period has not elapsed.
        Play("click Debug D_RequestAd", "click Debug D_ShowAd");
        Assert.Contains("[Ads] interstitial", output.ToString());

        Play("click Debug D_CloseDubugUI");
        Assert.Null(GameObject.Find("Debug"));
        Open(1);
        // After a scene change the overlay is found again, so Quit can set Host.quit before
        // Disable removes it.
        Play("hit Menu/ToMenu", "click Debug D_QuitApp", "click Debug D_DisableDebug");
        Assert.True(Host.quit);
        Assert.Null(GameObject.Find("Debug"));
    }

    [Fact]
    public void PromoBannerShowsOtherGamesOncePerLaunch()
    {
        using Process server = Process.Start("dotnet", $"{AppContext.BaseDirectory}PromoServer.dll {AppContext.BaseDirectory}catalogue.txt {promoPort}");
        // The server is killed in finally so that a failed assertion does not leave it running.
        try
        {
            // Polls at 100 ms up to 100 times, about 10 s, until the server accepts connections.
            for (int i = 0; i < 100 && !Listening(); i++)
            {
                Thread.Sleep(100);
            }
            string dir = Launch();
            Assert.Equal("Stack the tower blocks!", Find<Text>("Promo/Banner/Text").text);
            Assert.Equal(1, Find<Image>("Promo/Banner/Image").sprite.texture.width);
            // Opening the promoted game removes the banner, and it stays away on returning to the
            // menu in the same launch.
            Play("click Promo GoPromoGame");
            Assert.Contains("[OpenURL] market://details?id=com.example.towerblocks", output.ToString());
            Assert.Null(GameObject.Find("Promo"));
            Open(1);
            Play("hit Menu/ToMenu", "wait 0.1");
            Assert.Null(GameObject.Find("Promo"));

            // Each relaunch shows the next promoted game. After one is closed, the next relaunch
            // shows none.
            Launch(dir);
            Assert.Equal("Race the pixel cars", Find<Text>("Promo/Banner/Text").text);
            Play("click Promo CloseBanner");
            Launch(dir);
            Assert.Contains("No promo to show!", output.ToString());
            Assert.Null(GameObject.Find("Promo"));
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public void FailedPromoRequestRemovesTheBanner()
    {
        // With no server on the proxy port the request is refused, the banner is removed and
        // last_num_launch stays 0.
        Launch();
        Assert.Contains("Connection refused", output.ToString());
        Assert.Null(GameObject.Find("Promo"));
        Assert.Equal(0, PlayerPrefs.GetInt("last_num_launch"));
    }

    [Fact]
    public void LevelOpenedOnItsOwnCreatesTheData()
    {
        string dir = Launch();
        // Opening level 2 directly leaves no menu to create DataController, so the level must
        // create it itself. Assert.True relies on Unity's object-to-bool conversion to see that it
        // exists.
        Game.Launch(dir, 2);
        Play("wait 0.1");
        Assert.Equal("Level2", Scene);
        Assert.True(Data);
        Assert.Equal(5, Level.uiBullets.Count);
    }
}
