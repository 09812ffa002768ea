using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro {
    /// <summary>
    /// A standard set of lifecycle events.
    /// </summary>
    public class ActivationEventArgs : EventArgs {
        /// <summary>
        /// True if the item was initialized as part of this activation; false if it was already initialized.
        /// </summary>
        public bool WasInitialized;
    }

    /// <summary>
    /// A standard set of post activation events.
    /// </summary>
    public class ActivationProcessedEventArgs : EventArgs {
        /// <summary>
        /// The item that has been processed.
        /// </summary>
        public object Item;

        /// <summary>
        /// Whether or not it completed successfully.
        /// </summary>
        public bool Success;
    }

    /// <summary>
    /// Whenever a coroutine is executed, the coroutine will operate in the context of a <see cref="CoroutineExecutionContext"/>
    /// This is necessary because many parts of a coroutine are completely diconnected from it's original caller (for example an async operation)
    /// And need to originall context (e.g. reference to a view, etc) to make decisions approriately.
    /// Results can retrieve the execution context by invoking the ExecuteContext property at any time.
    /// </summary>
    public class CoroutineExecutionContext {
        /// <summary>
        /// The source of the call to the coroutine.
        /// </summary>
        public object Source;

        /// <summary>
        /// The view associated with the caller (if any).
        /// </summary>
        public object View;

        /// <summary>
        /// The target of the call to the coroutine.
        /// </summary>
        public object Target;
    }

    /// <summary>
    /// A standard set of lifecycle events.
    /// </summary>
    public class DeactivationEventArgs : EventArgs {
        /// <summary>
        /// True if the item was closed; false if it was only deactivated.
        /// </summary>
        public bool WasClosed;
    }

    /// <summary>
    /// A close strategy that asks each guarded item whether it can close.
    /// </summary>
    /// <typeparam name="T">Type of object being closed.</typeparam>
    public class DefaultCloseStrategy<T> : ICloseStrategy<T> {
        /// <summary>
        /// When false, the callback always receives an empty list, even when every item could
        /// close.
        /// </summary>
        readonly bool closeConductedItemsWhenConductorCannotClose;
        /// <summary>
        /// One instance is shared by the synchronous loop and by any guard callbacks that arrive
        /// later in the same Execute run.
        /// </summary>
        class EvaluationState {
            public readonly List<T> Closable;
            public EvaluationState() {
                Closable = new List<T>();
                // FinalResult starts true and is only ANDed, so an empty sequence reports true.
                FinalResult = true;
            }
            public bool FinalResult;
            /// <summary>
            /// Set when a guard has not answered by the time CanClose returns. Its callback must
            /// then restart the loop.
            /// </summary>
            public bool GuardMustCallEvaluate;
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="closeConductedItemsWhenConductorCannotClose">Whether or not to call close on child items when the parent cannot close due to a child's best effort attempt to close</param>
        public DefaultCloseStrategy(bool closeConductedItemsWhenConductorCannotClose = false) {
            this.closeConductedItemsWhenConductorCannotClose = closeConductedItemsWhenConductorCannotClose;
        }

        /// <summary>
        /// Called to initiate the close strategy.
        /// </summary>
        /// <param name="toClose">The items to be evaluated.</param>
        /// <param name="callback">The action to call when the close strategy has completed.</param>
        public void Execute(IEnumerable<T> toClose, Action<bool, IEnumerable<T>> callback) {
            // Evaluate returns as soon as a guard answers asynchronously. The remaining items are
            // then walked from that guard's callback.
            using (var enumerator = toClose.GetEnumerator())
                Evaluate(new EvaluationState(), enumerator, callback);
        }

        void Evaluate(EvaluationState state, IEnumerator<T> enumerator, Action<bool, IEnumerable<T>> callback) {
            // True while the current guard has not yet called back. It ends the do-while loop.
            var guardPending = false;
            do {
                if (!enumerator.MoveNext()) {
                    callback(state.FinalResult, closeConductedItemsWhenConductorCannotClose ? state.Closable : new List<T>());
                    return;
                }

                var current = enumerator.Current;

                var guard = current as IGuardClose;
                if (guard != null) {
                    // Set before CanClose. A synchronous answer resets it to false, and the loop
                    // moves on to the next item.
                    guardPending = true;
                    guard.CanClose(canClose => {
                        guardPending = false;
                        if (canClose)
                            state.Closable.Add(current);
                        // One refusal makes the result false, but the remaining items are still
                        // asked. Example: A has no guard, B refuses, and C agrees. The result is
                        // false and Closable is [A, C].
                        state.FinalResult &= canClose;

                        if (state.GuardMustCallEvaluate) {
                            state.GuardMustCallEvaluate = false;
                            Evaluate(state, enumerator, callback);
                        }
                    });
                    // The flag is still true only if the answer is asynchronous. The callback then
                    // continues the walk itself.
                    state.GuardMustCallEvaluate |= guardPending;
                }
                else
                    state.Closable.Add(current);
            } while(!guardPending);
        }
    }

    /// <summary>
    /// A default pass-through implementation of <see cref="IPlatformProvider"/>
    /// </summary>
    public class DefaultPlatformProvider : IPlatformProvider {
        /// <summary>
        /// Indicates whether or not the framework is in design time mode.
        /// </summary>
        public virtual bool InDesignMode {
            // This default reports design mode. A platform provider overrides it to return the
            // real value.
            get { return true; }
        }

        /// <summary>
        /// Executes the action on the UI thread asynchronously.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public virtual void BeginOnUIThread(Action action) {
            // Runs synchronously on the calling thread, despite the method name.
            action();
        }

        /// <summary>
        /// Executes the action on the UI thread asynchronously.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        /// <returns>A task that represents the completion of the action.</returns>
        public virtual System.Threading.Tasks.Task OnUIThreadAsync(Action action)
        {
            // StartNew uses TaskScheduler.Current, so the action need not run on the UI thread.
            return System.Threading.Tasks.Task.Factory.StartNew(action);
        }

        /// <summary>
        /// Executes the action on the UI thread.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public virtual void OnUIThread(Action action) {
            // Runs synchronously on the calling thread.
            action();
        }

        /// <summary>
        /// Gets the first view in the element's generation tree (which includes itself).
        /// </summary>
        /// <param name="view">The element to search from.</param>
        /// <returns>The first view in the tree.</returns>
        public virtual object GetFirstNonGeneratedView(object view) {
            // Pass-through: the given element is treated as the view.
            return view;
        }

        /// <summary>
        /// Evaluates a handler on first load.
        /// </summary>
        /// <param name="view">The view to evaluate.</param>
        /// <param name="handler">The handler to use in case of successful match.</param>
        public virtual void ExecuteOnFirstLoad(object view, Action<object> handler) {
            // The handler runs immediately, not on first load.
            handler(view);
        }

        /// <summary>
        /// Executes the handler the next time the view's layout is updated.
        /// </summary>
        /// <param name="view">The view to handle the event for.</param>
        /// <param name="handler">The handler to execute once when the event is raised.</param>
        public virtual void ExecuteOnLayoutUpdated(object view, Action<object> handler) {
            // The handler runs immediately, not on the next layout update.
            handler(view);
        }

        /// <summary>
        /// Gets an action that will attempt to close the corresponding views when executed.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="views">The associated views.</param>
        /// <param name="dialogResult">The dialog result being applied.</param>
        /// <returns>An action that attempts to close the views, usually by using the TryClose extension method</returns>
        public virtual Action GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult) {
            // Returns a no-op, so closing views does nothing with this provider.
            return () => { };
        }
    }

    /// <summary>
    /// A result that executes a delegate.
    /// </summary>
    public class DelegateResult : IResult {
        readonly Action toExecute;

        /// <summary>
        /// Creates an instance of <see cref="DelegateResult"/>
        /// </summary>
        /// <param name="action">The action to wrap</param>
        public DelegateResult(Action action) {
            toExecute = action;
        }

        /// <summary>
        /// Aggregates the execution of a set of Delegates and propagates it's execution result
        /// </summary>
        /// <param name="context">Container for the context of the coroutine</param>
        public void Execute(CoroutineExecutionContext context) {
            // A thrown exception goes into args.Error instead of propagating. Completed is raised
            // exactly once per Execute, synchronously.
            var args = new ResultCompletionEventArgs();
            try {
                toExecute();
            } catch(Exception ex) {
                args.Error = ex;
            }

            // Completed starts with an empty delegate, so raising it never meets null.
            Completed(this, args);
        }

        /// <summary>
        /// Event handler that fires when a result completes
        /// </summary>
        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };
    }

    /// <summary>
    /// A result that executes a delegate and keeps its return value.
    /// </summary>
    public class DelegateResult<TResult> : IResult<TResult> {
        readonly Func<TResult> toExecute;

        /// <summary>
        /// Creates an instance of <see cref="DelegateResult{TResult}"/>
        /// </summary>
        /// <param name="action">The delegate to execute</param>
        public DelegateResult(Func<TResult> action) {
            toExecute = action;
        }

        /// <summary>
        /// Aggregates the execution of a set of Delegates and propagates it's execution result
        /// </summary>
        /// <param name="context">Container for the context of the coroutine</param>
        public void Execute(CoroutineExecutionContext context) {
            var args = new ResultCompletionEventArgs();
            try {
                // If the delegate throws, Result keeps its previous value, which is
                // default(TResult) on the first run.
                Result = toExecute();
            } catch(Exception ex) {
                args.Error = ex;
            }

            Completed(this, args);
        }

        /// <summary>
        /// The result from the delegate execution
        /// </summary>
        public TResult Result { get; private set; }

        /// <summary>
        /// Event handler that fires when a delegate completes
        /// </summary>
        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };
    }

    /// <summary>
    /// Some useful extension methods for enumerables.
    /// </summary>
    public static class EnumerableExtensions {
        /// <summary>
        /// Loops through the enumerable executing the action for each item.
        /// </summary>
        /// <typeparam name="T">The enumerable to loop over.</typeparam>
        /// <param name="enumerable">The items to loop over.</param>
        /// <param name="action">The action to perform on each item.</param>
        public static void Apply<T>(this IEnumerable<T> enumerable, Action<T> action) {
            // Runs eagerly, unlike deferred LINQ operators. An empty sequence does nothing, and a
            // null sequence throws NullReferenceException.
            foreach (var item in enumerable)
                action(item);
        }
    }
}
