/*
 * Works out, once per process, the folders the application reads from and writes to, and makes
 * sure they exist. The private constructor takes the install folder from the assembly location. It
 * then picks either a per-user AppData store or a userdata folder beside the program, by comparing
 * that folder with a path stored in the machine registry. Every install and user subfolder is
 * derived from these two roots. Install folders are checked, and missing user folders are created.
 * Callers read the results through Instance and the read-only properties.
 */
#region Using directives

using System;
using System.IO;

#endregion


namespace ImmerseLib.Util
{
    public sealed class AppFolders
    {
        #region Private Members - directory names

        /// <summary>
        /// These names are set before the static instance below because static field initialisers
        /// run in textual order. Moving instance above them would leave them null when the
        /// constructor combines paths.
        /// </summary>
        static string soundsSubDir = "sounds";
        static string configSubDir = "config";
        static string logSubDir = "logs";                 // if changing this, check interop with Logger
        static string dictionariesSubDir = "dictionaries";

        /// <summary>
        /// Install-side paths hang off _applicationDirectory and user-side paths off
        /// _dataDirectory. All of them are assigned only in the constructor.
        /// </summary>
        string _applicationDirectory;
        string _dataDirectory;

        string _userConfigDirectory;
        string _installConfigDirectory;

        string _logsDirectory;

        string _userDictionariesDirectory;
        string _installDictionariesDirectory;

        string _userSoundsDirectory;
        string _installSoundsDirectory;

        #endregion


        #region Public Properties

        // Housekeeping 
        public string ApplicationDirectory            { get { return _applicationDirectory; } }
        public string DataDirectory                   { get { return _dataDirectory; } }

        // Configuration
        public string UserConfigDirectory               { get { return _userConfigDirectory; } }
        public string InstallConfigDirectory            { get { return _installConfigDirectory; } }

        // Logs
        public string LogDirectory                      { get { return _logsDirectory; } }

        // Spell checking dictionaries
        public string InstallDictDirectory              { get { return _installDictionariesDirectory; } }
        public string UserDictDirectory                 { get { return _userDictionariesDirectory; } }

        // Sound assets
        public string InstallSoundsDirectory            { get { return _installSoundsDirectory; } }
        public string UserSoundsDirectory               { get { return _userSoundsDirectory; } }

        #endregion


