/*
 * Defines the contract for an object attached to, and detached from, a WPF DependencyObject.
 */
using System.Windows;

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }
}
