// Dialogue jobs J4-J7, J11-J13, J15, J16, J19 through the game's components.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Scripts.Log;
using EnhancedUI.EnhancedScroller;
using SDD.Events;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;

/// <summary>
/// Each test builds its scene through the shared helpers, drives a DialogueRunner with a Yarn story
/// string, and asserts what the game's components show or change. The fields below are reassigned
/// by every scene builder, so they always refer to the most recently built scene.
/// </summary>
public class DialogueTests : GameTest
{
    DialogueRunner runner;
    DialogueUI ui;
    DialogueCharacterMover mover;
    MainDialogueUI main;

    /// <summary>
    /// Start sets Bob's talk offset with a non-numeric second value, speaks two lines and offers
    /// one option into Next. J4 expects Bob's offset to be (10, 0), so the unparsable "abc" is
    /// expected to end up as 0.
    /// </summary>
    const string Talk = "title: Start\n---\n<<setTalkOffset Bob 10 abc>>\nBob: Hello there\nAnn: Hi\n[[Go on|Next]]\n===\ntitle: Next\n---\nAnn: Bye\n===\n";

    // VNScene's dialogue: runner, key input, talk controller, the character mover with its bubble template and main panel.
    void Vn(string story, string[] characters, Action extra = null)
    {
        Scene("VNScene", () =>
        {
            // The runner and ui fields are filled first so that Shown, Next and the extra callback
            // can use them.
            runner = Runner(story);
            ui = runner.dialogueUI;
            ui.mainCharacter = "Ann";
            var go = runner.gameObject;
            // Each name/value pair supplies the field of that name on the added component; the key
            // input and the mover read the same ui and runner.
            Add<DialogueKeyInput>(go, ("dialogueUI", ui), ("dialogueRunner", runner));
            go.AddComponent<MainTalkController>();
            Obj("Camera", tag: "MainCamera").AddComponent<Camera>();
            var canvas = Obj("Canvas");
            // Canvas positions asserted in the J4 tests, such as the balloon's anchored position,
            // are measured in this 1920x1080 canvas.
            canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
            // The inactive Bubble is handed to the mover below as its balloon template; balloons
            // then appear under Canvas as "<speaker>_Balloon", which is the path Balloon looks up.
            var bubble = Panel<CharDialogueUI>("Bubble", canvas);
            bubble.gameObject.SetActive(false);
            main = Panel<MainDialogueUI>("MainPanel", canvas);
            main.gameObject.AddComponent<CanvasGroup>();
            var mainMover = Add<MainDialogueMover>(go, ("dialogueUI", ui), ("mainDialogueUI", main));
            var home = Obj("Home", canvas);
            // Home sits 300 units below the canvas centre; J4_MainPanel expects the main panel at
            // this local position whenever no cutscene talk point applies.
            home.transform.localPosition = new Vector3(0, -300, 0);
            Add<CutsceneController>(Obj("Cutscenes"), ("defaultDialoguePosition", home.GetComponent<RectTransform>()));
            mover = Add<DialogueCharacterMover>(go, ("mainDialogueUI", ui), ("mainDialogueRunner", runner),
                ("mainPanel", main.rectTransform), ("mainPanelText", main.GetComponentInChildren<TextMeshProUGUI>()),
                ("mainDialogueMover", mainMover), ("charDialogueUiPrefab", bubble), ("charDialogueUICount", 2));
            // Each character gets a Head child as its BubbleTalkLocation, and J4 expects the
            // balloon to follow exactly that transform and take the black BubbleColor.
            foreach (var c in characters)
            {
                var chara = Obj(c);
                Add<CharacterTalk>(chara, ("BubbleTalkLocation", Obj("Head", chara).transform), ("BubbleColor", Color.black));
            }
            // The extra callback runs last, after runner, ui and mover are assigned, so it can add
            // components that reference them.
            extra?.Invoke();
        });
        Frames();
    }

    /// <summary>
    /// Text reads the TextMeshPro text of a child named "Text"; a panel without that child makes
    /// the call throw.
    /// </summary>
    static string Text(Component panel) => panel.transform.Find("Text").GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// Returns null when no balloon for that speaker exists; J4_TalkOffset relies on this to check
    /// that clearTalk removed the balloons.
    /// </summary>
    static CharDialogueUI Balloon(string who) => GameObject.Find("Canvas/" + who + "_Balloon")?.GetComponent<CharDialogueUI>();

