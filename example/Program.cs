// The example host: it does the engine's part for the game's scripts. It builds the menu and level
// scenes in code, registers the prefabs that they load, runs frames on the engine stand-in, turns
// typed lines into what the player and the physics would do, and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the game's scripts from the console. Launch builds the world and loads a scene, and each
/// typed line then becomes one Do call. Do either reports a touch, hit, trigger, click, key, GUI
/// click or remote value to the scripts inside one Host frame, or it waits or prints the screen.
/// </summary>
public static class Game
{
    /// <summary>
    /// Handed to Host.Start, which stores it as Application.identifier.
    /// </summary>
    public const string Identifier = "com.example.cubeshooter";

    /// <summary>
    /// The first argument is the data folder (default "data"). The second is the scene index,
    /// parsed as an integer (default 0, the menu). Input ends at the end of the stream or once a
    /// script calls Application.Quit, which sets Host.quit.
    /// </summary>
    static void Main(string[] args)
    {
        Launch(args.Length > 0 ? args[0] : "data", args.Length > 1 ? int.Parse(args[1]) : 0);
        string line;
        while (!Host.quit && (line = Console.ReadLine()) != null)
        {
            try
            {
                // A line with an unknown command, a missing word, a bad number or a missing object
                // throws one of the caught exceptions. That prints "? " with its message, and the
                // loop reads on. Other exceptions end the program, but exceptions from scripts
                // called through Host.Call are logged there instead.
                Do(line);
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine("? " + e.Message);
            }
        }
    }

    /// <summary>Starts the game on its data folder with the given scene, as the player does with scene 0.</summary>
    public static void Launch(string dataPath, int scene = 0)
    {
        // Host.Start clears the scenes, the prefabs and the Loaded hook, so it has to come before
        // they are registered below. It also reads the saved prefs from dataPath.
        Host.Start(dataPath, Identifier);
        // Prefab builds the object at once while buildingPrefab is set. The object stays out of
        // the world, and its scripts get no Awake until Instantiate copies it.
        Host.Prefab("Prefabs/Data", Data);
        Host.Prefab("RateUI", RateUI);
        Host.Prefab("EventSystem", () => new GameObject("EventSystem"));
        // Index 0 is the menu; indexes 1 to 6 are Level1 to Level6, all built by Level.
        Host.Scene(0, "Menu", Menu);
        for (int i = 1; i <= 6; i++)
        {
            Host.Scene(i, "Level" + i, Level);
        }
        // As physics does on its first step, the cubes that stand in the base enter it.
        Host.Loaded = index =>
        {
            // Called after each scene is built and its Awakes have run. The list is copied first
            // because the scripts that Send calls may add or remove objects. In the menu no object
            // carries these tags, so nothing is sent.
            foreach (GameObject cube in Host.world.Where(g => g.tag == "greenOne" || g.tag == "badOne").ToList())
            {
                Host.Send(GameObject.Find("Base"), "OnTriggerEnter", cube.GetComponent<Collider>());
            }
        };
        // LoadScene only records the index. The Frame below builds the scene at its end and runs
        // the Awakes and Loaded; the scripts' Start comes in the next frame.
        SceneManager.LoadScene(scene);
        Host.Frame();
    }

