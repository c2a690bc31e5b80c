// The host's part: builds the game's scenes, as Unity's scene files would hold them, with blank art,
// then reads the player's commands (tap, drive, wait, show) and lets the frames run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Named assets made by Art, keyed by name. Wire checks this map before the scene's objects, so
    /// an asset name wins over an object of the same name. Entries are never removed; each scene
    /// build replaces same-named entries with fresh instances, so after Level runs "SoundOnSprite"
    /// maps to the play scene's sprite.
    /// </summary>
    static Dictionary<string, UnityEngine.Object> art = new Dictionary<string, UnityEngine.Object>();

    /// <summary>
    /// The loop's third clause calls Engine.Frame after every input line, handled or not. The first
    /// word picks the command and the rest, possibly empty, is its argument: "tap Bus 2" gives
    /// "tap" and "Bus 2".
    /// </summary>
    public static void Main()
    {
        Start();
        for (string line; (line = Console.ReadLine()) != null; Engine.Frame())
        {
            var words = line.Split(' ', 2);
            var arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "tap": Tap(arg); break;
                case "drive": Drive(arg); break;
                case "wait": Engine.Run(float.Parse(arg)); break;
                case "show": Show(); break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }
    }

    /// <summary>
    /// The builders must be registered before the first LoadScene call. "Loading" holds no objects;
    /// its builder only asks for "Main", and the single frame lets that happen, so callers start
    /// with the menu built.
    /// </summary>
    public static void Start()
    {
        Engine.Scenes["Loading"] = () => SceneManager.LoadScene("Main");
        Engine.Scenes["Main"] = Menu;
        Engine.Scenes["Play"] = Level;
        SceneManager.LoadScene("Loading");
        Engine.Frame();
    }

    /// <summary>
    /// Finds the first object with this exact name that is active in the hierarchy and has a
    /// Button. "Back", "Restart", "Main" and "SoundButton" exist in several panels, and skipping
    /// inactive ones picks the visible panel's copy. Prints and returns false when there is no such
    /// button or it isn't interactable; otherwise it invokes the delegate that Btn stored.
    /// </summary>
    public static bool Tap(string name)
    {
        var button = Engine.Objects.Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null);
        if (button == null || !button.interactable)
        {
            Console.WriteLine(name + " can't be tapped");
            return false;
        }
        button.onClick();
        return true;
    }

    /// <summary>
    /// Teleports the bus rather than driving it. It refuses when the tag has no object, no Player
    /// exists, or the Rigidbody constraints equal exactly FreezePosition, which the tests use to
    /// show the bus is held while passengers board.
    /// </summary>
    public static bool Drive(string tag)
    {
        var to = GameObject.FindGameObjectWithTag(tag);
        var bus = (Player)UnityEngine.Object.FindObjectOfType(typeof(Player));
        if (to == null || bus == null || bus.GetComponent<Rigidbody>().constraints == RigidbodyConstraints.FreezePosition)
        {
            Console.WriteLine("the bus can't move to " + tag);
            return false;
        }
        bus.transform.position = to.transform.position;
        return true;
    }

    /// <summary>
    /// Prints every declared instance field, public or private, of each MainUI, PlayUI and Player,
    /// then global settings; reading PlayerPrefs.txt throws if that file is missing.
    /// </summary>
    public static void Show()
    {
        foreach (var script in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)).Where(b => b is MainUI || b is PlayUI || b is Player))
        {
            Console.WriteLine($"== {script.GetType().Name} {((Component)script).transform}");
            foreach (var f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var value = f.GetValue(script);
                // Arrays print as elements joined by commas; a null value adds nothing after
                // "name: ".
                Console.WriteLine(f.Name + ": " + (value is Array a ? string.Join(", ", a.Cast<object>()) : value));
            }
        }
        Console.WriteLine("== PlayerPrefs\n" + File.ReadAllText("PlayerPrefs.txt").TrimEnd());
        Console.WriteLine($"== AudioListener.pause {AudioListener.pause}; RenderSettings: skybox {RenderSettings.skybox}, ambientIntensity {RenderSettings.ambientIntensity}");
        Console.WriteLine($"== RCC_Settings: useSteeringWheelForSteering {RCC_Settings.Instance.useSteeringWheelForSteering}, useAccelerometerForSteering {RCC_Settings.Instance.useAccelerometerForSteering}");
    }

    /// <summary>
    /// Builds the menu scene: the MainUI script, its sprites, the main panel, four hidden panels
    /// (bus, level, environment, loading) and a hidden EarnMore message. Names match MainUI's
    /// fields, spellings included, because Wire binds by name, and Wire runs last so every object
    /// exists.
    /// </summary>
    static void Menu()
    {
        var ui = Obj("MainUI", null, typeof(MainUI)).GetComponent<MainUI>();
        Art<Sprite>("SoundOnSprite", "SoundOffSprite");
        var main = Obj("MainPanel", null, typeof(RectTransform));
        Btn("Play", main, ui.OnPlayPressed);
        Btn("SoundButton", main, ui.SoundOnOff);
        Btn("RateUs", main, ui.RateUs);
        Btn("MoreGames", main, ui.MoreGames);
        Obj("MainTotalDollersText", main, typeof(RectTransform), typeof(Text));
        var buses = Off(Obj("BusSelectionPanel", null, typeof(RectTransform)));
        // Copying i into bus gives each lambda its own value; capturing i itself would make all
        // three buttons call SelectBus(4).
        for (int i = 1; i <= 3; i++)
        {
            int bus = i;
            Obj("Bus" + bus, buses);
            Btn($"Bus{bus}Btn", buses, () => ui.SelectBus(bus));
        }
        // The bus 2 image sits inside its button, while the next line nests the bus 3 button
        // inside its image, so hiding Bus3UnlockImage also hides Bus3UnlockBtn from Tap.
        Obj("Bus2UnlockImage", Btn("Bus2UnlockBtn", buses, () => ui.BuyBus(2), "1000"), typeof(RectTransform), typeof(Image));
        Btn("Bus3UnlockBtn", Obj("Bus3UnlockImage", buses, typeof(RectTransform), typeof(Image)), () => ui.BuyBus(3), "1500");
        Btn("SelectBtn", buses, ui.aftertaxiselected);
        Obj("BusTotalDollersText", buses, typeof(RectTransform), typeof(Text));
        Btn("Back", buses, ui.OnBack);
        var levels = Off(Obj("LevelSlectionPanel", null, typeof(RectTransform)));
        // LevelButtons[0] to [19] become a 20-element array in Wire; labels and arguments run one
        // higher, e.g. LevelButtons[3] shows "4" and calls OnLevelSelected(4).
        for (int i = 0; i < 20; i++)
        {
            int level = i + 1;
            Btn($"LevelButtons[{i}]", levels, () => ui.OnLevelSelected(level), level.ToString());
        }
        Obj("Level4BuyText", levels, typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = "Buy bus 2";
        Obj("Level7BuyText", levels, typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = "Buy bus 3";
        Btn("Back", levels, ui.OnBack);
        var environments = Off(Obj("EnvirnmentSelectionPanel", null, typeof(RectTransform)));
        // Tap uses the button names; the string passed on differs, e.g. "RainEnvBtn" passes
        // "Storm".
        Btn("Shiny", environments, () => ui.OnEnvirnmentSelected("Shiny"));
        Btn("NightEnvBtn", environments, () => ui.OnEnvirnmentSelected("Night"), "Unlock level 3");
        Btn("RainEnvBtn", environments, () => ui.OnEnvirnmentSelected("Storm"), "Unlock level 5");
        Btn("SnowEnvBtn", environments, () => ui.OnEnvirnmentSelected("Snow"), "Unlock level 10");
        Btn("Back", environments, ui.OnBack);
        Obj("LoadingSlider", Off(Obj("LoadingPanel", null, typeof(RectTransform))), typeof(RectTransform), typeof(Slider));
        Off(Obj("EarnMore", null, typeof(RectTransform), typeof(Text))).GetComponent<Text>().text = "Earn more dollars";
        Wire(ui);
    }

    /// <summary>
    /// Builds the play scene: PlayUI and its assets, light, terrain, sounds, particles, twenty
    /// level roots, the bus with Player, two cameras and the in-game panels; PlayUI and Player are
    /// wired only after all of it exists.
    /// </summary>
    static void Level()
    {
        var ui = Obj("PlayUI", null, typeof(PlayUI)).GetComponent<PlayUI>();
        Art<Sprite>("SoundOnSprite", "SoundOffSprite", "Arrows", "Tilt", "Steering");
        Art<Material>("RainyskyBox", "ShinyskyBox", "NightSkyBox", "RoadMaterial");
        Art<Texture>("GreenRoadTex", "SnowRoadTex");
        Art<Texture2D>("GrassTextureForTerrain[0]", "GrassTextureForTerrain[1]", "SnowTextureForTerrain[0]", "SnowTextureForTerrain[1]");
        Obj("Directlght", null, typeof(Light));
        Obj("tr", null, typeof(Terrain));
        foreach (var name in new[] { "WindAndSnowSfx", "RainStormSfx", "NightSfx" })
        {
            Obj(name, null, typeof(AudioSource));
        }
        foreach (var name in new[] { "LeavesParticles", "RainParticles", "SnowParticles" })
        {
            Off(Obj(name, null));
        }
        // Roots sit 1000 units apart on x, so Levels[2] is at x 2000, its StartStop at (2000, 0,
        // 0) and FinalStop at (2000, 0, 500). Each root is hidden after its children are placed.
        for (int i = 0; i < 20; i++)
        {
            var level = Obj($"Levels[{i}]", null);
            level.transform.position = new Vector3(i * 1000, 0, 0);
            Place(Obj("StartStop", level, typeof(BoxCollider)), "StartStop", 0, 0, 6);
            Place(Obj("FinalStop", level, typeof(BoxCollider)), "FinalStop", 0, 500, 6);
            Place(Obj("Offroad", level, typeof(BoxCollider)), "Offroad", 100, 250, 10);
            for (int p = 0; p < 3; p++)
            {
                // p = 0, 1, 2 puts the three passengers at local z -2, 0 and 2, five units beside
                // the start stop.
                Place(Obj("Passenger", level, typeof(BoxCollider), typeof(MoveTowardsBus)), "Passenger", 5, p * 2 - 2, 1);
            }
            Place(Obj("TwrdsMe", level), "TwrdsMe", 10, 497, 0);
            Place(Obj("TwrdsMe", level), "TwrdsMe", 10, 503, 0);
            // The start point lies 100 units before the start stop. Wire matches names on all
            // objects, active or not, so points inside hidden levels still fill Player's array.
            Place(Obj($"LevelBusStartingPoint[{i}]", level), "Respawn", 0, -100, 0);
            Off(level);
        }
        var bus = Obj("Bus", null, typeof(Player), typeof(BoxCollider), typeof(Rigidbody), typeof(AudioSource));
        bus.GetComponent<BoxCollider>().size = new Vector3(4, 4, 12);
        Place(Obj("BusDoor", bus), "BusDoor", 1.5f, 0, 0);
        Place(Obj("Door1", bus, typeof(Animator)), "D1", 1.5f, 0, 0);
        Place(Obj("Door2", bus, typeof(Animator)), "D2", 1.5f, 0, 0);
        for (int i = 0; i < 6; i++)
        {
            Off(Obj($"HeadLights[{i}]", bus));
        }
        Obj("MainCamera", null, typeof(Camera)).tag = "MainCamera";
        var stopCamera = Obj("StopCamera", null, typeof(Camera));
        stopCamera.tag = "StopCamera";
        stopCamera.GetComponent<Camera>().enabled = false;
        var play = Obj("PlayPanel", null, typeof(RectTransform));
        Btn("Pause", play, ui.OnPause);
        Btn("ChangeControlBtn", play, ui.ChangeControls);
        Obj("Race", play, typeof(RectTransform), typeof(RCC_UIController));
        Obj("Brake", play, typeof(RectTransform), typeof(RCC_UIController));
        Obj("timerText", Off(Obj("TimerImage", play, typeof(RectTransform), typeof(Image))), typeof(RectTransform), typeof(Text));
        Off(Obj("OnStopSlider", null, typeof(RectTransform), typeof(Slider)));
        var pause = Off(Obj("PausePanel", null, typeof(RectTransform)));
        Btn("Resume", pause, ui.OnResume);
        Btn("SoundButton", pause, ui.SoundOnOff);
        var complete = Off(Obj("LevelCompletePanel", null, typeof(RectTransform)));
        foreach (var name in new[] { "InThisLevelDollersEarnText", "PreviousDollersText", "TotalDollersNowText" })
        {
            Obj(name, complete, typeof(RectTransform), typeof(Text));
        }
        Btn("NextBtn", complete, ui.OnNext);
        var over = Off(Obj("GameOverPanel", null, typeof(RectTransform)));
        Obj("GameOverText", over, typeof(RectTransform), typeof(Text));
        // Each end panel gets its own Restart and Main; Tap reaches only the one in the panel on
        // screen.
        foreach (var panel in new[] { pause, complete, over })
        {
            Btn("Restart", panel, ui.OnRestart);
            Btn("Main", panel, ui.OnMain);
        }
        Wire(ui);
        Wire(bus.GetComponent<Player>());
    }

    static GameObject Obj(string name, GameObject parent, params Type[] components)
    {
        var o = new GameObject(name, components);
        o.transform.parent = parent?.transform;
        return o;
    }

    static GameObject Off(GameObject o)
    {
        o.SetActive(false);
        return o;
    }

    /// <summary>
    /// Adds an Image and a child "Text" label showing label, or the object's name when none is
    /// given; returns the button so objects can be nested under it.
    /// </summary>
    static GameObject Btn(string name, GameObject parent, Action onClick, string label = null)
    {
        var o = Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(Button));
        o.GetComponent<Button>().onClick = onClick;
        Obj("Text", o, typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = label ?? name;
        return o;
    }

    /// <summary>
    /// Positions on the ground plane (y 0); only objects with a BoxCollider are resized, to size by
    /// 2 by size.
    /// </summary>
    static void Place(GameObject o, string tag, float x, float z, float size)
    {
        o.tag = tag;
        o.transform.localPosition = new Vector3(x, 0, z);
        if (o.GetComponent<BoxCollider>() != null)
        {
            o.GetComponent<BoxCollider>().size = new Vector3(size, 2, size);
        }
    }

    static void Art<T>(params string[] names) where T : UnityEngine.Object, new()
    {
        foreach (var name in names)
        {
            art[name] = new T { name = name };
        }
    }

    // Fills a script's public fields from the scene by name, as Unity's serialized scene does: array elements are named Field[i].
    static void Wire(MonoBehaviour script)
    {
        // Only public fields declared on the script's own type and not marked HideInInspector are
        // filled.
        foreach (var f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(f => !f.IsDefined(typeof(HideInInspector))))
        {
            var type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            // An asset from art first, otherwise the first object with that exact name, as the
            // object for GameObject fields or as its component of the field's type. Only that
            // first object counts: if it lacks the component the result is null.
            Func<string, object> find = name => art.GetValueOrDefault(name) ?? Engine.Objects.Where(o => o.name == name).Select(o => type == typeof(GameObject) ? o : (object)o.GetComponent(type)).FirstOrDefault();
            if (f.FieldType.IsArray)
            {
                // Counts up from [0] and stops at the first name that doesn't resolve, so a gap at
                // [k] leaves k elements. The range is lazy, so its bound is never reached.
                var found = Enumerable.Range(0, int.MaxValue).Select(i => find($"{f.Name}[{i}]")).TakeWhile(o => o != null).ToArray();
                var array = Array.CreateInstance(type, found.Length);
                Array.Copy(found, array, found.Length);
                f.SetValue(script, array);
            }
            else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                // Fields of other types, such as numbers or strings, keep their values.
                f.SetValue(script, find(f.Name));
            }
        }
    }
}