    [Fact]
    public void J4_Presentation_BubblesFollowSpeakersAndOptionsGoOn()
    {
        Vn(Talk, new[] { "Bob", "Ann" });
        runner.StartDialogue("Start");
        Frames();
        // Bob's balloon is looked up after one frame, before any waiting, so it is expected to
        // exist as soon as his line starts.
        var bob = Balloon("Bob");
        Assert.Equal(GameObject.Find("Bob/Head").transform, bob.panelFollower.targetFollow);
        Assert.Equal(Color.black, bob.GetComponent<Image>().color);
        Assert.Equal(new Vector2(10, 0), bob.Offset);
        // The text is checked only after a second, by which point the whole line is expected to be
        // shown.
        Seconds(1);
        Assert.Equal("Hello there", Text(bob));
        // Moving Bob's root also moves his Head child, and after one frame the balloon is expected
        // at (970, 432) in the canvas.
        GameObject.Find("Bob").transform.position = new Vector3(0, -1, 0);
        Frames();
        Assert.Equal(new Vector2(970, 432), bob.rectTransform.anchoredPosition);
        Press("Submit");
        Seconds(1);
        var ann = Balloon("Ann");
        Assert.Equal(("Hi", GameObject.Find("Ann/Head").transform), (Text(ann), ann.panelFollower.targetFollow));
        Press("Submit");
        // Ann's balloon is expected to hold the option as its only active button, reached through
        // Submit after her line.
        var option = Balloon("Ann").GetComponentsInChildren<Button>().Single(b => b.gameObject.activeSelf);
        Assert.Equal("Go on", option.GetComponentInChildren<TextMeshProUGUI>().text);
        // The option is chosen by invoking the click directly, not by key input.
        option.onClick.Invoke();
        Seconds(1);
        Assert.Equal("Bye", Text(Balloon("Ann")));
        // A choice made in the bubble leaves no buttons in the main panel for its next lines.
        Press("Submit");
        // The Next node is started again, this time with the main container visible, to check that
        // it shows Bye and has no leftover buttons.
        mover.SetDefaultDialogueContainerVisible(true);
        runner.StartDialogue("Next");
        Seconds(1);
        Assert.Equal("Bye", Text(main));
        Assert.Empty(main.GetComponentsInChildren<Button>());
    }

    /// <summary>
    /// Subscribe before StartDialogue: the returned list fills live with each line's story text as
    /// it starts, and lines that start earlier are not recorded.
    /// </summary>
    List<string> Shown()
    {
        var lines = new List<string>();
        ui.onLineStartNameAndStory.AddListener((name, story) => lines.Add(story));
        return lines;
    }

    /// <summary>
    /// Marks the current line complete on ui, then gives the runner one frame to move on.
    /// </summary>
    void Next()
    {
        ui.MarkLineComplete();
        Frames();
    }

    [Fact]
    public void J4_MainPanel_AtCutsceneTalkPointOrHome_OptionsInPanel()
    {
        Vn("title: Start\n---\nBob: Hello\nAnn: Hi\n[[Go on|Next]]\n===\ntitle: Next\n---\nBob: Bye\n===\n", new string[0]);
        var cam = Obj("CutCam", tag: "CutsceneCamera").AddComponent<Camera>();
        // The addressable "Cut" holds only Cut/Talk/Bob at local (2, 1, 0), so Bob has a talk
        // point and Ann does not.
        StandIn.RegisterAddressable("Cut", StandIn.Asset(() =>
        {
            var cut = new GameObject("Cut");
            Obj("Bob", Obj("Talk", cut)).transform.localPosition = new Vector3(2, 1, 0);
            return cut;
        }));
        CutsceneController.Instance.LoadCutscene("Cut");
        mover.SetDefaultDialogueContainerVisible(true);
        Frames();
        runner.StartDialogue("Start");
        Seconds(1);
        // The cast through Vector2 drops the depth that WorldToScreenPoint returns, so only x and
        // y are compared, with z set to 0.
        Assert.Equal((Vector3)(Vector2)cam.WorldToScreenPoint(new Vector3(2, 1, 0)), main.transform.position);
        Assert.Equal("Hello", Text(main));
        Press("Submit");
        // This is checked right after Submit, without waiting, so Ann's line is expected to move
        // the panel to Home at once, because she has no talk point.
        Assert.Equal(new Vector3(0, -300, 0), main.transform.localPosition);
        Seconds(1);
        Press("Submit");
        // Single requires exactly one button, so the option is expected only in the main panel.
        var option = main.GetComponentsInChildren<Button>().Single();
        Assert.Equal("Go on", option.GetComponentInChildren<TextMeshProUGUI>().text);
        // With no cutscene camera, Bob's Talk point is passed over and his line still shows.
        GameObject.Destroy(cam.gameObject);
        Frames();
        option.onClick.Invoke();
        Seconds(1);
        Assert.Equal("Bye", Text(main));
        // Without the camera, Bob's line falls back to Home at (0, -300, 0).
        Assert.Equal(new Vector3(0, -300, 0), main.transform.localPosition);
        Assert.Empty(main.GetComponentsInChildren<Button>());
        Press("Submit");
        // Submit on the last line of Next ends the dialogue.
        Assert.False(runner.IsDialogueRunning);
    }