    /// <summary>Carries out one typed line; all but wait and show run one frame, in which a
    /// touch, hit, trigger or click reaches the scripts after Start, as input and physics do.</summary>
    public static void Do(string line)
    {
        // A blank line gives no words, so FirstOrDefault is null and nothing runs.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The target of the five object commands is looked up before any frame. A missing or
        // inactive object therefore throws here, and no frame runs.
        GameObject target = w.Length > 1 && new[] { "touch", "hit", "enter", "exit", "click" }.Contains(w[0]) ? Find(w[1]) : null;
        // Deferred so that Host.Frame can call it after Start and before FixedUpdate and Update.
        Action report = null;
        switch (w.FirstOrDefault())
        {
            case null: return;
            // Runs whole frames until the given seconds of game time pass. At the default 60
            // frames per second, "wait 0.5" is about 30 frames. The invariant culture makes "0.5"
            // parse whatever the machine's locale.
            case "wait": Host.Run(float.Parse(w[1], CultureInfo.InvariantCulture)); return;
            case "show": Show(); return;
            // Queued for the next frame, which is the one run below, so Input.GetKeyDown sees the
            // key in this frame's updates.
            case "key": Host.Key(w[1]); break;
            // The label is everything after "gui", with inner spaces kept. So "gui Sound on"
            // clicks a GUI.Button drawn with the text "Sound on" in this frame's OnGUI.
            case "gui": Host.Gui(line.Trim().Substring(3).Trim()); break;
            // RemoteSettings.Hand stores the value and raises Completed at once, before the frame.
            case "remote": Host.Remote(w[1], float.Parse(w[2], CultureInfo.InvariantCulture)); break;
            // A touch released on the object reaches its scripts as OnMouseUp.
            case "touch": report = () => Host.Send(target, "OnMouseUp", null); break;
            case "hit":
                // The other side of the hit is the first active object tagged "snaryad": the Ball
                // in a level, the Shot in the menu.
                var collision = new Collision { gameObject = GameObject.FindGameObjectWithTag("snaryad") };
                report = () => Host.Send(target, "OnCollisionEnter", collision);
                break;
            case "enter":
            case "exit":
                // The second named object must be active too. Its first Collider component is what
                // the target's trigger method receives.
                Collider other = Find(w[2]).GetComponent<Collider>();
                report = () => Host.Send(target, w[0] == "enter" ? "OnTriggerEnter" : "OnTriggerExit", other);
                break;
            // Any method name can be sent this way, and it gets no argument.
            case "click": report = () => Host.Send(target, w[2], null); break;
            default: throw new ArgumentException("commands: wait, show, key, touch, hit, enter, exit, click, gui, remote");
        }
        Host.Frame(report);
    }

    /// <summary>
    /// Host.Find matches only active objects. A path with "/" starts at a root object and walks
    /// down through active children.
    /// </summary>
    static GameObject Find(string path) => GameObject.Find(path) ?? throw new ArgumentException("no active object " + path);

    /// <summary>
    /// The GUI labels are those drawn in the last frame's OnGUI, because Host.Frame clears them at
    /// its start. Each root object is then printed with its subtree.
    /// </summary>
    static void Show()
    {
        Console.WriteLine($"scene {SceneManager.GetActiveScene().name}, skybox {RenderSettings.skybox?.name}, gui {string.Join(" ", Host.labels)}");
        foreach (GameObject g in Host.world.Where(g => g.transform.parent == null))
        {
            Show(g, "");
        }
    }

    /// <summary>
    /// An inactive object is left out together with its whole subtree. Position is omitted when
    /// zero and scale when one, and each level of depth adds two spaces.
    /// </summary>
    static void Show(GameObject g, string indent)
    {
        if (!g.activeSelf)
        {
            return;
        }
        Transform t = g.transform;
        string line = indent + g.name + (t.position.Equals(Vector3.zero) ? "" : " at " + t.position)
            + (t.localScale.Equals(Vector3.one) ? "" : " scale " + t.localScale);
        foreach (Component c in g.components)
        {
            // Each component adds its own piece, and any type not listed adds nothing. For an
            // audio source the piece is the clip, the volume, whether it plays and the last
            // one-shot clip.
            line += c switch
            {
                Renderer r => " material " + r.material?.name,
                TextMesh m => $" text \"{Glyphs(m.text)}\" {m.color}",
                Text x => $" text \"{x.text}\"",
                Image i => i.sprite == null ? "" : $" image {i.sprite.texture.width}x{i.sprite.texture.height}",
                Light l => " shadows " + l.shadows,
                AudioSource a => $" {a.clip?.name} volume {a.volume} {(a.isPlaying ? "playing" : "stopped")}, last {a.lastShot?.name}",
                _ => ""
            };
        }
        Console.WriteLine(line);
        foreach (Transform child in g.transform.children)
        {
            Show(child.gameObject, indent + "  ");
        }
    }

