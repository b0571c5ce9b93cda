using System.Collections.Generic;

public static class Config
{
    // A sound effect's name -> its index in SoundController.audio
    public static Dictionary<string, int> soundEffects = new Dictionary<string, int>
    {
        { "click", 0 },
    };
}
