/*
 * These tests play the Game scene through its own scripts using a simulated engine. The
 * constructor seeds the random generator, registers and loads the scene, and caches the GameState,
 * UIController and SpawnTest it contains. Each test then moves time forward with Play, gives
 * simulated clicks and key releases, and checks scene objects, texts and menus. Time.timeScale,
 * SeatAllocator.instance and SoundController.instance are static, so they outlive a test. A test
 * must tick at least once before guests or menu settings exist.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Each test loads the example host's "Game" scene and plays it through the game's own scripts.
// The guests wait at z = 3 and leave 7 s after they start; a new group comes every 15 s.
public class GameTests
{
    /// <summary>
    /// The game state and menu controller of the loaded scene; the tests read and change their
    /// fields directly.
    /// </summary>
    readonly GameState state;
    readonly UIController ui;
    /// <summary>
    /// Owns the entrances (spawnPoints) and the parent that every spawned guest is placed under.
    /// </summary>
    readonly SpawnTest spawner;

    public GameTests()
    {
        // A fixed seed makes each run produce the same group sizes and features, so the counts
        // asserted below repeat.
        UnityEngine.Random.InitState(1);
        // timeScale is static and the pause tests set it to 0, so each test resets it to start
        // unpaused.
        Time.timeScale = 1;
        // The builder is registered under "Game" before LoadScene asks for that name.
        Engine.scenes["Game"] = GameScene.Build;
        SceneManager.LoadScene("Game");
        state = Object.FindObjectOfType<GameState>();
        ui = Object.FindObjectOfType<UIController>();
        spawner = Object.FindObjectOfType<SpawnTest>();
    }

    static void Play(float seconds)
    {
        // Time advances in fixed 0.05 s ticks, and the tick count is rounded to a whole number:
        // Play(2.5f) runs 50 ticks and Play(0.05f) runs one.
        for (int i = 0; i < Math.Round(seconds * 20); i++) Engine.Tick(0.05f);
    }

    // A click on the screen point over a world position: the player walks there.
    static void ClickOn(Vector3 position) => Input.SimulateMouseButtonDown(0, new Vector3(position.x, position.z, 0));

    [Fact]
    public void StartGivesEachFeatureAGreetingAndHidesPortraitAndMenus()
    {
        // A single tick runs the scene's start-up. Every one of the 8 presets then has its own
        // category and its own greeting.
        Play(0.05f);
        Assert.Equal(8, state.featurePresetInfo.Select(f => f.mod_category).Distinct().Count());
        Assert.Equal(8, state.featurePresetInfo.Select(f => f.greeting).Distinct().Count());
        Assert.False(state.Portrait.activeSelf || ui.pauseMenu.activeSelf || ui.gameOverMenu.activeSelf);
        Assert.Equal("Score: 0 Strikes: 0", state.scoreText.text + " " + state.strikeText.text);
        var sound = SoundController.instance;
        Assert.Equal(new[] { 1f, 1f, 1f }, new[] { sound.masterVolume, sound.musicVolume, sound.sfxVolume });
    }

    [Fact]
    public void GroupsArriveAndWalkToTheirEntrancesSpots()
    {
        Play(0.05f);
        var first = spawner.spawnParent.GetComponentsInChildren<Guest>();
        Assert.Equal(3, first.Length); // PerformanceScore is 1 before any attempt
        Play(3);
        // After 3 s, well short of the 15 s spawn interval, the same three guests are the only
        // ones present.
        Assert.Equal(first, spawner.spawnParent.GetComponentsInChildren<Guest>());
        // At least one entrance has every guest standing exactly on one of its first three child
        // spots.
        Assert.Contains(spawner.spawnPoints, entrance => first.All(guest =>
            Enumerable.Range(0, 3).Any(i => entrance.transform.GetChild(i).position.Equals(guest.transform.position))));
        state.AddFailInPerformance(); // failing, the next group is one guest
        // A total of 0.05 + 3 + 12.5 = 15.55 s passes the 15 s mark. After the failure, the second
        // group has exactly one new guest.
        Play(12.5f);
        Assert.Single(spawner.spawnParent.GetComponentsInChildren<Guest>().Except(first));
    }

    [Fact]
    public void Keys1To3SpawnThatManyGuestsAtOneEntrance()
    {
        Play(0.05f);
        foreach (var (key, count) in new[] { (KeyCode.Alpha1, 1), (KeyCode.Alpha2, 2), (KeyCode.Alpha3, 3) })
        {
            var before = spawner.spawnParent.GetComponentsInChildren<Guest>();
            // Each key is released, followed by one tick. Only guests absent from the earlier
            // snapshot count as spawned.
            Input.SimulateKeyUp(key);
            Play(0.05f);
            var spawned = spawner.spawnParent.GetComponentsInChildren<Guest>().Except(before).ToList();
            Assert.Equal(count, spawned.Count);
            // All the new guests appear within 0.5 units of one entrance.
            Assert.Contains(spawner.spawnPoints, entrance => spawned.All(g => (g.transform.position - entrance.transform.position).magnitude < 0.5f));
        }
    }

    [Fact]
    public void AClickOnTheFloorSendsThePlayerAndTheGoToPointAgentThere()
    {
        Play(0.05f);
        var player = Object.FindObjectOfType<Player>();
        var walker = Object.FindObjectOfType<GoToPoint>();
        var icon = Object.FindObjectOfType<IconTest>().icon;
        // Screen point (3, -8) falls on world point (3, 0, -8), because screen x and y map to
        // world x and z.
        Input.SimulateMouseButtonDown(0, new Vector3(3, -8, 0));
        Play(3);
        var point = new Vector3(3, 0, -8);
        Func<Vector3[]> positions = () => new[] { player.transform.position, player.marker.transform.position, walker.transform.position, walker.marker.transform.position };
        // After 3 s the player, the GoToPoint agent and both of their markers have reached the
        // clicked point. The icon sits at the screen position.
        Assert.Equal(new[] { point, point, point, point }, positions());
        Assert.Equal(new Vector3(3, -8, 0), icon.transform.position);
        // A second click at screen (30, 30) is expected to leave all four positions as they were.
        Input.SimulateMouseButtonDown(0, new Vector3(30, 30, 0));
        Play(1);
        Assert.Equal(new[] { point, point, point, point }, positions());
    }

    [Fact]
    public void WalkingIntoAWaitingGuestOpensItsPortraitUnlessCollisionsAreOff()
    {
        state.AddFailInPerformance(); // failing, groups are one guest
        Play(3);
        var guest = Object.FindObjectOfType<Guest>();
        var player = Object.FindObjectOfType<Player>();
        // With collisions off, walking onto the guest does not open the portrait.
        player.DisableCollisions();
        ClickOn(guest.transform.position);
        Play(2.5f);
        Assert.False(state.Portrait.activeSelf);
        // Turning collisions back on is enough: a single tick later the portrait opens, with no
        // further click needed.
        player.EnableCollisions();
        Play(0.05f);
        Assert.True(state.Portrait.activeSelf);
        Assert.Same(guest.Body, state.Body.sprite);
        // The portrait shows the guest's body and its active mod sprites in order. The
        // interactable buttons carry exactly the guest's correct greetings.
        Assert.Equal(guest.modsSprites, state.Mods.Where(m => m.gameObject.activeSelf).Select(m => m.sprite));
        Assert.Equal(guest.CorrectGreetings(), Enumerable.Range(0, 8).Where(i => state.greetingMenuButtons[i].interactable).Select(i => state.greetingMenuText[i].text));
    }

    [Fact]
    public void ARightGreetingScoresAndSeatsTheGuestUntilLeaveTime()
    {
        state.AddFailInPerformance();
        Play(3);
        var guest = Object.FindObjectOfType<Guest>();
        ClickOn(guest.transform.position);
        Play(2.5f);
        state.greetingMenuButtons.Single(b => b.interactable).onClick.Invoke();
        Assert.Equal("Score: 1", state.scoreText.text);
        Assert.Single(spawner.spawnParent.GetComponentsInChildren<Guest>(), g => !g.greeted); // the next group at once
        // Six seconds after greeting, the guest sits on chair 0.
        Play(6);
        Assert.Equal(SeatAllocator.instance.chairs[0].transform.position, guest.transform.position);
        // After 4.5 s more the guest has left and freed chair 0, so the next AssignSeat gets 0
        // again.
        Play(4.5f);
        Assert.Equal(0, SeatAllocator.instance.AssignSeat());
    }

    [Fact]
    public void AWrongGreetingIsOneStrikeAndTheGuestLeaves()
    {
        state.AddFailInPerformance();
        state.Chance2Mod = state.Chance3Mod = 0; // guests with one feature
        Play(3);
        state.noGreetings = 2; // the player knows two greetings and has used both
        state.greetedMods.AddRange(Enumerable.Range(0, 8));
        var guest = Object.FindObjectOfType<Guest>();
        ClickOn(guest.transform.position);
        Play(2.5f);
        // The one interactable button whose text is not among the guest's correct greetings is
        // chosen.
        state.greetingMenuButtons[Enumerable.Range(0, 8).Single(i => state.greetingMenuButtons[i].interactable
            && !guest.CorrectGreetings().Contains(state.greetingMenuText[i].text))].onClick.Invoke();
        Assert.Equal("Strikes: 1", state.strikeText.text);
        Play(6);
        // Unity's overloaded == returns true for a destroyed object, which shows that the guest
        // has left.
        Assert.True(guest == null);
        Assert.Equal(1u, state.strikes);
    }

    [Fact]
    public void AGuestLeftWaitingPastGreetTimeLeavesAsAStrike()
    {
        state.AddFailInPerformance();
        Play(3);
        var guest = Object.FindObjectOfType<Guest>();
        // Waiting 10 s goes past greet time. The guest leaves without a greeting and adds a
        // strike.
        Play(10);
        Assert.True(guest == null);
        Assert.Equal("Strikes: 1", state.strikeText.text);
    }

    [Fact]
    public void AfterGreetingsTillNewGreetingsTheNextGuestBringsTheNextGreeting()
    {
        state.AddFailInPerformance();
        state.Chance2Mod = state.Chance3Mod = 0;
        Play(0.05f);
        Guest guest = null;
        // The loop runs greetingsTillNewList[0] + 1 times. Each pass greets the guest met in the
        // previous pass, waits for the next single-guest group, and walks to its one ungreeted
        // guest.
        for (int met = 0; met <= state.greetingsTillNewList[0]; met++)
        {
            if (guest != null) state.greetingMenuButtons.Single(b => b.interactable).onClick.Invoke();
            Play(3);
            guest = spawner.spawnParent.GetComponentsInChildren<Guest>().Single(g => !g.greeted);
            ClickOn(guest.transform.position);
            Play(3); // from one end of the line to the other
        }
        var button = state.greetingMenuButtons.Single(b => b.interactable);
        // After that many greetings, the only greeting on offer is the second preset's.
        Assert.Equal(state.featurePresetInfo[1].greeting, state.greetingMenuText[state.greetingMenuButtons.IndexOf(button)].text);
        // The portrait shows one active mod per feature of the guest.
        Assert.Equal(guest.modsInfo.Count, state.Mods.Count(m => m.gameObject.activeSelf));
    }

    [Fact]
    public void TheNextGreetingComesAlsoWhenTwoGuestsWereMetBeforeEitherWasGreeted()
    {
        // A greet time of 30 s keeps the group from leaving while the three guests are met one by
        // one.
        state.greetTime = 30;
        Play(3);
        var group = spawner.spawnParent.GetComponentsInChildren<Guest>();
        Action<Guest, bool> meet = (guest, greet) =>
        {
            ClickOn(guest.transform.position);
            Play(3);
            if (greet) state.greetingMenuButtons.Single(b => b.interactable).onClick.Invoke();
        };
        meet(group[1], true); // the countdown goes from 2 to 1
        meet(group[0], true); // group[2] waits on the same spot: both are met, one is greeted: 0
        // The player is walked to world (3, 0, 3), on the line where guests wait, before the last
        // guest of the group is met.
        Input.SimulateMouseButtonDown(0, new Vector3(3, 3, 0));
        Play(1);
        meet(group.Single(g => !g.greeted), true); // past 0
        Play(3);
        meet(spawner.spawnParent.GetComponentsInChildren<Guest>().First(g => !g.greeted), false);
        // Going past 0 unlocked the second greeting, even though the countdown passed through a
        // meeting with two guests.
        Assert.Equal(2, state.noGreetings);
    }

    [Fact]
    public void FiveStrikesShowTheGameOverMenu()
    {
        Play(0.05f);
        Input.SimulateKeyUp(KeyCode.Alpha2); // with the first group, five guests left waiting
        Play(13);
        Assert.Equal("Strikes: 5", state.strikeText.text);
        // At five strikes the game-over menu opens.
        Assert.True(ui.gameOverMenu.activeSelf);
    }

    [Fact]
    public void EscapePausesAndResumes()
    {
        Play(0.05f);
        Input.SimulateKeyUp(KeyCode.Escape);
        Play(0.05f);
        Assert.True(ui.pauseMenu.activeSelf);
        // Pausing sets timeScale to 0, and resuming brings it back to 1.
        Assert.Equal(0, Time.timeScale);
        Input.SimulateKeyUp(KeyCode.Escape);
        Play(0.05f);
        Assert.False(ui.pauseMenu.activeSelf);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void EachSliderSetsItsMixerValue()
    {
        Play(0.05f);
        // Each slider value is remapped linearly from 0..1 to -20..0: 0.5 gives -10, 0.25 gives
        // -15 and 1 gives 0.
        ui.masterSlider.value = 0.5f;
        ui.musicSlider.value = 0.25f;
        ui.SFXSlider.value = 1;
        var mixer = SoundController.instance.mixer;
        mixer.GetFloat("Master_Vol", out var master);
        mixer.GetFloat("Music_Vol", out var music);
        mixer.GetFloat("SFX_Vol", out var sfx);
        Assert.Equal(new[] { -10f, -15f, 0f }, new[] { master, music, sfx });
    }

    [Fact]
    public void ResumePlaysTheClickAndResumes()
    {
        Play(0.05f);
        Input.SimulateKeyUp(KeyCode.Escape);
        Play(0.05f);
        // Standard error is captured because the sound call writes its message there. It is
        // restored before the assertions run.
        var log = new StringWriter();
        var standardError = Console.Error;
        Console.SetError(log);
        ui.pauseMenu.GetComponentsInChildren<Button>().First(b => b.gameObject.name == "Resume").onClick.Invoke();
        Console.SetError(standardError);
        Assert.Contains("Sound plays click", log.ToString());
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void RestartLoadsANewGameAndAnUnknownSceneChangesNothing()
    {
        Play(0.05f);
        var seats = SeatAllocator.instance;
        var sound = SoundController.instance;
        ui.GameOver();
        // The restart happens while the game is paused, so the assertion on timeScale shows that
        // restarting resets it to 1.
        ui.ToggleMenu(); // paused
        ui.gameOverMenu.GetComponentsInChildren<Button>().First(b => b.gameObject.name == "Restart").onClick.Invoke();
        Play(0.05f);
        Assert.Equal(1, Time.timeScale);
        var restarted = Object.FindObjectOfType<GameState>();
        Assert.NotSame(state, restarted);
        Assert.Equal("Score: 0", restarted.scoreText.text);
        // Restarting replaces the seat and sound singletons with new, non-null instances.
        Assert.False(SeatAllocator.instance == null || SeatAllocator.instance == seats);
        Assert.False(SoundController.instance == null || SoundController.instance == sound);
        // Loading a scene name that was never registered leaves the current GameState in place.
        ui.LoadLevel("Nowhere");
        Assert.Same(restarted, Object.FindObjectOfType<GameState>());
    }

    [Fact]
    public void QuitQuitsTheApplication()
    {
        Play(0.05f);
        bool quit = false;
        Action onQuit = () => quit = true;
        // Application.quitting is a static event, so the handler is removed again before the
        // assertion.
        Application.quitting += onQuit;
        ui.GameOver();
        ui.gameOverMenu.GetComponentsInChildren<Button>().First(b => b.gameObject.name == "Quit").onClick.Invoke();
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void PerformanceScoreComparesTheSuccessRateWithTheCurve()
    {
        // With no attempts the score is 1.
        Assert.Equal(1f, state.PerformanceScore()); // no attempts
        state.noAttemptedInPeriod = 4;
        state.noSuccessInPeriod = 1;
        // One success in 4 attempts, a rate of 0.25, scores 0.
        Assert.Equal(0f, state.PerformanceScore());
        state.noSuccessInPeriod = 3;
        float required = state.successRateRequiredByAttempts.Evaluate(4);
        // With 3 of 4 the rate 0.75 is measured against the curve's requirement r at 4 attempts,
        // scaled by (0.75 - r) / (1 - r). The result is compared to 5 decimal places.
        Assert.Equal((0.75f - required) / (1 - required), state.PerformanceScore(), 5);
    }

    [Fact]
    public void RemapMapsOneRangeOntoAnother()
    {
        // -20 is halfway through -40..0, so it maps to 0.5 in 0..1. Likewise 0.25 in 0..1 maps to
        // -15 in -20..0.
        Assert.Equal(0.5f, (-20f).Remap(-40, 0, 0, 1));
        Assert.Equal(-15f, 0.25f.Remap(0, 1, -20, 0));
    }

    [Fact]
    public void WithAllSeatsTakenAGuestGreetedRightlyStaysWhereItIs()
    {
        state.AddFailInPerformance();
        Play(3);
        var seats = SeatAllocator.instance;
        // Four chairs are handed out as 0 to 3. A fifth request gets -1, and AssignSeatPosition
        // returns null once all are taken.
        Assert.Equal(new[] { 0, 1, 2, 3, -1 }, Enumerable.Range(0, 5).Select(_ => seats.AssignSeat()).ToArray());
        Assert.Null(seats.AssignSeatPosition());
        // Unassigning -1 frees no chair, so the next request still gets -1.
        seats.UnAssignSeat(-1);
        Assert.Equal(-1, seats.AssignSeat());
        var guest = Object.FindObjectOfType<Guest>();
        var position = guest.transform.position;
        ClickOn(position);
        Play(2.5f);
        state.greetingMenuButtons.Single(b => b.interactable).onClick.Invoke();
        Play(3);
        Assert.False(state.Portrait.activeSelf);
        // A rightly greeted guest with no seat available closes the portrait and stays on its
        // spot.
        Assert.Equal(position, guest.transform.position);
    }
}