    // Icon-font glyphs (private use) are printed by their code.
    static string Glyphs(string text) => string.Concat(text.Select(c => c >= '\uE000' && c <= '\uF8FF' ? $"<U+{(int)c:X4}>" : c.ToString()));

    /// <summary>
    /// The new object joins the world unless a prefab is being built, and without a parent it is a
    /// root.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, string tag = "Untagged")
    {
        var g = new GameObject(name) { tag = tag };
        g.transform.parent = parent?.transform;
        return g;
    }

    static TextMesh Label(string name, GameObject parent, string text)
    {
        TextMesh label = Make(name, parent).AddComponent<TextMesh>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Makes a 3D button: a label showing its own name, with a Rigidbody, a BoxCollider and a
    /// Button3D whose Message and restoreAble come from the arguments.
    /// </summary>
    static void Button(GameObject parent, string name, string message, bool restoreAble = false)
    {
        GameObject g = Label(name, parent, name).gameObject;
        g.AddComponent<Rigidbody>();
        g.AddComponent<BoxCollider>();
        Button3D button = g.AddComponent<Button3D>();
        button.Message = message;
        button.restoreAble = restoreAble;
    }

    /// <summary>
    /// The menu and each level get one camera object. It carries a CameraMover told whether it is
    /// in the menu, and a Swiper beside it.
    /// </summary>
    static void Camera(bool inMenu)
    {
        GameObject g = Make("Camera");
        CameraMover mover = g.AddComponent<CameraMover>();
        mover.inMenu = inMenu;
        mover.smoothTimeZoom = 0.3f;
        g.AddComponent<Swiper>();
    }

    /// <summary>
    /// Built once as the "Prefabs/Data" prefab and copied on every menu load. Play here marks the
    /// prefab's music as playing, and the memberwise copy made by Instantiate keeps that state.
    /// </summary>
    static GameObject Data()
    {
        GameObject g = Make("Data");
        DataController data = g.AddComponent<DataController>();
        // Three skybox materials, as many as the skybox buttons the menu builds.
        data.skyBox = new[] { new Material("Sky1"), new Material("Sky2"), new Material("Sky3") };
        data.showGUI = true;
        SoundController sound = g.AddComponent<SoundController>();
        sound.MusicSource = Make("Music", g).AddComponent<AudioSource>();
        sound.MusicSource.clip = new AudioClip("music");
        sound.MusicSource.Play();
        sound.SoundSource = Make("Sound", g).AddComponent<AudioSource>();
        sound.winClip = new AudioClip("win");
        sound.perfectClip = new AudioClip("perfect");
        sound.failClip = new AudioClip("fail");
        g.AddComponent<AdmobController>();
        return g;
    }

    static GameObject RateUI()
    {
        GameObject g = Make("RateUI");
        Label("Question", g, "Rate the game?");
        Button(g, "Yes", "RateMeYes");
        Button(g, "No", "RateMeNo");
        return g;
    }

    static void Menu()
    {
        // Each menu load instantiates a new copy of Data. SoundController's Awake destroys every
        // copy after the first, and that first copy is kept across scenes.
        UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Data"));
        GameObject debug = Make("Debug");
        DebugController overlay = debug.AddComponent<DebugController>();
        overlay.Panel = Make("Panel", debug);
        overlay.ad_period = Make("AdPeriod", debug).AddComponent<Text>();
        overlay.ad_timer = Make("AdTimer", debug).AddComponent<Text>();
        overlay.FPS_text = Make("FPS", debug).AddComponent<Text>();

        // The promo's panel and banner start inactive, so Show leaves them out until a script
        // activates them.
        LorleviaPromo promo = Make("Promo").AddComponent<LorleviaPromo>();
        promo.invPanel = Make("InvPanel", promo.gameObject);
        promo.bannerContainer = Make("Banner", promo.gameObject);
        promo.bannerImage = Make("Image", promo.bannerContainer).AddComponent<Image>();
        promo.promoText = Make("Text", promo.bannerContainer).AddComponent<Text>();
        promo.invPanel.SetActive(false);
        promo.bannerContainer.SetActive(false);

        Camera(true);
        // Gives "hit" an object tagged "snaryad" while the menu is loaded.
        Make("Shot", null, "snaryad").AddComponent<BoxCollider>();
        GameObject levels = Make("Levels");
        // Builds six level buttons named "1" to "6", reached by paths such as "Levels/3". Each has
        // a buttonLevel and an empty Icon label.
        for (int i = 1; i <= 6; i++)
        {
            GameObject g = Label(i.ToString(), levels, "").gameObject;
            g.AddComponent<BoxCollider>();
            g.AddComponent<buttonLevel>().icon = Label("Icon", g, "");
        }
        GameObject skyboxes = Make("Skyboxes");
        // Sets stars2open for each button from stars[i - 1], so button "1" gets 0, "2" gets 2 and
        // "3" gets 5.
        int[] stars = { 0, 2, 5 };
        for (int i = 1; i <= 3; i++)
        {
            GameObject g = Label(i.ToString(), skyboxes, "").gameObject;
            g.AddComponent<Renderer>();
            g.AddComponent<BoxCollider>();
            buttonSkybox button = g.AddComponent<buttonSkybox>();
            button.stars2open = stars[i - 1];
            button.lockBlock = Make("Lock", g);
            button.openedMat = new Material("Opened");
            button.closedMat = new Material("Closed");
            button.Tip = Make("Tip", g);
            button.haveInt = Label("Have", button.Tip, "");
        }
    }

    /// <summary>
    /// All six level scenes are built the same way here.
    /// </summary>
    static void Level()
    {
        GameObject root = Make("GameController");
        GameController game = root.AddComponent<GameController>();
        root.AddComponent<MenuController>();
        game.good = new Material("Good");
        game.bad = new Material("Bad");
        // The registered prefab object itself, not a copy, goes into eventSystem.
        game.eventSystem = (GameObject)Resources.Load("EventSystem");
        game.platform = Make("Platform");
        game.platform.AddComponent<Renderer>().material = new Material("Platform");
        game.svet = Make("Light").AddComponent<Light>();

        GameObject ball = Make("Ball", null, "snaryad");
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<BoxCollider>();
        game.t = ball.AddComponent<Toucher>();
        // The ball starts with five bullets, and PerfectBullets is 2. Toucher spends one bullet
        // per released touch while any remain.
        game.t.bullets = game.t.StartBullets = 5;
        game.t.PerfectBullets = 2;
        game.t.firstDelay = 1;

        GameObject zone = Make("Base");
        // Once the level is built, Loaded sends this trigger OnTriggerEnter for Green1, Green2 and
        // Bad1.
        zone.AddComponent<BoxCollider>().isTrigger = true;
        game.bc = zone.AddComponent<baseCollider>();
        Make("Green1", null, "greenOne").AddComponent<BoxCollider>();
        Make("Green2", null, "greenOne").AddComponent<BoxCollider>();
        Make("Bad1", null, "badOne").AddComponent<BoxCollider>();
        GameObject kill = Make("Kill");
        kill.AddComponent<BoxCollider>().isTrigger = true;
        // A second trigger zone, carrying a deadCollider.
        kill.AddComponent<deadCollider>();

        // The tutorial is built inactive, so "touch Tutorial/Ok" fails until a script shows it.
        game.tutor = Label("Tutorial", null, "Touch the ball to shoot").gameObject;
        Button(game.tutor, "Ok", "SwitchTutor", true);
        game.tutor.SetActive(false);
        GameObject ui = Make("UI");
        Label("Bullet", ui, "|").tag = "uiBullet";
        Label("uiStar", ui, "\uF005");
        Label("Icon", Make("Reward"), "");
        GameObject menu = Make("Menu");
        Button(menu, "Resume", "SwitchMenu", true);
        Button(menu, "Restart", "Restart");
        Button(menu, "ToMenu", "LoadMenu");
        Camera(false);
    }
}