        /// <summary>
        /// Built by the static initialiser the first time the type is used, so the constructor's
        /// logging, registry read and folder creation all happen at that point.
        /// </summary>
        static AppFolders instance = new AppFolders();        
        AppFolders()
        {

            // since this static is the first thing to run, the logger's contents are buffered, to be logged once it's up and running 
            Logger.Log(LogLevel.Info, "AppFolders initialising...");

            // Public static members
            if (!Utils.IsInDesignMode)
            {
                // Location is the full path of the assembly file, so its directory part is the
                // install folder, e.g. C:\Apps\Ed\Ed.exe gives C:\Apps\Ed.
                _applicationDirectory = System.IO.Path.GetDirectoryName(Utils.ApplicationAssembly.Location);            
            }
            else
            {
                // So that a disposable instance of the App can run in visual studio's designer, set path manually 
                _applicationDirectory = @"C:\Data\Dev\Projects\zonedit\zonedit\bin\Debug";
            }


            // Application install directory - sacred - should contain all the standard config and assets 
            _installConfigDirectory = System.IO.Path.Combine(_applicationDirectory, configSubDir);
            


            // If the registered install path matches our own location, we are the installed application,
            // otherwise we should assume we are being run from a portable version
            bool installAppExists = false;
            // A missing key gives null and leaves installAppExists false, so the userdata layout
            // beside the program is used.
            using (Microsoft.Win32.RegistryKey instSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ImmersEd"))
            {
                if (instSubKey != null)
                {
                    string path = (string)instSubKey.GetValue("Path");
                    // String.Equals is an exact ordinal, case-sensitive comparison, so only an
                    // identical stored path selects the AppData store. A missing Path value is
                    // null and also gives false.
                    installAppExists = _applicationDirectory.Equals(path);
                }
            }

            // User Data Location - once we know it, we can log events (note - the application root is logged by logger turning up a level and checking for a folder)
            if (installAppExists == true)
            {
                /* We're probably an installed application - we therefore choose appdata as our user-based data store location */
                _dataDirectory = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ImmersEd");
            }
            else
            {
                /* We're probably a preview / portable version. We create a user data store inside our own application folder*/
                _dataDirectory = _applicationDirectory + @"\userdata";
            }


            // Generate the remaining paths
            _userConfigDirectory = Path.Combine(_dataDirectory, configSubDir);
            _logsDirectory = Path.Combine(_dataDirectory, logSubDir);
            _userDictionariesDirectory = Path.Combine(_dataDirectory, dictionariesSubDir);

            _installDictionariesDirectory = Path.Combine(_applicationDirectory, dictionariesSubDir);            
            _userSoundsDirectory = Path.Combine(_dataDirectory, soundsSubDir);
            _installSoundsDirectory = Path.Combine(_applicationDirectory, soundsSubDir);

 
            // Ensure that the paths exist
            initialiseFolders();
            Logger.SetLogDirectory(_logsDirectory);

            Logger.Log(LogLevel.Info, "AppFolders initialised.");
        }

        public static AppFolders Instance
        {
            get 
            {
                // I know this looks silly - but the compiler somehow gets this class out of order and creates an instance or two...
                if (instance == null)
                {
                    // If the field is read while still null, a further instance is built and
                    // stored, which repeats the registry read, logging and folder checks.
                    instance = new AppFolders();
                }
                
                return instance;
            }
        }

        /// <summary>
        /// Install folders are only checked and reported, never created. The user store root is
        /// created before its subfolders, though CreateDirectory would also build any missing
        /// parents.
        /// </summary>
        void initialiseFolders()
        {
            // App directory must be here (else it's worth bailing out), config and dictionary libraries are pretty core as well..
            VerifyAppDir(_applicationDirectory);
            VerifyAppDir(_installConfigDirectory);
            VerifyAppDir(_installSoundsDirectory);
            VerifyAppDir(_installDictionariesDirectory);                        

            // Create missing expected store folders
            CreateAppDir(_dataDirectory);
            CreateAppDir(_userConfigDirectory);            
            CreateAppDir(_logsDirectory);
            CreateAppDir(_userDictionariesDirectory);            
            CreateAppDir(_userSoundsDirectory);            
        }


        /// <summary>
        /// Only tests existence and reports a missing folder as fatal; it returns nothing and
        /// creates nothing.
        /// </summary>
        void VerifyAppDir(string dirPath)
        {
            if (Directory.Exists(dirPath) == false)
            {
                string err = "Part of ImmersEd's install location appears to be incomplete or inaccessible. Directory missing: " + dirPath;
                Logger.Log(LogLevel.Fatal, LogCategory.IO, err);    // in case critical writing routine is inaccessible
                Utils.UserMessage_Fatal(err);
            }
        }

        /// <summary>
        /// Does nothing when the folder already exists. Any exception from CreateDirectory, such as
        /// denied access or an invalid path, is caught and turned into a fatal log entry and user
        /// message rather than leaving the constructor as an exception.
        /// </summary>
        void CreateAppDir(string dirPath)
        {
            if (Directory.Exists(dirPath) == false)
            {
                try
                {
                    Directory.CreateDirectory(dirPath);
                }
                catch
                {
                    string err = "ImmersEd can't create a directory at: " + dirPath;
                    Logger.Log(LogLevel.Fatal, LogCategory.IO, err);                    // in case critical writing routine is inaccessible
                    Utils.UserMessage_Fatal(err);
                }
            }
        }
    }
}
