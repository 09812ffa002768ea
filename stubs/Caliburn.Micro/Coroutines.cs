// Stands in for Caliburn.Micro 2/3: the coroutine, close and platform contracts that
// 007's Caliburn/Micro/core.cs implements or calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>
    /// Allows custom code to execute after the return of an action.
    /// </summary>
    public interface IResult
    {
        void Execute(CoroutineExecutionContext context);

        event EventHandler<ResultCompletionEventArgs> Completed;
    }

    /// <summary>
    /// A result that yields a value.
    /// </summary>
    public interface IResult<out TResult> : IResult
    {
        TResult Result { get; }
    }

    /// <summary>
    /// The event args for the Completed event of an <see cref="IResult"/>.
    /// </summary>
    public class ResultCompletionEventArgs : EventArgs
    {
        public Exception Error;

        public bool WasCancelled;
    }

    /// <summary>
    /// Denotes an instance which may prevent closing.
    /// </summary>
    public interface IGuardClose
    {
        void CanClose(Action<bool> callback);
    }

    /// <summary>
    /// Used to gather the results from multiple child elements which may or may not prevent closing.
    /// </summary>
    public interface ICloseStrategy<T>
    {
        void Execute(IEnumerable<T> toClose, Action<bool, IEnumerable<T>> callback);
    }

    /// <summary>
    /// Interface for platform specific operations that need enlightenment.
    /// </summary>
    public interface IPlatformProvider
    {
        bool InDesignMode { get; }

        void BeginOnUIThread(Action action);

        Task OnUIThreadAsync(Action action);

        void OnUIThread(Action action);

        object GetFirstNonGeneratedView(object view);

        void ExecuteOnFirstLoad(object view, Action<object> handler);

        void ExecuteOnLayoutUpdated(object view, Action<object> handler);

        Action GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult);
    }
}
