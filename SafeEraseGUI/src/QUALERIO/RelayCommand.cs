using System;
using System.Windows.Input;

namespace QUALERIO;

/// <summary>
/// A command that hands its parameter to the given action; it can always execute.
/// </summary>
public class RelayCommand<T>(Action<T> execute) : ICommand
{
    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute((T)parameter!);
}
