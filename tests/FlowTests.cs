// Game-flow jobs: J3 save/load, J8 pause, J9 settings, J10 menus.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Core.Scripts.Log;
using Core.Scripts.MainMenu;
using EnhancedUI.EnhancedScroller;
using I2.Loc;
using MoreMountains.CorgiEngine;
using MoreMountains.CorgiEngine.Teleporter;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Yarn;
using Yarn.Unity;
using Object = UnityEngine.Object;

/// <summary>
/// Each test builds its scenes with the shared helpers, drives the game through Yarn commands,
/// input and events, and checks saving, pausing, settings and menus.
/// </summary>
public class FlowTests : GameTest
{
    /// <summary>
    /// Start sets a number, a string and a bool, starts a looping rain sound on Ambience, speaks a
    /// line with id hello and saves. Reset, Off, On and Menu each run a single command.
    /// </summary>
    const string SaveStory = "title: Start\n---\n<<set $coins to 3>>\n<<set $name to \"Ann\">>\n<<set $met to true>>\n<<playSoundLoop Ambience rain>>\n" +
        "Ann: Hello #line:hello\n<<saveGame>>\n===\ntitle: Reset\n---\n<<resetSaveData>>\n===\n" +
        "title: Off\n---\n<<disallowPause>>\n===\ntitle: On\n---\n<<allowPause>>\n===\ntitle: Menu\n---\n<<openMainMenu>>\n===";

    DialogueRunner runner;
    StoryLog log;
    GameObject player, cam, ann, door;
    Animator train;
    PauseMenuController pause;
    CanvasGroup gui;

    /// <summary>
    /// This is the save file whose existence and contents the J3 tests check.
    /// </summary>
    static string SavePath => Path.Combine(Application.persistentDataPath, "gamedata.sav");
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    static bool Paused => GameManager.Instance.Paused;

    // The VN scene: everything SaveManager stores, the pause menu, and the Yarn commands of these jobs.
    void VNScene(string scene = "VNScene", LoadSceneMode mode = LoadSceneMode.Additive) => Scene(scene, () =>
    {
        // Provides the Ambience mixer group; J3 expects the looping rain source to output to a
        // group of that name.
        Mixer("Master", "Ambience");
        Obj("Input").AddComponent<InputManager>();
        runner = Runner(SaveStory);
        // Each Yarn command component receives the runner in its dialogueRunner field.
        foreach (var type in new[] { typeof(YarnSaver), typeof(YarnSoundManager), typeof(YarnInputAllow), typeof(YarnSceneSwitcher) })
            Set(runner.gameObject.AddComponent(type), "dialogueRunner", runner);
        player = Obj("Player", tag: "Player");
        player.AddComponent<Character>();
        // The DisallowPause test checks CharacterPause.AbilityPermitted.
        player.AddComponent<CharacterPause>();
        cam = Obj("Camera");
        Add<YarnProCamCommander>(cam, ("procam", cam.AddComponent<ProCamera2D>()));
        ann = Obj("Ann");
        Add<VNObjectMover>(ann, ("Sprite", Obj("Sprite", ann)));
        door = Obj("Door");
        Add<YarnSetObjectActive>(Obj("DoorSwitch"), ("targetObject", door));
        train = Obj("Train").AddComponent<Animator>();
        Add<CinematicEventHandler>(Obj("Cinematic"), ("trainBackgroundAnimator", train));
        log = StoryLog(runner.dialogueUI);
        Obj("SaveManager").AddComponent<SaveManager>();
        gui = Obj("GUI").AddComponent<CanvasGroup>();
        // The pause menu gets the story log and the GUI CanvasGroup; J8 expects it to toggle the
        // log and to hide this GUI.
        pause = Add<PauseMenuController>(Obj("PauseMenu"), ("storyLog", log), ("GUICanvas", gui));
        Obj("PersistentDialogue").AddComponent<PersistentDialogue>();
    }, mode);

    // Runs the Start node up to and past its <<saveGame>>.
    void PlayAndSave()
    {
        // One frame passes so the new scene's components run before the dialogue starts.
        Frames();
        runner.StartDialogue("Start");
        // Completing Ann's line lets the runner reach saveGame within the next two frames.
        runner.dialogueUI.MarkLineComplete();
        Frames(2);
    }

