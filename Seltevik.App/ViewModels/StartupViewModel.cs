/*
 * Runs a list of startup actions in order while reporting progress, then raises Finished. Before
 * each action, ExecuteStartup sets TaskName and ProgressValue. It then yields to the dispatcher at
 * background priority, so the UI can render the update before the action runs. Callers fill
 * StartupActions and subscribe to Finished before calling ExecuteStartup.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Seltevik.App.Core;
using Seltevik.Simulation;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using RuntimeReflectionExtensions = System.Reflection.RuntimeReflectionExtensions;
using Dispatcher = System.Windows.Threading.Dispatcher;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace Seltevik.App.ViewModels
{
    public class StartupViewModel : BaseViewModel
    {
        private string taskName;
        public string TaskName
        {
            get => taskName;
            set
            {
                if (string.Equals(taskName, value, StringComparison.Ordinal))
                    return;
                RaisePropertyChanged(nameof(TaskName), this.TaskName, value);
                this.taskName = value;
            }
        }
        public event EventHandler? Finished;

        public async Task ExecuteStartup()
        {
            double num = 0.0;

            foreach (Action<object> appAction in this.StartupActions)
            {
                string str = "";
                // The label is the name of the first entry in App.ViewTypes when that list has any
                // entries; otherwise it is the method name of the action.
                if (App.ViewTypes.Count > 0)
                    str = App.ViewTypes[0].Name;

                if (str == "")
                    TaskName = "Loading... " + RuntimeReflectionExtensions.GetMethodInfo(appAction).Name;
                else
                    TaskName = "Loading... " + str;

                num += 1.0;
                // Progress is set before the action runs; with 4 actions it reads 25, 50, 75 and
                // then 100. An empty list skips the loop, and Finished is still raised.
                ProgressValue = num * 100.0 / this.StartupActions.Count;
 
                // Lets queued background-priority UI work, such as rendering the new label, run
                // before the action blocks the thread.
                await Dispatcher.Yield(DispatcherPriority.Background);
                if (appAction.Method.Name == "PreLoadView")
                {
                    appAction.Invoke(null);
                 }
                else
                    appAction.Invoke(null);
            }
            this.StartupComplete();
        }

        private void StartupComplete()
        {
            Finished?.Invoke(this, EventArgs.Empty);
        }

        private double progressValue;

        public double ProgressValue
        {
            get => this.progressValue;
            set
            {
                // Setting an equal value returns early without a change notice.
                if ((double)this.progressValue == (double)value)
                    return;
                object oldValue = this.ProgressValue;
                this.progressValue = value;
                this.RaisePropertyChanged(nameof (ProgressValue), oldValue, this.ProgressValue);
            }
        }

        /// <summary>
        /// Get-only, so callers add actions to this list; each action is invoked with a null
        /// argument.
        /// </summary>
        public List<Action<object>> StartupActions { get; } = new List<Action<object>>();

        public StartupViewModel()
        {
            this.TaskName = "Loading...";
        }
    }
}
