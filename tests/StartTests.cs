// The start J1 and continue J2 through the example's real scenes (GameScenes): MainMenu, InsideTrainX, VNScene.
using System.IO;
using System.Linq;
using Core.Scripts;
using SceneEvents;
using SDD.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;

public class StartTests : GameTest
{
    /// <summary>
    /// Init only sets $inited and Start sets $coins, saves, then speaks. Reading either variable
    /// back shows which node ran, and a save file on disk shows that Start got as far as
    /// &lt;&lt;saveGame&gt;&gt;.
    /// </summary>
    const string Story = "title: Init\n---\n<<set $inited to true>>\n===\n" +
        "title: Start\n---\n<<set $coins to 3>>\n<<saveGame>>\nConductor: Tickets, please.\n===\n";

    /// <summary>
    /// This runs after the base constructor has reset the engine and made a fresh temp data folder.
    /// Setting LoadSavedData to false makes each test begin as a new game unless it sets the flag
    /// itself.
    /// </summary>
    public StartTests()
    {
        GameStatics.LoadSavedData = false;
        GameScenes.Register(Story);
    }

    /// <summary>
    /// persistentDataPath is a new temp folder for each test, so a save written here cannot leak
    /// into another test.
    /// </summary>
    static string SavePath => Path.Combine(Application.persistentDataPath, "gamedata.sav");
    static GameObject Selected => EventSystem.current.currentSelectedGameObject;
    /// <summary>
    /// GameObject.Find returns null once the menu Canvas is gone, so this helper throws rather than
    /// returning null.
    /// </summary>
    static GameObject Screen(string name) => GameObject.Find("Canvas").transform.Find(name).gameObject;
    static Button MenuButton(string name) => Screen("Main Menu").transform.Find(name).GetComponent<Button>();
    static DialogueRunner MainRunner => GameObject.FindWithTag("MainDialogueRunner").GetComponent<DialogueRunner>();
    static float Var(string name) => VariableStorageHolder.Instance.GetValue(name).AsNumber;
    /// <summary>
    /// Additive loads keep several scenes open at once, so this looks through every loaded scene
    /// rather than only the active one.
    /// </summary>
    static bool Loaded(string scene) => Enumerable.Range(0, SceneManager.sceneCount).Any(i => SceneManager.GetSceneAt(i).name == scene);

    /// <summary>
    /// LoadScene without a mode replaces every open scene. Seconds(1) then runs 61 frames, enough
    /// for the menu's fade-in to finish.
    /// </summary>
    static void Menu()
    {
        SceneManager.LoadScene(GameScenes.MainMenu);
        Seconds(1);
    }

    [Fact]
    public void J1_NewGame_GoesFromTheMenuThroughSceneVNLoaderToStart()
    {
        // The listener counts VN loads, so the test can check that one new game raises exactly
        // one.
        int vnLoaded = 0;
        EventManager.Instance.AddListener<VNSceneLoadedEvent>(_ => vnLoaded++);
        SceneManager.LoadScene(GameScenes.MainMenu);
        Frames();
        var fader = GlobalFader.Instance.GetComponent<Image>();
        Assert.True(fader.color.a > 0.9f);
        Seconds(1);
        Assert.True(fader.color.a < 0.01f);
        Assert.Equal("New Game", Selected.name);
        var music = SoundManager.GetCurrentAudioSource();
        // A stale save and a raised LoadSavedData flag are planted here, so the test can check
        // that New Game deletes the file and clears the flag.
        File.WriteAllText(SavePath, "old");
        GameStatics.LoadSavedData = true;

        // Submit acts on the selected object, which the assert above showed is the New Game
        // button.
        Press("Submit");
        Assert.Null(GameObject.Find("Canvas"));
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip.name == "sfx_newgame" && s.isPlaying);
        // By now the music is still playing but fading, so its volume sits strictly between silent
        // and half.
        Seconds(2.3f);
        Assert.InRange(music.volume, 0.01f, 0.5f);
        Assert.False(File.Exists(SavePath));
        Assert.False(GameStatics.LoadSavedData);
        Assert.True(Loaded(GameScenes.Level) && Loaded(GameScenes.VN) && !Loaded(GameScenes.MainMenu));
        Assert.Equal(1, vnLoaded);
        Assert.Equal(1, Var("$inited"));
        Assert.False(MainRunner.IsDialogueRunning);

        Seconds(1);
        Assert.True(MainRunner.IsDialogueRunning);
        Assert.Equal(3, Var("$coins"));
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void J1_Menu_ContinueOnlyWithASave_OneScreenAtATime_ExitQuits()
    {
        Menu();
        Assert.False(MenuButton("Continue").gameObject.activeSelf);
        // Each row clicks a button, or Credits' Back when the button is null, and names the one
        // screen that must then be active. The rows run in order because Back only exists once
        // Credits is shown.
        foreach (var (button, shown) in new[] { ("Settings", "Settings"), ("Credits", "Credits"), (null, "Main Menu") })
        {
            if (button != null) MenuButton(button).onClick.Invoke();
            else Screen("Credits").transform.Find("Back").GetComponent<Button>().onClick.Invoke();
            Seconds(0.3f);
            foreach (var screen in new[] { "Main Menu", "Settings", "Credits" })
                Assert.Equal(screen == shown, Screen(screen).activeSelf);
        }
        MenuButton("Exit").onClick.Invoke();
        Assert.True(StandIn.QuitRequested);

        // An empty file is enough: the menu's choice follows the file being there, not its
        // contents.
        File.WriteAllText(SavePath, "");
        Menu();
        Assert.True(MenuButton("Continue").gameObject.activeSelf);
        Assert.Equal("Continue", Selected.name);
    }

    [Fact]
    public void J2_Continue_AppliesTheSaveThenStartsInit()
    {
        Menu();
        Press("Submit");
        Seconds(2.3f);
        // The player is moved before Start's <<saveGame>> runs, about a second later, so the save
        // records x = 5.
        GameObject.FindWithTag("Player").transform.position = new Vector3(5, 0, 0);
        Seconds(1);
        Assert.True(File.Exists(SavePath));
        // The listener is added after the first run, so it counts only the load that Continue
        // causes.
        int initialized = 0;
        EventManager.Instance.AddListener<SceneInitialized>(_ => initialized++);

        Menu();
        Press("Submit");
        Seconds(2.3f);
        Assert.Equal(1, initialized);
        Assert.Equal(new Vector3(5, 0, 0), GameObject.FindWithTag("Player").transform.position);
        Assert.Equal(3, Var("$coins"));
        Assert.Equal(1, Var("$inited"));
        Assert.False(GameStatics.LoadSavedData);
        // Another second passes to show that Continue does not go on into the Start node.
        Seconds(1);
        Assert.False(MainRunner.IsDialogueRunning);
    }
}
