/*
 * Singleton, built once by the static constructor, that turns a sound file path into an SdlDotNet
 * sound object.
 */
using System;
using SdlDotNet.Audio;

namespace ImmerseLib.Util
{
    class Sound
    {

        /// <summary>
        /// creates a static Sound.Instance of Sound to work with.
        /// </summary>
        Sound()
        {
        }

        private static readonly Sound instance;
        public static Sound Instance
        {
            get {return instance;}
        }

        static Sound()
        {
            instance = new Sound();
        }

        public SdlDotNet.Audio.Sound getBufferForFile(String soundfile)
        {
            // Each call builds a new object, so every slot SoundTheme fills gets its own.
            return new SdlDotNet.Audio.Sound(soundfile);

        }
    }
}
