/*
 * Runs the pause and game-over menus, and pressing Escape toggles pause. Pausing sets
 * Time.timeScale to 0 and resuming sets it back to 1, and paused records which state is current.
 * Start hides both menus. The other public methods load a scene by name, quit through AppHelper,
 * show the game-over menu, and pass volume values unchanged to SoundController.instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// This is false by default, so the first Escape press pauses the game.
    /// </summary>
    bool paused;

    public GameObject pauseMenu, gameOverMenu;

    public Slider masterSlider, musicSlider, SFXSlider;

    // Start is called before the first frame update
    void Start()
    {
        if (pauseMenu.activeSelf)
        {
            pauseMenu.SetActive(false);
        }

        gameOverMenu.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            ToggleMenu();
        }
    }

    public void GameOver()
    {
        Debug.Log("Game over called in UI COntroller");
        gameOverMenu.SetActive(true);
        // Resets time to normal speed even if the game-over menu opens while the game is paused.
        Time.timeScale = 1;
    }

    public void LoadLevel(string levelname)
    {
        // The scene named here must be included in the build's scene list, or loading fails.
        SceneManager.LoadScene(levelname);
        Time.timeScale = 1;
    }

    public void ToggleMenu()
    {
        Debug.Log("Toggle Menu");
        if (paused)
        {
            Time.timeScale = 1;
            Debug.Log("Toggle Menu back on");
                paused = false;
            pauseMenu.SetActive(false);
        }
        else
        {
            paused = true;
            pauseMenu.SetActive(true);
            // Update still runs at a timeScale of 0, so Escape can still be read and the game can
            // be resumed.
            Time.timeScale = 0;
        }
    }

    public void Quit()
    {
        AppHelper.Quit();
    }

    public void Restart()
    {
        Debug.Log("Restart Game");
    }

    public void SetMasterVolume(float val)
    {
        SoundController.instance.SetMasterVolume(val);
    }

    public void SetMusicVolume(float val)
    {
        SoundController.instance.SetMusicVolume(val);
    }

    public void SetSFXVolume(float val)
    {
        SoundController.instance.SetSFXVolume(val);
    }
}
