// Stand-in for MvvmCross (not the real library): MvxCommand/MvxAsyncCommand and their interfaces.
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Base;
using MvvmCross.Logging;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void Execute();
        void RaiseCanExecuteChanged();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
    }

    /// <summary>
    /// Declares neither Cancel nor IsRunning, unlike the MvvmCross async command interface, so a
    /// caller here has no way to cancel or query a running command.
    /// </summary>
    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            MvxMainThreadDispatcher.Instance.ExecuteOnMainThreadAsync(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>Binding parameters arrive as objects; XAML gives strings, converted to T.</summary>
        protected static T Convert<T>(object parameter)
        {
            if (parameter == null || parameter is T)
            {
                return parameter == null ? default : (T)parameter;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.Parse(type, parameter.ToString()) : System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture));
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void Execute() => Execute(null);
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Convert<T>(parameter));

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(Convert<T>(parameter));
            }
        }

        public void Execute() => Execute(null);

        public void Execute(T parameter) => Execute((object)parameter);
    }

    /// <summary>Ignores a new execution while one runs; failures are logged, not rethrown by Execute.</summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool CanExecute(object parameter) => (_allowConcurrentExecutions || _running == 0) && CanExecuteCore(parameter);

        public async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter);
            }
            catch (Exception e)
            {
                MvxLog.Instance?.Error(e, "Async command failed");
            }
        }

        public void Execute() => Execute(null);

        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter))
            {
                return;
            }
            _running++;
            try
            {
                await ExecuteCoreAsync(parameter);
            }
            finally
            {
                _running--;
            }
        }

        protected abstract bool CanExecuteCore(object parameter);

        protected abstract Task ExecuteCoreAsync(object parameter);
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Takes only a parameterless Func&lt;Task&gt;; MvvmCross also has overloads whose delegate
        /// receives a CancellationToken, which this stub lacks.
        /// </summary>
        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        protected override bool CanExecuteCore(object parameter) => _canExecute == null || _canExecute();

        protected override Task ExecuteCoreAsync(object parameter) => _execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public void Execute(T parameter) => Execute((object)parameter);

        public Task ExecuteAsync(T parameter) => ExecuteAsync((object)parameter);

        protected override bool CanExecuteCore(object parameter) => _canExecute == null || _canExecute(Convert<T>(parameter));

        protected override Task ExecuteCoreAsync(object parameter) => _execute(Convert<T>(parameter));
    }
}
