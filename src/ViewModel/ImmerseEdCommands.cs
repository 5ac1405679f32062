/*
 * Declares the editor's routed commands as static properties and builds them all in the static
 * constructor, which runs before any of them is first read. Each command carries a display text, a
 * name, its owner type and, for some, key gestures. What a command does comes from whichever
 * CommandBinding handles it in the element tree, so raising one with no binding in reach does
 * nothing. The private setters mean only the static constructor ever assigns these properties.
 */
using System.Windows.Input;

namespace ImmerseLib.ViewModel
{
    public static class ImmerseEdCommands
    {
        #region "FullScreen Props/Methods/Variables"

        /// <summary>
        /// Command to be used when toggling the application to the full screen state
        /// </summary>
        public static RoutedUICommand FullScreen
        {
            // Assigned once in the static constructor, so a reader always gets the command built
            // there.
            get;
            private set;
        }


        #endregion

#region "BoldText Props/Methods/Variables"

        /// <summary>
        /// Command to be used when emboldening a selection of text.
        /// </summary>
        public static RoutedUICommand BoldText
        {
            get;
            private set;
        }
        
#endregion

#region "ItaliciseText Props/Methods/Variables"
        
        /// <summary>
        /// Command to be used when italicising a selection of text.
        /// </summary>
        public static RoutedUICommand ItaliciseText
        {
            get;
            private set;
        }

#endregion

#region "Exit Props/Methods/Variables"

        /// <summary>
        /// Command to execute when exiting the application.
        /// </summary>
        public static RoutedUICommand Exit
        {
            get;
            private set;
        }
        #endregion

#region "Contact Props/Methods/Variables"
        
        /// <summary>
        /// Command to be used when sending an email to the dev team.
        /// </summary>
        public static RoutedUICommand Contact
        {
            get;
            private set;
        }
        #endregion

#region "NextVisualTheme Props/Methods/Variables"
        /// <summary>
        /// Command to be used when switching to the next visual theme
        /// </summary>
        public static RoutedUICommand NextVisualTheme
        {
            get;
            private set;
        }
        #endregion

#region "PrevVisualTheme Props/Methods/Variables"
        /// <summary>
        /// Command to be used when switching to the previous visual theme
        /// </summary>
        public static RoutedUICommand PrevVisualTheme
        {
            get;
            private set;
        }
        #endregion

#region ChangePageWidth Props/Methods/Variables
        /// <summary>
        /// Command to execute when the user wants to change the page width user control
        /// </summary>
        public static RoutedUICommand ChangePageWidth
        {
            get;
            private set;
        }
#endregion

#region "JumpToParagraph Props/Methods/Variables"
        /// <summary>
        /// Command to execute when jumping to a specified paragraph in the text
        /// </summary>
        public static RoutedUICommand JumpToParagraph
        {
            get;
            private set;
        }
#endregion

#region "SelectParagraph Props/Methods/Variables"
        /// <summary>
        /// Command to execute when selecting whole paragraph in the text.
        /// </summary>
        public static RoutedUICommand SelectParagraph
        {
            get;
            private set;
        }
#endregion

#region "JumpToOffset Props/Methods/Variables"
        /// <summary>
        /// Command to execute when jumping to a specified offset in the text
        /// </summary>
        public static RoutedUICommand JumpToOffset
        {
            get;
            private set;
        }
#endregion

#region "CreateNote Props/Methods/Variables"
        /// <summary>
        /// Command to execute when creating a note in the text editor.
        /// </summary>
        public static RoutedUICommand CreateNote
        {
            get;
            private set;
        }
#endregion

#region "Find Props/Methods/Variables"
        /// <summary>
        /// Command to execute when the Find Previous query should be ran.
        /// </summary>
        public static RoutedUICommand FindPrev
        {
            get;
            private set;
        }
#endregion

#region "Find Props/Methods/Variables"
        /// <summary>
        /// Command to execute when the Find Next query should be ran.
        /// </summary>
        public static RoutedUICommand FindNext
        {
            get;
            private set;
        }
#endregion

