// Stand-in for MvvmLight's RelayCommand: an ICommand that runs the given action.
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        // MvvmLight keeps the action's target weakly unless asked; here the action is always held
        public RelayCommand(Action execute, bool keepTargetAlive) : this(execute)
        {
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
