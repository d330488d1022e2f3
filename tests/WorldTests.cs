// World jobs J14, J17, J18, J20-J31 (JOBS.md) through the game's own classes.
using System.Collections.Generic;
using System.Linq;
using CharacterTalkEvents.YarnUtilities;
using Com.LuisPedroFonseca.ProCamera2D;
using Core.Scripts.Steam;
using GameScripts;
using MoreMountains.CorgiEngine;
using SDD.Events;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;
using States = MoreMountains.CorgiEngine.CharacterStates;

/// <summary>
/// Each test builds its objects in the scene the base constructor reset. Add's name and value pairs
/// fill the new component's fields, and time advances only through Frames and Seconds, at 60 frames
/// a second.
/// </summary>
public class WorldTests : GameTest
{
    // The lines a runner shows, in order.
    static List<string> Shown(DialogueRunner runner)
    {
        // Lines include the speaker prefix, as in "A: one". Call this before Run so the first line
        // is caught.
        var lines = new List<string>();
        runner.dialogueUI.onLineUpdate.AddListener(lines.Add);
        return lines;
    }

    // Lets the engine start the scene's components, then starts the node.
    static void Run(DialogueRunner runner, string node = "Start")
    {
        // The first frame lets the new components wake and start, so the runner has its scripts
        // and command handlers before the node begins. The second frame lets the node's first
        // commands or line run.
        Frames();
        runner.StartDialogue(node);
        Frames();
    }

    static void Next(DialogueRunner runner)
    {
        // Two frames give the runner time to take the completion, move on, and deliver the next
        // line or command.
        runner.dialogueUI.MarkLineComplete();
        Frames(2);
    }

    static List<string> Logs()
    {
        var logs = new List<string>();
        // The handler stays attached for the rest of the test, so the list gathers every message
        // logged after this call.
        Application.logMessageReceived += (text, _, _) => logs.Add(text);
        return logs;
    }

