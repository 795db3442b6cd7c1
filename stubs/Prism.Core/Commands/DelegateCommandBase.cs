// Stand-in for Prism.Core (commands), which no registry here serves: ICommand base that raises CanExecuteChanged on the creating thread and on observed property changes.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
                return;

            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                _synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Watches every link of a chain such as () => A.B.C and raises CanExecuteChanged when any of them changes.
        /// </summary>
        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            // Observing the same expression twice here just adds a second set of handlers, unlike
            // Prism, which throws ArgumentException for a property that is already being observed.
            var members = new System.Collections.Generic.List<MemberExpression>();
            var expression = propertyExpression.Body;
            while (expression is MemberExpression member)
            {
                members.Insert(0, member);
                expression = member.Expression;
            }

            if (members.Count == 0)
                throw new ArgumentException("The expression must name a property.", nameof(propertyExpression));

            object root = expression is ConstantExpression constant ? constant.Value : null;
            new PropertyObserverNode(members, 0, RaiseCanExecuteChanged).Attach(root);
        }

        private sealed class PropertyObserverNode
        {
            private readonly System.Collections.Generic.List<MemberExpression> _members;
            private readonly int _index;
            private readonly Action _onChanged;
            private readonly PropertyObserverNode _next;
            private INotifyPropertyChanged _source;

            public PropertyObserverNode(System.Collections.Generic.List<MemberExpression> members, int index, Action onChanged)
            {
                _members = members;
                _index = index;
                _onChanged = onChanged;
                if (index + 1 < members.Count)
                    _next = new PropertyObserverNode(members, index + 1, onChanged);
            }

            public void Attach(object owner)
            {
                if (_source != null)
                    _source.PropertyChanged -= OnPropertyChanged;

                _source = owner as INotifyPropertyChanged;
                if (_source != null)
                    _source.PropertyChanged += OnPropertyChanged;

                _next?.Attach(GetValue(owner));
            }

            private object GetValue(object owner)
            {
                if (owner == null)
                    return null;

                return _members[_index].Member switch
                {
                    PropertyInfo property => property.GetValue(owner),
                    FieldInfo field => field.GetValue(owner),
                    _ => null
                };
            }

            private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _members[_index].Member.Name)
                    return;

                _next?.Attach(GetValue(sender));
                _onChanged();
            }
        }
    }
}