    [Fact]
    public void J4_TalkOffset_ClearTalk_RunNextLinesTogether()
    {
        // Bob's offset is set twice, the second time to (3, 4). runNextLinesTogether 2 shows One
        // and Two together, and clearTalk then removes the balloons before the option.
        Vn("title: Start\n---\n<<setTalkOffset Bob 12 abc>>\n<<setTalkOffset Bob 3 4>>\n<<runNextLinesTogether 2>>\nBob: One\nAnn: Two\n<<clearTalk>>\n[[Ok|Next]]\n===\n", new[] { "Bob", "Ann" },
           () => Add<YarnRunNextLinesTogether>(runner.gameObject, ("dialogueRunner", runner), ("dialogueUI", ui)));
        mover.CharaTalkOffsets.Add(new DialogueCharacterMover.CharaOffsetModel { Name = "Bob", Offset = Vector2.one });
        // No character in the scene has this name.
        ui.mainCharacter = "Nobody";
        runner.StartDialogue("Start");
        Seconds(1);
        Assert.Equal(new Vector2(3, 4), Balloon("Bob").Offset);
        // After one second both lines are expected to be in their own balloons at the same time.
        Assert.Equal(("One", "Two"), (Text(Balloon("Bob")), Text(Balloon("Ann"))));
        // One Submit is expected to get past both lines and the clearTalk, leaving no balloon for
        // either speaker.
        Press("Submit");
        Assert.Null(Balloon("Bob"));
        Assert.Null(Balloon("Ann"));
        Assert.Single(mover.CharaTalkOffsets);
    }

    [Fact]
    public void J4_PanelOpacity_FollowsNearnessToPlayer()
    {
        CanvasGroup group = null;
        CharacterPanelOpacityAffector affector = null;
        // This test uses a Level scene, not the VN rig: the panel's CanvasGroup alpha is driven
        // from the player's position on the canvas.
        Scene("Level", () =>
        {
            Obj("Camera", tag: "MainCamera").AddComponent<Camera>();
            var canvas = Obj("Canvas");
            canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
            var player = Obj("Player", tag: "Player");
            var panel = Obj("Panel", canvas);
            group = panel.AddComponent<CanvasGroup>();
            affector = Add<CharacterPanelOpacityAffector>(panel, ("DialogueCanvas", canvas.GetComponent<RectTransform>()),
                ("canvasGroup", group), ("targetFollow", player.transform), ("RectOffset", new Vector2(0.25f, 0)));
        });
        Frames();
        // The alpha is compared to 4 decimal places.
        Assert.Equal(0.75f, group.alpha, 4);
        // A much larger RectOffset is expected to leave the alpha at 0.75, the same value as with
        // (0.25, 0).
        affector.RectOffset = new Vector2(5, 0);
        Frames();
        Assert.Equal(0.75f, group.alpha, 4);
    }

    [Fact]
    public void J5_Keys_SubmitCompletesLineAndArrowsSelectOptions()
    {
        Vn("title: Start\n---\nBob: Hi\n[[A|Start]]\n[[B|Start]]\n===\n", new[] { "Bob" });
        // Three inactive buttons are added although the node has only two options, A and B; the
        // selection checks below stay within the first two.
        var buttons = Enumerable.Range(0, 3).Select(i => Obj("Button" + i).AddComponent<Button>()).ToList();
        buttons.ForEach(b => b.gameObject.SetActive(false));
        ui.optionButtons.AddRange(buttons);
        // An EventSystem is needed so that currentSelectedGameObject reports the selection that
        // the arrow axis moves.
        var events = Obj("EventSystem").AddComponent<EventSystem>();
        int completed = 0;
        // Counts NotifyLineCompleteEvent raises; a single Submit after the line is typed must
        // raise exactly one.
        EventManager.Instance.AddListener<CharacterTalkEvents.NotifyLineCompleteEvent>(e => completed++);
        runner.StartDialogue("Start");
        Seconds(1);
        Press("Submit");
        Assert.Equal(1, completed);
        // Vertical -1 moves the selection down to the second option, and +1 then moves it back to
        // the first.
        StandIn.SetAxis("Vertical", -1);
        Frames();
        Assert.Equal(buttons[1].gameObject, events.currentSelectedGameObject);
        StandIn.SetAxis("Vertical", 1);
        Frames();
        Assert.Equal(buttons[0].gameObject, events.currentSelectedGameObject);
    }