    static GameObject At(string name, float x, float y = 0)
    {
        var go = Obj(name);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    // The main VN runner with what raises the talk events: LevelLoader (dialogue start/end) and
    // DialogueCharacterMover (who speaks), without bubbles.
    static DialogueRunner Vn(string story)
    {
        var runner = Runner(story);
        Add<LevelLoader>(runner.gameObject);
        Add<DialogueCharacterMover>(runner.gameObject, ("mainDialogueUI", runner.dialogueUI), ("mainDialogueRunner", runner), ("charDialogueUICount", 0));
        return runner;
    }

    /// <summary>
    /// Passing true includes inactive sources, so a stopped and deactivated source can still be
    /// found. Single throws when no source or more than one source has the clip, so every lookup
    /// also checks that each clip has one source.
    /// </summary>
    static AudioSource Source(string clip) => Object.FindObjectsOfType<AudioSource>(true).Single(s => s.clip.name == clip);

    [Fact]
    public void J14_SoundCommands_PlayLoopFadeAndStop()
    {
        Mixer("Music", "SFX");
        var runner = Runner("title: Start\n---\n<<playSound SFX door>>\n<<playSoundLoop Music rain>>\n<<playSound SFX wind true 1>>\nA: wait\n<<stopSound rain 1>>\nA: wait\n<<stopAllSound>>\n===");
        var sounds = Add<YarnSoundManager>(Obj("Sound"), ("dialogueRunner", runner));
        Run(runner);
        Seconds(0.5f);
        // Each source is looked up by its clip name.
        var (door, rain, wind) = (Source("door"), Source("rain"), Source("wind"));
        Assert.True(door.isPlaying && !door.loop && rain.isPlaying && rain.loop && wind.loop);
        Assert.Equal(new[] { rain, wind }, sounds.LoopingAudio);
        Assert.Equal(("Music", "SFX"), (rain.outputAudioMixerGroup.name, door.outputAudioMixerGroup.name));
        // Wind's trailing 1 is a fade-in time: about half a second into a one-second fade, its
        // volume is near 0.5.
        Assert.InRange(wind.volume, 0.4f, 0.6f);
        Next(runner);
        // Right after stopSound, rain is still fading out but has already left LoopingAudio.
        Assert.True(rain.isPlaying && sounds.LoopingAudio.SequenceEqual(new[] { wind }));
        Seconds(1.1f);
        // The one-second fade has ended, so rain is both stopped and deactivated.
        Assert.False(rain.isPlaying || rain.gameObject.activeSelf);
        Next(runner);
        // stopAllSound also stops the one-shot door and the looping wind.
        Assert.False(door.isPlaying || wind.isPlaying);
    }

    [Fact]
    public void J14_SoundRules_OneSourcePerName_ParsingVolumeAndAnimationSFX()
    {
        Mixer("SFX", "Voice");
        // "yes" is not read as true, so the bell does not loop, while 1.5 is still taken as a fade
        // time.
        var runner = Runner("title: Start\n---\n<<playSound SFX bell yes 1.5>>\n===");
        var sounds = Add<YarnSoundManager>(Obj("Sound"), ("dialogueRunner", runner));
        Run(runner);
        Frames(44);
        var bell = Source("bell");
        Assert.False(bell.loop);
        // About 46 frames (0.77 s) into the 1.5 s fade, the volume is near half.
        Assert.InRange(bell.volume, 0.4f, 0.6f);
        // A stopped sound played again reuses its source; a destroyed one leaves both caches.
        sounds.StopSound("bell");
        Frames();
        // PlaySound returns the reused source, now set to loop because of its third argument.
        Assert.Same(bell, sounds.PlaySound("SFX", "bell", true));
        Assert.True(bell.isPlaying && bell.gameObject.activeSelf && bell.loop);
        Object.Destroy(bell.gameObject);
        Frames();
        // The destroyed bell no longer counts as looping, and the next PlaySound has to build a
        // new source.
        Assert.Empty(sounds.LoopingAudio);
        var bell2 = sounds.PlaySound("SFX", "bell");
        // SetVolume is linear, and a new call kills the previous fade where it stands.
        var horn = sounds.PlaySound("SFX", "horn");
        sounds.SetVolume("bell", 0f, 2f);
        Seconds(1f);
        // bell2 starts at full volume and fades linearly to 0 over 2 s, so after 1 s it reads
        // about 0.5.
        Assert.InRange(bell2.volume, 0.45f, 0.55f);
        sounds.SetVolume("horn", 0.5f, 0.1f);
        Seconds(1f);
        // Starting horn's fade froze bell2 at about 0.5 instead of letting it reach 0, so only one
        // fade runs at a time.
        Assert.InRange(bell2.volume, 0.45f, 0.55f);
        Assert.Equal(0.5f, horn.volume, 3);
        // AnimationSFX (animation events): a clip or a group's clip, through "SFX" until a group is chosen.
        SoundManager.SetGroup("steps", "step1");
        var body = Obj("Body");
        Add<AnimationSFX>(body);
        // SendMessage calls the methods by name, as animation events do.
        body.SendMessage("PlaySFX", "jump");
        body.SendMessage("SetNextAudioGroup", "Voice");
        body.SendMessage("PlaySFXGroup", "steps");
        body.SendMessage("PlaySFX", "land");
        Assert.True(Source("step1").isPlaying);
        // jump used SFX because no group had been chosen yet. After SetNextAudioGroup("Voice"),
        // both the group clip and the later plain PlaySFX("land") go through Voice, so the choice
        // stays in effect.
        Assert.Equal(new[] { "SFX", "Voice", "Voice" }, new[] { "jump", "step1", "land" }.Select(c => Source(c).outputAudioMixerGroup.name));
    }

    [Fact]
    public void J17_Slideshow_FadesInCrossfadesReusesAndHides()
    {
        StandIn.RegisterAddressable("cg1", new Texture2D(1920, 1080));
        StandIn.RegisterAddressable("cg2", new Texture2D(800, 600));
        // The story shows cg1, switches to cg2, goes back to cg1, shows cg1 again, then none, then
        // hides.
        var runner = Runner("title: Start\n---\n<<slideshow cg1>>\nA: one\n<<slideshow cg2>>\nA: two\n<<slideshow cg1>>\nA: three\n<<slideshow cg1>>\n<<slideshow none>>\nA: again\n<<slideshow hide>>\nA: four\n===");
        var lines = Shown(runner);
        var panel = Obj("MainPanel");
        var container = Add<CanvasGroup>(panel);
        // Home sits at y = -300, and the main panel is moved there while a slide is visible.
        var home = At("Home", 0, -300);
        var blocker = Add<Image>(Obj("Blocker"));
        blocker.color = Color.clear;
        var images = Obj("Images").transform;
        var slides = Add<SlideshowController>(Obj("Slideshow"), ("ImageContainer", images), ("blockerImage", blocker), ("dialogueRunner", runner),
            ("defaultDialoguePosition", home.transform), ("dcMover", Add<DialogueCharacterMover>(panel, ("mainPanel", panel.transform), ("charDialogueUICount", 0))));
        Run(runner);
        Frames();
        // One frame after the start, the slideshow is up, but the dialogue holds its first line
        // until the slide has faded in.
        Assert.True(slides.IsSlideshowVisible && container.alpha == 1f && lines.Count == 0);
        Assert.Equal(-300f, panel.transform.localPosition.y);
        Seconds(0.5f);
        var cg1 = images.Find("cg1").GetComponent<Image>();
        // After 0.5 s the slide is fully opaque, its sprite comes from the 1920-wide texture, and
        // the blocker is opaque behind it.
        Assert.Equal((1f, 1920, 1f), (cg1.color.a, cg1.sprite.texture.width, blocker.color.a));
        Assert.Equal(new[] { "A: one" }, lines);
        Next(runner);
        Seconds(0.6f);
        var cg2 = images.Find("cg2").GetComponent<Image>();
        // The crossfade leaves cg1 deactivated rather than destroyed, with cg2 fully shown.
        Assert.True(!cg1.gameObject.activeSelf && cg2.color.a == 1f && lines.Last() == "A: two");
        // A cached image is switched in without a new load (even with its address gone).
        StandIn.RegisterAddressable("cg1", null);
        Next(runner);
        Seconds(0.6f);
        Assert.Equal("A: three", lines.Last());
        // Still only two children exist: cg1's cached object was switched back in rather than
        // reloaded.
        Assert.True(cg1.gameObject.activeSelf && !cg2.gameObject.activeSelf && images.childCount == 2);
        // The shown address again keeps its image; an address that loads nothing lets the dialogue go on.
        Next(runner);
        Seconds(0.6f);
        // "none" loaded nothing, yet the dialogue went on and cg1 stayed fully shown.
        Assert.True(lines.Last() == "A: again" && cg1.gameObject.activeSelf && cg1.color.a == 1f);
        Next(runner);
        Assert.Equal("A: four", lines.Last());
        // hide drops the panel's alpha to 0 at once, and by then the first asset handle has been
        // released.
        Assert.False(slides.IsSlideshowVisible || container.alpha > 0);
        Assert.False(Get<List<AsyncOperationHandle>>(slides, "assetHandles")[0].IsValid());
        Seconds(0.6f);
        // After the fade-out, the slide objects are destroyed and the blocker is clear again.
        Assert.Equal((0, 0f), (images.childCount, blocker.color.a));
    }

    [Fact]
    public void J18_Stages_LoadShowOneCacheAndClear()
    {
        StandIn.RegisterAddressable("Forest", StandIn.Asset(() => Obj("Forest")));
        StandIn.RegisterAddressable("Town", StandIn.Asset(() => Obj("Town")));
        var manager = Add<StageManager>(Obj("Stages"));
        var stages = manager.transform;
        int ready = 0;
        EventManager.Instance.AddListener<StageManagerReadyEvent>(_ => ready++);
        Frames();
        // The stage loads asynchronously, so raising the event reports nothing in the same frame.
        EventManager.Instance.Raise(new StageManagerEvent("Forest", true));
        Assert.Equal(0, ready);
        Frames();
        EventManager.Instance.Raise(new StageManagerEvent("Town", true));
        Frames();
        // Stages are children in load order: Forest first, then Town.
        var (forest, town) = (stages.GetChild(0).gameObject, stages.GetChild(1).gameObject);
        Assert.True(town.activeSelf && !forest.activeSelf);
        // Cached: switched in at once, no new copy.
        manager.SetStageActive("Forest", true);
        // A cached stage reports ready at once, with no frame in between. That makes ready 3:
        // Forest, Town, then Forest again.
        Assert.True(ready == 3 && forest.activeSelf && !town.activeSelf && stages.childCount == 2);
        // A missing address logs an error but still reports ready.
        var logs = Logs();
        manager.SetStageActive("Nowhere", true);
        Frames();
        Assert.Equal(4, ready);
        // The failed load still raises ready, bringing the count to 4.
        Assert.Contains("Game object was null:Nowhere", logs);
        manager.ClearStages();
        Frames();
        Assert.Equal(0, stages.childCount);
        manager.SetStageActive("Town", false);
        Frames();
        Assert.False(stages.GetChild(0).gameObject.activeSelf);
        // After ClearStages, asking for Town loads a new copy, even when asking for it inactive.
        Assert.NotSame(town, stages.GetChild(0).gameObject);
    }

    /// <summary>
    /// The Talk layer's parameter stands in for the pose's parameter while this character is
    /// speaking.
    /// </summary>
    static VNObjectMover.MimeParameter VnPose(string name, string talk) => new VNObjectMover.MimeParameter
    {
        AnimationParameterName = name,
        AdditionalMimeLayers = { new VNObjectMover.AdditionalMimeLayer { AnimationParameterName = talk, Condition = "Talk" } }
    };

    /// <summary>
    /// The animator sits on a Sprite child, and the mover is given that child along with the pose
    /// list.
    /// </summary>
    static (GameObject, VNObjectMover, Animator) Chara(string name, float x, params VNObjectMover.MimeParameter[] poses)
    {
        var chara = At(name, x);
        var sprite = Obj("Sprite", chara);
        var animator = Add<Animator>(sprite);
        return (chara, Add<VNObjectMover>(chara, ("Sprite", sprite), ("ParameterNames", poses.ToList())), animator);
    }

    [Fact]
    public void J20_VNCharacter_MovesFacesAnimatesWithTalkLayerAndHides()
    {
        var runner = Vn("title: Start\n---\n<<move Alice Dest 2>>\n<<faceTo Alice Bob>>\n<<playAnimation Alice Walk>>\nAlice: Hello\nBob: Hi\n"
            + "<<moveAndSetActive Alice Home false 1>>\nBob: Bye\n===\ntitle: Again\n---\n<<setActive Alice true>>\n<<face Alice right>>\nAlice: Back\n===");
        // Alice starts at x = 0 and Bob at x = -5, so facing Bob means facing left.
        var (alice, mover, animator) = Chara("Alice", 0, VnPose("Walk", "WalkTalk"), VnPose("Sad", "SadTalk"));
        At("Bob", -5); At("Dest", 4, 1); At("Home", 8);
        Run(runner);
        // faceTo turned Alice toward Bob, on her left, which flips localScale.x to -1 while her
        // move is under way.
        Assert.Equal(-1f, alice.transform.localScale.x);
        // The Talk layer stands in for the pose only while Alice speaks.
        Assert.True(animator.GetBool("WalkTalk") && !animator.GetBool("Walk") && !animator.GetBool("Sad"));
        Seconds(2f);
        // The two-second move has finished at Dest's position, y included.
        Assert.Equal(new Vector3(4, 1, 0), alice.transform.position);
        Next(runner);
        // Once Bob speaks, Walk is back in place of WalkTalk.
        Assert.True(animator.GetBool("Walk") && !animator.GetBool("WalkTalk"));
        Next(runner);
        Seconds(0.5f);
        // Halfway through the one-second move to Home, Alice is still active; she is hidden only
        // when she arrives at x = 8.
        Assert.True(mover.IsActive);
        Seconds(0.6f);
        Assert.True(alice.transform.position.x == 8f && !mover.IsActive);
        Next(runner);
        // The pose is forgotten at dialogue end: the next talk replays nothing.
        Run(runner, "Again");
        // Again shows Alice and faces her right, but the Walk pose is not set again.
        Assert.True(mover.IsActive && alice.transform.localScale.x == 1f);
        Assert.False(animator.GetBool("Walk") || animator.GetBool("WalkTalk"));
    }

    [Fact]
    public void J20_VNCharacter_UnknownTargetsAndValuesChangeNothing()
    {
        var (alice, mover, _) = Chara("Alice", 2);
        alice.transform.localScale = new Vector3(2, 1, 1);
        At("Same", 2); At("Left", -1);
        Frames();
        // Each of these calls names something unknown, or a target at Alice's own x, so neither
        // her position nor her scale may change.
        mover.Move("Nowhere", "1"); mover.Face("up"); mover.FaceTo("Same"); mover.FaceTo("Nowhere");
        Frames(30);
        Assert.Equal((2f, 2f), (alice.transform.position.x, alice.transform.localScale.x));
        // Faces flip from the starting scale, not from the last flip; a bad duration moves at once.
        mover.Face("LEFT"); mover.FaceTo("Left"); mover.Move("Left", "soon"); mover.SetActive("maybe");
        Frames();
        // The starting scale.x of 2 becomes -2 for both left faces, not back to 2. "soon" is not a
        // number, so the move to x = -1 happens within one frame, and "maybe" leaves the mover
        // inactive.
        Assert.Equal((-1f, -2f, false), (alice.transform.position.x, alice.transform.localScale.x, mover.IsActive));
    }

    static CharacterMime.MimeParameter Pose(string name, string talk = null)
    {
        var pose = new CharacterMime.MimeParameter { AnimationParameterName = name };
        // A pose gets a Talk layer only when a talk parameter is given.
        if (talk != null) pose.AdditionalMimeLayers.Add(new CharacterMime.AdditionalMimeLayer { AnimationParameterName = talk, Condition = "Talk" });
        return pose;
    }

    // The player as the level has it: a Corgi character with mime, sit and the VN mover, after an InputManager.
    static GameObject Player(params CharacterMime.MimeParameter[] poses)
    {
        // The input manager is made before the player's components.
        Add<InputManager>(Obj("Input"));
        var player = Obj("Player", tag: "Player");
        Add<Character>(player);
        Add<CorgiController>(player);
        Add<CharacterJump>(player);
        Add<CharacterMime>(player, ("ParameterNames", poses.ToList()));
        Add<CharacterSit>(player);
        Add<MainCharaVNObjectMover>(player);
        Add<Animator>(Obj("Sprite", player));
        return player;
    }

    [Fact]
    public void J21_PlayerCommands_WalkToMarkerWhileDialogueWaitsThenPoseAndUnmime()
    {
        // The first moveAndWait names no marker, and the dialogue still goes on. The second one
        // holds the dialogue until the player reaches Door at x = 6.
        var runner = Vn("title: Start\n---\n<<moveAndWait Nowhere 2>>\n<<faceTo Player Bob>>\n<<moveAndWait Door 2>>\nPlayer: Arrived\n<<playAnimation Player Wave>>\nBob: Hey\nPlayer: Hi\n===");
        var lines = Shown(runner);
        Add<MainCharaMoveAndWait>(runner.gameObject, ("dialogueRunner", runner));
        var player = Player(Pose("Walk"), Pose("Idle"), Pose("Wave", "WaveTalk"));
        var animator = player.GetComponentInChildren<Animator>();
        var character = player.GetComponent<Character>();
        At("Bob", -3); At("Door", 6);
        Run(runner);
        // The player faces right, toward Door, even though faceTo pointed at Bob on the left.
        Assert.True(character.IsFacingRight);
        Seconds(1.5f);
        Assert.InRange(player.transform.position.x, 2.5f, 3.5f);
        // While walking, the player has Walk and Miming set, no line has appeared, and the
        // character is frozen so input cannot move it.
        Assert.True(animator.GetBool("Walk") && animator.GetBool("Miming") && lines.Count == 0);
        Assert.Equal(States.CharacterConditions.Frozen, character.ConditionState.CurrentState);
        Seconds(1.6f);
        Assert.Equal(6f, player.transform.position.x);
        Assert.Equal(new[] { "Player: Arrived" }, lines);
        // On arrival the line is released and Idle replaces Walk.
        Assert.True(animator.GetBool("Idle") && !animator.GetBool("Walk"));
        Next(runner);
        // Bob is speaking, so the plain Wave pose shows; the next line is the player's, so
        // WaveTalk takes over.
        Assert.True(animator.GetBool("Wave") && !animator.GetBool("WaveTalk"));
        Next(runner);
        Assert.True(animator.GetBool("WaveTalk") && !animator.GetBool("Wave"));
        Next(runner);
        Assert.False(player.GetComponent<CharacterMime>().Playing || animator.GetBool("WaveTalk") || animator.GetBool("Miming"));
        // When the dialogue ends the mime stops, and the character goes back to Idle and Normal
        // with its controller enabled.
        Assert.Equal((States.MovementStates.Idle, States.CharacterConditions.Normal), (character.MovementState.CurrentState, character.ConditionState.CurrentState));
        Assert.True(player.GetComponent<CorgiController>().enabled);
    }

    [Fact]
    public void J21_PlayerCommands_FaceMoveTeleportPoseAndStop()
    {
        var runner = Vn("title: Start\n---\n<<face Player left>>\n<<move Player Door 0.5>>\n<<playAnimation Player Dance>>\nA: walking\n"
            + "<<playAnimationAndTeleport Player Wave Bench>>\nA: there\n<<stopPlayAnimation Player>>\nA: done\n===");
        Add<CharTeleporter>(runner.gameObject, ("dialogueRunner", runner));
        var player = Player(Pose("Wave"));
        var mime = player.GetComponent<CharacterMime>();
        At("Door", 5); At("Bench", -4, 2);
        Run(runner);
        Seconds(0.5f);
        // Dance is not one of the player's poses, so no mime plays. The plain move reached Door
        // within its half second.
        Assert.False(player.GetComponent<Character>().IsFacingRight || mime.Playing);
        Assert.Equal(5f, player.transform.position.x);
        Next(runner);
        Assert.Equal(new Vector3(-4, 2, 0), player.transform.position);
        // The teleport places the player exactly at Bench, then mimes Wave with the controller
        // disabled.
        Assert.True(mime.Playing && mime.IsMiming() && !player.GetComponent<CorgiController>().enabled);
        Assert.True(player.GetComponentInChildren<Animator>().GetBool("Wave"));
        Next(runner);
        // stopPlayAnimation ends the mime and turns the controller back on.
        Assert.False(mime.Playing || mime.IsMiming() || !player.GetComponent<CorgiController>().enabled);
    }

    static Collider2D Chair(string name, float x, float y = 0)
    {
        var chair = At(name, x, y);
        chair.tag = "Chair";
        Add<MMChair>(chair);
        // The collider is returned so a test can send trigger messages with it, as physics would.
        return Add<BoxCollider2D>(chair);
    }

    [Fact]
    public void J22_Sitting_JumpSitsOnChairAndJumpOrSidewaysStands()
    {
        var player = Player();
        var (sit, jump, character) = (player.GetComponent<CharacterSit>(), player.GetComponent<CharacterJump>(), player.GetComponent<Character>());
        var seat = Chair("Chair", 3, 1);
        var (chair, events) = (seat.GetComponent<MMChair>(), new List<string>());
        chair.OnStartSit.AddListener(() => events.Add("sit"));
        chair.OnEndSit.AddListener(() => events.Add("stand"));
        Frames();
        // SendMessage calls the trigger handler directly, as entering the chair's trigger would.
        player.SendMessage("OnTriggerEnter2D", seat);
        // While a chair is in reach, the jump ability is blocked so the jump button can be used to
        // sit.
        Assert.False(jump.AbilityPermitted);
        Press("Player1_Jump");
        Assert.True(sit.IsSitting);
        Assert.Equal((States.MovementStates.Sit, States.CharacterConditions.Frozen), (character.MovementState.CurrentState, character.ConditionState.CurrentState));
        Seconds(0.5f);
        // Half a second later, the player has been placed on the chair at (3, 1).
        Assert.Equal(new Vector3(3, 1, 0), player.transform.position);
        Assert.True(player.GetComponentInChildren<Animator>().GetBool("Sit"));
        StandIn.SetAxis("Player1_Horizontal", -1);
        // A single frame of horizontal input is enough to stand up.
        Frames();
        StandIn.SetAxis("Player1_Horizontal", 0);
        Assert.False(sit.IsSitting);
        Assert.Equal(States.CharacterConditions.Normal, character.ConditionState.CurrentState);
        Assert.True(player.GetComponent<CorgiController>().enabled);
        Press("Player1_Jump");
        Press("Player1_Jump");
        Assert.True(!sit.IsSitting && jump.AbilityPermitted);
        // Each sit and each stand fires the chair's event once.
        Assert.Equal(new[] { "sit", "stand", "sit", "stand" }, events);
    }

    [Fact]
    public void J22_Sitting_ChairsInReachBlockJumpAndTalkHoldsInput()
    {
        var runner = Vn("title: Hold\n---\nA: wait\n===\ntitle: Talk\n---\nA: hi\n<<standUp Player>>\nA: bye\n===\ntitle: Pose\n---\n<<playAnimation Player Wave>>\nA: x\n===");
        var player = Player(Pose("Wave"));
        var (sit, jump) = (player.GetComponent<CharacterSit>(), player.GetComponent<CharacterJump>());
        var (a, b, wall) = (Chair("A", 1), Chair("B", 2), Add<BoxCollider2D>(Obj("Wall")));
        void Touch(string how, params Collider2D[] colliders) { foreach (var c in colliders) player.SendMessage("OnTrigger" + how + "2D", c); }
        Frames();
        // The wall is not tagged Chair, so touching it neither blocks the jump nor lets the player
        // sit.
        Touch("Enter", wall);
        Press("Player1_Jump");
        Assert.True(jump.AbilityPermitted && !sit.IsSitting);
        Touch("Enter", a, a);
        Touch("Exit", a);
        // Entering a twice and leaving it once clears it, so repeated entries are not counted.
        Assert.True(jump.AbilityPermitted);
        Touch("Enter", a, b);
        Touch("Exit", b);
        // With a and b entered and only b left, a is still in reach, so the jump stays blocked.
        Assert.False(jump.AbilityPermitted);
        // While talking, input is ignored and standUp leaves the player frozen.
        Run(runner, "Hold");
        Press("Player1_Jump");
        // During Hold the jump press is ignored, so the player does not sit.
        Assert.False(sit.IsSitting);
        Next(runner);
        // Hold has ended, so this press sits the player before Talk starts.
        Press("Player1_Jump");
        Run(runner, "Talk");
        Press("Player1_Jump");
        // This press comes during Talk, so it is ignored and the player stays seated.
        Assert.True(sit.IsSitting);
        Next(runner);
        Assert.False(sit.IsSitting);
        // standUp makes the player stand, but the running dialogue keeps them frozen.
        Assert.Equal(States.CharacterConditions.Frozen, player.GetComponent<Character>().ConditionState.CurrentState);
        Next(runner);
        // A pose held while seated outlives the dialogue.
        Press("Player1_Jump");
        Run(runner, "Pose");
        Next(runner);
        // The Wave pose started while seated is still playing after the dialogue has ended.
        Assert.True(!runner.IsDialogueRunning && sit.IsSitting && player.GetComponent<CharacterMime>().Playing);
    }

    static ButtonActivated Zone(string node, bool chair = false)
    {
        var zone = Add<ButtonActivated>(Obj(node));
        if (chair) Add<MMChair>(zone.gameObject);
        // The zone starts the node named here; with chair set to true it also carries a chair.
        Add<NPCDialogue>(zone.gameObject, ("talkToNode", node));
        return zone;
    }

    [Fact]
    public void J23_NpcTalk_ZoneStartsNodeThroughLevelLoaderAndPlayerIsHeld()
    {
        var runner = Runner("title: Npc1\n---\nGuard: Halt\n===\ntitle: Npc2\n---\nGuard: Again\n===");
        var lines = Shown(runner);
        Add<LevelLoader>(Obj("LevelLoader"));
        var (guard, other, bench) = (Zone("Npc1"), Zone("Npc2"), Zone("Npc2", chair: true));
        var hold = Add<CharacterNonInterruption>(Obj("Player"));
        Add<MMNonInterruptionSetter>(hold.gameObject);
        var events = new List<string>();
        hold.OnDialogueStarted.AddListener(() => events.Add("start"));
        hold.OnDialogueEnded.AddListener(() => events.Add("end"));
        var logs = Logs();
        Frames();
        bench.TriggerButtonAction();
        // A zone that is also a chair starts no dialogue.
        Assert.False(runner.IsDialogueRunning);
        guard.TriggerButtonAction();
        Assert.True(hold.IsTalking);
        // This second zone is triggered while Npc1 is still running.
        other.TriggerButtonAction();
        Frames();
        Assert.Equal(new[] { "Guard: Halt" }, lines);
        // The second zone neither starts its node nor makes the runner log "already running".
        Assert.DoesNotContain(logs, l => l.Contains("already running"));
        Next(runner);
        Assert.False(hold.IsTalking);
        Assert.Equal(new[] { "start", "end" }, events);
        // A destroyed player hears no later dialogue.
        Object.Destroy(hold.gameObject);
        guard.TriggerButtonAction();
        // Once the player is destroyed, a new talk adds no start or end events.
        Assert.Equal(new[] { "start", "end" }, events);
    }

    /// <summary>
    /// Each node is tagged with its sender. Phone lines are messages, and a reply line gives the
    /// button text in the first parentheses and the node it runs in the second.
    /// </summary>
    const string Chats = "title: Mom1\ntags: Mom\n---\n📱 Mom: Where are you?\n📱 Mom: Call me\n📱 reply (On the train)(Answer)\n📱 reply (Busy)(Ignore)\n===\n"
        + "title: Mom2\ntags: Mom\n---\n📱 Mom: Ok\n📱 reply (Bye)(Ignore)\n===\ntitle: Bob1\ntags: Bob\n---\n📱 Bob: Yo\n===";

    static T View<T>(string name, Transform parent) where T : Component
    {
        // Each view gets its own sender and message text children.
        var view = Add<T>(Obj(name, parent.gameObject));
        Set(view, "SenderText", Add<TextMeshProUGUI>(Obj("Sender", view.gameObject)));
        Set(view, "MessageText", Add<TextMeshProUGUI>(Obj("Text", view.gameObject)));
        return view;
    }

    // The phone as the VN scene has it; the main runner handles receiveChat, a prefab runner each thread.
    static CellPhone Phone(DialogueRunner main)
    {
        Add<ChatThreadCommandHandler>(main.gameObject, ("dialogueRunner", main));
        var phone = Obj("Phone");
        var screens = new[] { "MessageScreen", "SenderScreen", "MapScreen", "MenuScreen" }.Select(n => Obj(n, phone).transform).ToArray();
        var sender = View<MessageSenderView>("SenderView", screens[1]);
        sender.MessageButton = Add<Button>(sender.gameObject);
        // Each thread runs on its own copy of this prefab runner, which holds the chat script. The
        // prefab is left untagged so the main runner stays the only one tagged as main.
        var thread = StandIn.Asset(() => Add<ChatThreadLineReceiver>(Runner(Chats, "ChatRunner", "Untagged").gameObject).gameObject);
        return Add<CellPhone>(phone, ("PhoneContainer", phone), ("messageScreen", screens[0]), ("messageSenderScreen", screens[1]),
            ("mapScreen", screens[2]), ("mainMenuScreen", screens[3]), ("phoneMessagePrefab", View<PhoneMessageView>("MessageView", screens[0])),
            ("messageSenderPrefab", sender), ("messageButton", Button("MessageIcon", phone)), ("mapButton", Button("MapIcon", phone)),
            ("mainMenuButton", Button("Home", phone)), ("optionButtons", new List<Button> { Button("R0", phone), Button("R1", phone) }),
            ("subDialogueRunnerPrefab", thread.GetComponent<DialogueRunner>()), ("mainDialogueRunner", main));
    }

    static string[] Messages(CellPhone phone) =>
        phone.transform.Find("MessageScreen").GetComponentsInChildren<PhoneMessageView>().Select(v => v.MessageText.text).ToArray();

    /// <summary>
    /// Only active reply buttons count, and the text is read from each button's child label.
    /// </summary>
    static string[] Replies(CellPhone phone) =>
        phone.optionButtons.Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();

    /// <summary>
    /// Inactive views are included. Single throws if two sender views share a name, so opening a
    /// thread also checks there is one view per sender.
    /// </summary>
    static void Open(CellPhone phone, string thread) =>
        phone.GetComponentsInChildren<MessageSenderView>(true).Single(v => v.SenderText.text == thread).MessageButton.onClick.Invoke();

    static bool Shows(CellPhone phone, string screen) => phone.transform.Find(screen).gameObject.activeSelf;

    [Fact]
    public void J24_Phone_ReceiveChatOpenThreadAndReply()
    {
        // Another runner of the scene comes first; a reply still goes to the main one.
        Obj("Overhear").AddComponent<DialogueRunner>();
        var main = Runner("title: Start\n---\n<<receiveChat Mom1>>\n===\ntitle: Answer\n---\nPlayer: On my way\n===");
        var lines = Shown(main);
        var phone = Phone(main);
        Run(main);
        // receiveChat made a runner named after the sender.
        Assert.NotNull(GameObject.Find("Mom").GetComponent<DialogueRunner>());
        // Messages appear only once the thread is opened.
        Assert.Empty(Messages(phone));
        Open(phone, "Mom");
        Assert.True(Shows(phone, "MessageScreen") && !Shows(phone, "SenderScreen"));
        Assert.Equal(new[] { "Where are you?", "Call me" }, Messages(phone));
        Assert.Equal(new[] { "On the train", "Busy" }, Replies(phone));
        // Choosing the first reply hides every reply button, and a frame later the main runner
        // plays Answer.
        phone.optionButtons[0].onClick.Invoke();
        Assert.Empty(Replies(phone));
        Frames();
        Assert.Equal(new[] { "Player: On my way" }, lines);
        Open(phone, "Mom");
        // An answered thread does not show its replies again.
        Assert.Empty(Replies(phone));
        // The menu icons switch screens; opening the phone tells the story it was looked at.
        phone.transform.Find("MapIcon").GetComponent<Button>().onClick.Invoke();
        Assert.True(Shows(phone, "MapScreen") && !Shows(phone, "MessageScreen"));
        phone.transform.Find("Home").GetComponent<Button>().onClick.Invoke();
        Assert.True(Shows(phone, "MenuScreen") && !Shows(phone, "MapScreen"));
        phone.ToggleShowPhone();
        Assert.False(phone.gameObject.activeSelf);
        phone.ToggleShowPhone();
        Assert.True(phone.gameObject.activeSelf);
        // Opening the phone sets $check_phone in the main runner's storage to 1.
        Assert.Equal(1f, main.variableStorage.GetValue("$check_phone").AsNumber);
    }

    [Fact]
    public void J24_Phone_ThreadsKeepTheirOwnMessagesAndReplies()
    {
        var main = Runner("title: Start\n---\n<<receiveChat Mom1>>\nA: wait\n<<receiveChat Mom2>>\n<<receiveChat Bob1>>\nA: wait\n===\ntitle: Ignore\n---\nA: ...\n===");
        var phone = Phone(main);
        Run(main);
        Open(phone, "Mom");
        Next(main);
        // Mom's second chat goes to her open thread (its reply waits: no free button); Bob gets his own.
        Assert.Equal(new[] { "Where are you?", "Call me", "Ok" }, Messages(phone));
        // Mom and Bob each have one sender view, cloned from the prefab.
        Assert.Equal(2, phone.GetComponentsInChildren<MessageSenderView>(true).Count(v => v.name.EndsWith("(Clone)")));
        Open(phone, "Bob");
        Assert.Equal(new[] { "Yo" }, Messages(phone));
        // Bob's chat has no reply line, so no buttons show.
        Assert.Empty(Replies(phone));
        Open(phone, "Mom");
        Assert.Equal(3, Messages(phone).Length);
        Assert.Equal(new[] { "On the train", "Busy" }, Replies(phone));
        phone.optionButtons[1].onClick.Invoke();
        Open(phone, "Mom");
        // Picking Busy, the second button, clears Mom's replies.
        Assert.Empty(Replies(phone));
    }

    [Fact]
    public void J25_Overhear_ShowsAutoAdvancesHidesForMainDialogueAndResumes()
    {
        var main = Vn("title: Talk\n---\nA: main\n===");
        var prefab = StandIn.Asset(() =>
        {
            var go = Obj("Overhear");
            var ui = Add<DialogueUI>(go);
            var overhear = Add<Overhear>(go, ("canvasGroup", Add<CanvasGroup>(go)), ("dialogueRunner", Add<DialogueRunner>(go, ("dialogueUI", ui))),
                ("dialogueUi", ui), ("dialogueCharacterMover", Add<DialogueCharacterMover>(go, ("charDialogueUICount", 0))));
            // Hooking ContinueLine to the end of each displayed line makes the overhear advance on
            // its own.
            ui.onLineFinishDisplaying.AddListener(overhear.ContinueLine);
            return go;
        });
        var script = YarnProgram.FromText("overhear", "title: Gossip\ntags: overhear\n---\nA: one\nA: two\nA: three\n===\n"
            + "title: Rumour\ntags: overhear\n---\nB: psst\nB: psst\n===\ntitle: Plain\n---\nC: no\n===");
        var manager = Add<OverhearManager>(Obj("Overhears"), ("overhearPrefab", prefab), ("variableStorage", main.variableStorage), ("yarnScripts", new[] { script }));
        Frames();
        // Only the two nodes tagged overhear become overhears, in script order. Plain gets none,
        // so ShowTalk("Plain") does nothing.
        Assert.Equal(2, manager.overhearsList.Count);
        var (gossip, rumour) = (manager.overhearsList[0], manager.overhearsList[1]);
        var lines = Shown(gossip.dialogueRunner);
        Assert.Same(main.variableStorage, gossip.dialogueRunner.variableStorage);
        manager.ShowTalk("Gossip");
        manager.ShowTalk("Rumour");
        manager.ShowTalk("Plain");
        Frames();
        Assert.True(gossip.WasVisible && gossip.gameObject.activeSelf);
        // One frame after ShowTalk the first line is out; the fade-in then reaches full alpha
        // within half a second.
        Assert.Equal(new[] { "A: one" }, lines);
        Seconds(0.5f);
        Assert.Equal(1f, gossip.GetComponent<CanvasGroup>().alpha);
        Seconds(0.6f);
        Assert.Equal(new[] { "A: one", "A: two" }, lines);
        manager.HideTalk("Rumour");
        Run(main, "Talk");
        Seconds(0.6f);
        // Starting the main dialogue hides both overhears within 0.6 s.
        Assert.False(gossip.gameObject.activeSelf || rumour.gameObject.activeSelf);
        Seconds(1f);
        // Gossip does not advance while it is hidden.
        Assert.Equal(2, lines.Count);
        Next(main);
        // When the main dialogue ends, gossip, which was visible, comes back; rumour, hidden on
        // purpose, stays hidden.
        Assert.True(gossip.gameObject.activeSelf && !rumour.gameObject.activeSelf);
        Seconds(2f);
        Assert.Equal(new[] { "A: one", "A: two", "A: three" }, lines);
        // A main dialogue shorter than the fade-out leaves the overhear shown.
        Run(main, "Talk");
        Next(main);
        Seconds(0.6f);
        // Here the main dialogue ends within a few frames, before the fade-out finishes, and
        // gossip is still shown.
        Assert.True(gossip.gameObject.activeSelf);
    }

    /// <summary>
    /// This is true only when the lookup succeeds and the achievement is set.
    /// </summary>
    static bool Achieved(string name) => SteamUserStats.GetAchievement(name, out bool done) && done;

    [Fact]
    public void J26_Achievements_YarnVariablesGrantSteamAchievements()
    {
        var runner = Runner("title: Start\n---\n<<set $the_last_train to true>>\n<<set $meet_chef to true>>\n<<set $bad_ending to false>>\n===");
        Add<AchievementManager>(Obj("Achievements"), ("variableStorage", runner.variableStorage));
        Run(runner);
        Assert.True(Achieved("THE_LAST_TRAIN") && Achieved("A_MEAL_TO_REMEMBER"));
        Assert.False(Achieved("IM_AFRAID_OF_GHOSTS") || Achieved("THE_VERY_LAST_TRAIN"));
        // GetAchievements lists one "NAME = True/False" line per achievement.
        Assert.Contains("THE_LAST_TRAIN = True\nTHE_VERY_LAST_TRAIN = False", AchievementManager.GetAchievements());
    }

    [Fact]
    public void J26_Achievements_PetsAndTalkCountsEachGrantedOnce()
    {
        var storage = Add<VariableStorageHolder>(Obj("Storage"));
        Add<AchievementManager>(Obj("Achievements"), ("variableStorage", storage));
        var logs = Logs();
        Frames();
        SteamManager.Initialized = false;
        storage.SetValue("$meet_baby", true);
        // With Steam not initialized, setting $meet_baby grants nothing yet.
        Assert.False(Achieved("OH_BABY"));
        SteamManager.Initialized = true;
        foreach (var pet in new[] { 1, 2, 3, 4, 5 }) storage.SetValue("$pet_animal_" + pet, true);
        // Once Steam is back, the later pet changes lead to OH_BABY being granted. Five pets are
        // not enough for LOVE_KNOWS_NO_BOUNDS; the sixth, $pet_animal_9, grants it.
        Assert.True(Achieved("OH_BABY") && !Achieved("LOVE_KNOWS_NO_BOUNDS"));
        storage.SetValue("$pet_animal_9", true);
        Assert.Contains("LOVE_KNOWS_NO_BOUNDS = True", AchievementManager.GetAchievements());
        for (int i = 1; i <= 34; i++)
        {
            // Each check runs before talk i is set, so it sees i - 1 talks. EAVESDROPPER first
            // shows true at i = 21, after 20 normal talks. GHOST_WHISPERER is still false at i =
            // 34, after 33 ghost talks.
            Assert.Equal((i > 20, false), (Achieved("EAVESDROPPER"), Achieved("GHOST_WHISPERER")));
            storage.SetValue("$talk_npc_normal_" + i, true);
            storage.SetValue("$talk_npc_ghost_" + i, true);
        }
        // The 34th ghost talk grants GHOST_WHISPERER.
        Assert.True(Achieved("GHOST_WHISPERER"));
        storage.SetValue("$talk_npc_normal_5", false);
        // Clearing a talk variable takes nothing back, and each achievement logs once.
        foreach (var name in new[] { "EAVESDROPPER", "GHOST_WHISPERER", "LOVE_KNOWS_NO_BOUNDS" }) Assert.Single(logs, "Achievement:" + name);
    }

    [Fact]
    public void J27_Steam_VersionTextPersonaNameAndOverlayCallback()
    {
        StandIn.Version = "1.2.0";
        var version = Add<TextMeshProUGUI>(Obj("Version"));
        Add<SteamScript>(version.gameObject, ("versionText", version));
        var ending = Add<TextMeshPro>(Obj("Ending"));
        ending.text = "Thank you, {name}.";
        Add<CreditEnding>(ending.gameObject, ("endingText", ending));
        var inGame = Add<InGameSteamScript>(Obj("InGameSteam"));
        var logs = Logs();
        Frames();
        // The version text combines the version with "v" and the build number in parentheses.
        Assert.Equal("v1.2.0 (1000)", version.text);
        Assert.Equal($"Thank you, {SteamFriends.GetPersonaName()}.", ending.text);
        Assert.NotNull(Get<object>(inGame, "m_GameOverlayActivated"));
        Callback<GameOverlayActivated_t>.Post(new GameOverlayActivated_t { m_bActive = 2 });
        Callback<GameOverlayActivated_t>.Post(new GameOverlayActivated_t { m_bActive = 0 });
        // A nonzero m_bActive logs that the overlay opened, and 0 logs that it closed.
        Assert.Equal(new[] { "Steam Overlay has been activated", "Steam Overlay has been closed" }, logs.Where(l => l.StartsWith("Steam Overlay")));
        // Without Steam the text stays and nothing is hooked up.
        SteamManager.Initialized = false;
        version.text = "dev";
        Add<SteamScript>(version.gameObject, ("versionText", version));
        Frames();
        Assert.Equal("dev", version.text);
        // The second SteamScript, added while Steam is off, registers no overlay callback.
        Assert.Null(Get<object>(version.GetComponents<SteamScript>()[1], "m_GameOverlayActivated"));
    }

    [Fact]
    public void J28_Credits_AutoScrollScrubAndLoop()
    {
        var credits = At("Credits", 5, 0);
        var roller = Add<CreditsRoller>(Obj("Roller"), ("startPos", At("Start", 0).transform), ("endPos", At("End", 0, 100).transform), ("creditsObject", credits.transform));
        Seconds(1f);
        // 61 frames, about 1.02 s, move t to about 0.1, so a full roll takes about ten seconds.
        Assert.InRange(roller.t, 0.099f, 0.103f);
        // Credits sit at t between Start and End, so x becomes 0 despite the object starting at x
        // = 5, and y becomes 10.
        Assert.Equal((0f, 10f), (credits.transform.localPosition.x, (float)System.Math.Round(credits.transform.localPosition.y)));
        StandIn.SetAxis("Player1_Vertical", 0.1f);
        Frames(10);
        Assert.InRange(roller.t, 0.11f, 0.12f);
        StandIn.SetAxis("Player1_Vertical", -1f);
        Frames(20);
        // Twenty frames of full down input take t below zero.
        Assert.InRange(roller.t, -0.1f, -0.08f);
        StandIn.SetAxis("Player1_Vertical", 1f);
        Frames(109);
        // Forward scrolling runs past the end, and t comes back near its start.
        Assert.InRange(roller.t, 0f, 0.01f);
    }

    [Fact]
    public void J29_Camera_FollowsPlayerOnEventsAndSnapsOnTeleport()
    {
        var player = At("Player", 5, 2);
        player.tag = "Player";
        Add<Character>(player);
        Add<CorgiController>(player);
        // Reading Instance makes sure a level manager exists before the camera handler starts.
        _ = LevelManager.Instance;
        var camera = Add<ProCamera2D>(Obj("Camera"));
        camera.transform.position = new Vector3(0, 0, -10);
        var handler = Add<CorgiProCamHandler>(Obj("Handler"), ("procam", camera));
        Frames();
        EventManager.Instance.Raise(new CameraEvents.TeleportCamera());
        // With no target assigned, a teleport leaves the camera where it is.
        Assert.Equal(new Vector3(0, 0, -10), camera.transform.position);
        handler.AssignCameraOnSpawn = true;
        CorgiEngineEvent.Trigger(CorgiEngineEventTypes.SpawnComplete);
        MMCameraEvent.Trigger(MMCameraEventTypes.StartFollowing);
        MMCameraEvent.Trigger(MMCameraEventTypes.StartFollowing);
        Assert.Equal(new Vector3(5, 2, -10), camera.transform.position);
        // The second StartFollowing adds no second target. The camera snaps to the player and
        // keeps its own z of -10.
        Assert.Single(camera.CameraTargets);
        player.transform.position = new Vector3(7, 2, 0);
        Frames();
        Assert.Equal(7f, camera.transform.position.x);
        MMCameraEvent.Trigger(MMCameraEventTypes.StopFollowing);
        player.transform.position = new Vector3(-3, 1, 0);
        Frames();
        // After StopFollowing the camera has no targets and stays at x = 7.
        Assert.True(camera.CameraTargets.Count == 0 && camera.transform.position.x == 7f);
        EventManager.Instance.Raise(new CameraEvents.TeleportCamera());
        // A teleport still snaps the camera to the Player-tagged object, even with no targets.
        Assert.Equal(new Vector3(-3, 1, -10), camera.transform.position);
    }

    [Fact]
    public void J29_MovingTrain_ShakesCameraStartsTrainAndStateIsKept()
    {
        // The command names the handler's object, Handler.
        var runner = Runner("title: Start\n---\n<<MovingTrain Handler>>\n===");
        var camera = Add<ProCamera2D>(Obj("Camera"));
        var background = Obj("WakeUpGhostTrainBackground");
        var train = Add<Animator>(background);
        var handler = Add<CinematicEventHandler>(Obj("Handler"), ("trainBackgroundAnimator", train));
        Run(runner);
        Seconds(0.5f);
        Assert.False(camera.enabled || train.GetBool("Moving"));
        // Half a second in, the camera is disabled and shaken slightly downward, and the train is
        // not moving yet.
        Assert.InRange(camera.transform.position.y, -0.01f, -0.004f);
        Seconds(1.6f);
        // About 2.1 s in, the train is moving, and that state is recorded.
        Assert.True(train.GetBool("Moving") && handler.CinematicState.GhostTrainMoving);
        Seconds(3.5f);
        Assert.True(camera.enabled);
        // About 5.6 s in, the camera is enabled again, resting at y = 0.01.
        Assert.Equal(0.01f, camera.transform.position.y, 4);
        // Animator bools reset while disabled; the train is set moving again on enable.
        background.SetActive(false);
        train.SetBool("Moving", false);
        background.SetActive(true);
        Assert.True(train.GetBool("Moving"));
    }

    [Fact]
    public void J29_Shake_JittersWithinStrengthThenDiesDownInPlace()
    {
        var camera = Add<ProCamera2D>(At("Camera", 3, 1)).transform;
        var commander = Add<YarnProCamCommander>(camera.gameObject);
        commander.Shake(new YarnProCamCommander.ShakeData { Strength = 0.5f });
        var jitter = Enumerable.Range(0, 20).Select(_ => { Frames(); return camera.position; }).ToList();
        // Over 20 frames the camera stays within 0.5 of (3, 1) on each axis and takes more than
        // one position.
        Assert.True(jitter.All(p => Mathf.Abs(p.x - 3) <= 0.5f && Mathf.Abs(p.y - 1) <= 0.5f) && jitter.Distinct().Count() > 1);
        commander.StopShake(0.5f);
        // StopShake clears IsShaking at once, while the camera eases back.
        Assert.False(commander.CurrentShakeData.IsShaking);
        Seconds(0.6f);
        // Within 0.6 s of the half-second stop, the camera is back at its starting position.
        Assert.True(Vector3.Distance(new Vector3(3, 1, 0), camera.position) < 0.0001f);
    }

    [Fact]
    public void J30_Cutscenes_PlayTrackAndHideGuiWhileLoaded()
    {
        // The command names the Animate object, Cutscene, and the take to play, intro.
        var runner = Runner("title: Start\n---\n<<playCutscene Cutscene intro>>\n===");
        var track = Add<M8.Animator.Animate>(Obj("Cutscene"));
        Add<CutsceneCaller>(track.gameObject);
        StandIn.RegisterAddressable("Train", StandIn.Asset(() => Obj("TrainCutscene")));
        var controller = Add<CutsceneController>(Obj("Cutscenes"));
        var hud = Add<CanvasGroup>(Obj("Hud"));
        Add<CutsceneGUIHider>(Obj("Hider"), ("canvasGroups", new List<CanvasGroup> { hud }));
        var logs = Logs();
        Run(runner);
        Assert.Equal("intro", track.LastPlayedTake);
        controller.LoadCutscene("Train");
        controller.LoadCutscene("Missing");
        Frames();
        // The loaded cutscene is parented under the controller, which is also the static instance.
        Assert.Same(controller.transform, controller.GetCurrentActiveCutscene().transform.parent);
        Assert.Same(controller, CutsceneController.Instance);
        Assert.Contains("Cutscene was null:Missing", logs);
        Seconds(0.3f);
        // Within 0.3 s of a cutscene loading, the HUD group has faded to alpha 0.
        Assert.Equal(0f, hud.alpha);
        controller.DestroyAllCutscenes();
        Frames();
        Assert.True(controller.GetCurrentActiveCutscene() == null && controller.transform.childCount == 0);
        Seconds(0.3f);
        // Once every cutscene is destroyed, the HUD fades back to full alpha.
        Assert.Equal(1f, hud.alpha);
    }

    [Fact]
    public void J31_VisualExtras()
    {
        // AnimationRandomStart: every animator of the object restarts its state at one shared random point.
        var rig = Obj("Rig");
        // The rig stays inactive until its animators and the component are added, so enabling it
        // runs the random start with everything in place.
        rig.SetActive(false);
        var (legs, arms) = (Add<Animator>(Obj("Legs", rig)), Add<Animator>(Obj("Arms", rig)));
        Add<AnimationRandomStart>(rig, ("animators", new List<Animator> { legs, arms }));
        rig.SetActive(true);
        var time = legs.GetCurrentAnimatorStateInfo(0).normalizedTime;
        Assert.InRange(time, 0f, 1f);
        Assert.Equal(time, arms.GetCurrentAnimatorStateInfo(0).normalizedTime);
        // PlatformController: the train is hidden beyond MaxDistance in the XY plane.
        var camera = Add<Camera>(Obj("Main", tag: "MainCamera"));
        var train = Obj("Train", At("Platform", 0));
        Add<PlatformController>(train.transform.parent.gameObject, ("train", train));
        camera.transform.position = new Vector3(30, 0, -10);
        Frames();
        // The camera is 30 units away in the XY plane, so the train is hidden.
        Assert.False(train.activeSelf);
        camera.transform.position = new Vector3(20, 15, -100);
        Frames();
        // Here the XY distance is √(20² + 15²) = 25 and the z of -100 is ignored, so the train
        // shows: MaxDistance lies between 25 and 30.
        Assert.True(train.activeSelf);
        // RectTransformExtensions: a centred world rect from size, scale and position.
        var a = (RectTransform)Obj("A").transform;
        (a.sizeDelta, a.localScale, a.position) = (new Vector2(100, 50), new Vector3(2, 2, 1), new Vector3(300, 200, 0));
        var b = (RectTransform)At("B", 400, 200).transform;
        b.sizeDelta = new Vector2(10, 10);
        // A 100 by 50 rect scaled by 2 is 200 by 100. Centred on (300, 200), it spans x 200–400
        // and y 150–250.
        Assert.Equal(new Rect(200, 150, 200, 100), a.WorldRect());
        // b spans x 395–405, which overlaps a's right edge.
        Assert.True(a.Overlaps(b));
        b.localScale = new Vector3(-1, 1, 1);
        // With a negative x scale, b overlaps only when the second argument is true.
        Assert.True(!a.Overlaps(b) && a.Overlaps(b, true));
        b.position = new Vector3(420, 200, 0);
        // At x = 420, b spans 415–425, beyond a's right edge at 400.
        Assert.False(a.Overlaps(b, true));
        // UIX.UpdateLayout walks the tree's layout parts and skips destroyed transforms.
        Add<ContentSizeFitter>(Obj("Row", a.gameObject));
        Object.Destroy(b.gameObject);
        UIX.UpdateLayout(a);
        UIX.UpdateLayout(b);
        // DialoguePanelFollower: x stays inside the canvas by half the panel's width; y is not clamped.
        camera.transform.position = new Vector3(0, 0, -10);
        var canvas = (RectTransform)Obj("DialogueCanvas").transform;
        canvas.sizeDelta = new Vector2(1920, 1080);
        var panel = (RectTransform)Obj("Panel", canvas.gameObject).transform;
        panel.sizeDelta = new Vector2(400, 100);
        var follower = Add<DialoguePanelFollower>(panel.gameObject, ("DialogueCanvas", canvas), ("RectOffset", new Vector2(0, 20)));
        var speaker = At("Speaker", 8, 10).transform;
        follower.SetTargetFollow(speaker);
        // The speaker at (8, 10) maps past the canvas's right side, so x is held at 1920 - 400/2 =
        // 1720, while y = 1640 is left beyond the canvas height.
        Assert.Equal(new Vector2(1720, 1640), panel.anchoredPosition);
        speaker.position = new Vector3(-8, 0, 0);
        Frames();
        // At the left edge, x is held at the panel's half width, 200.
        Assert.Equal(new Vector2(200, 560), panel.anchoredPosition);
        speaker.position = Vector3.zero;
        Frames();
        // The screen centre is (960, 540), and the 20-pixel offset gives y = 560.
        Assert.Equal(new Vector2(960, 560), panel.anchoredPosition);
        follower.WorldOffset = new Vector3(0, 1, 0);
        Frames();
        // A one-unit world offset raises the panel 108 pixels, from 560 to 668.
        Assert.Equal(new Vector2(960, 668), panel.anchoredPosition);
    }
}
