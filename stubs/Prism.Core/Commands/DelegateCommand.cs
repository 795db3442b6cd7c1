// Stand-in for Prism.Core (commands), which no registry here serves: commands that run the given delegates.
using System;
using System.Linq.Expressions;

namespace Prism.Commands
{
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _executeMethod();

        public bool CanExecute() => _canExecuteMethod();

        protected override void Execute(object parameter) => Execute();

        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        /// <summary>
        /// The observed boolean property becomes the command's can-execute condition.
        /// </summary>
        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecuteMethod = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        /// <summary>
        /// T is not checked here, so value types are accepted, unlike Prism, whose constructor
        /// throws InvalidCastException when T is a non-nullable value type.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _executeMethod(parameter);

        public bool CanExecute(T parameter) => _canExecuteMethod(parameter);

        protected override void Execute(object parameter) => Execute(Convert(parameter));

        protected override bool CanExecute(object parameter) => CanExecute(Convert(parameter));

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            var canExecute = canExecuteExpression.Compile();
            _canExecuteMethod = _ => canExecute();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }

        // A null parameter becomes default(T), so value-type commands also accept an unbound parameter.
        private static T Convert(object parameter) => parameter == null ? default : (T)parameter;
    }
}