    [Fact]
    public void J5_Submit_WaitsForTyping_IgnoresOpeningPressPauseAndAutoTalk()
    {
        var events = Obj("EventSystem").AddComponent<EventSystem>();
        // The Open button starts the dialogue through SceneVNCaller. Because it is selected,
        // holding Submit for one frame is expected to click it and start the dialogue.
        var open = Obj("Open").AddComponent<Button>();
        var caller = open.gameObject.AddComponent<SceneVNCaller>();
        open.onClick.AddListener(() => caller.StartDialogue("Start"));
        events.SetSelectedGameObject(open.gameObject);
        Vn("title: Start\n---\nBob: Hello there everyone\nBob: Two is a long line\nBob: Three\nBob: Four\n===\n", new[] { "Bob" });
        var lines = Shown();
        StandIn.SetButton("Submit", true);
        Frames();
        Assert.True(runner.IsDialogueRunning);
        // Open is deselected before Submit is released, so later presses cannot click it again.
        events.SetSelectedGameObject(null);
        StandIn.SetButton("Submit", false);
        Seconds(1);
        // After the release and a second, only the first line is expected: the press that opened
        // the dialogue did not also complete its first line.
        Assert.Single(lines);
        Press("Submit");
        // The second press lands while line two is still being typed. The count stays at 2 until
        // Seconds(1), and then line three appears without another press.
        Press("Submit");
        Assert.Equal(2, lines.Count);
        Seconds(1);
        Assert.Equal(3, lines.Count);
        Seconds(1);
        Time.timeScale = 0;
        Press("Submit");
        Time.timeScale = 1;
        // While auto-talk is on, Submit does not advance the line; once it is off, the same press
        // brings in line four.
        MainTalkController.Instance.SetAutoTalking(true);
        Press("Submit");
        Assert.Equal(3, lines.Count);
        MainTalkController.Instance.SetAutoTalking(false);
        Press("Submit");
        Assert.Equal(4, lines.Count);
    }

    [Fact]
    public void J6_AutoTalk_CompletesLinesAfterWaitUntilStopped()
    {
        // AutoTalk waits 1 second after a line before completing it. startAutoTalk turns it on
        // before Hello, and stopAutoTalk turns it off before End.
        Vn("title: Start\n---\n<<startAutoTalk>>\nBob: Hello\n<<stopAutoTalk>>\nBob: End\n===\n", new[] { "Bob" },
            () => Add<AutoTalk>(runner.gameObject, ("dialogueRunner", runner), ("dialogueUI", ui),
                ("mainTalkController", runner.GetComponent<MainTalkController>()), ("AutoTalkWaitDuration", 1f)));
        var lines = Shown();
        runner.StartDialogue("Start");
        Seconds(1);
        Assert.Equal(new[] { "Hello" }, lines);
        Seconds(0.5f);
        // At 1.5 seconds Hello has been completed automatically, which shows that the wait runs
        // after the line is shown.
        Assert.Equal(new[] { "Hello", "End" }, lines);
        Assert.False(MainTalkController.Instance.IsAutoTalking);
        Seconds(3);
        // After stopAutoTalk, End is not completed on its own, so three more seconds still leave
        // the dialogue running.
        Assert.True(runner.IsDialogueRunning);
    }

