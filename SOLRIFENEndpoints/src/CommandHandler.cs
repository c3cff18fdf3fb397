/*
 * Wraps an action and an optional predicate as an ICommand: Execute passes its parameter straight
 * to the action, and CanExecute returns true when no predicate was supplied, otherwise the
 * predicate's answer.
 */
using System;
using System.Windows.Input;

namespace SOLRIFENEndpoints;

public class CommandHandler : ICommand
{
    private readonly Action<object> _executeAction;
    private readonly Func<object, bool> _canExecuteAction;

    public CommandHandler(Action<object> executeAction, Func<object, bool> canExecuteAction = null)
    {
        _executeAction = executeAction;
        _canExecuteAction = canExecuteAction;
    }

    public bool CanExecute(object parameter)
    {
        return _canExecuteAction == null || _canExecuteAction(parameter);
    }

    public event EventHandler CanExecuteChanged;

    public void Execute(object parameter)
    {
        _executeAction(parameter);
    }
}
