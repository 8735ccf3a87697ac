/*
 * Defines one entry of the editor's completion list and the routed event args that collect such
 * entries. Setting Type also sets ImageSource to a pack URI for a class, attribute or role icon.
 * ToString returns Name, so a list shows the name. PopulateCompletionEventArgs carries an
 * ObservableCollection that handlers fill. The constructors given no collection create an empty
 * one, and RoutedEvent is set only when one is given. InvokeEventHandler casts the handler to
 * PopulateCompletionHandler, so routed handlers receive these args typed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Evvidor.Editors.UI;

namespace Evvidor.Editors
{
	public class CompletionItem
	{
		public enum ItemType
		{
			ClassType,
			AttributeType,
			RoleType
		}

		private ItemType type;

		public string Name { get; set; }
		public ItemType Type
		{
			get { return type; }
			set
			{
				type = value;
				// A value outside the three named cases leaves ImageSource as it was.
				switch (type)
				{
					case ItemType.ClassType:
						ImageSource = "pack://application:,,,/Evvidor.Editors;component/Images/Class.png";
						break;
					case ItemType.AttributeType:
						ImageSource = "pack://application:,,,/Evvidor.Editors;component/Images/Attribute.png";
						break;
					case ItemType.RoleType:
						ImageSource = "pack://application:,,,/Evvidor.Editors;component/Images/Role.png";
						break;
				}

			}
		}
		public string ImageSource { get; set; }
		public string Description { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	public class PopulateCompletionEventArgs : RoutedEventArgs
	{
		public PopulateCompletionEventArgs(RoutedEvent routedEvent)
			: this(new ObservableCollection<CompletionItem>(), routedEvent)
		{
		}

		public PopulateCompletionEventArgs(ObservableCollection<CompletionItem> collection, RoutedEvent routedEvent)
		{
			Collection = collection;
			if (routedEvent != null)
			{
				//Necessary if this event is a user driven event, and not simply a notification!
				RoutedEvent = routedEvent;
			}
		}

		public PopulateCompletionEventArgs()
			: this(new ObservableCollection<CompletionItem>())
		{
		}


		public PopulateCompletionEventArgs(ObservableCollection<CompletionItem> collection)
			: this(collection, null)
		{
		}


		public ObservableCollection<CompletionItem> Collection { get; private set; }

		protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
		{
			PopulateCompletionHandler handler = (PopulateCompletionHandler)genericHandler;
			handler(genericTarget, this);
		}
	}
}
