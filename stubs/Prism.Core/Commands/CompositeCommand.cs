// Stand-in for Prism.Core (commands), which no registry here serves: one command that runs every registered command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Prism.Commands
{
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _registeredCommands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public IList<ICommand> RegisteredCommands
        {
            get
            {
                lock (_registeredCommands)
                    return _registeredCommands.ToList();
            }
        }

        public void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (command == this) throw new ArgumentException("A composite command cannot register itself.");

            lock (_registeredCommands)
            {
                if (_registeredCommands.Contains(command))
                    throw new InvalidOperationException("The command is already registered.");
                _registeredCommands.Add(command);
            }

            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        /// <summary>
        /// Executable only when at least one command is registered and all of them can execute.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            var commands = RegisteredCommands;
            return commands.Count > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in RegisteredCommands)
                command.Execute(parameter);
        }

        /// <summary>
        /// The event is raised on whichever thread triggers it, unlike Prism's CompositeCommand,
        /// which posts it to the synchronization context it captured when created.
        /// </summary>
        protected virtual void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) => OnCanExecuteChanged();
    }
}
