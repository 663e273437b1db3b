/*
 * Code-behind for a drafting screen that builds a 2D simulation viewport in the constructor and
 * adds it to the `simu` panel. It talks to the rest of the app only through the MvvmLight
 * Messenger: it receives focus requests and a main-window-rendered signal, and sends messages for
 * drawing-menu visibility, the on-screen keyboard and profile changes. The machine model loads
 * once, on the first render message. ViewModel must be assigned before doFocus, OnDataCellChanged
 * or ViewChanged run, since each reads it. Holding the drawing-tool button starts a
 * DispatcherTimer that opens the drawing menu, and releasing the button or leaving it cancels that
 * timer.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ViewModels;
using Seltevik.Simulation;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Seltevik.App.Views
{
    public partial class DraftingView : UserControl, IView
    {
        /// <summary>
        /// Exists only while the drawing-tool button is held, and is replaced on each new press.
        /// </summary>
        private DispatcherTimer timer;
        private bool mouseDown = false;

        public DraftingViewModel ViewModel { get; set; }
        public SimulationViewport_2D Model1 { get; set; }
        /// <summary>
        /// Keeps LoadMachine from loading the model again when further render messages arrive.
        /// </summary>
        bool modelLoaded = false;

        public DraftingView()
        {
            InitializeComponent();
            // Both handlers are registered with this instance as the recipient.
            Messenger.Default.Register<NotificationMessage>(this, doFocus);
            Messenger.Default.Register<MainWindowRenderedMessage>(this, LoadMachine);

            Model1 = new SimulationViewport_2D(false);
            Model1.ViewportBorder.Visibility = Visibility.Hidden;
            Model1.ViewportBorder.Color = Brushes.White;
            Model1.MultiTouch.UseWindowsMessages = true;
            Model1.Renderer = devDept.Eyeshot.Control.rendererType.Standard;
            // Viewports are set up here, before the grid and the ActiveViewport settings below use
            // them.
            Model1.InitializeViewports();
            Model1.Viewports[0].Grids.Add(new devDept.Eyeshot.Control.Grid());
            Model1.Size = new System.Drawing.Size(520, 300);

            Model1.ActiveViewport.Rotate.Enabled = false;
            Model1.ActiveViewport.Grid.Visible = false;
            Model1.IsManualMoveGripper = true;
            Model1.IsGripperEnabled = true;
            simu.Children.Add(Model1);
        }

        private void LoadMachine(MainWindowRenderedMessage msg)
        {
            if (!modelLoaded)
            {
                // Home view is set before the load and again after it, so the view is applied with
                // the machine model present.
                Model1.SetView(devDept.Eyeshot.viewType.Home);
                Model1.LoadMachineModel();
                Model1.SetView(devDept.Eyeshot.viewType.Home);

                // Entities are regenerated, bounds recomputed and a redraw requested before the
                // flag is set and animation starts.
                Model1.Entities.Regen();
                Model1.UpdateBoundingBox();
                Model1.Invalidate();
                modelLoaded = true;
                Model1.StartAnimation();
            }
        }

        private void doFocus(NotificationMessage message)
        {
            // Only the "DoFocus" notification has an effect; any other text is ignored.
            if (message.Notification == "DoFocus")
            {
                if (ViewModel.InputVisible == Visibility.Visible)
                {
                    // Pushes the text box's current text to the view model before the text is
                    // selected, so a pending edit is kept.
                    BindingExpression exp = tbInput.GetBindingExpression(TextBox.TextProperty);
                    if (exp != null)
                        exp.UpdateSource();
                    tbInput.UpdateLayout();
                    Messenger.Default.Send(new ShowKeyboardMessage(true));
                    tbInput.SelectAll();
                    tbInput.Focus();
                    inputLabel.UpdateLayout();
                }

                if (ViewModel.MenuVisible == Visibility.Visible)
                {
                    menuConicity.UpdateLayout();
                    menuEdit.UpdateLayout();
                }
            }
        }

        public void Update()
        {
            DoChildUpdate(this);
        }

        /// <summary>
        /// Walks the visual tree depth first and has each TextBox re-read its Text from its binding
        /// source. The walk does not go inside a TextBox, and children that are not Visuals are
        /// skipped.
        /// </summary>
        private void DoChildUpdate(Visual v)
        {
            if (v == null) return;
            int childCount = VisualTreeHelper.GetChildrenCount(v);
            for (int i = 0; i < childCount; i++)
            {
                Visual child = VisualTreeHelper.GetChild(v, i) as Visual;
                if (child != null)
                {
                    if (child is TextBox)
                    {
                        BindingExpression be = ((TextBox)child).GetBindingExpression(TextBox.TextProperty);
                        if (be != null)
                            be.UpdateTarget();
                    }
                    else
                        DoChildUpdate(child);
                }
            }
        }

        private void DrawToolButton_OnClick(object sender, RoutedEventArgs e)
        {
            ButtonBase btn = sender as ButtonBase;

            if (btn != null)
            {
                // The anchor is centred horizontally and sits 3 pixels above the button's top
                // edge, in screen coordinates. For an 80×40 button the local point is (40, -3).
                double x = btn.ActualWidth / 2;
                double y = btn.ActualHeight / 2;

                Point p = btn.PointToScreen(new Point(x, -3));

                Messenger.Default.Send(new DrawingMenuVisibleMessage(p));
            }
        }

        private void HideDrawToolMenu(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new DrawingMenuVisibleMessage(false));
        }

        private void ZoomFitViewport(object sender, RoutedEventArgs e)
        {
            // Each zoom command is followed by Invalidate so the viewport redraws.
            ViewportLayout.ZoomFit(50);
            ViewportLayout.Invalidate();
        }

        private void ZoomInViewport(object sender, RoutedEventArgs e)
        {
            ViewportLayout.ZoomIn(50);
            ViewportLayout.Invalidate();
        }

        private void ZoomOutViewport(object sender, RoutedEventArgs e)
        {
            ViewportLayout.ZoomOut(50);
            ViewportLayout.Invalidate();
        }

        private void OnDataCellChanged(object sender, RoutedEventArgs e)
        {
            // The cell edit is committed first, so the selected step holds the new value when it
            // is read below.
            DataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            SequenceStep step = DataGrid.SelectedItem as SequenceStep;
            string id = step != null ? step.ID : null;
            var box = sender as TextBox;
            // For the angle cell, the reported id is the step's AngleID instead of its ID.
            if (box.Name == "tbAngle" && step != null)
            {
                id = step.AngleID;
                // An angle beyond ±150 is handled as a hem. The first of the two extracted IDs
                // gives lastEdge and the second gives defaultEdge. The opening is computed from
                // the shorter edge and rounded to 3 decimals. For example, lengths 12 and 8 at
                // angle 170 give CalcHemOpening(8, 170). This path returns without sending a
                // profile-change message.
                if (Math.Abs(step.Angle) > 150d)
                {
                    string[] cornerIDs = Profile.ExtractEdgeId(step.AngleID);
                    var lastEdge = ViewModel.Profile.GetStepById(cornerIDs[0]);
                    var defaultEdge = ViewModel.Profile.GetStepById(cornerIDs[1]);

                    double defaultLength = defaultEdge.Length;
                    double lastLength = lastEdge.Length;
                    step.IsOpen = true;
                    step.Opening = Math.Round(ViewModel.Profile.CalcHemOpening(Math.Min(defaultLength, lastLength), step.Angle), 3);
                    return;
                }
            }
            // Any other cell, or an angle within ±150, announces the change. The id is null if no
            // row is selected.
            Messenger.Default.Send(new ProfileChangedMeassage(id));
        }

        private void CellEditingTextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            var box = sender as TextBox;
            if (box != null)
            {
                // Focuses the editing box as soon as it loads, so typing goes straight into the
                // cell.
                box.Focus();
            }
        }

        public void ViewChanged()
        {
            // Does nothing until a profile exists. Otherwise it binds the viewport's ZoomSheet
            // two-way to the view model's ZoomSheet, pushing each change immediately, and sets the
            // sheet thickness from the material.
            if (ViewModel.Profile != null)
            {
                ViewportLayout.OnEnterDraftingView();
                var binding = new Binding
                {
                    Source = ViewModel,
                    Path = new PropertyPath(nameof(ViewModel.ZoomSheet)),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                };
                Model1.SetBinding(SimulationViewport_2D.ZoomSheetProperty, binding);
                Model1.SetSheetThickness(ViewModel.Profile.MaterialData.Thickness);
            }
        }

        public void Dispose()
        {
            ViewportLayout.DisposeAll();
        }

        private void Button_MouseDown(object sender, EventArgs e)
        {
            // ColorUp highlights outline 0 and ColorDown outline 1. Any other sender is ignored.
            if (sender == ColorUp) ViewportLayout.HighlightOutline(0);
            else if (sender == ColorDown) ViewportLayout.HighlightOutline(1);
        }

        private void Button_MouseUp(object sender, EventArgs e)
        {
            // Release passes -1 whichever button was pressed.
            ViewportLayout.HighlightOutline(-1);
        }

        private void DrawingToolButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;

            // Any earlier timer is stopped first, so only one hold timer is pending at a time.
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(300);
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// The timer is not stopped here, so while the button stays held the message is sent again
        /// every 300 ms.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e)
        {
            Messenger.Default.Send(new DrawingMenuVisibleMessage(true));
        }

        private void DrawingToolButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseDown = false;

            // Releasing before the first tick means the menu message is never sent.
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        private void DrawingToolButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the button cancels the hold in the same way as releasing it.
            mouseDown = false;
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }
    }
}
