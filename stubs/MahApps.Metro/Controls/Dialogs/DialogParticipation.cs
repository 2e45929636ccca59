// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Attached property Register: set on a window or element, usually to "{Binding}", it records
    /// that element as the place to show dialogs for that context object.
    /// </summary>
    public static class DialogParticipation
    {
        private static readonly Dictionary<object, DependencyObject> Elements = new Dictionary<object, DependencyObject>();

        public static readonly DependencyProperty RegisterProperty =
            DependencyProperty.RegisterAttached("Register", typeof(object), typeof(DialogParticipation),
                new PropertyMetadata(null, OnRegisterChanged));

        public static void SetRegister(DependencyObject element, object context)
            => element.SetValue(RegisterProperty, context);

        public static object GetRegister(DependencyObject element)
            => element.GetValue(RegisterProperty);

        private static void OnRegisterChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            lock (Elements)
            {
                if (e.OldValue != null && Elements.TryGetValue(e.OldValue, out var old) && ReferenceEquals(old, element))
                {
                    Elements.Remove(e.OldValue);
                }

                if (e.NewValue != null)
                {
                    Elements[e.NewValue] = element;
                }
            }
        }

        /// <summary>The element registered for the context, or null. Callable from any thread.</summary>
        internal static DependencyObject GetElement(object context)
        {
            if (context == null)
            {
                return null;
            }

            lock (Elements)
            {
                return Elements.TryGetValue(context, out var element) ? element : null;
            }
        }
    }
}
