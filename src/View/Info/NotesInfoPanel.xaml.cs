/*
 * Notes panel that shows a data grid of notes between two row splitters and turns splitter drags
 * into a cap on the grid's height. MeasureOverride records the space the parent offers and sets
 * the height to the smaller of cap and space. DragDelta reuses that space. AllowableResizing picks
 * which splitters work. Left clicks toggle row details, and right clicks build a jump-to-note
 * menu.
 */
using ImmerseLib.ViewModel;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ImmerseLib.View.Info
{
    /// <summary>
    /// Interaction logic for NotesInfoPanel.xaml
    /// </summary>
    public partial class NotesInfoPanel : BaseInfoPanel, IResizableInfoPanel
    {
     
        private DocumentNotesViewModel _docNotesVM;
        private VisualThemeViewModel _vtVM;
        private AllowableResizing _allowableResizing;
     
        public DocumentNotesViewModel DocumentNotes
        {
            get { return _docNotesVM; }
        }

        public VisualThemeViewModel VisualTheme
        {
            get { return _vtVM; }
        }

        public NotesInfoPanel(DocumentNotesViewModel docNotesVM, VisualThemeViewModel vtVM)
        {
            
            this.InitializeComponent();
            _docNotesVM = docNotesVM;
            _vtVM = vtVM;

            // XAML bindings resolve against this panel, so they reach the view models through
            // DocumentNotes and VisualTheme.
            this.DataContext = this;

        }

        public override void setConfigString(string configString)
        {
        }

        public override string getConfigString()
        {
            return "NotesConfig";
        }


        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
			// A cap above the shown height is lifted, for example a cap of 500 with only 300
			// shown. A cap equal to the shown height keeps the size dragged to.
			if(grid.MaxHeight > grid.ActualHeight)
				grid.MaxHeight = Double.PositiveInfinity;
        }

		/// <summary>
		/// The last size offered by the parent, stored in MeasureOverride.
		/// </summary>
		Size availableSize;
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {			
			var ah = grid.ActualHeight;
            
            // The empty outer star rows are collapsed for good, so the row with the data grid
            // fills whatever height is set.
            grid.RowDefinitions[0].Height = new GridLength(0);
            grid.RowDefinitions[4].Height = new GridLength(0);

			if (bottomsplitter.Equals(sender))
			{
                // Dragging the bottom splitter down grows the panel: height 200 with a change of
                // +30 gives a cap of 230, never below MinHeight.
                grid.MaxHeight = Math.Max(ah + e.VerticalChange, grid.MinHeight);
            }
			else
			{
                
                // The top splitter works the other way round: dragging up by 30 from 200 gives
                // 230.
                grid.MaxHeight = Math.Max(ah + -e.VerticalChange, grid.MinHeight);			
			}

			grid.Height = Math.Min (grid.MaxHeight, availableSize.Height);

		}

        public AllowableResizing AllowableResizing
        {
            get { return _allowableResizing; }
            set
            {
                _allowableResizing = value;

				// A value outside these four cases leaves both splitters as they were.
				switch (_allowableResizing)
				{
					case(AllowableResizing.None):
                    {
                        bottomsplitter.IsEnabled = false;
                        topsplitter.IsEnabled = false;
                        break;
                    }
					case(AllowableResizing.FromTop):
                    {
                        bottomsplitter.IsEnabled = false;
                        topsplitter.IsEnabled = true;
                        break;
                    }
                    case (AllowableResizing.FromBottom):
                    {
                        bottomsplitter.IsEnabled = true;
                        topsplitter.IsEnabled = false;
                        break;
                    }
					case(AllowableResizing.TopOrBottom):
                    {
                        bottomsplitter.IsEnabled = true;
                        topsplitter.IsEnabled = true;
                        break;
                    }
                }

				// A disabled splitter's row shrinks to zero so it takes no space.
				if (topsplitter.IsEnabled)
					grid.RowDefinitions [1].Height = new GridLength (3);
				else
					grid.RowDefinitions [1].Height = new GridLength (0);

				if (bottomsplitter.IsEnabled)
					grid.RowDefinitions [3].Height = new GridLength (3);
				else
					grid.RowDefinitions [3].Height = new GridLength (0);
				
            }
        }

		private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Walks up the visual tree to the enclosing row, returning null when the press wasn't
        /// inside one, such as on a header.
        /// </summary>
        private static DataGridRow findDataGridRowFromDepObj(DependencyObject depObj)
        {
            while(depObj != null && !(depObj is DataGridRow))
            {
                depObj = VisualTreeHelper.GetParent(depObj);
            }

            return (DataGridRow)depObj;
        }

        private static DataGridCell findCellFromDepObj(DependencyObject depObj)
        {
            while (depObj != null && !(depObj is DataGridCell))
            {
                depObj = VisualTreeHelper.GetParent(depObj);
            }

            return (DataGridCell)depObj;
        }
 
       

        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
           
        }
       
        /// <summary>
        /// Any left press inside a row toggles that row's details. Marking it handled in the
        /// preview stops the grid from acting on the press as well.
        /// </summary>
        private void dataGrid1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as DependencyObject;
            var rowObj = findDataGridRowFromDepObj(originalSource);
            if (rowObj != null)
            {
                if (rowObj.DetailsVisibility == Visibility.Visible)
                {
                    rowObj.DetailsVisibility = Visibility.Collapsed;
                }
                else
                {
                    rowObj.DetailsVisibility = Visibility.Visible;
                }
                e.Handled = true;
            }
        }

        private void dataGrid1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as DependencyObject;
            var rowObj = findDataGridRowFromDepObj(originalSource);
            if (rowObj != null)
            {
                // A new menu is built on every right press over a row and replaces this panel's
                // ContextMenu.
                ContextMenu contextMenu = new ContextMenu();

                MenuItem jumpItem = new MenuItem();
                jumpItem.Header = "Jump to Note";
                jumpItem.Command = ImmerseEdCommands.JumpToOffset;
                // Rows must hold DocumentNoteViewModel items. The command gets Offset plus one, so
                // offset 41 sends 42.
                jumpItem.CommandParameter = ((DocumentNoteViewModel)rowObj.Item).Offset+1;
                contextMenu.Items.Add(jumpItem);

                addStatusPanelOption(contextMenu);

                this.ContextMenu = contextMenu;
            }

            // The press is handled even off a row, so right presses never reach the grid.
            e.Handled = true;
        }

		/// <summary>
		/// With an uncapped grid and 400 offered, the height becomes 400.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			this.availableSize = availableSize;
			grid.Height = Math.Min(grid.MaxHeight, availableSize.Height);
			
			return base.MeasureOverride(availableSize);
		}
	}
}