    [Fact]
    public void J7_StoryLog_LogsOncePerIdWithGapsNamesPerLanguage()
    {
        StoryLog log = null;
        EnhancedScroller scroller = null;
        Scrollbar bar = null;
        // Bob has a log name for en-US and for ja, and Zed has no entry at all.
        var names = ScriptableObject.CreateInstance<CharacterNamesData>();
        names.Characters.Add(new CharacterNamesData.StoryCharacter
        {
            Speaker = "Bob",
            CharacterNames = { new() { Language = "en-US", LogName = "Bobby" }, new() { Language = "ja", LogName = "ボブ" } }
        });
        var cell = StandIn.Asset(() =>
        {
            var go = new GameObject("Cell");
            var line = Obj("StoryLine", go);
            var story = Obj("Story", line);
            story.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 0);
            return Add<StoryLogView>(go, ("Name", Obj("Name", line).AddComponent<TextMeshProUGUI>()),
                ("Story", story.AddComponent<TextMeshProUGUI>()), ("StoryAnimator", story.AddComponent<TextAnimator>()),
                ("StoryLine", line), ("Space", Obj("Space", go))).gameObject;
        });
        Scene("VNScene", () =>
        {
            runner = Runner("title: Start\n---\nBob: Hello there my friend\nZed: Who\nBob: Bye\n===\ntitle: More\n---\nBob: Again\n===\n");
            ui = runner.dialogueUI;
            var canvas = Obj("Log");
            bar = Obj("Bar", canvas).AddComponent<Scrollbar>();
            scroller = Obj("Scroller", canvas).AddComponent<EnhancedScroller>();
            log = Add<StoryLog>(canvas, ("dialogueUI", ui), ("canvas", canvas.AddComponent<Canvas>()),
                ("sc", Add<ScrollRect>(canvas, ("verticalScrollbar", bar))), ("canvasGroup", canvas.AddComponent<CanvasGroup>()),
                ("container", Obj("Container", canvas).GetComponent<RectTransform>()), ("scroller", scroller),
                ("storyLogViewPrefab", cell.GetComponent<StoryLogView>()), ("referenceContainer", Obj("Reference", canvas)),
                ("characterNamesData", names));
        });
        Frames();
        // Start, More and Start again are run, each followed by four Next calls, which is more
        // than any node has lines, so each run reaches its end.
        foreach (var node in new[] { "Start", "More", "Start" })
        {
            runner.StartDialogue(node);
            for (int i = 0; i < 4; i++) Next();
        }
        // Log IDs take the form node-index. Zed's Start-1 is absent, the repeated Start run adds
        // nothing, and "--space--" entries mark the gaps between runs.
        Assert.Equal(new[] { "Start-0", "Start-2", "--space--", "More-0", "--space--" }, log.Logs.Select(l => l.ID));
        // Renders the scroller's cells in data order as name:story:height, or as "gap" when the
        // cell's StoryLine is inactive.
        string Cells() => string.Join("|", scroller.GetComponentsInChildren<StoryLogView>().OrderBy(v => v.dataIndex)
            .Select(v => v.StoryLine.activeSelf ? v.Name.text + ":" + v.Story.text + ":" + (int)v.GetComponent<RectTransform>().sizeDelta.y : "gap"));
        Assert.Equal("Bobby:Hello there my friend:172|Bobby:Bye:43|gap|Bobby:Again:43|gap", Cells());
        bar.value = 1;
        I2.Loc.LocalizationManager.CurrentLanguageCode = "ja";
        Assert.StartsWith("ボブ:Hello", Cells());
        Assert.Equal(0, bar.value);
        // With timeScale at 0, Show is still expected to finish within half a second, ending
        // interactable with the container at its zero position.
        Time.timeScale = 0;
        log.Show();
        Seconds(0.5f);
        Assert.True(log.Interactable);
        Assert.Equal(Vector2.zero, GameObject.Find("Log/Container").GetComponent<RectTransform>().anchoredPosition);
        // Hide is expected to drop interactability immediately, without waiting.
        log.Hide();
        Assert.False(log.Interactable);
    }

    [Fact]
    public void J11_Fades_FadeTheGlobalFaderWhileTheDialogueWaits()
    {
        // The GlobalFader resource is registered so that GlobalFader.Instance can be created from
        // it when the fade commands run.
        StandIn.RegisterResource("GlobalFader", StandIn.Asset(() =>
        {
            var go = new GameObject("GlobalFader");
            Add<GlobalFader>(go, ("fadeImage", go.AddComponent<Image>()));
            return go;
        }));
        Scene("VNScene", () =>
        {
            // fadeOut takes 1 second to red, then fadeIn takes 0.5 seconds with no colour given.
            // The line is reached only after both fades.
            runner = Runner("title: Start\n---\n<<fadeOut 1 #ff0000>>\n<<fadeIn 0.5>>\nBob: Done\n===\n");
            ui = runner.dialogueUI;
            Add<MMFadeCaller>(runner.gameObject, ("dialogueRunner", runner));
        });
        var lines = Shown();
        runner.StartDialogue("Start");
        Seconds(0.5f);
        var image = GlobalFader.Instance.GetComponent<Image>();
        // Half-way through fadeOut the image is pure red, and its alpha is partly raised,
        // somewhere between 0.3 and 0.99.
        Assert.Equal((1f, 0f), (image.color.r, image.color.g));
        Assert.InRange(image.color.a, 0.3f, 0.99f);
        Seconds(0.55f);
        // At 1.05 seconds fadeIn is running, and its red channel is expected to equal
        // Color.black's, which is 0. No line has started yet, so the dialogue is still waiting.
        Assert.Equal(Color.black.r, image.color.r);
        Assert.Empty(lines);
        Seconds(0.5f);
        Assert.Equal(new[] { "Done" }, lines);
        // After 1.55 seconds in total, the fade has cleared to alpha 0 and the line has been
        // shown.
        Assert.Equal(0, image.color.a);
    }

    [Fact]
    public void J12_Teleport_MovesObjectToMarker()
    {
        Scene("VNScene", () =>
        {
            // The second teleport names an object that does not exist. The node is still expected
            // to run to its end, because the dialogue is not running after one frame.
            runner = Runner("title: Start\n---\n<<teleport Bob Marker>>\n<<teleport Nobody Marker>>\n===\n");
            Add<CharTeleporter>(runner.gameObject, ("dialogueRunner", runner));
            Obj("Bob");
            Obj("Marker").transform.position = new Vector3(4, 2, 0);
        });
        Frames();
        runner.StartDialogue("Start");
        Frames();
        Assert.Equal(new Vector3(4, 2, 0), GameObject.Find("Bob").transform.position);
        Assert.False(runner.IsDialogueRunning);
    }

    MMTimer Timers(string story)
    {
        MMTimer timer = null;
        Scene("VNScene", () =>
        {
            // Every timer story gets the Later node appended, so each timer can start it.
            runner = Runner(story + "title: Later\n---\nBob: Late\n===\n");
            ui = runner.dialogueUI;
            timer = Add<MMTimer>(runner.gameObject, ("dialogueRunner", runner));
        });
        Frames();
        return timer;
    }

    [Fact]
    public void J13_Timer_StartsNodeWhenTimeIsUp()
    {
        Timers("title: Start\n---\n<<startTimer t 1 Later>>\n===\n");
        var lines = Shown();
        runner.StartDialogue("Start");
        // Nothing is shown at 0.9 seconds, and Late is shown by 1.1 seconds for a 1-second timer.
        Seconds(0.9f);
        Assert.Empty(lines);
        Seconds(0.2f);
        Assert.Equal(new[] { "Late" }, lines);
    }

    [Fact]
    public void J13_PausedTimerHolds_RestartResumesWithKeptTime_BadSecondsFireAtOnce()
    {
        // Hold starts timer a for 1 second and pauses it. Resume restarts a with 9 seconds and the
        // node Nowhere. Bad gives b a non-numeric duration.
        var timer = Timers("title: Hold\n---\n<<startTimer a 1 Later>>\n<<pauseTimer a>>\n===\ntitle: Resume\n---\n<<startTimer a 9 Nowhere>>\n===\n" +
                           "title: Bad\n---\n<<startTimer b x Later>>\n===\n");
        var lines = Shown();
        runner.StartDialogue("Hold");
        // A paused timer does not fire, even after twice its duration.
        Seconds(2);
        Assert.Empty(lines);
        runner.StartDialogue("Resume");
        // Late appears 1.1 seconds after the restart, so the restart resumed the kept time and
        // target rather than using 9 seconds and Nowhere.
        Seconds(1.1f);
        Assert.Equal(new[] { "Late" }, lines);
        Next();
        // Once a timer has fired, it is removed from Timers.
        Assert.Empty(timer.Timers);
        runner.StartDialogue("Bad");
        Frames(2);
        // The non-numeric duration fires within two frames, giving a second Late line.
        Assert.Equal(2, lines.Count);
    }

    WaitEvent Waits(string story)
    {
        WaitEvent wait = null;
        Scene("VNScene", () =>
        {
            runner = Runner(story);
            ui = runner.dialogueUI;
            wait = Add<WaitEvent>(runner.gameObject, ("dialogueRunner", runner));
        });
        Frames();
        return wait;
    }

    [Fact]
    public void J15_WaitEvent_HoldsDialogueUntilTriggered()
    {
        Waits("title: Start\n---\n<<waitEvent door>>\nBob: In\n===\n");
        var lines = Shown();
        runner.StartDialogue("Start");
        // The wait holds the line back over five frames until "door" is triggered.
        Frames(5);
        Assert.Empty(lines);
        Obj("Door").AddComponent<YarnWaitEventTrigger>().TriggerYarnWaitEvent("door");
        Frames(2);
        Assert.Equal(new[] { "In" }, lines);
    }

    [Fact]
    public void J15_EventRaisedBeforeReleasesOneWaitOnly()
    {
        Waits("title: Start\n---\n<<waitEvent door>>\nBob: In\n<<waitEvent door>>\nBob: Again\n===\n");
        var lines = Shown();
        var trigger = Obj("Door").AddComponent<YarnWaitEventTrigger>();
        // Two "door" triggers and one "Door" trigger arrive before the dialogue starts, yet only
        // the first wait is released. An earlier trigger releases at most one wait, and a name
        // that differs in case does not match.
        trigger.TriggerYarnWaitEvent("door");
        trigger.TriggerYarnWaitEvent("door");
        trigger.TriggerYarnWaitEvent("Door");
        runner.StartDialogue("Start");
        Frames(2);
        Next();
        Frames(5);
        Assert.Equal(new[] { "In" }, lines);
        // A fresh trigger releases the second wait.
        trigger.TriggerYarnWaitEvent("door");
        Frames(2);
        Assert.Equal(new[] { "In", "Again" }, lines);
    }

    HintRunner Hints(string story)
    {
        HintRunner hints = null;
        Scene("VNScene", () =>
        {
            runner = Runner(story);
            ui = runner.dialogueUI;
            hints = Add<HintRunner>(runner.gameObject, ("dialogueRunner", runner), ("dialogueUI", ui));
        });
        Frames();
        return hints;
    }

    [Fact]
    public void J16_Hint_StartsNodeAfterIdleSeconds()
    {
        var hints = Hints("title: Start\n---\n<<starthint Hint when $idleseconds more than 30>>\n===\ntitle: Hint\n---\nBob: Psst\n===\n");
        var lines = Shown();
        runner.StartDialogue("Start");
        Frames(3);
        Assert.Empty(lines);
        // The private lastInteraction is moved 31 seconds into the past, which satisfies "more
        // than 30" on the next frame.
        Set(hints, "lastInteraction", DateTime.Now.AddSeconds(-31));
        Frames();
        Assert.Equal(new[] { "Psst" }, lines);
    }

    [Fact]
    public void J16_Conditions_IsNotMoreLessThan_OnceFiresOnce_StopRemoves()
    {
        // $door starts at 2. A fires once because 2 is not 1, B needs a value above 5, and the
        // stophint for B needs a value below 4 that is also 3.
        Hints("title: Start\n---\n<<set $door to 2>>\n<<starthint once A when $door is not 1>>\n<<starthint B when $door more than 5>>\n" +
              "<<stophint B when $door less than 4 and $door is 3>>\n===\ntitle: A\n---\nBob: a\n===\ntitle: B\n---\nBob: b\n===\n");
        var lines = Shown();
        runner.StartDialogue("Start");
        Frames();
        Next();
        Frames(2);
        // A has shown its line once and ended, and B has not fired at 2.
        Assert.Equal(new[] { "a" }, lines);
        Assert.False(runner.IsDialogueRunning);
        runner.variableStorage.SetValue("$door", 9);
        Frames();
        Next();
        Frames();
        Next();
        // At 9, B fires again after each completed run, giving two b lines, while the once hint A
        // does not fire again.
        Assert.Equal(new[] { "a", "b", "b" }, lines);
        // Setting 3 meets the stophint condition and removes B, so going back to 9 adds no further
        // lines.
        runner.variableStorage.SetValue("$door", 3);
        Frames(2);
        runner.variableStorage.SetValue("$door", 9);
        Frames(2);
        Assert.Equal(3, lines.Count);
    }

    [Fact]
    public void J16_HintTrigger_ShowsTextOrTermTranslation()
    {
        // The languages table has a Key column followed by en-US and ja. The expected text comes
        // from the en-US column.
        StandIn.RegisterResource("I2Languages", new TextAsset("Key,en-US,ja\nhint_door,Open the door,ドア"));
        var hints = new List<string>();
        EventManager.Instance.AddListener<HintEvents.ShowHint>(e => hints.Add(e.Text));
        // Plain HintText passes through unchanged, while a term is looked up in the table.
        Add<YarnHintTrigger>(Obj("Plain"), ("HintText", "Look up")).TriggerHint();
        Add<YarnHintTrigger>(Obj("Term"), ("HintText", "hint_door"), ("isLocalizationTerm", true)).TriggerHint();
        Assert.Equal(new[] { "Look up", "Open the door" }, hints);
    }

    [Fact]
    public void J19_SceneObjects_CommandsSetActiveBlockerVariableAndInit()
    {
        GameObject lamp = null, gate = null, init = null;
        Image blocker = null;
        Scene("VNScene", () =>
        {
            runner = Runner("title: Start\n---\n<<setActive LampSwitch true>>\n<<hide Blocker>>\n<<set $gate to true>>\n<<gameInitialized>>\n===\n" +
                            "title: Back\n---\n<<show Blocker>>\n<<setActive LampSwitch nonsense>>\n<<set $gate to false>>\n===\n");
            Add<YarnInitReady>(runner.gameObject, ("dialogueRunner", runner));
            lamp = Obj("Lamp");
            lamp.SetActive(false);
            Add<YarnSetObjectActive>(Obj("LampSwitch"), ("targetObject", lamp));
            blocker = Obj("Blocker").AddComponent<Image>();
            Add<SceneBlocker>(blocker.gameObject, ("image", blocker));
            gate = Obj("Gate");
            Add<YarnObjectActiveLoader>(Obj("GateLoader"), ("Variable", "$gate"), ("SetActive", true), ("TargetObject", gate));
            init = Obj("InitBlocker");
            Add<SceneInitBlocker>(init, ("initialBlocker", init.AddComponent<CanvasGroup>()));
        });
        // Before the first frame, and with $gate not yet set, the loader has already made the gate
        // inactive.
        Assert.False(gate.activeSelf);
        Frames();
        runner.StartDialogue("Start");
        Frames();
        // Start turns the lamp on, hides the blocker image, activates the gate through $gate true,
        // and leaves the init blocker active for now.
        Assert.Equal((true, false, true, true), (lamp.activeSelf, blocker.enabled, gate.activeSelf, init.activeSelf));
        Seconds(0.6f);
        // The init blocker disappears within 0.6 seconds of gameInitialized.
        Assert.False(init.activeSelf);
        runner.StartDialogue("Back");
        Frames();
        // In Back, show re-enables the blocker, the invalid "nonsense" value is expected to turn
        // the lamp off, and $gate false deactivates the gate.
        Assert.Equal((false, true, false), (lamp.activeSelf, blocker.enabled, gate.activeSelf));
    }

    [Fact]
    public void J19_LevelObjectsWaitForVNScene()
    {
        GameObject gate = null, chat = null;
        DialogueRunner chatRunner = null;
        Scene("Level", () =>
        {
            gate = Obj("Gate");
            Add<YarnObjectActiveLoader>(Obj("GateLoader"), ("Variable", "$gate"), ("SetActive", false), ("TargetObject", gate));
            chat = Obj("Chat");
            chatRunner = Obj("ChatRunner").AddComponent<DialogueRunner>();
            Add<SceneAutoRunChat>(chatRunner.gameObject, ("dialogueRunner", chatRunner), ("container", chat));
        });
        // In the Level scene the gate stays active and the chat stays inactive until the VN scene
        // is reported as loaded.
        Assert.Equal((true, false), (gate.activeSelf, chat.activeSelf));
        Scene("VNScene", () => runner = Runner(""));
        runner.variableStorage.SetValue("$gate", true);
        EventManager.Instance.Raise(new SceneEvents.VNSceneLoadedEvent());
        // This loader has SetActive false, so $gate true hides the gate. The chat container is
        // shown, and the chat runner is expected to share the VN runner's variable storage.
        Assert.Equal((false, true), (gate.activeSelf, chat.activeSelf));
        Assert.Same(runner.variableStorage, chatRunner.variableStorage);
        // Once the level is unloaded, its loader no longer switches the gate.
        SceneManager.UnloadSceneAsync("Level");
        Frames();
        runner.variableStorage.SetValue("$gate", false);
        Assert.False(gate.activeSelf);
    }

    [Fact]
    public void J19_ChosenLanguage_TranslatedLinesInBubbleAndLog()
    {
        StoryLog log = null;
        I2.Loc.LocalizationManager.CurrentLanguageCode = "ja";
        Vn("title: Start\n---\nAnn: Good morning #line:morning\nAnn: Tea\n===\n", new[] { "Ann" }, () =>
        {
            // The ja translation of id "morning" includes the "Ann: " speaker prefix. The balloon
            // and the log are expected to show only the text after it, while Tea, which has no id,
            // stays as written.
            runner.yarnScripts[0].translations["ja"] = new() { ["morning"] = "Ann: おはよう" };
            runner.gameObject.AddComponent<MainDialogueLocalizationSetter>();
            log = StoryLog(ui);
        });
        runner.StartDialogue("Start");
        Seconds(1);
        Assert.Equal("おはよう", Text(Balloon("Ann")));
        Assert.Equal("おはよう", log.scroller.GetComponentInChildren<StoryLogView>().Story.text);
        Press("Submit");
        Seconds(1);
        Assert.Equal("Tea", Text(Balloon("Ann")));
    }

    [Fact]
    public void J19_Caller_Flowchart_Localization_Persistent()
    {
        Scene("VNScene", () =>
        {
            runner = Runner("title: Call\n---\nBob: Called\n===\ntitle: Intro\n---\nBob: Hi\n===\n");
            runner.gameObject.AddComponent<MainDialogueLocalizationSetter>();
            Add<TimedDialogue>(Obj("Timed"), ("waitSeconds", 1f), ("startNode", "Intro"));
        });
        I2.Loc.LocalizationManager.CurrentLanguageCode = "ja";
        Frames();
        // After one frame, the runner's text language follows the language chosen after the scene
        // was built.
        Assert.Equal("ja", runner.textLanguage);
        // TimedDialogue starts Intro once its 1 second has passed.
        Seconds(1.1f);
        Assert.True(runner.IsDialogueRunning);
        runner.dialogueUI.MarkLineComplete();
        Frames();
        // The caller is expected to start Call immediately, with no frame in between.
        Obj("Caller").AddComponent<SceneVNCaller>().StartDialogue("Call");
        Assert.True(runner.IsDialogueRunning);
        var calls = new List<string>();
        EventManager.Instance.AddListener<BlockCallEvent>(e => calls.Add(e.From + ">" + e.To));
        var flow = Obj("Flow").AddComponent<SceneCallFlowchart>();
        flow.Call("Intro_1,Hall");
        flow.Call("a, b");
        // "Intro_1,Hall" is split at the comma into From and To, while "a, b" is expected to raise
        // an event with both parts empty.
        Assert.Equal(new[] { "Intro_1>Hall", ">" }, calls);
        var first = Obj("Persistent").AddComponent<PersistentDialogue>();
        var second = Obj("Persistent").AddComponent<PersistentDialogue>();
        Frames();
        Assert.Same(first, PersistentDialogue.Instance);
        // After one frame, the first PersistentDialogue stays as Instance and the second is
        // destroyed; the == comparison uses Unity's destroyed-object equality.
        Assert.True(second == null);
        Scene("Other", () => Obj("X"), UnityEngine.SceneManagement.LoadSceneMode.Single);
        // Loading another scene in Single mode leaves the first instance alive.
        Assert.True(first != null);
    }
}
