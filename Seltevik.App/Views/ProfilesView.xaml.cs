/*
 * Lets the user reorganize profile files and folders by press-and-drag in a list that also
 * supports touch panning. Selecting an item switches the list from panning to drag mode for one
 * second, and a press inside that window marks the item as dragged. Mouse moves then start a WPF
 * drag-and-drop carrying the FolderItem, drag-over handlers autoscroll and move a bubble popup
 * after the pointer, and drop handlers hit-test the target item and move the file or folder into
 * it. IsDragged, EnableDrag and DraggedItem carry this state between handlers, and DoDrop and the
 * double-click handler reset it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Seltevik.App.ProfileServices;
using Seltevik.App.ViewModels;
using Seltevik.App.Core;
using Seltevik.App.Views.Dialogs;
using QRCoder;
using System.Windows.Threading;

namespace Seltevik.App.Views
{
    /// <summary>
    /// Interaction logic for ProfilesView.xaml
    /// </summary>
    public partial class ProfilesView : UserControl, IView
    {
        /// <summary>
        /// Item picked up by the last accepted press, or null when no drag is pending; set in the
        /// press handler, cleared by DoDrop and double-click, and put into the DataObject by the
        /// drag-start handlers.
        /// </summary>
        public Seltevik.App.ProfileServices.FolderItem DraggedItem
        {
            get { return (Seltevik.App.ProfileServices.FolderItem)GetValue(DraggedItemProperty); }
            set { SetValue(DraggedItemProperty, value); }
        }
        public static readonly DependencyProperty DraggedItemProperty = DependencyProperty.Register("DraggedItem", typeof(Seltevik.App.ProfileServices.FolderItem), typeof(ProfilesView));


        /// <summary>
        /// Made visible when a drag starts; the constructor collapses it.
        /// </summary>
        public Visibility RecycleBinVisibility
        {
            get { return (Visibility)GetValue(RecycleBinVisibilityProperty); }
            set { SetValue(RecycleBinVisibilityProperty, value); }
        }
        public static readonly DependencyProperty RecycleBinVisibilityProperty = DependencyProperty.Register("RecycleBinVisibility", typeof(Visibility), typeof(ProfilesView));

        /// <summary>
        /// True from an accepted press until a drop, a double-click, a move without the left
        /// button, or a further press; gates drag start, autoscroll and the bubble popup.
        /// </summary>
        private bool IsDragged = false;
        /// <summary>
        /// True only during the one-second window after a selection change, unless a drag began in
        /// it; a press while it is false cannot start a drag.
        /// </summary>
        private bool EnableDrag = false;

        /// <summary>
        /// One-shot timer: started on selection change and after drops, and stopped in its own
        /// tick.
        /// </summary>
        DispatcherTimer _touchDragTimer;
        public ProfilesView()
        {
            InitializeComponent();

            _touchDragTimer = new DispatcherTimer();
            _touchDragTimer.Interval = TimeSpan.FromMilliseconds(1000);
            _touchDragTimer.Tick += _touchDragTimer_Tick;
            DraggedItem = null;
            RecycleBinVisibility = Visibility.Collapsed; // hide recycle bin until an item is dragged
        }

        /// <summary>
        /// Closes the drag window. If no press started a drag during the second, vertical touch
        /// panning comes back and drag is disabled; if a drag is under way, panning stays off and
        /// EnableDrag stays true.
        /// </summary>
        private void _touchDragTimer_Tick(object sender, EventArgs e)
        {

            _touchDragTimer.Stop();
            if (!IsDragged)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    lbProfiles.SetValue(ScrollViewer.PanningModeProperty, PanningMode.VerticalOnly);
                }));

                EnableDrag = false;
            }
        }

        /// <summary>
        /// Opens the drag window: panning is turned off so a touch move is not taken as scrolling,
        /// and the timer is stopped and started again, so each new selection gets a full second.
        /// </summary>
        private void lbProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IsDragged = false;  // disable panning, enable dragging and restart timer for 1 second
            _touchDragTimer.Stop();
            lbProfiles.SetValue(ScrollViewer.PanningModeProperty, PanningMode.None);
            EnableDrag = true;
            _touchDragTimer.Start();
        }
        public void ViewChanged()
        {
        }

        /// <summary>
        /// Deletes the selection after confirmation, but only a folder-type item that is not the
        /// add-new placeholder, which is recognized by its localized description. A favorite is
        /// first removed from the favorites, then the path is deleted and the current directory
        /// reloaded; any failure shows an error dialog and skips the reload.
        /// </summary>
        private void RecycleBinButton_Click(object sender, RoutedEventArgs e)
        {
            IsDragged = false;
            Seltevik.App.ProfileServices.FolderItem selectedItem = (Seltevik.App.ProfileServices.FolderItem)lbProfiles.SelectedItem;
            if (selectedItem != null && selectedItem.Description != App.GetLocString("lbl_AddNew"))
            {
                if (selectedItem.Type == FileType.Folder)
                {
                    DeleteConfirmationDialogView view = new DeleteConfirmationDialogView();
                    bool result = (bool)DialogService.ShowDialog(string.Format(App.GetLocString("txt_DeleteProfileWarning"), selectedItem.Description), view, null, DialogButtonsType.OkCancel);
                    if (result)
                    {
                        try
                        {
                            if (selectedItem.IsFavorite) (this.DataContext as ProfilesViewModel).RefreshFavorite(selectedItem);
                            ProfileService.DeleteFileOrFolder(selectedItem.Path.FullName);
                            (this.DataContext as ProfilesViewModel).RefreshDirectory((this.DataContext as ProfilesViewModel).CurrentDirectory);
                        }
                        catch (Exception exc)
                        {
                            DialogService.ShowDialog("Read/Write Error", new IncorrectPathDialogView("Unable to delete selected Item", exc.Message), null, DialogButtonsType.Ok);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a press as a drag start only inside the drag window with no drag pending; a
        /// press while already dragged clears IsDragged instead. The item is the DataContext of the
        /// element under the pointer, so a press on empty space gives null and nothing happens.
        /// </summary>
        private void lbProfiles_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsDragged || !EnableDrag)//cancel if profile  is already dragged or dragging is disabled.
            {
                IsDragged = false;
                return;
            }

            FrameworkElement originalSource = (FrameworkElement)e.OriginalSource;
            DraggedItem = originalSource.DataContext as Seltevik.App.ProfileServices.FolderItem;
            if (DraggedItem == null) return;
            if (DraggedItem.Description == App.GetLocString("lbl_AddNew"))
                DraggedItem = null;
            else
            {
                ProfilesViewModel vm = this.DataContext as ProfilesViewModel;
                // The view model gets the item icon for the bubble popup; an icon that is not a
                // BitmapSource gives null.
                vm.BubbleImgSource = DraggedItem.Icon as BitmapSource;
                IsDragged = true;
                RecycleBinVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Autoscrolls while dragging: within 30 units of the top or bottom edge of the list, each
        /// DragOver event moves the offset by 10. For example, in a list 400 high, a pointer at Y
        /// 380 scrolls down by 10. The bubble popup is then placed 10 units right of and below the
        /// pointer, in this view's coordinates.
        /// </summary>
        private void lbProfiles_DragOver(object sender, DragEventArgs e)
        {
            if (IsDragged)
            {
                ListBox theListBox = sender as ListBox;
                // The list's ScrollViewer is found by searching its visual tree.
                ScrollViewer theScrollViewer = FindVisualChild<ScrollViewer>(lbProfiles);
                double buffer = 30;
                double position = e.GetPosition(theListBox).Y;
                double scrollValue = 10.0;
                if (position < buffer)
                {
                    theScrollViewer.ScrollToVerticalOffset(theScrollViewer.VerticalOffset - scrollValue);
                }
                else if (position > theListBox.ActualHeight - buffer)
                {
                    theScrollViewer.ScrollToVerticalOffset(theScrollViewer.VerticalOffset + scrollValue);
                }
            }
            if (!IsDragged)
            {
                dndBubblePopup.IsOpen = false;
                dndBubblePopup.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (DraggedItem != null)
                {
                    dndBubblePopup.IsOpen = true;
                    dndBubblePopup.Visibility = Visibility.Visible;
                }
                Size popupSize = new Size(dndBubblePopup.ActualWidth, dndBubblePopup.ActualHeight);
                dndBubblePopup.PlacementRectangle = new Rect(new Point(e.GetPosition(this).X + 10, e.GetPosition(this).Y + 10), popupSize);
            }

        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree: each child is tested before its own
        /// descendants, and the first match is returned; null when none exists.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;

                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        /// <summary>
        /// Reads the dragged FolderItem from the drag data, finds the item under the drop point and
        /// passes both to DoDrop, which resets the drag state. Restarting the timer closes the drag
        /// window after a second, and since IsDragged is now false the tick restores panning.
        /// </summary>
        private void lbProfiles_Drop(object sender, DragEventArgs e)
        {
            FrameworkElement originalSource = (FrameworkElement)e.OriginalSource;
            Seltevik.App.ProfileServices.FolderItem DraggedItem = originalSource.DataContext as Seltevik.App.ProfileServices.FolderItem;
            DataObject obj = (DataObject)((e.Data as DataObject));
            Seltevik.App.ProfileServices.FolderItem sourceItem = obj.GetData(typeof(Seltevik.App.ProfileServices.FolderItem)) as Seltevik.App.ProfileServices.FolderItem;
            ListBox parent = (ListBox)sender;
            object data = GetDataFromListBox(parent, e.GetPosition(parent));
            DoDrop(sourceItem, data as Seltevik.App.ProfileServices.FolderItem);
            _touchDragTimer.Start();
        }

        /// <summary>
        /// Starts the drag for a pending item; DoDragDrop returns only when the drop or cancel ends
        /// the operation.
        /// </summary>
        private void lbProfiles_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragged)
            {
                DataObject obj = new DataObject(typeof(Seltevik.App.ProfileServices.FolderItem), DraggedItem);
                DragDrop.DoDragDrop((ListBox)sender, obj, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Opens a file for editing, runs add-folder for the add-new placeholder, or navigates into
        /// a folder by reloading the view model with it. The drag state is cleared afterwards,
        /// since the first click may have marked the item as dragged.
        /// </summary>
        private void lbProfiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("Double click");
            Seltevik.App.ProfileServices.FolderItem item = lbProfiles.SelectedItem as Seltevik.App.ProfileServices.FolderItem;
            if (item != null)
            {
                if (item.Type == FileType.File)
                {
                    ProfilesViewModel vm = this.DataContext as ProfilesViewModel;
                    if (vm != null)
                    {
                        vm.EditProfile(item);
                    }
                }
                else if (item.Type == FileType.Folder)
                {
                    if (item.Description == App.GetLocString("lbl_AddNew"))
                        (this.DataContext as ProfilesViewModel).AddFolder();
                    else
                        (this.DataContext as ProfilesViewModel).RefreshDirectory(new DirectoryInfo(item.Path.FullName));
                }
            }
            dndBubblePopup.Visibility = Visibility.Collapsed;
            dndBubblePopup.IsOpen = false;
            DraggedItem = null;
            IsDragged = false;
        }

        /// <summary>
        /// Same popup handling as on the profile list, but Effects is set to None, so the cursor
        /// shows that no drop is allowed here.
        /// </summary>
        private void favoriteListBox_DragOver(object sender, DragEventArgs e)
        {
            if (!IsDragged)
            {
                dndBubblePopup.IsOpen = false;
                dndBubblePopup.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (DraggedItem != null)
                {
                    dndBubblePopup.IsOpen = true;
                    dndBubblePopup.Visibility = Visibility.Visible;
                }
                e.Effects = DragDropEffects.None;
                Size popupSize = new Size(dndBubblePopup.ActualWidth, dndBubblePopup.ActualHeight);
                dndBubblePopup.PlacementRectangle = new Rect(new Point(e.GetPosition(this).X + 10, e.GetPosition(this).Y + 10), popupSize);
            }
        }

        /// <summary>
        /// Handles a drop like the profile list does, with the target found by hit-testing the
        /// favorites list.
        /// </summary>
        private void favoriteListBox_Drop(object sender, DragEventArgs e)
        {
            DataObject obj = (DataObject)((e.Data as DataObject));
            Seltevik.App.ProfileServices.FolderItem sourceItem = obj.GetData(typeof(Seltevik.App.ProfileServices.FolderItem)) as Seltevik.App.ProfileServices.FolderItem;
            ListBox parent = (ListBox)sender;
            object data = GetDataFromListBox(parent, e.GetPosition(parent));
            DoDrop(sourceItem, data as Seltevik.App.ProfileServices.FolderItem);
            _touchDragTimer.Start();
        }

        /// <summary>
        /// Maps a point to the data item of the entry under it: hit-tests the point, then walks up
        /// visual parents until the item container generator recognizes an element as a container.
        /// Reaching the list itself, as on space between items, gives null, as does a point that
        /// hits nothing.
        /// </summary>
        private object GetDataFromListBox(ListBox source, Point point)
        {
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    data = source.ItemContainerGenerator.ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }

                    if (element == source)
                    {
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the dragged item into the target folder; nothing moves when the target is missing,
        /// the placeholder, the source itself, or not a folder. A file's source path is rebuilt
        /// from the current directory plus its description and extension, and it keeps that name in
        /// the target. A folder goes to the target path plus its description; if that exists the
        /// user must confirm, and the existing folder is then deleted recursively before the move.
        /// Popup and drag state are reset on every path.
        /// </summary>
        private void DoDrop(Seltevik.App.ProfileServices.FolderItem sourceItem, Seltevik.App.ProfileServices.FolderItem targetItem)
        {
            if (targetItem != null && targetItem.Description != App.GetLocString("lbl_AddNew"))
            {
                if (sourceItem != null && sourceItem != targetItem)
                {
                    if (targetItem.Type == FileType.Folder)
                    {
                        if (sourceItem.Type == FileType.File)
                        {
                            string sourceFileName = (this.DataContext as ProfilesViewModel).CurrentDirectory?.ToString() + "\\" + sourceItem.Description + sourceItem.Extension;
                            string destFile = targetItem.Path.FullName + "\\" + sourceItem.Description + sourceItem.Extension;
                            ProfileService.Default.Move(sourceFileName, destFile);
                            (this.DataContext as ProfilesViewModel).RefreshDirectory((this.DataContext as ProfilesViewModel).CurrentDirectory);
                        }
                        else if (sourceItem.Type == FileType.Folder)
                        {
                            string sourcePath = sourceItem.Path.FullName;
                            string targetPath = targetItem.Path.FullName + "/" + sourceItem.Description;
                            // The dialog is shown only when the destination exists; otherwise the
                            // short-circuit skips it.
                            bool proceed = !Directory.Exists(targetPath) || (bool)DialogService.ShowDialog(string.Format(App.GetLocString("txt_DeleteProfileWarning"), sourceItem.Description), new DeleteConfirmationDialogView(), null, DialogButtonsType.OkCancel);
                            if (proceed)
                            {
                                if (Directory.Exists(targetPath))
                                    Directory.Delete(targetPath, true);
                                Directory.Move(sourcePath, targetPath);
                                (this.DataContext as ProfilesViewModel).RefreshDirectory((this.DataContext as ProfilesViewModel).CurrentDirectory);
                            }
                        }
                    }
                    // Runs for every valid, distinct source and target pair, including non-folder
                    // targets where nothing moved.
                    ProfileService.Default.CheckRecentProfilesList();
                }
            }
            dndBubblePopup.Visibility = Visibility.Collapsed;
            dndBubblePopup.IsOpen = false;
            DraggedItem = null;
            IsDragged = false;
        }

        /// <summary>
        /// Starts the drag on a move with the left button held; a move without it, or with no drag
        /// pending, clears IsDragged, so releasing the button cancels a pending drag.
        /// </summary>
        private void lbProfiles_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragged && e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject obj = new DataObject(typeof(Seltevik.App.ProfileServices.FolderItem), DraggedItem);
                DragDrop.DoDragDrop((ListBox)sender, obj, DragDropEffects.Move);
            }
            else
                IsDragged = false;
        }
    }
}