        //Volume commands
#region "Volume Props/Methods/Variables"
        /// <summary>
        /// Command to execute when the user sets the volume level up
        /// </summary>
        public static RoutedUICommand VolumeUp
        {
            get;
            private set;
        }

        /// <summary>
        /// Command to execute when the user sets the volume level down
        /// </summary>
        public static RoutedUICommand VolumeDown
        {
            get;
            private set;
        }
#endregion

        /// <summary>
        /// Intialises the static commands
        /// </summary>
        static ImmerseEdCommands()
        {
            // The arguments are display text, command name, owner type and the gestures that
            // trigger the command. F11 can stand alone because WPF accepts function keys without a
            // modifier.
            FullScreen = new RoutedUICommand(
                "FullScreen", "FullScreen", typeof(ImmerseEdCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F11),
                }
                );

            // A letter-key gesture such as Ctrl+B needs a modifier, since KeyGesture rejects a
            // plain letter key. The display text is Bold even though the property is named
            // BoldText.
            BoldText = new RoutedUICommand(
                "Bold", "Bold", typeof(ImmerseEdCommands), 
                new InputGestureCollection()
                {
                    new KeyGesture(Key.B, ModifierKeys.Control),
                });

            ItaliciseText = new RoutedUICommand(
                "Italic", "Italic", typeof(ImmerseEdCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.I, ModifierKeys.Control),
                });

            // Alt+F4 is attached as this command's gesture, so pressing it routes through
            // whichever binding handles Exit.
            Exit = new RoutedUICommand(
                "Exit", "Exit", typeof(ImmerseEdCommands), 
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F4, ModifierKeys.Alt)
                }
                );

            // A null gesture collection gives this command no shortcut, so it runs only when
            // invoked from a menu, a button or code.
            Contact = new RoutedUICommand(
                "Contact", "Contact", typeof(ImmerseEdCommands), null
                );

            // Ctrl with the comma key steps back through the themes and Ctrl with the period key
            // steps forward. The display text may hold spaces and punctuation, but the name stays
            // a plain identifier.
            PrevVisualTheme = new RoutedUICommand(
                "Prev. Visual Theme", "PrevVisualTheme", typeof(ImmerseEdCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.OemComma, ModifierKeys.Control)
                }
                );

            NextVisualTheme = new RoutedUICommand(
                "Next Visual Theme", "NextVisualTheme", typeof(ImmerseEdCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.OemPeriod, ModifierKeys.Control)
                }
                );

            // This command and those after it use the three-argument constructor, so they start
            // with no gestures. Shortcuts can still be added to their InputGestures or supplied
            // through key bindings.
            ChangePageWidth = new RoutedUICommand(
                "Change Page Width", "ChangePageWidth", typeof(ImmerseEdCommands)
                );

            JumpToParagraph = new RoutedUICommand(
                "Jump To Paragraph", "JumpToParagraph", typeof(ImmerseEdCommands)
                );

            SelectParagraph = new RoutedUICommand(
                "Select Paragraph", "SelectParagraph", typeof(ImmerseEdCommands)
                );

            // JumpToOffset is a separate command from JumpToParagraph, so each one needs its own
            // binding to do anything.
            JumpToOffset = new RoutedUICommand(
                "Jump To Offset", "JumpToOffset", typeof(ImmerseEdCommands)
                );

            CreateNote = new RoutedUICommand(
                "Create Note", "CreateNote", typeof(ImmerseEdCommands)
                );

            // The two search directions are separate commands, and each needs its own binding.
            FindPrev = new RoutedUICommand(
                "Find Prev", "FindPrev", typeof(ImmerseEdCommands)
                );

            FindNext = new RoutedUICommand(
                "Find Next", "FindNext", typeof(ImmerseEdCommands)
                );

            // The volume commands also carry no gestures and run only when invoked.
            VolumeUp = new RoutedUICommand(
                "Volume Up", "VolumeUp", typeof(ImmerseEdCommands)
                );

            VolumeDown = new RoutedUICommand(
                "Volume Down", "VolumeDown", typeof(ImmerseEdCommands)
                );
        }
    }
}
