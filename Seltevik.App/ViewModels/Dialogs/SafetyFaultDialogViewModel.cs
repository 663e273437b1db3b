/*
 * Backs a safety-fault dialog that shows an info text and a message and offers two choices.
 * Continue closes the dialog with a true DialogResult, and Stop closes it with false.
 */
using System;
using Seltevik.App.Core;
using Seltevik.App.ViewModels.Controls;
using Seltevik.Online;
using GalaSoft.MvvmLight.Command;

namespace Seltevik.App.ViewModels.Dialogs
{
    public class SafetyFaultDialogViewModel : DialogViewModel, IDisposable
    {
        private string _infoText;
        public string InfoText
        {
            get => _infoText;
            set
            {
                if (string.Equals(_infoText, value, StringComparison.Ordinal))
                    return;

                _infoText = value;
                RaisePropertyChanged(nameof(InfoText));
            }
        }


        private string _message;
        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;

                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public void Dispose()
        {
        }
        
        /// <summary>
        /// Each read builds a new RelayCommand. Continue and Stop differ only in the DialogResult
        /// they pass to CloseWindow.
        /// </summary>
        public RelayCommand ContinueCommand
        {
            get { return new RelayCommand(Continue); }
        }

        private void Continue()
        {
            CloseWindow(true);
        }

        public RelayCommand StopCommand
        {
            get { return new RelayCommand(Stop); }
        }
        
        private void Stop()
        {
            CloseWindow(false);
        }

        /// <summary>
        /// ReturnValue is set to true for both choices, so only DialogResult tells Continue from
        /// Stop. The pattern test is needed because Windows is enumerated without a cast.
        /// </summary>
        private void CloseWindow(bool dialogResult)
        {
            foreach (var window in System.Windows.Application.Current.Windows)
            {
                if (window is System.Windows.Window windowControl &&
                    windowControl.Content is Seltevik.App.Views.Dialogs.SafetyFaultDialogView)
                {
                    ReturnValue = true;
                    windowControl.DialogResult = dialogResult;
                    windowControl.Close();
                }
            }
        }


     }
}
