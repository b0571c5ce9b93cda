/*
 * Runs the greeting game: it keeps score, strikes, the pool of greeting-and-category pairs, and a
 * rolling success rate. Start gives each sprite-mod category one greeting and shuffles the result.
 * Only the first noGreetings entries are in play, and one more is unlocked each time
 * greetingsTillNew runs out. When a guest touches the player, BeginNewGreeting builds the guest's
 * look and mods and fills the portrait and buttons. A button click reaches GreetingSelected, which
 * scores the answer, tells SeatAllocator.instance.targetGuest the result, and closes the greeting
 * through EndGreeting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameState : MonoBehaviour {
  public Text scoreText;
  /// <summary>
  /// Update compares strikes against this every frame and calls UIController.GameOver while strikes
  /// are at or above it.
  /// </summary>
  public uint strikesTillGameOver = 5;
  public Text strikeText;
  public List<string> greetings;
  public List<string> failureMessages;
  public GameObject characterSpawnLocation;

  public List<Button> greetingMenuButtons;
  public List<Text> greetingMenuText;

  /// <summary>
  /// Count of entries from the front of featurePresetInfo that are in play. It starts at 1 and
  /// grows by one in BeginNewGreeting, up to TotalNoMods.
  /// </summary>
  [HideInInspector] public int noGreetings = 1;
  /// <summary>
  /// Successive countdown lengths between unlocks. Start reads index 0, so the list needs at least
  /// one entry, and once the index passes the end it stays on the last entry.
  /// </summary>
  public List<int> greetingsTillNewList;
  [HideInInspector] public int greetingsAttempted = 0;
  [HideInInspector] public uint score = 0;
  [HideInInspector] public uint strikes = 0;
  [HideInInspector] public Guest currentCharacter;

  public List<FeatureInfo> featurePresetInfo;
  private int greetingsTillNew_idx;
  /// <summary>
  /// Decremented on each GreetingSelected; the next unseen guest checks it to decide whether to
  /// unlock a new entry.
  /// </summary>
  [HideInInspector] public int greetingsTillNew;

  public float greetTime = 5.0f;
  public float leaveTime = 10.0f;

  /// <summary>
  /// RandomMods draws r in [0,1]. With these defaults, r below 1-0.3-0.5=0.2 gives one mod, below
  /// 0.7 gives two, and anything else gives three.
  /// </summary>
  public float Chance3Mod = 0.3f;
  public float Chance2Mod = 0.5f;

  public List<Sprite> Sprite00Body  ;
  public List<Sprite> Sprite01Suit  ;
  public List<Sprite> Sprite02Eyes  ;
  public List<Sprite> Sprite03Hair  ;
  public GameObject Portrait;
  public Image      Body ;
  public Image      Suit ;
  public Image      Eyes ;
  public Image      Hair ;
  public List<Image> Mods;
  public List<Sprite> SpriteMods1;
  public List<Sprite> SpriteMods2;
  public List<Sprite> SpriteMods3;
  public List<Sprite> SpriteMods4;
  public List<Sprite> SpriteMods5;
  public List<Sprite> SpriteMods6;
  public List<Sprite> SpriteMods7;
  public List<Sprite> SpriteMods8;

  /// <summary>
  /// Distinct categories the player has answered with; DoCharacter uses it to find an in-play entry
  /// not yet answered.
  /// </summary>
  [HideInInspector]
  public List<int> greetedMods = new List<int>();

  private CharacterSpawner characterSpawner;
  private SpawnTest spawnTester;

  /// <summary>
  /// Sliding-window counters: each increment schedules its own decrement performancePeriod seconds
  /// later through Invoke.
  /// </summary>
  public int noAttemptedInPeriod;
  public int noSuccessInPeriod;
  public float performancePeriod = 20f;
  public AnimationCurve successRateRequiredByAttempts;

  public List<Image> ModUIImages;
  public List<Sprite> ModUISprites;

  /// <summary>
  /// Maps the success rate above the curve's required rate onto 0..1. For example, 3 of 4 against a
  /// required 0.5 gives (0.75-0.5)/0.5 = 0.5. A rate at or below the required rate gives 0, and no
  /// attempts counts as a rate of 1.
  /// </summary>
  public float PerformanceScore() {
    var now_rate =
      noAttemptedInPeriod != 0 ? (float)noSuccessInPeriod / noAttemptedInPeriod : 1f;
    float required_rate = successRateRequiredByAttempts.Evaluate(noAttemptedInPeriod);
    return Math.Max(0f, (now_rate - required_rate) / (1f - required_rate));
  }

  /// <summary>
  /// A failure counts only as an attempt, so its timed removal lowers only the attempt count.
  /// </summary>
  public void AddFailInPerformance() {
    this.noAttemptedInPeriod ++;
    Invoke("RemoveFailInPerformance", performancePeriod);
  }

  public void RemoveFailInPerformance() {
    this.noAttemptedInPeriod --;
  }

  /// <summary>
  /// A success counts as both a success and an attempt; RemoveSuccessInPerformance undoes both
  /// together.
  /// </summary>
  public void AddSuccessInPerformance() {
    this.noSuccessInPeriod ++;
    this.noAttemptedInPeriod ++;
    Invoke("RemoveSuccessInPerformance", performancePeriod);
  }

  public void RemoveSuccessInPerformance() {
    this.noSuccessInPeriod --;
    this.noAttemptedInPeriod --;
  }

  /// <summary>
  /// Returns a shuffled copy and leaves the input list unchanged. Each position i swaps with a
  /// random index in [i, Count), because Random.Range excludes the integer maximum.
  /// </summary>
  public List<T> ListShuffle<T>(List<T> list) {
    var shuffled = new List<T>(list);
    for (int i_a = 0; i_a < shuffled.Count; i_a++) {
      T tmp = shuffled[i_a];
      int i_b = UnityEngine.Random.Range(i_a, list.Count);
      shuffled[i_a] = shuffled[i_b];
      shuffled[i_b] = tmp;
    }
    return shuffled;
  }

  /// <summary>
  /// Builds a new list on every call; the index into it is a FeatureInfo's mod_category, and it
  /// always holds eight category lists.
  /// </summary>
  public List<List<Sprite>> SpriteModsByCategories() {
    List<List<Sprite>> l = new List<List<Sprite>>();
    l.Add(this.SpriteMods1);
    l.Add(this.SpriteMods2);
    l.Add(this.SpriteMods3);
    l.Add(this.SpriteMods4);
    l.Add(this.SpriteMods5);
    l.Add(this.SpriteMods6);
    l.Add(this.SpriteMods7);
    l.Add(this.SpriteMods8);
    return l;
  }

  /// <summary>
  /// Number of entries built in Start, which is the cap on noGreetings.
  /// </summary>
  public int TotalNoMods() {
    return featurePresetInfo.Count;
  }

  void updateScores() {
    scoreText.text = string.Format("Score: {0}", score);
    strikeText.text = string.Format("Strikes: {0}", strikes);
  }

  void Awake() {
    spawnTester = FindObjectOfType<SpawnTest>();
    characterSpawner = FindObjectOfType<CharacterSpawner>();
  }

  void Start() {
    // Assigns the shuffled UI sprites to the images in order, so ModUIImages needs at least as
    // many entries as ModUISprites.
    var UIPresets = this.ListShuffle(ModUISprites);
    for (int i = 0; i < UIPresets.Count; i++) {
      ModUIImages[i].sprite = UIPresets[i];
    }
    updateScores();
    // Greetings are drawn from this copy without repeats; once it is empty, they are drawn from
    // the full list with repeats. With 5 greetings and 8 categories, for example, the last three
    // entries may reuse greetings.
    List<string> some_greetings = new List<string>(greetings);

    featurePresetInfo = new List<FeatureInfo>();
    for (int i = 0; i < this.SpriteModsByCategories().Count; i++) {
      string greeting;
      if (some_greetings.Any()) {
        int idx = UnityEngine.Random.Range(0, some_greetings.Count);
        greeting = some_greetings[idx];
        some_greetings.RemoveAt(idx);
      } else {
        greeting = greetings[UnityEngine.Random.Range(0, greetings.Count)];
      }
      var info = new FeatureInfo();
      info.greeting = greeting;
      // Every entry gets a different category, which RandomMods relies on to end its retry loop.
      info.mod_category = i;
      featurePresetInfo.Add(info);
    }
    // Shuffled so the order in which categories unlock is random; entry 0 is the one in play from
    // the start.
    featurePresetInfo = this.ListShuffle(featurePresetInfo);
    greetingsTillNew = greetingsTillNewList[greetingsTillNew_idx];
    Portrait.SetActive(false);
  }

  /// <summary>
  /// The last element of this range is the most recently unlocked entry.
  /// </summary>
  List<FeatureInfo> CurrentFeatureInfos() {
    return featurePresetInfo.GetRange(0, noGreetings);
  }

  /// <summary>
  /// Guest.OnDestroy calls this for guests that were never greeted.
  /// </summary>
  public void GuestLeftWithoutGreet() {
    strikes++;
    AddFailInPerformance();
    updateScores();
  }

  // guest cancelled greeting without greeting - either cancelled
  // or walked away
  public void EndGreeting() {
    // Hides the portrait, clears currentCharacter and disables every greeting button.
    Portrait.SetActive(false);
    CleanupNewIndicator();
    currentCharacter = null;
    for (int i = 0; i < greetingMenuButtons.Count; i++) {
      greetingMenuButtons[i].interactable = false;
    }
  }

  /// <summary>
  /// The answer is correct when the chosen entry equals, by ==, one of currentCharacter's mods.
  /// currentCharacter is set in CreatePortrait, not taken from the guest argument.
  /// </summary>
  public void GreetingSelected(Guest guest, FeatureInfo greeting) {
    greetedMods.Add(greeting.mod_category);
    greetedMods = greetedMods.Distinct().ToList();
    
    Debug.Log(greeting);
    guest.greeted = true;
    bool match = currentCharacter.modsInfo.Any(x => x == greeting);
    // if not found, also strike
    if (match) {
      Debug.Log("correct"); 
      score++;
      AddSuccessInPerformance();
      updateScores();
      SeatAllocator.instance.targetGuest.GreetedCorrectly();
    } else {
      Debug.Log("bad");
      strikes++;
      AddFailInPerformance();
      updateScores();
      SeatAllocator.instance.targetGuest.GreetedIncorrectly();
    }
    IndicateSuccess(match, greeting.greeting);
    greetingsAttempted++;
    // The next unseen guest in BeginNewGreeting reads this countdown.
    greetingsTillNew--;

    // this is probably pretty jank
    var notGreeted = spawnTester.spawnParent.GetComponentsInChildren<Guest>().Any(x => !x.greeted);
    // Once every Guest under the spawn parent has been greeted, the spawner's pending invokes are
    // cancelled and SpawnAndReset is called.
    if (!notGreeted) {
      characterSpawner.CancelInvoke();
      characterSpawner.SpawnAndReset();
    }
    EndGreeting();
  }

  public void IndicateSuccess(bool success, string greetingChosen) {
  }

  private void CleanupSuccessIndicator() {
  }

  /// <summary>
  /// A guest's look and mods are generated only on first touch; later touches redraw the stored
  /// guest through DoCharacter.
  /// </summary>
  public void BeginNewGreeting(Guest guest) {
    if (!guest.seen) {
      guest.seen = true;
      bool needReset = greetingsTillNew <= 0;
      // With greetingsTillNewList {3,5}, one entry is in play with a countdown of 3. After three
      // selections, the next unseen guest unlocks a second entry and the countdown becomes 5, and
      // 5 is reused after the list ends.
      if (needReset && noGreetings != TotalNoMods()) {
          ++greetingsTillNew_idx;
          ++noGreetings;

          if (greetingsTillNew_idx >= greetingsTillNewList.Count) {
            greetingsTillNew_idx = greetingsTillNewList.Count - 1;
          }
          greetingsTillNew = greetingsTillNewList[greetingsTillNew_idx];
          DoCharacterWithNewGreeting(guest);
      } else {
        var firstGreeting = featurePresetInfo[
          UnityEngine.Random.Range(0, noGreetings)
        ];
        guest.Body = Sprite00Body[UnityEngine.Random.Range(0, Sprite00Body.Count)];
        guest.Suit = Sprite01Suit[UnityEngine.Random.Range(0, Sprite01Suit.Count)];
        guest.Eyes = Sprite02Eyes[UnityEngine.Random.Range(0, Sprite02Eyes.Count)];
        guest.Hair = Sprite03Hair[UnityEngine.Random.Range(0, Sprite03Hair.Count)];

        // Mods come from all in-play entries, and each one shows a random sprite from its
        // category's list.
        guest.modsInfo = RandomMods(false);
        guest.modsSprites = guest
          .modsInfo
          .Select(mod => {
              var category = SpriteModsByCategories()[mod.mod_category];
              return category[UnityEngine.Random.Range(0, category.Count)];
          }).ToList();
        DoCharacter(guest);
      }
    } else {
      DoCharacter(guest);
    }
  }

  public void CleanupGreetingMenu() {
    for (int i = 0; i < greetingMenuButtons.Count; i++) {
      greetingMenuButtons[i].interactable = false;
    }
  }

  /// <summary>
  /// Fills one button per distinct entry, in order, then blanks and disables the rest. The button
  /// and text lists must be at least as long as the entries.
  /// </summary>
  public void CreateGreetingMenu(
    Guest guest,
    List<FeatureInfo> some_greets,
    FeatureInfo new_greet
  ) {
    some_greets = some_greets.Distinct().ToList();
    CleanupGreetingMenu();
    for (int i = 0; i < some_greets.Count; i++) {
      FeatureInfo this_greet = some_greets[i];
      Button btn = greetingMenuButtons[i];

      greetingMenuText[i].text = this_greet.greeting;
      // Old listeners are removed so a click cannot also fire a handler bound to an earlier guest.
      btn.onClick.RemoveAllListeners();
      // this_greet is declared inside the loop, so each lambda captures its own entry.
      btn.onClick.AddListener(() => GreetingSelected(guest, this_greet));
      // Make button only interactable if
      // (a) It is the new greeting [not mutable], or
      // (b) It is the same as the new greeting, and now the only correct greetings
      btn.interactable = new_greet == null || greetingMenuText[i].text == new_greet.greeting;
    }
    for (int i = some_greets.Count; i < greetingMenuButtons.Count; i++) {
      var btn = greetingMenuButtons[i];
      greetingMenuText[i].text = string.Empty;
      btn.onClick.RemoveAllListeners();
      btn.interactable = false;
    }
  }

  /// <summary>
  /// With has_new set, one slot is left for the caller, and draws skip the last in-play entry at
  /// index noGreetings-1. For example, noGreetings=1 with has_new gives an empty list.
  /// </summary>
  public List<FeatureInfo> RandomMods(bool has_new) {
    float random = UnityEngine.Random.Range(0.0f, 1.0f);
    int no_mods;
    if (random < 1f - Chance3Mod - Chance2Mod) {
      no_mods = 1;
    } else if (random < 1f - Chance3Mod) {
      no_mods = 2;
    } else {
      no_mods = 3;
    }
    // The count is capped by noGreetings. Because each entry has its own category, the draw range
    // always holds enough unused categories for the retry loop to end.
    no_mods = Mathf.Min(noGreetings, no_mods);

    List<FeatureInfo> mods_list = new List<FeatureInfo>();
    for (int i = has_new ? 1 : 0; i < no_mods; i++)
    {
      // Retry if collision to make more items different
      FeatureInfo mod;
      do
      {
        mod = featurePresetInfo[UnityEngine.Random.Range(0, has_new ? noGreetings - 1 : noGreetings)];
      } while (mods_list.Any(x => x.mod_category == mod.mod_category));
      mods_list.Add(mod);
    }
    return mods_list;
  }

  /// <summary>
  /// The newest in-play entry is appended to the mods, so it is always correct, and the menu
  /// enables only buttons whose text matches it.
  /// </summary>
  public void DoCharacterWithNewGreeting(Guest guest) {
    guest.Body = Sprite00Body[UnityEngine.Random.Range(0, Sprite00Body.Count)];
    guest.Suit = Sprite01Suit[UnityEngine.Random.Range(0, Sprite01Suit.Count)];
    guest.Eyes = Sprite02Eyes[UnityEngine.Random.Range(0, Sprite02Eyes.Count)];
    guest.Hair = Sprite03Hair[UnityEngine.Random.Range(0, Sprite03Hair.Count)];
    guest.modsInfo = RandomMods(true);
    var added = CurrentFeatureInfos().Last();
    guest.modsInfo.Add(added);
    guest.modsSprites = guest
      .modsInfo
      .Select(mod => {
          var category = SpriteModsByCategories()[mod.mod_category];
          return category[UnityEngine.Random.Range(0, category.Count)];
      }).ToList();
   
    CreateGreetingMenu(guest, CurrentFeatureInfos(), added);
    CreatePortrait(guest);
    setNewIndicator();
  }

  /// <summary>
  /// If every in-play category is already in greetedMods, Find returns null and CreateGreetingMenu
  /// enables all buttons.
  /// </summary>
  public void DoCharacter(Guest guest) {
    CreatePortrait(guest);
    // Assume position is the same, and the same correct
    //   greetings (intentional)
    FeatureInfo UniqueMod = CurrentFeatureInfos().Find(info =>
      !greetedMods.Any(x => x == info.mod_category));
    
    CreateGreetingMenu(guest, CurrentFeatureInfos(), UniqueMod);
    
  }

  private void setNewIndicator() {
  }

  private void CleanupNewIndicator() {
  }

  /// <summary>
  /// modsSprites must run parallel to modsInfo, and Mods needs at least as many images as the guest
  /// has mods; extra slots are hidden.
  /// </summary>
  public void CreatePortrait(Guest guest)
  {
    this.Portrait.SetActive(true);
    this.Body.sprite = guest.Body ;
    this.Suit.sprite = guest.Suit ;
    this.Eyes.sprite = guest.Eyes ;
    this.Hair.sprite = guest.Hair ;

    foreach (var icon in this.Mods) {
      icon.gameObject.SetActive(true);
    }

    for (int i = guest.modsInfo.Count; i < this.Mods.Count; i++) {
      this.Mods[i].gameObject.SetActive(false);
    }

    for (int i = 0; i < guest.modsInfo.Count; i++) {
      this.Mods[i].sprite = guest.modsSprites[i];
    }
    // Guest.Update moves the portrait to follow whichever guest is stored here.
    this.currentCharacter = guest;
  }

  private void Update() {
    Debug.Log(String.Format(
      "{0}, ({1}/{2}) : {3}",
      PerformanceScore(),
      noSuccessInPeriod,
      noAttemptedInPeriod,
      PerformanceScore() > 0 ? "okay" : "fail"
    ));
    if (strikes >= strikesTillGameOver) {
      FindObjectOfType<UIController>().GameOver();
    }
  }
}
