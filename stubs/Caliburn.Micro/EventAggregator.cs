// Stands in for Caliburn.Micro 2/3's event aggregator (IEventAggregator, EventAggregator,
// IHandle<T>, PublishOnBackgroundThread) as 007 calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>
    /// A marker interface for classes that subscribe to messages.
    /// </summary>
    public interface IHandle
    {
    }

    /// <summary>
    /// Denotes a class which can handle a particular type of message.
    /// </summary>
    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    /// <summary>
    /// Enables loosely-coupled publication of and subscription to events.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Subscribes an instance to all events declared through implementations of <see cref="IHandle{T}"/>.
        /// </summary>
        void Subscribe(object subscriber);

        /// <summary>
        /// Publishes a message; marshal runs the delivery (for example on another thread).
        /// </summary>
        void Publish(object message, Action<Action> marshal);
    }

    /// <summary>
    /// Holds its subscribers weakly and hands each message to every IHandle&lt;T&gt; whose T the
    /// message is assignable to.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> handlers = new List<WeakReference>();

        public virtual void Subscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }

            lock (handlers)
            {
                if (handlers.Any(h => h.Target == subscriber))
                {
                    return;
                }

                handlers.Add(new WeakReference(subscriber));
            }
        }

        public virtual void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (marshal == null)
            {
                throw new ArgumentNullException("marshal");
            }

            List<object> subscribers;
            lock (handlers)
            {
                handlers.RemoveAll(h => !h.IsAlive);
                subscribers = handlers.Select(h => h.Target).Where(t => t != null).ToList();
            }

            marshal(() =>
            {
                var messageType = message.GetType();
                foreach (var subscriber in subscribers)
                {
                    foreach (var handlerInterface in subscriber.GetType().GetInterfaces()
                                 .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)
                                             && i.GetGenericArguments()[0].IsAssignableFrom(messageType)))
                    {
                        handlerInterface.GetMethod("Handle").Invoke(subscriber, new[] { message });
                    }
                }
            });
        }
    }

    public static class EventAggregatorExtensions
    {
        /// <summary>
        /// Publishes a message on a background thread.
        /// </summary>
        public static void PublishOnBackgroundThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => Task.Factory.StartNew(action));
        }
    }
}
