 using UnityEngine;
 using UnityEngine.Audio;
  
public class SoundController : MonoBehaviour
{
    public static SoundController instance;
    public AudioMixer mixer;

    public AudioClip[] audio;

    private AudioSource musicAudio;
    private AudioSource sfxAudio;

    // Put all these into range 0 : 1
    public float sfxVolume;
    public float musicVolume;
    public float masterVolume;

    void Awake()
    {
        //Check if instance already exists
        if(instance == null)
        
            //if not, set instance to this
            instance = this;
        
        //If instance already exists and it's not this:
        else if(instance != this)
        {
            //Then destroy this. This enforces our singleton pattern.
            Destroy(gameObject);    
            return;
        }

        musicAudio = GetComponents<AudioSource>()[0];
        sfxAudio = GetComponents<AudioSource>()[1];

        // Converts (-20,0) -> (0,1) 
        mixer.GetFloat("Music_Vol", out musicVolume);
        musicVolume = musicVolume.Remap(-20, 0, 0, 1);

        mixer.GetFloat("SFX_Vol", out sfxVolume);
        sfxVolume = sfxVolume.Remap(-20, 0, 0, 1);


        mixer.GetFloat("Master_Vol", out masterVolume);
        masterVolume = masterVolume.Remap(-20, 0, 0, 1);



    }

    public void SetMusicVolume(float val)
    {
        musicVolume = val;
        // Convert (0,1) -> (-20,0)
        mixer.SetFloat("Music_Vol", musicVolume.Remap(0, 1, -20, 0));
    }

    public void SetSFXVolume(float val)
    {
 
        sfxVolume = val;
        mixer.SetFloat("SFX_Vol", sfxVolume.Remap(0, 1, -20, 0));
    }
    public void SetMasterVolume(float val)
    {
        
        masterVolume = val;

        mixer.SetFloat("Master_Vol", masterVolume.Remap(0, 1, -20, 0));

    }

    // Update is called once per frame
    void Update()
    {


    }

    public void PlayOneShot(string clipName)
    {

        sfxAudio.PlayOneShot(audio[Config.soundEffects[clipName]]);
    }

}
