// Builds the "Game" scene in code, as Unity would load it from the scene file (which is not written):
// the objects, components and fields that the scripts look for, art as blank Sprites that have names.
// Seen from above: guests come in at the top (z = 8), wait at z = 3, sit at z = -10 and leave at the sides.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Build makes every object with At or Make and then fills the scripts' fields with objects it has
/// just made, so a field is only wired once its target exists. SceneManager.LoadScene calls it
/// after Engine.Clear, so each load starts from an empty scene.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Both the floor's layer and the player's ray mask (1 &lt;&lt; 8 = 256) come from this value,
    /// so the player's rays still hit the floor if it changes.
    /// </summary>
    const int FloorLayer = 8;

    /// <summary>
    /// SpriteModsN takes Features[N - 1] and the Nth greeting icon takes Features[N - 1] + "Icon",
    /// so this order pairs each feature with its icon.
    /// </summary>
    static readonly string[] Features = { "Hat", "Glasses", "Beard", "Scarf", "Earring", "Bowtie", "Monocle", "Flower" };

    // The mixer's exposed volumes that SoundController sets.
    public static readonly string[] Volumes = { "Master_Vol", "Music_Vol", "SFX_Vol" };

    public static void Build()
    {
        var camera = Make<Camera>("Main Camera", 0, 0);
        // Screen rays start at the camera's height of 20 and point down, so a hit on the floor's
        // top at y = 0 lies 20 units below the ray's start.
        camera.transform.position = new Vector3(0, 20, 0);
        // Camera.main finds the camera by this tag.
        camera.gameObject.tag = "MainCamera";
        var floor = Make<BoxCollider>("Floor", 0, 0);
        // Zero height puts the box's top at y = 0, and a click lands only when x and z are between
        // -20 and 20, so "click 25 0" misses.
        floor.size = new Vector3(40, 0, 40);
        floor.gameObject.layer = FloorLayer;

        var state = Make<GameState>("GameState", 0, 0);
        state.scoreText = Make<Text>("Score", 0, 0);
        state.strikeText = Make<Text>("Strikes", 0, 0);
        state.greetings.AddRange(new[] { "Good evening", "Welcome", "Hello there", "Greetings", "How do you do", "Bonjour", "Howdy", "Salutations" });
        state.greetingsTillNewList.AddRange(new[] { 2, 3, 4 });
        // The curve is straight between its keys: 5 gives 0.5 + 0.3 * 5 / 10 = 0.65, and anything
        // past 10 gives 0.8.
        state.successRateRequiredByAttempts = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(10, 0.8f));
        // Each list holds one blank sprite, and its name is all that Show prints.
        state.Sprite00Body = Sprites("Body");
        state.Sprite01Suit = Sprites("Suit");
        state.Sprite02Eyes = Sprites("Eyes");
        state.Sprite03Hair = Sprites("Hair");
        state.SpriteMods1 = Sprites(Features[0]);
        state.SpriteMods2 = Sprites(Features[1]);
        state.SpriteMods3 = Sprites(Features[2]);
        state.SpriteMods4 = Sprites(Features[3]);
        state.SpriteMods5 = Sprites(Features[4]);
        state.SpriteMods6 = Sprites(Features[5]);
        state.SpriteMods7 = Sprites(Features[6]);
        state.SpriteMods8 = Sprites(Features[7]);
        state.Portrait = At("Portrait", 0, 0);
        state.Body = Make<Image>("Body", 0, 0, state.Portrait);
        state.Suit = Make<Image>("Suit", 0, 0, state.Portrait);
        state.Eyes = Make<Image>("Eyes", 0, 0, state.Portrait);
        state.Hair = Make<Image>("Hair", 0, 0, state.Portrait);
        // These are three feature slots under the portrait, and Show lists only those whose object
        // is active.
        for (int i = 1; i <= 3; i++) state.Mods.Add(Make<Image>("Mod" + i, 0, 0, state.Portrait));
        for (int i = 1; i <= 8; i++)
        {
            var button = Make<Button>("Greeting" + i, 0, 0);
            // Buttons start unclickable, and while this stays false the host's "greet N" on button
            // N - 1 only prints a refusal.
            button.interactable = false;
            state.greetingMenuButtons.Add(button);
            state.greetingMenuText.Add(Make<Text>("Label", 0, 0, button.gameObject));
            state.ModUIImages.Add(Make<Image>("ModIcon" + i, 0, 0));
            // i runs from 1 to 8, so Features[i - 1] covers all eight names and ModUISprites ends
            // with eight icon sprites in Features order.
            state.ModUISprites.AddRange(Sprites(Features[i - 1] + "Icon"));
        }

        var prefabs = At("Prefabs", 0, 0);
        // The template and its children are inactive in the hierarchy, so Engine.Tick never wakes,
        // starts, updates or moves them. Instantiate copies the Guest object, whose own flag is
        // true, without a parent, so each clone is active.
        prefabs.SetActive(false);
        var guest = Make<Guest>("Guest", 0, 0, prefabs);
        guest.anim = guest.gameObject.AddComponent<Animator>();
        guest.gameObject.AddComponent<NavMeshAgent>();
        // This box is a trigger, so the engine reports its overlaps with the exits' and the
        // player's boxes.
        guest.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        // It is a child of the template, so each Instantiate copies it along.
        At("WaitingBar", 0, 0, guest.gameObject);

        var spawner = Make<SpawnTest>("Spawner", 0, 0);
        spawner.spawnParent = At("Guests", 0, 0);
        spawner.guestPrefab = guest.gameObject;
        // The left entrance at (-8, 8) gets spots at x -5, -3 and -1, and the right one at (8, 8)
        // gets 1, 3 and 5, all at z = 3, two units apart.
        spawner.spawnPoints = new[] { Entrance("EntranceLeft", -8, -5), Entrance("EntranceRight", 8, 1) };
        // At 20 frames a second, 15 seconds is 300 frames between groups.
        spawner.gameObject.AddComponent<CharacterSpawner>().spawnDelay = 15;

        var seats = Make<SeatAllocator>("Seats", 0, 0);
        // Four chairs sit in a row at z = -10, four units apart.
        seats.chairs = new[] { -6, -2, 2, 6 }.Select(x => At("Chair", x, -10)).ToArray();
        seats.exitPositions = new[] { At("ExitLeft", -10, -6), At("ExitRight", 10, -6) };
        foreach (var exit in seats.exitPositions)
        {
            // Each exit has a trigger box 2 wide, so a guest's 1-unit box touches it when their
            // centres are within (2 + 1) / 2 = 1.5 on every axis. For the right exit that means x
            // from 8.5 to 11.5.
            exit.tag = "Death";
            var box = exit.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(2, 2, 2);
        }

        var player = Make<Player>("Player", 0, -1);
        player.gameObject.tag = "Player";
        player.marker = At("PlayerMarker", 0, -1);
        // The mask keeps only bit 8, the floor's layer, so the player's rays pass through the
        // other boxes, which all stay on layer 0.
        player.layer = 1 << FloorLayer;
        player.gameObject.AddComponent<BoxCollider>();
        player.gameObject.AddComponent<Rigidbody>();
        player.gameObject.AddComponent<Animator>();
        player.gameObject.AddComponent<NavMeshAgent>();

        var walker = Make<GoToPoint>("Walker", 0, -14);
        walker.navmesh = walker.gameObject.AddComponent<NavMeshAgent>();
        walker.marker = At("WalkerMarker", 0, -14);
        Make<IconTest>("IconTest", 0, 0).icon = Make<Image>("Icon", 0, 0);

        var ui = Make<UIController>("UI", 0, 0);
        ui.pauseMenu = At("PauseMenu", 0, 0);
        ui.gameOverMenu = At("GameOverMenu", 0, 0);
        // MenuButton adds the click sound before these actions, so the sound plays first.
        MenuButton("Resume", ui.pauseMenu, ui.ToggleMenu);
        MenuButton("Quit", ui.pauseMenu, ui.Quit);
        ui.masterSlider = Make<Slider>("Master", 0, 0, ui.pauseMenu);
        ui.masterSlider.onValueChanged.AddListener(ui.SetMasterVolume);
        ui.musicSlider = Make<Slider>("Music", 0, 0, ui.pauseMenu);
        ui.musicSlider.onValueChanged.AddListener(ui.SetMusicVolume);
        ui.SFXSlider = Make<Slider>("SFX", 0, 0, ui.pauseMenu);
        ui.SFXSlider.onValueChanged.AddListener(ui.SetSFXVolume);
        // A press runs three listeners in this order: the click sound, ui.Restart, then
        // ui.LoadLevel("Game").
        MenuButton("Restart", ui.gameOverMenu, ui.Restart, () => ui.LoadLevel("Game"));
        MenuButton("Quit", ui.gameOverMenu, ui.Quit);

        var sound = Make<SoundController>("Sound", 0, 0);
        sound.mixer = new AudioMixer();
        // Setting each name here makes GetFloat find it, so Show can print a value instead of
        // "unset".
        foreach (var volume in Volumes) sound.mixer.SetFloat(volume, 0);
        sound.gameObject.AddComponent<AudioSource>();
        sound.gameObject.AddComponent<AudioSource>();
        // The clip is named click and sits at index 0, matching Config.soundEffects, which maps
        // "click" to 0.
        sound.audio = new[] { new AudioClip { name = "click" } };
    }

    /// <summary>
    /// The position is set before the parent, and the parent setter keeps the world position. A
    /// Spot at (-5, 3) under an entrance at (-8, 8) therefore gets the local offset (3, 0, -5).
    /// </summary>
    static GameObject At(string name, float x, float z, GameObject parent = null)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = new Vector3(x, 0, z);
        if (parent != null) gameObject.transform.parent = parent.transform;
        return gameObject;
    }

    /// <summary>
    /// Creates the object with At, adds one T to it and returns that component.
    /// </summary>
    static T Make<T>(string name, float x, float z, GameObject parent = null) where T : Component, new() =>
        At(name, x, z, parent).AddComponent<T>();

    static List<Sprite> Sprites(string name) => new List<Sprite> { new Sprite { name = name } };

    // An entrance at the top, with three spots in a row where its guests wait.
    static GameObject Entrance(string name, float x, float firstSpotX)
    {
        var entrance = At(name, x, 8);
        // Spots are children, so they keep their world places and can be found under their
        // entrance.
        for (int i = 0; i < 3; i++) At("Spot", firstSpotX + 2 * i, 3, entrance);
        return entrance;
    }

    // Every menu button also plays the click.
    static void MenuButton(string name, GameObject menu, params UnityAction[] actions)
    {
        var button = Make<Button>(name, 0, 0, menu);
        button.onClick.AddListener(() => SoundController.instance.PlayOneShot("click"));
        foreach (var action in actions) button.onClick.AddListener(action);
    }
}
