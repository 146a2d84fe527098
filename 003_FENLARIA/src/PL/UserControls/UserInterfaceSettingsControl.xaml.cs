/*
 * Lets the user reorder name bricks in a list box by dragging them, and writes the new order into
 * the view model's AreaNameStructure2 collection. A left-button press records the start point.
 * When the mouse then moves past the system drag thresholds with the button held, the selected
 * item is stored in draggedItem and a move drag starts. On drop, the item's current index and the
 * index of the container under the pointer's X position are passed to Move on the collection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.PL.Models;

namespace FENLARIA.PL.UserControls
{
    public partial class UserInterfaceSettingsControl
    {
        /// <summary>
        /// Set when a drag starts and read on drop to find the source index in the collection.
        /// </summary>
        NameBrickPM? draggedItem;
        Point startPoint;


        public UserInterfaceSettingsControl()
        {
            InitializeComponent();
            colorFillGroupBox.Visibility = Visibility.Visible;


        }

        private void NameItemsListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses window-relative coordinates (null), the same frame PreviewMouseMove measures
            // against.
            startPoint = e.GetPosition(null);
        }

        private void NameItemsListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            if (sender is not ListBox listBox || e.LeftButton != MouseButtonState.Pressed) return;

            Point mousePos = e.GetPosition(null);
            // For example, a start of (10,10) and a mouse at (10,16) give diff.Y = -6. If the
            // vertical threshold is 4, |-6| > 4 and the drag begins.
            Vector diff = startPoint - mousePos;
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                if (listBox.SelectedItem is not null)
                {
                    draggedItem = (NameBrickPM)listBox.SelectedItem;
                    if (draggedItem is not null)
                    {
                        DragDrop.DoDragDrop(listBox, draggedItem, DragDropEffects.Move);
                    }
                }
            }
        }

        private void DragOver_Func(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }

        private void Drop_Func(object sender, DragEventArgs e)
        {
            if (sender is not ListBox listBox) return;

            if (e.Data.GetData(typeof(NameBrickPM)) is not NameBrickPM) return;

            
            if (DataContext is not ApplicationSettingsViewModel viewModel) return;

            var itemsList = viewModel.AreaNameStructure2;

            // Calculate drop position
            var dropIndex = itemsList.IndexOf(draggedItem);
            Point dropPosition = e.GetPosition(listBox);
            var dropTargetIndex = GetDropTargetIndex(listBox, dropPosition);

            // dropIndex is -1 when draggedItem is not in the collection. A move to the same index
            // is skipped.
            if (dropIndex >= 0 && dropTargetIndex >= 0 && dropIndex != dropTargetIndex)
            {
                itemsList.Move(dropIndex, dropTargetIndex);
            }

        }


        private int GetDropTargetIndex(ListBox listBox, Point dropPosition)
        {
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                if (listBox.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem container)
                {
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(container);
                    Point transformedPoint = container.TransformToAncestor(listBox).Transform(new Point(0, 0));

                    // Only the horizontal extent is tested, so items are matched by column and not
                    // by row.
                    if (dropPosition.X >= transformedPoint.X && dropPosition.X < transformedPoint.X + bounds.Width)
                    {
                        return i;
                    }
                }
            }
            // A point past every container, or over an item with no generated container, falls to
            // the last index. An empty list gives -1, which the caller's index check rejects.
            return listBox.Items.Count - 1;

        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            nameStructure.SelectedItem = null;
        }
    }
}
