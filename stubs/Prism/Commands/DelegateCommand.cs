// Stand-in for Prism.Core's Prism.Commands (DelegateCommandBase, DelegateCommand, DelegateCommand<T>).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Unlike Prism's base, this has no IsActive or IsActiveChanged and no ObservesCanExecute, and
    /// raising goes straight to the handlers rather than through an overridable
    /// OnCanExecuteChanged.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext m_syncContext = SynchronizationContext.Current;
        private readonly HashSet<string> m_observedProperties = new HashSet<string>();

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = this.CanExecuteChanged;
            if (handler == null)
                return;
            if (this.m_syncContext != null && this.m_syncContext != SynchronizationContext.Current)
                this.m_syncContext.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Re-raises CanExecuteChanged whenever the property named by the expression changes on its owner.
        /// </summary>
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            if (!(propertyExpression.Body is MemberExpression member))
                throw new ArgumentException("The expression must be a property access.", nameof(propertyExpression));
            string name = member.Member.Name;
            if (!this.m_observedProperties.Add(name))
                throw new ArgumentException($"{name} is already being observed.", nameof(propertyExpression));
            // Resolves the owner once and watches only that object; Prism's observer follows a
            // chain such as A.B.C and re-attaches when an intermediate object is replaced.
            object owner = Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            if (owner is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                        this.RaiseCanExecuteChanged();
                };
            }
        }

        bool ICommand.CanExecute(object parameter) => this.CanExecute(parameter);

        void ICommand.Execute(object parameter) => this.Execute(parameter);

        protected abstract bool CanExecute(object parameter);

        protected abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action m_executeMethod;
        private readonly Func<bool> m_canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.m_executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.m_canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => this.m_executeMethod();

        public bool CanExecute() => this.m_canExecuteMethod();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            this.ObservesPropertyInternal(propertyExpression);
            return this;
        }

        protected override bool CanExecute(object parameter) => this.CanExecute();

        protected override void Execute(object parameter) => this.Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> m_executeMethod;
        private readonly Func<T, bool> m_canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true)
        {
        }

        /// <summary>
        /// There is no check on T here; Prism throws InvalidCastException when T is a value type
        /// that is not Nullable.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.m_executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.m_canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => this.m_executeMethod(parameter);

        public bool CanExecute(T parameter) => this.m_canExecuteMethod(parameter);

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            this.ObservesPropertyInternal(propertyExpression);
            return this;
        }

        protected override bool CanExecute(object parameter) => this.CanExecute((T)parameter);

        protected override void Execute(object parameter) => this.Execute((T)parameter);
    }
}
