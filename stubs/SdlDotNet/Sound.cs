// Stand-in for SdlDotNet's Audio.Sound: loads a sound file's bytes but plays nothing.
using System.IO;

namespace SdlDotNet.Audio
{
    public class Sound
    {
        private readonly byte[] data;
        private bool playing;

        /// <summary>Throws FileNotFoundException when the file is missing.</summary>
        public Sound(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Sound file not found: " + file, file);
            }
            data = File.ReadAllBytes(file);
        }

        public int Volume { get; set; }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
