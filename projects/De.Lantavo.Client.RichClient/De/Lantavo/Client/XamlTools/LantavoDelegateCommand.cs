using System;
using System.Windows.Input;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Command wrapper class to create commands out of execute anc CanExecute delegates
    /// </summary>
    public class LantavoDelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Triggered when the can execute value changes
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Creates a new delegate command
        /// </summary>
        /// <param name="execute">delegate to execute when Execute is called on the command.</param>
        public LantavoDelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">delegate to execute when Execute is called on the command.</param>
        /// <param name="canExecute">delegate to execute when CanExecute is called on the command. This can be null.</param>
        /// <exception cref="ArgumentNullException">When execute is null.</exception>
        public LantavoDelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Checked here so Execute never has to test for null; canExecute alone may stay null.
            if (execute == null)
                throw new ArgumentNullException("execute");

            this._execute = execute;
            this._canExecute = canExecute;
        }

        /// <summary>
        /// ICommand.CanExecute implementation
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always run, whatever the parameter.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// ICommand.Execute implementation
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Triggers the event handler that is attached to the CanExecute event on this command.
        /// </summary>
        /// <remarks>Invoking this method will cause the command binding to reevaulate CanExecute at which 
        /// time the new CanExecute value will be retrieved.
        /// </remarks>
        public void RaiseCanExecuteChanged()
        {
            // With no handler attached nothing is raised. Bindings only query CanExecute again
            // after this event, so call it whenever the predicate's inputs change.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
