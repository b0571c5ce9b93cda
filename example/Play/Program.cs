// The example host: does Unity's part for the game. It loads the "Game" scene, plays it on the engine
// stand-in, and turns the commands typed on standard input into mouse, keys and button presses.
// Every command but wait and show plays one frame after its input. Debug.Log goes to standard error.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Seconds per frame, which is 20 frames a second, so "wait 1.5" plays round(1.5 * 20) = 30 frames.
const float Frame = 0.05f;
bool quit = false;
// Quit only raises this event, and the flag stops both the read loop and the frame loop.
Application.quitting += () => quit = true;
Engine.scenes["Game"] = GameScene.Build;
SceneManager.LoadScene("Game");
// One frame before the first command runs Awake and Start, so the scripts set up before any input.
Engine.Tick(Frame);

string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // These are looked up again for each line because Restart can reload the scene, which destroys
    // the old objects.
    var state = UnityEngine.Object.FindObjectOfType<GameState>();
    var ui = UnityEngine.Object.FindObjectOfType<UIController>();
    // The invariant culture makes a dot the decimal mark whatever the machine's locale.
    float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
    Action input = null;
    // Every command plays one frame unless its case sets otherwise.
    int frames = 1;
    try
    {
        switch (words.FirstOrDefault())
        {
            case "wait":
                frames = (int)Math.Round(Number(1) * 20);
                break;
            case "show":
                // Prints the state without letting any time pass.
                frames = 0;
                input = () => Show(state, ui);
                break;
            case "click":
                var point = new Vector3(Number(1), Number(2), 0);
                // The press holds only until the end of the next frame, when Tick clears the
                // input.
                input = () => Input.SimulateMouseButtonDown(0, point);
                break;
            case "key":
                // The key's name is matched in any case, and an unknown name throws
                // ArgumentException, which leads to the usage line.
                var key = Enum.Parse<KeyCode>(words[1], true);
                input = () => Input.SimulateKeyUp(key);
                break;
            case "greet":
                // A non-number throws FormatException, and an N outside 1-8 throws
                // ArgumentOutOfRangeException, which is an ArgumentException; both lead to the
                // usage line.
                var greeting = state.greetingMenuButtons[int.Parse(words[1]) - 1];
                input = () => Press(greeting, "greeting " + words[1] + " can't be pressed now");
                break;
            case "press":
                // Names are looked up in the pause menu while it shows, otherwise in the game-over
                // menu. GetComponentsInChildren skips inactive objects, so a hidden menu gives
                // null and Press prints the refusal.
                var menu = ui.pauseMenu.activeSelf ? ui.pauseMenu : ui.gameOverMenu;
                var button = menu.GetComponentsInChildren<Button>().FirstOrDefault(b => b.gameObject.name == words[1]);
                input = () => Press(button, "no button " + words[1] + " shows");
                break;
            case "slider":
                // An unknown slider name makes First throw InvalidOperationException.
                var slider = new[] { ui.masterSlider, ui.musicSlider, ui.SFXSlider }.First(s => s.gameObject.name == words[1]);
                var value = Number(2);
                input = () => slider.value = value;
                break;
            default:
                // An empty line also ends up here, because FirstOrDefault gives null.
                throw new FormatException();
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException)
    {
        // A parse failure prints this and plays no frame; a missing word throws
        // IndexOutOfRangeException and ends up here as well.
        Console.WriteLine("commands: wait S | click X Y | key Alpha1|Alpha2|Alpha3|Escape | greet N (1-8) | press NAME | slider Master|Music|SFX V | show");
        continue;
    }
    try
    {
        // The input is applied before the frames, so the next Update sees it.
        input?.Invoke();
    }
    catch (Exception e)
    {
        Debug.LogError(e); // as Unity logs a script's exception and plays on
    }
    // The loop stops early if a listener quits during a wait.
    for (int i = 0; i < frames && !quit; i++) Engine.Tick(Frame);
}
if (quit) Console.WriteLine("the game quits");

// A button reacts to a click only when it is interactable.
static void Press(Button button, string refusal)
{
    // A null button, which comes from a name that wasn't found, also gets the refusal.
    if (button != null && button.interactable) button.onClick.Invoke();
    else Console.WriteLine(refusal);
}

// The view is from above, so x and z are printed; 0.# drops trailing zeros, so 2.0 prints as 2 and
// 2.5 as 2.5.
static string At(Component c) => $"({c.transform.position.x:0.#}, {c.transform.position.z:0.#})";

static void Show(GameState state, UIController ui)
{
    Console.WriteLine(state.scoreText.text + "  " + state.strikeText.text);
    Console.WriteLine("menu: " + (ui.gameOverMenu.activeSelf ? "game over (Restart, Quit)" : ui.pauseMenu.activeSelf ? "pause (Resume, Quit; sliders Master, Music, SFX)" : "none"));
    // The portrait line appears only while the portrait object is active.
    if (state.Portrait.activeSelf)
        Console.WriteLine("portrait: " + string.Join(" ", new[] { state.Body, state.Suit, state.Eyes, state.Hair }.Select(i => i.sprite.name))
            + "; features: " + string.Join(" ", state.Mods.Where(m => m.gameObject.activeSelf).Select(m => m.sprite.name)));
    for (int i = 0; i < state.greetingMenuButtons.Count; i++)
        Console.WriteLine($"greeting {i + 1}: {state.greetingMenuText[i].text}" + (state.greetingMenuButtons[i].interactable ? " (can press)" : ""));
    // Only active guests under the Guests parent are listed, because GetComponentsInChildren skips
    // inactive ones.
    var guests = UnityEngine.Object.FindObjectOfType<SpawnTest>().spawnParent.GetComponentsInChildren<Guest>();
    for (int i = 0; i < guests.Length; i++)
        Console.WriteLine($"guest {i + 1} at {At(guests[i])}" + (guests[i].greeted ? ", greeted" : ""));
    var player = UnityEngine.Object.FindObjectOfType<Player>();
    var walker = UnityEngine.Object.FindObjectOfType<GoToPoint>();
    var icon = UnityEngine.Object.FindObjectOfType<IconTest>().icon.transform.position;
    Console.WriteLine($"player at {At(player)}, its marker at {At(player.marker.transform)}; GoToPoint at {At(walker)}, "
        + $"its marker at {At(walker.marker.transform)}; icon at screen ({icon.x:0.#}, {icon.y:0.#})");
    // A volume that was never set shows as unset.
    Console.WriteLine("mixer: " + string.Join(", ", GameScene.Volumes.Select(name =>
        SoundController.instance.mixer.GetFloat(name, out var value) ? $"{name} {value:0.#}" : name + " unset")));
}