    /// <summary>
    /// Reading and applying are separate steps; J3_Formats calls LoadData alone to check that
    /// reading a file in the wrong format throws.
    /// </summary>
    void Load()
    {
        SaveManager.Instance.LoadData();
        SaveManager.Instance.ApplyLoadedData();
    }

    [Fact]
    public void J3_SaveGame_ThenApply_RestoresEachPart()
    {
        VNScene();
        player.transform.position = new Vector3(4, 1, 0);
        cam.transform.position = new Vector3(10, 2, -10);
        // A shake of strength 0.05 is saved, and after loading it is expected to report IsShaking
        // with the same strength.
        Find<YarnProCamCommander>().Shake(new YarnProCamCommander.ShakeData { Strength = 0.05f });
        ann.transform.position = new Vector3(-3, 0, 0);
        ann.transform.localScale = new Vector3(-1, 1, 1);
        ann.transform.Find("Sprite").gameObject.SetActive(false);
        door.SetActive(false);
        // The saved cinematic state is expected to set the train animator's Moving flag on load.
        Find<CinematicEventHandler>().CinematicState.GhostTrainMoving = true;
        PlayAndSave();

        VNScene(mode: LoadSceneMode.Single);
        Frames();
        Load();
        Assert.Equal(new Vector3(4, 1, 0), player.transform.position);
        // Only x and y are compared, within 0.1, because Vector2.Distance drops z.
        Assert.True(Vector2.Distance(cam.transform.position, new Vector2(10, 2)) < 0.1f);
        var shake = Find<YarnProCamCommander>().CurrentShakeData;
        Assert.Equal((true, 0.05f), (shake.IsShaking, shake.Strength));
        Assert.Equal((new Vector3(-3, 0, 0), -1f), (ann.transform.position, ann.transform.localScale.x));
        // Hiding Ann's Sprite child is expected to load back as an inactive mover, and the door
        // stays inactive.
        Assert.False(ann.GetComponent<VNObjectMover>().IsActive || door.activeSelf);
        Assert.Equal(3, VariableStorageHolder.Instance.GetValue("$coins").AsNumber);
        // Exactly one looping source is expected: rain on the Ambience group, playing and set to
        // loop.
        var rain = Assert.Single(Find<YarnSoundManager>().LoopingAudio);
        Assert.Equal(("rain", "Ambience", true, true), (rain.clip.name, rain.outputAudioMixerGroup.name, rain.isPlaying, rain.loop));
        // The restored log holds the single entry for id hello.
        Assert.Equal("hello", Assert.Single(log.Logs).ID);
        Assert.True(train.GetBool("Moving"));
        // A manager woken where no story log is still applies the rest.
        Object.Destroy(log.gameObject);
        Object.Destroy(SaveManager.Instance.gameObject);
        // Moving is cleared so that the following Load has to set it again.
        train.SetBool("Moving", false);
        Load();
        Assert.True(train.GetBool("Moving"));
    }

