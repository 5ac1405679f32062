/*
 * Plays typing sounds from a chosen theme folder and keeps the list of themes to choose from. The
 * list starts with the No Sounds option, followed by the sorted subfolder names of the install
 * sounds folder and then of the user sounds folder. The active theme name and the volume are
 * stored in AppSettings. updateSoundSettings reads them, finds the theme folder and loads sound
 * buffers into fields. When a folder, file or load fails, it falls back to No Sounds through
 * setActiveTheme. playKeySound and playReleaseSound pick a buffer per key, and the demo methods
 * drive those same calls from timers.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ImmerseLib.Util;

namespace ImmerseLib
{
    public class SoundTheme
    {

        /// <summary>
        /// Must stay equal to AppSettings.NoSoundsOption, which is stored as the default theme and
        /// then compared against this value.
        /// </summary>
        public static string NoSoundsOption = "No Sounds";

        //non static
        private List<string> themes = new List<string>();
        /// <summary>
        /// Five letter-key buffers used in rotation, so a new press does not have to stop the
        /// previous one.
        /// </summary>
        private const int numbuffers = 5;
        private SdlDotNet.Audio.Sound[] keysound = new SdlDotNet.Audio.Sound[numbuffers];
        private SdlDotNet.Audio.Sound[] releasesound;
        private SdlDotNet.Audio.Sound delsound;
        private SdlDotNet.Audio.Sound spacesound;
        private SdlDotNet.Audio.Sound returnsound;
        /// <summary>
        /// Slot index shared by the letter-key rotation and the release sound.
        /// </summary>
        private int nextPlayer = 0;
        /// <summary>
        /// volume is the 0 to 128 value given to each buffer; percentage is the clamped 0 to 100
        /// form kept for settings.
        /// </summary>
        private int volume;
        private int percentage;
        private DispatcherTimer timer = new DispatcherTimer();
        private int demoIndex;
        private string demoText = "The sound of typing";
        private Random rand = new Random();

        public SoundTheme()
        {
            IEnumerable<String> themeFolders;
            String folder = AppFolders.Instance.InstallSoundsDirectory;
            // Only the last path segment is kept, so a folder ending in \Clack is listed as Clack;
            // a name found in both folders appears twice.
            themeFolders = Directory.EnumerateDirectories(folder).OrderBy(s => s);
            addAvailableThemes( themeFolders.Select( theme => theme.Split('\\').Last() ));

            folder = AppFolders.Instance.UserSoundsDirectory;
            themeFolders = Directory.EnumerateDirectories(folder).OrderBy(s => s);
            addAvailableThemes(themeFolders.Select(theme => theme.Split('\\').Last()));

            // Loads buffers for whichever theme is saved as active.
            updateSoundSettings();
        }

        /// <summary>
        /// Gets the list of available themes.
        /// </summary>
        /// <returns>names of the sound themes.</returns>
        public IEnumerable<String> getAvailableThemes()
        {
            return themes.AsEnumerable<String>();
        }

        public void addAvailableThemes(IEnumerable<String> additions)
        {
            // No Sounds is added only on the first call, which keeps it at index 0.
            if (themes.Count == 0)
            {
                themes.Add(NoSoundsOption);
            }
            themes.AddRange(additions);
        }

        public int getActiveIndex()
        {
            // Returns -1 when the saved theme name is not in the list.
            return themes.FindIndex(s => s.Equals(getActiveTheme()));
        }

        /// <summary>
        /// Sets the active theme to the method parameter theme if the theme exists.
        /// Sets AppSettings soundTheme config string.
        /// </summary>
        /// <param name="theme">the theme to set as active</param>
        public void setActiveTheme(String theme)
        {
            // Unknown names and the theme already active do nothing. This check also ends the
            // fallback: when updateSoundSettings calls this with No Sounds, the nested
            // updateSoundSettings only sets the volume, sees No Sounds and returns.
            if (themes.Contains(theme) && !getActiveTheme().Equals(theme))
            {
                AppSettings.instance.setSoundTheme(theme);
                AppSettings.instance.save();
                updateSoundSettings();
            }

        }

        /// <summary>
        /// Gets the current sound theme according to AppSettings setting soundTheme.
        /// </summary>
        /// <returns>current sound theme</returns>
        public String getActiveTheme()
        {
            return AppSettings.instance.getString("soundTheme");
        }

        /// <summary>
        /// Tests to see if the active sound theme actually exists as a folder.
        /// </summary>
        private void updateSoundSettings()
        {
            // set new sounds
            String theme = getActiveTheme();
            
            // Volume is applied even when No Sounds is active.
            setVolumeFromPercentage(AppSettings.instance.getInt(AppSettings.CFG_SOUND_VOLUME));

            if (!theme.Equals(NoSoundsOption))
            {
                //test the app install folder
                String soundDir = AppFolders.Instance.InstallSoundsDirectory;
                String soundTheme = Path.Combine(soundDir ,theme);

                // The install folder is tried first; the user is told and the theme reset only
                // when the user folder lacks it too.
                if (!Directory.Exists(soundTheme))
                {
                    Logger.Log(LogLevel.Error, "Failed to find sound theme at: " + soundTheme);
                    //test the app user folder
                    soundDir = AppFolders.Instance.UserSoundsDirectory;
                    soundTheme = Path.Combine(soundDir, theme);

                    if (!Directory.Exists(soundTheme))
                    {
                        Logger.Log(LogLevel.Error, "Failed to find sound theme at: " + soundTheme);
                        Utils.UserMessage_Info("ImmersEd can't find the sound theme: "+theme+". "
                            +"If you have just installed a new version, this may be due to a change in naming. "
                            +"Your options have been reset to No Sounds.");
                        setActiveTheme(NoSoundsOption);
                        
                        return;
                    }
                }

                // too slow to always test for existence every key press so each sound theme must define the same sound files
                if (!(File.Exists(soundTheme + @"\keya.wav") && File.Exists(soundTheme + @"\keyb.wav") 
                    && File.Exists(soundTheme + @"\space.wav")
                    && File.Exists(soundTheme + @"\backspace.wav") && File.Exists(soundTheme + @"\newline.wav")))
                {
                
                    // A theme needs all five of keya, keyb, space, backspace and newline; if any
                    // one is missing, the theme is reset to No Sounds.
                    String msg = String.Format("ImmersEd cannot load the sound theme: {0}. One or more of the sound files is missing. ", soundTheme);

                    Utils.UserMessage_Error(msg);
                    setActiveTheme(NoSoundsOption);
                
                    return;
                }


                bool hasRelease = false;
                // Release sounds are optional and need both releasea and releaseb; without them
                // releasesound is null, which hasRelease reports.
                if (File.Exists(soundTheme + @"\releasea.wav") && File.Exists(soundTheme + @"\releaseb.wav"))
                {
                    hasRelease = true;
                }
                //set the sound
                try
                {
                    // Each of the five slots picks keya or keyb with even odds, so all five can
                    // come from one file. This local Random is separate from the rand field.
                    Random rand = new Random();
                    for (int i = 0; i < keysound.Length; i++)
                    {
                        if (rand.Next(100) < 50)
                        {
                            keysound[i] = Sound.Instance.getBufferForFile(soundTheme + @"\keya.wav");
                        }
                        else
                        {
                            keysound[i] = Sound.Instance.getBufferForFile(soundTheme + @"\keyb.wav");
                        }
                    }

                    if (hasRelease)
                    {
                        releasesound = new SdlDotNet.Audio.Sound[numbuffers];
                        for (int i = 0; i < releasesound.Length; i++)
                        {
                            if (rand.Next(100) < 50)
                            {
                                releasesound[i] = Sound.Instance.getBufferForFile(soundTheme + @"\releasea.wav");
                            }
                            else
                            {
                                releasesound[i] = Sound.Instance.getBufferForFile(soundTheme + @"\releaseb.wav");
                            }
                        }
                    }
                    else
                    {
                        releasesound = null;
                    }

                    // Backspace, space and newline each get a single buffer, which playSound stops
                    // and restarts on a repeated press.
                    delsound = Sound.Instance.getBufferForFile(soundTheme+@"\backspace.wav");
                    spacesound = Sound.Instance.getBufferForFile(soundTheme + @"\space.wav");
                    returnsound = Sound.Instance.getBufferForFile(soundTheme + @"\newline.wav");

                }
                catch (Exception e)
                {
                    // Any failure while building buffers resets to No Sounds. Buffers already
                    // loaded stay in the fields, but playKeySound and playReleaseSound return
                    // early while No Sounds is active.
                    String msg = String.Format("ImmersEd cannot load the sound theme: {0}. System Error: {1}",soundTheme,e.Message);
                    Utils.UserMessage_Error(msg);
                    setActiveTheme(NoSoundsOption);
                }
            }
        }


        /// <summary>
        /// Sets the sound volume using a percentage.
        /// For example setVolumeFromPercentage(50) sets the volume to 50%
        /// </summary>
        /// <param name="percent">percentage of volume to use</param>
        private void setVolumeFromPercentage(int percent)
        {
            // Clamps to 0 to 100, then scales to 0 to 128 with truncation: 50 gives 64, 33 gives
            // 42, and 150 becomes 100 and gives 128.
            percentage = Math.Min(100,Math.Max(percent,0));

            //take percentage as a ratio and get value from 0 to 128  
            volume = (int)( (percentage / 100.0)  * 128.0);
        }

        public void SetVolume(int percent)
        {
            setVolumeFromPercentage(percent);
            // Stores the clamped value, not the raw argument; unlike setActiveTheme, this does not
            // save the file.
            AppSettings.instance.setValue(AppSettings.CFG_SOUND_VOLUME, percentage);
        }

        public int GetVolume()
        {
            return percentage;
        }

        public void playLongDemo()
        {
            // Stops any running demo and starts a fresh timer, so a repeated call restarts the
            // demo rather than overlapping it; the first tick comes after 150 ms.
            demoIndex = 0;
            timer.Stop();
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(150);
            timer.Tick += new EventHandler(demoTimer_Tick);
            timer.Start();
        }

        void demoTimer_Tick(object o, EventArgs a)
        {
            // After all 19 characters of demoText have played, one more tick plays Return and
            // stops the timer.
            if (demoIndex >= demoText.Length)
            {
                playKeySound(Key.Return);
                demoIndex = 0;
                ((DispatcherTimer)o).Stop();
                return;
            }

            ((DispatcherTimer)o).Interval = TimeSpan.FromMilliseconds(100 + (rand.NextDouble() * 70));
            // Each tick first sets a random delay of 100 to 170 ms before the next one. Spaces
            // play the space sound; every other character plays a letter-key sound.
            char c = demoText[demoIndex++];

            Key key;
            if (char.IsWhiteSpace(c))
            {
                key = Key.Space;
            }
            else
            {
                key = Key.A;
            }
            playKeySound(key);

            if (hasRelease())
            {
                demoRelease();
            }

        }

        void demoRelease()
        {
            // A one-shot timer 20 to 50 ms later plays the release sound and then stops itself.
            DispatcherTimer release = new DispatcherTimer();
            release.Interval = TimeSpan.FromMilliseconds(20 + (rand.NextDouble() * 30));
            release.Tick += new EventHandler(releaseTimer_Tick);
            release.Start();
        }

        void releaseTimer_Tick(object o, EventArgs a)
        {
            playReleaseSound();
            ((DispatcherTimer)o).Stop();
        }

        public void playReleaseSound()
        {
            if (this.releasesound != null)
            {
                if (getActiveTheme().Equals(NoSoundsOption))
                {
                    return;
                }
                // Plays from the slot of the latest letter press without advancing it; the wrap
                // keeps the index inside the array.
                if (nextPlayer >= releasesound.Length)
                {
                    nextPlayer = 0;
                }
                playSound(releasesound[nextPlayer], false);
            }
        }

        private void playSound(SdlDotNet.Audio.Sound keySound, bool restart)
        {
            if (keySound != null)
            {
                try
                {
                    // Single buffers are stopped first so a repeated press restarts them; the
                    // rotating letter buffers skip this.
                    if (restart)
                    {
                        keySound.Stop();
                    }
                    // Volume is set on every play, so a change takes effect on the next sound.
                    keySound.Volume = volume;
                    keySound.Play();
                }
                catch (Exception e)
                {
                    // Playback errors are only logged and do not reach the user.
                    Logger.LogException(LogLevel.Error, e);
                }
            }
        }

        public bool hasRelease()
        {
            return !(releasesound == null);
        }

        public void playKeySound(Key key)
        {
            bool restart = true;
            SdlDotNet.Audio.Sound keySound = null;
            if (getActiveTheme().Equals(NoSoundsOption))
            {
                return;
            }
            // Backspace and Return use their own buffers. If that buffer is null, as before any
            // theme has loaded, the key falls through to the space or letter branch below.
            if (key.Equals(Key.Back))
            {
                keySound = delsound;
            }
            if (key.Equals(Key.Return))
            {
                keySound = returnsound;
            }

            if (keySound == null)
            {
                if (key.Equals(Key.Space))
                {
                    keySound = spacesound;
                }
                else
                {
                    // The index advances before use, so from a fresh start letter presses use
                    // slots 1, 2, 3, 4, 0 in turn.
                    nextPlayer++;
                    if (nextPlayer >= keysound.Length)
                    {
                        nextPlayer = 0;
                    }
                    keySound = keysound[nextPlayer];
                    restart = false;
                }
            }
            

            if(keySound != null){
                playSound(keySound, restart);
            }
        }
  
    }
}
