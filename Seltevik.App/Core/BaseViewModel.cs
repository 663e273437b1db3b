/*
 * Base view model that keeps one profile shared by every view model, turns property changes into
 * both ordinary change notifications and messenger broadcasts carrying old and new values, and
 * implements back navigation. Commands for navigating back and for showing or hiding the virtual
 * keyboard send messages through the default messenger instead of calling views directly.
 * NavigateBack branches on the runtime type of the instance. It first runs type-specific saving or
 * cleanup, then sends a CurrentViewMessage with the view to show next. PropertyChangedMessage is
 * the payload broadcast for each change raised through the three-argument RaisePropertyChanged.
 */
using Seltevik.App.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Linq.Expressions;
using System.Windows;
using Seltevik.App.ViewModels;
using Seltevik.App.ViewModels.Controls;
using System.Windows.Controls;
using Seltevik.Core.Util;
using Serilog;



namespace Seltevik.App.Core
{
    public class BaseViewModel : ViewModelBase, IViewModel
    {
        /// <summary>
        /// A new RelayCommand is built on every get, so two reads of the property return different
        /// command instances.
        /// </summary>
        public RelayCommand NavigateBackCommand
        {
            get => new RelayCommand(NavigateBack);
        }

        /// <summary>
        /// Static, so every view model instance reads and writes the same profile, but only the
        /// instance whose setter ran raises PropertyChanged for it.
        /// </summary>
        private static Profile _Profile { get; set; }

        public Profile Profile
        {
            get
            {
                return _Profile;
            }
            set
            {
                // Assigning an equal profile returns early, so no notification or broadcast is
                // sent.
                if (Equals(Profile, value)) return;
                var old = Profile;
                _Profile = value;
                // Raised after the field changes, so handlers reading Profile see the new value;
                // this overload also broadcasts a PropertyChangedMessage.
                RaisePropertyChanged(nameof(Profile), old, Profile);
            }
        }

        public RelayCommand ShowVirtualKeyboardCommand
        {
            get => new RelayCommand(ShowVirtualKeyboard);
        }

        public RelayCommand HideVirtualKeyboardCommand
        {
            get => new RelayCommand(HideVirtualKeyboard);
        }

        /// <summary>
        /// Empty hook; NavigateBack calls it on the dashboard view model after that view has been
        /// sent.
        /// </summary>
        public virtual void OnEnterView()
        {

        }

        /// <summary>
        /// Sends true to request the keyboard, while HideVirtualKeyboard sends false; subclasses
        /// can override either.
        /// </summary>
        protected virtual void ShowVirtualKeyboard()
        {
            Messenger.Default.Send(new ShowKeyboardMessage(true));
        }
        protected virtual void HideVirtualKeyboard()
        {
            Messenger.Default.Send(new ShowKeyboardMessage(false));
        }

        /// <summary>
        /// The first two checks are independent ifs, so settings and drafting view models also fall
        /// through to the final else and return to the dashboard. Only a simulation view model
        /// takes the other branch, which saves its profile and returns to the view it came from.
        /// </summary>
        protected virtual void NavigateBack()
        {
            if(this is SettingsViewModel)
            {
                Config.MachineConfigService.Instance.SaveMachineConfigData();
            }
            if(this is DraftingViewModel)
            {
                DraftingViewModel vm = this as DraftingViewModel;
                vm.DraftingModel.OnLeaveDrawing();
            }
            if (this is SimulationViewModel)
            {
                SimulationViewModel vm = this as SimulationViewModel;

                // Saves to the path of the profile the profile service currently references.
                ProfileServices.ProfileService.Default.Save(
                    vm.Profile,
                    ProfileServices.ProfileService.Default.CurrentProfileReference.Path.FullName);

                // If LastViewModel is neither drafting nor dashboard, nothing is sent and the view
                // stays as it is.
                if (vm.LastViewModel is DraftingViewModel)
                {
                    var view = App.InitDraftingView(vm.Profile);
                    Messenger.Default.Send(new CurrentViewMessage(view));
                }

                else if (vm.LastViewModel is DashboardViewModel)
                {
                    // If there is no main window or its DataContext is not a MainViewModel, dashVm
                    // is null, no profile is set and GetViewByType receives null.
                    var mainVm = (Application.Current.MainWindow?.DataContext as MainViewModel);
                    var dashVm = mainVm?.DashboardViewModel;
                    dashVm?.SetProfile(vm.Profile);
                    var view = App.GetViewByType<Views.DashboardView>(dashVm);
                    Messenger.Default.Send(new CurrentViewMessage(view));
                    dashVm?.OnEnterView();
                }
            }

            else
            {
                var mainVm = (Application.Current.MainWindow?.DataContext as MainViewModel);
                var dashVm = mainVm?.DashboardViewModel;
                // Resets the shared machine-control step to 0 before returning to the dashboard.
                ViewModels.Controls.GlobalMachineControlViewModel.Instance.SetStep(0);
                dashVm?.SetProfile(Profile);

                var view = App.GetViewByType<Views.DashboardView>(dashVm);
                Messenger.Default.Send(new CurrentViewMessage(view));
                dashVm?.OnEnterView();


            }
        }

        /// <summary>
        /// Uses the instance messenger when one is set, otherwise the default one; sender and
        /// target are both this view model.
        /// </summary>
        protected virtual void Broadcast(object oldValue, object newValue, string propertyName)
        {
            var message = new PropertyChangedMessage(this, this, oldValue, newValue, propertyName);
            if (MessengerInstance != null)
                MessengerInstance.Send(message);
            else
                Messenger.Default.Send(message);
        }

        /// <summary>
        /// The plain notification is raised first, so messenger receivers run after PropertyChanged
        /// handlers.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName, object oldValue, object newValue)
        {
            this.RaisePropertyChanged(propertyName);
            Broadcast(oldValue, newValue, propertyName);
        }

        /// <summary>
        /// Runs the action before notifying, so handlers see the state the action produced.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName, Action action)
        {
            action();
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged<T>(string propertyName, ref T field, T newValue)
        {
            Set(ref field, newValue, propertyName);
        }

        /// <summary>
        /// Takes the name from a lambda such as () =&gt; Name, giving "Name"; a body that is not a
        /// member access throws InvalidCastException at the cast.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression, ref T field, T newValue)
        {
            Set(ref field, newValue, ((MemberExpression)propertyExpression.Body).Member.Name);
        }
        
        
    }
    /// <summary>
    /// Adds untyped old and new values to the MVVM Light property-changed message base, so
    /// receivers must cast them.
    /// </summary>
    public class PropertyChangedMessage : PropertyChangedMessageBase
    {
        public object NewValue { get; set; }
        public object OldValue { get; set; }

        public PropertyChangedMessage(
            object sender,
            object target,
            object oldValue,
            object newValue,
            string propertyName
        ) : base(sender, target, (propertyName))
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
        
    }
}