    [Fact]
    public void J3_Formats_EachLoadsOnlyItself_VariablesKeepTypes_LaterOnesCleared()
    {
        VNScene();
        PlayAndSave();
        var compressed = File.ReadAllText(SavePath);
        var manager = SaveManager.Instance;
        manager.UseCompressedFormat = false;
        // With the format switched, the compressed file can no longer be read.
        Assert.ThrowsAny<Exception>(() => manager.LoadData());
        manager.Save();
        var json = File.ReadAllText(SavePath);
        Assert.StartsWith("{", json);
        // Decompressing the earlier file gives exactly the JSON that the uncompressed Save wrote.
        using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(compressed)), CompressionMode.Decompress))
            Assert.Equal(json, new StreamReader(zip).ReadToEnd());
        var vars = VariableStorageHolder.Instance;
        // $coins is changed and $later is added after the save. Loading restores 3 as a number,
        // and Ann and true keep their types, while $later comes back NULL.
        vars.SetValue("$coins", 9);
        vars.SetValue("$later", true);
        Load();
        Assert.Equal(new Value(3), vars.GetValue("$coins"));
        Assert.Equal(new Value("Ann"), vars.GetValue("$name"));
        Assert.Equal(new Value(true), vars.GetValue("$met"));
        Assert.Equal(Value.NULL, vars.GetValue("$later"));
        manager.UseCompressedFormat = true;
        // Reading the JSON file as base64 throws FormatException.
        Assert.Throws<FormatException>(() => manager.LoadData());
    }

    [Fact]
    public void J3_CheckpointAndTeleportExit_SaveOnlyWithVNScene_ResetDeletes_DoorSound()
    {
        var zone = Obj("Checkpoint").AddComponent<ButtonActivated>();
        zone.gameObject.AddComponent<CheckPointTrigger>();
        // Under a scene named "InsideTrainX" there is no VNScene, so neither the checkpoint nor
        // the teleport exit writes a save.
        VNScene("InsideTrainX");
        Frames();
        zone.TriggerButtonAction();
        MMEventManager.TriggerEvent(MMTeleportState.Exiting);
        Assert.False(File.Exists(SavePath));

        SceneManager.UnloadSceneAsync("InsideTrainX");
        Frames();
        VNScene();
        Frames();
        zone.TriggerButtonAction();
        // With VNScene loaded, the checkpoint writes the save file.
        Assert.True(File.Exists(SavePath));
        runner.StartDialogue("Reset");
        // Reset deletes the file without waiting for a frame, and a teleport exit then saves
        // again.
        Assert.False(File.Exists(SavePath));
        MMEventManager.TriggerEvent(MMTeleportState.Exiting);
        Assert.True(File.Exists(SavePath));
        MMEventManager.TriggerEvent(MMTeleportState.AfterDestination);
        // AfterDestination is expected to play the train door sound.
        Assert.True(Sound("sfx_door_train").isPlaying);
    }

    /// <summary>
    /// Holds the key for one frame and releases it for one frame.
    /// </summary>
    static void Key(KeyCode key)
    {
        StandIn.SetKey(key, true);
        Frames();
        StandIn.SetKey(key, false);
        Frames();
    }

    [Fact]
    public void J8_PauseButtonToggles_TriggerUnpauseWaitsForEndOfFrame()
    {
        VNScene();
        Frames();
        Press("Player1_Pause");
        Assert.True(Paused);
        Press("Player1_Pause");
        Assert.False(Paused);
        pause.TriggerPause();
        Assert.True(Paused);
        pause.TriggerUnpause();
        // TriggerUnpause does not resume straight away: the game stays paused until a frame has
        // passed.
        Assert.True(Paused);
        Frames();
        Assert.False(Paused);
    }

    [Fact]
    public void J8_Log_TabOrBumperTogglesItAndThePause()
    {
        VNScene();
        Frames();
        Assert.False(log.Interactable);
        // Tab opens the log and pauses together. BumperL1 toggles both, and the pause button
        // closes both.
        Key(KeyCode.Tab);
        Assert.True(log.Interactable && Paused);
        Press("BumperL1");
        Assert.False(log.Interactable || Paused);
        Press("BumperL1");
        Assert.True(log.Interactable && Paused);
        Press("Player1_Pause");
        Assert.False(log.Interactable || Paused);
    }

    [Fact]
    public void J8_DisallowPause_HidesGuiBlocksPause_AllowRestores()
    {
        VNScene();
        Frames();
        runner.StartDialogue("Off");
        Frames();
        Assert.False(player.GetComponent<CharacterPause>().AbilityPermitted);
        // disallowPause hides the GUI fully: alpha 0, not interactable, and not blocking raycasts.
        Assert.Equal((0f, false, false), (gui.alpha, gui.interactable, gui.blocksRaycasts));
        Press("Player1_Pause");
        Key(KeyCode.Tab);
        // While pausing is disallowed, neither the pause button nor Tab pauses the game or opens
        // the log.
        Assert.False(Paused || log.Interactable);
        runner.StartDialogue("On");
        Frames();
        Assert.True(player.GetComponent<CharacterPause>().AbilityPermitted);
        Assert.Equal((1f, true, true), (gui.alpha, gui.interactable, gui.blocksRaycasts));
        Press("Player1_Pause");
        Assert.True(Paused);
    }

    [Fact]
    public void J8_BackToMainMenu_AndOpenMainMenu_OpenTheMenuRunning()
    {
        GameScenes.Register("title: Start\n---\n===\n");
        // The menu is opened once from the pause menu's button and once through the Menu node's
        // openMainMenu.
        foreach (var viaYarn in new[] { false, true })
        {
            VNScene();
            Frames();
            // Unpausing first shows that the call itself pauses; after one frame only MainMenu is
            // loaded, unpaused and without PersistentDialogue.
            GameManager.Instance.UnPause();
            if (viaYarn) runner.StartDialogue("Menu");
            else pause.BackToMainMenu();
            Assert.True(Paused);
            Frames();
            Assert.True(PersistentDialogue.Instance == null);
            Assert.Equal((1, "MainMenu"), (SceneManager.sceneCount, SceneManager.GetSceneAt(0).name));
            Assert.False(Paused);
        }
        Seconds(1);
        // A second later the fader is almost clear. Submit then starts the game, and after 2.3
        // seconds the level is the first scene.
        Assert.True(GlobalFader.Instance.GetComponent<Image>().color.a < 0.01f);
        Press("Submit");
        Seconds(2.3f);
        Assert.Equal(GameScenes.Level, SceneManager.GetSceneAt(0).name);
    }

    /// <summary>
    /// Picks the last AudioSource with that clip name, and throws if there is none.
    /// </summary>
    static AudioSource Sound(string clip) => Object.FindObjectsOfType<AudioSource>().Last(s => s.clip.name == clip);
    static void Events() => Obj("EventSystem").AddComponent<EventSystem>();
    static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    /// <summary>
    /// Holds each value for one frame; a 0 between equal values releases the axis, so the next one
    /// counts as a new step.
    /// </summary>
    static void Axis(params float[] values)
    {
        foreach (var value in values)
        {
            StandIn.SetAxis("Horizontal", value);
            Frames();
        }
    }

    [Fact]
    public void J9_VolumeSliders_LoadSavedOrDefault_SaveAndApplyChanges()
    {
        // Only SFX has a saved value, so the expected values are BGM 1 and SFX 0.7, applied to the
        // playing music and to the click sound.
        PlayerPrefs.SetFloat("SFX_Volume", 0.7f);
        var music = SoundManager.PlayMusic("theme");
        Slider bgm = null, sfx = null;
        Scene("MainMenu", () =>
        {
            Obj("Prefs").AddComponent<PlayerPrefLoader>();
            bgm = Obj("Music").AddComponent<Slider>();
            Add<VolumeSlider>(bgm.gameObject, ("Type", VolumeSlider.SoundType.BGM));
            sfx = Obj("Sfx").AddComponent<Slider>();
            Add<VolumeSlider>(sfx.gameObject, ("Type", VolumeSlider.SoundType.SFX));
        });
        Assert.Equal((1f, 0.7f, 1f, 0.7f), (bgm.value, sfx.value, music.volume, Sound("sfx_click2").volume));
        Assert.False(Cursor.visible);
        bgm.value = 0.2f;
        sfx.value = 0.5f;
        // Moving a slider both saves its value and applies it to the sounds already playing.
        Assert.Equal((0.2f, 0.5f), (PlayerPrefs.GetFloat("BGM_Volume"), PlayerPrefs.GetFloat("SFX_Volume")));
        Assert.Equal((0.2f, 0.5f), (music.volume, Sound("sfx_click2").volume));
    }

    [Fact]
    public void J9_FullScreen_StepsWhileSelected_StopsAtEnds()
    {
        FullScreenSwitcher switcher = null;
        Scene("MainMenu", () =>
        {
            Events();
            switcher = Obj("Screen").AddComponent<FullScreenSwitcher>();
            var full = Obj("Full", switcher.gameObject).AddComponent<Toggle>();
            var window = Obj("Window", switcher.gameObject).AddComponent<Toggle>();
            full.group = window.group = switcher.gameObject.AddComponent<ToggleGroup>();
            full.onValueChanged.AddListener(switcher.SetFullScreen);
            window.onValueChanged.AddListener(switcher.SetWindowed);
            switcher.Toggles.Add(new FullScreenSwitcher.ToggleModel { State = FullScreenMode.FullScreenWindow, Item = full });
            switcher.Toggles.Add(new FullScreenSwitcher.ToggleModel { State = FullScreenMode.Windowed, Item = window });
        });
        Assert.True(switcher.Toggles[0].Item.isOn);
        // Nothing is selected yet, so axis input leaves the mode unchanged.
        Axis(1, 0);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        EventSystem.current.SetSelectedGameObject(switcher.gameObject);
        var (F, W) = (FullScreenMode.FullScreenWindow, FullScreenMode.Windowed);
        // Each step starts with a new press, from FullScreenWindow: left stays there at the end,
        // right goes to Windowed, right again stays at that end, left returns, and right goes
        // back.
        foreach (var (axis, mode) in new[] { (-1f, F), (0, F), (1, W), (0, W), (1, W), (0, W), (-1, F), (0, F), (1, W) })
        {
            Axis(axis);
            Assert.Equal(mode, Screen.fullScreenMode);
        }
    }

    MenuScreen menu;
    LanguageHorizontalSwitcher languages;
    GameObject langContainer, music;

    void SettingsScene(bool localized) => Scene("MainMenu", () =>
    {
        Events();
        var supported = ScriptableObject.CreateInstance<SupportedLang>();
        supported.Localized = localized;
        foreach (var (id, label) in new[] { ("en-US", "English"), ("ja", "日本語"), ("id", "Indonesia") })
            supported.Languages.Add(new SupportedLang.Language { languageId = id, label = label });
        var screen = Obj("Settings");
        menu = Add<MenuScreen>(screen, ("canvasGroup", screen.AddComponent<CanvasGroup>()));
        langContainer = Obj("Language", screen);
        var selector = Obj("Selector", langContainer);
        languages = Add<LanguageHorizontalSwitcher>(selector, ("supportedLang", supported));
        languages.LanguageLabel = Obj("Label", selector).AddComponent<TextMeshProUGUI>();
        music = Obj("Music", screen);
        Add<SettingScreen>(screen, ("menuScreen", menu), ("supportedLang", supported), ("LangSelectorContainer", langContainer), ("LangSelector", selector), ("Music", music));
    }, LoadSceneMode.Single);

    [Fact]
    public void J9_SettingScreen_FocusAndLanguage_SwitcherWrapsBothEnds()
    {
        LocalizationManager.CurrentLanguageCode = "ja";
        SettingsScene(false);
        menu.Show();
        Assert.False(langContainer.activeSelf);
        // Without localization the language row is hidden, focus goes to Music, and the language
        // is forced back to en-US.
        Assert.Same(music, Selected);
        Assert.Equal("en-US", LocalizationManager.CurrentLanguageCode);

        SettingsScene(true);
        Frames();
        Assert.Equal("English", languages.LanguageLabel.text);
        menu.Show();
        Assert.Same(languages.gameObject, Selected);
        // Holding left for two frames counts as one step, wrapping from English at index 0 to the
        // last entry, Indonesia. Two more right steps then go id, en-US, ja.
        Axis(-1, -1);
        Assert.Equal(("id", "Indonesia"), (LocalizationManager.CurrentLanguageCode, languages.LanguageLabel.text));
        Axis(0, 1, 0, 1);
        Assert.Equal(("ja", "日本語"), (LocalizationManager.CurrentLanguageCode, languages.LanguageLabel.text));
    }

    [Fact]
    public void J10_MenuScreen_ShowHide_Selection_Escape()
    {
        Button first = null, second = null, exit = null;
        GameObject camPos = null;
        Scene("MainMenu", () =>
        {
            Events();
            Obj("Main Camera", tag: "MainCamera").AddComponent<Camera>();
            var screen = Obj("Credits");
            first = Obj("First", screen).AddComponent<Button>();
            second = Obj("Second", screen).AddComponent<Button>();
            exit = Obj("Exit", screen).AddComponent<Button>();
            camPos = Obj("CamPos");
            camPos.transform.position = new Vector3(5, 0, -10);
            menu = Add<MenuScreen>(screen, ("canvasGroup", screen.AddComponent<CanvasGroup>()), ("StartObject", first.gameObject), ("exitButton", exit),
                ("CamPos", camPos.transform), ("RetainLastSelectedObject", true));
            menu.canvasGroup.alpha = 0;
            screen.SetActive(false);
        });
        int exits = 0;
        exit.onClick.AddListener(() => exits++);
        // With timeScale at 0, Show is still expected to fade in within half a second and move the
        // main camera to CamPos.
        Time.timeScale = 0;
        menu.Show();
        Assert.Same(first.gameObject, Selected);
        Seconds(0.5f);
        Assert.Equal(1, menu.canvasGroup.alpha);
        Assert.Equal(new Vector3(5, 0, -10), Camera.main.transform.position);
        EventSystem.current.SetSelectedGameObject(second.gameObject);
        Frames();
        menu.Hide();
        Seconds(0.3f);
        Assert.Equal(0, menu.canvasGroup.alpha);
        Assert.False(menu.gameObject.activeSelf);
        // With RetainLastSelectedObject set, Show restores Second even though something else is
        // selected.
        EventSystem.current.SetSelectedGameObject(camPos);
        menu.Show();
        Assert.Same(second.gameObject, Selected);
        Key(KeyCode.Escape);
        // Escape is expected to click the exit button exactly once.
        Assert.Equal(1, exits);
    }

    [Fact]
    public void J10_ButtonSelector_HoverSelects()
    {
        ButtonSelector selector = null;
        Button hidden = null;
        Scene("MainMenu", () =>
        {
            Events();
            selector = Obj("Buttons").AddComponent<ButtonSelector>();
            Obj("NewGame", selector.gameObject).AddComponent<Button>();
            hidden = Obj("Continue", selector.gameObject).AddComponent<Button>();
            hidden.gameObject.SetActive(false);
        });
        Frames();
        // Continue is inactive during the first frame, then activated; pointer entry alone selects
        // it.
        hidden.gameObject.SetActive(true);
        StandIn.PointerEnter(hidden.gameObject);
        Assert.Same(hidden.gameObject, Selected);
        selector.OnHovered();
        Assert.True(Sound("sfx_click2").isPlaying);
    }

    [Fact]
    public void J10_ScrollView_ScrollsToSelectedItem()
    {
        ScrollRect scroll = null;
        GameObject container = null;
        Scene("MainMenu", () =>
        {
            Events();
            scroll = Obj("Scroll").AddComponent<ScrollRect>();
            container = Obj("Content", scroll.gameObject);
            var item = Obj("Item", container);
            Obj("Button", item).AddComponent<ScrollViewButton>();
            item.AddComponent<ScrollViewItem>();
            Add<ScrollViewNavigation>(scroll.gameObject, ("container", container.GetComponent<RectTransform>()), ("scrollRect", scroll), ("itemRectPrefab", item.GetComponent<RectTransform>()));
        });
        Frames();
        var buttons = container.GetComponentsInChildren<ScrollViewButton>(false);
        // One item is expected to produce 11 buttons.
        Assert.Equal(11, buttons.Length);
        // The selection scrolls at once: index 5 gives 0.5, index 10 gives 0 and index 0 gives 1,
        // which fits 1 − index/10.
        foreach (var (index, position) in new[] { (5, 0.5f), (10, 0f), (0, 1f) })
        {
            EventSystem.current.SetSelectedGameObject(buttons[index].gameObject);
            Assert.Equal(position, scroll.verticalNormalizedPosition, 4);
        }
    }

    [Fact]
    public void J10_OnEnable_ChooserSelectsAFrameLater_CreditsShown()
    {
        Events();
        var panel = Obj("Panel");
        panel.SetActive(false);
        var button = Obj("Ok", panel).AddComponent<Button>();
        var credits = Obj("CreditsText");
        Add<OnActiveButtonChooser>(panel, ("selectedButton", button));
        Add<CreditsScreen>(panel, ("creditsObject", credits));
        panel.SetActive(true);
        // The chooser selects the button a frame after the panel is enabled, and the credits
        // follow the panel both on and off.
        Assert.Null(Selected);
        Frames();
        Assert.Same(button.gameObject, Selected);
        Assert.True(credits.activeSelf);
        panel.SetActive(false);
        Assert.False(credits.activeSelf);
    }
}
