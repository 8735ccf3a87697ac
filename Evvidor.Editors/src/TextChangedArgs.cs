/*
 * Routed event args that carry an old and a new value. ChangedEventArgs<T> stores both values and
 * sets RoutedEvent only when one is given. TextChangedArgs and CaretIndexChangedArgs fix T to
 * string and int. Each subclass overrides InvokeEventHandler to cast the handler to its own
 * delegate type and call it, so handlers get typed args instead of going through a slower dynamic
 * invoke.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evvidor.Editors
{
	public class TextChangedArgs : ChangedEventArgs<string>
	{
        public TextChangedArgs(string oldValue, string newValue, RoutedEvent routedEvent)
			: base(oldValue, newValue, routedEvent)
		{
		}

		public TextChangedArgs(string oldValue, string newValue)
			: base(oldValue, newValue)
		{
		}

		protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
		{
			// A handler registered with a different delegate type makes this cast throw
			// InvalidCastException.
			TextChangedHandler handler = (TextChangedHandler)genericHandler;
			handler(genericTarget, this);
		}
	}

	public class CaretIndexChangedArgs : ChangedEventArgs<int>
	{
		public CaretIndexChangedArgs(int oldValue, int newValue, RoutedEvent routedEvent)
			: base(oldValue, newValue, routedEvent)
		{
		}

		public CaretIndexChangedArgs(int oldValue, int newValue)
			: base(oldValue, newValue)
		{
		}

		protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
		{
			CaretIndexChangedHandler handler = (CaretIndexChangedHandler)genericHandler;
			handler(genericTarget, this);
		}
	}

	public abstract class ChangedEventArgs<T> : RoutedEventArgs
	{
        public ChangedEventArgs(T oldValue, T newValue, RoutedEvent routedEvent)
		{
			OldValue = oldValue;
			NewValue = newValue;
			if (routedEvent != null) RoutedEvent = routedEvent;
		}

		public ChangedEventArgs(T oldValue, T newValue)
			: this(oldValue, newValue, null)
		{
		}
		public T OldValue { get; private set; }
		public T NewValue { get; private set; }
	}
}
