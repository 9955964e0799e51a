// Stand-in for the MasterAudio audio plug-in (DarkTonic.MasterAudio), which no registry serves.
// It plays nothing: it records and prints each sound asked for.
using System;
using System.Collections.Generic;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        public static readonly List<string> PlayedSounds = new List<string>();

        public static void PlaySoundAndForget(string sType)
        {
            PlayedSounds.Add(sType);
            Console.WriteLine("Sound: " + sType);
        }
    }
}
