/*
 * Wraps a parameterless action as a WPF command that can always execute. CanExecuteChanged
 * subscriptions are forwarded to CommandManager.RequerySuggested, and Execute ignores its
 * parameter.
 */
using System;
using System.Windows.Input;

namespace NekoChord
{
    class ShortcutCommand : ICommand
    {
        private Action execute;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public ShortcutCommand(Action execute)
        {
            this.execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute.Invoke();
        }
    }
}
