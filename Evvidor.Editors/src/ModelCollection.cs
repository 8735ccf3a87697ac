/*
 * Keeps an observable list of the ModelElement entries of a typed source list in step with that
 * source, in both directions. The constructor copies the ModelElement entries and takes the
 * source's first generic argument as GenericType. It then uses reflection to subscribe
 * Items_CollectionChanged to the source's CollectionChanged event. Changes on either side go
 * through ReflectChanges, which repeats only Add and Remove actions on the other side. The
 * eventSuspended flag stops the echoed event from being applied back.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Evvidor.Onion;

namespace Evvidor.Editors
{
	/// <summary>
	/// Используется как коллекция контрола ListEditor
	/// </summary>
	public class ModelCollection : ObservableCollection<ModelElement>
	{
		public ModelCollection(IList items)
			: base(items.OfType<ModelElement>())
		{
			this.items = items;
			Type type = items.GetType();
			// The source list must be a generic type such as ObservableCollection<T>; its first
			// type argument decides what Paste accepts.
			GenericType = type.GetGenericArguments()[0];
			MethodInfo method = this.GetType().GetMethod("Items_CollectionChanged", BindingFlags.NonPublic | BindingFlags.Instance);
			EventInfo ei = type.GetEvent("CollectionChanged");
			Delegate del = Delegate.CreateDelegate(ei.EventHandlerType, this, method);
			ei.AddEventHandler(items, del);
		}

		#region Properties

		public Type GenericType { get; private set; }
		#endregion

		#region Private fields

		private IList items;
		private bool eventSuspended = false;

		#endregion


		/// <summary>
		/// Compares by reference, position by position, so equal but distinct objects count as
		/// different.
		/// </summary>
		public bool HasEqualItems(IList list)
		{
			if (list.Count != Count)
			{
				return false;		//--->
			}
			for (int i = 0; i < Count; i++)
			{
				if (list[i] != this[i]) return false;		//--->
			}
			return true;
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);
			// Subscribers of this collection are notified first, and then the change is copied to
			// the source list.
			ReflectChanges(e, this, items);
		}
		
		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ReflectChanges(e, items, this);
		}


		private void ReflectChanges(NotifyCollectionChangedEventArgs e, IList sourceCollection, IList targetCollection)
		{
			// An Insert here raises this collection's event, which inserts into items; items
			// raises its own event, and that call returns here without applying the change again.
			if (eventSuspended) return;			//--->
			eventSuspended = true;
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// The source list may hold nulls and other items this copy lacks; for index 4
					// with one null before it, insertion here is at 3, and an insertion here at 3
					// goes to 4 there.
					int index = sourceCollection == items
						? e.NewStartingIndex - GetNullElementsCount(e.NewStartingIndex, sourceCollection)
						: GetSourceIndex(e.NewStartingIndex);
					foreach (var item in e.NewItems)
					{
						// Entries that are not model elements are skipped and do not advance the
						// index.
						if (item is ModelElement) targetCollection.Insert(index++, item);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (var item in e.OldItems)
					{
						// Items are found and removed by reference, first match only.
						if (item != null && targetCollection.TypicalContains(item)) targetCollection.RemoveAt(targetCollection.TypicalIndexOf(item));
					}
					break;
			}
			eventSuspended = false;
		}

		/// <summary>
		/// Counts the entries before lastIndex that are not ModelElement, which includes nulls.
		/// </summary>
		private int GetNullElementsCount(int lastIndex, IList sourceCollection)
		{
			int retVal = 0;
			for (int i = 0; i < lastIndex; i++)
			{
				if (!(sourceCollection[i] is ModelElement)) retVal++;
			}
			return retVal;
		}

		/// <summary>
		/// The position in the source list after the first count elements of this copy.
		/// </summary>
		private int GetSourceIndex(int count)
		{
			int i = 0;
			// For items [A, null, B] and count 2, i passes A (kept 1), null and B (kept 2), so the
			// method returns 3. A count of 0 returns 0.
			for (int kept = 0; kept < count; i++)
			{
				if (items[i] is ModelElement) kept++;
			}
			return i;
		}
	}
}
