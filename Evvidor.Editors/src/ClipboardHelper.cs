/*
 * Keeps one shared static list of model elements taken for copy or cut, and pastes them into a
 * ModelCollection after a given index. Take adds an element only if that same reference is not
 * already held. Paste clones each element in Copy mode and inserts only those whose type fits the
 * collection's element type, and it empties the list after a Cut paste. The comparison helpers
 * below match by reference, not by Equals.
 */
using System.Collections;
using System.Collections.Generic;
using Evvidor.Onion;

namespace Evvidor.Editors
{
	public enum ClipboardMode { Copy, Cut }

	public static class ClipboardHelper
	{
		private static List<ModelElement> data = new List<ModelElement>();

		public static ClipboardMode Mode { get; set; }

		public static void Clear()
		{
			data.Clear();
		}

		public static void Take(ModelElement modelElement)
		{
			foreach (ModelElement item in data)
			{
				if (item == modelElement) return;		//--->
			}
			data.Add(modelElement);
		}

		public static void Paste(ModelCollection collection, int insertionIndex)
		{
			foreach (var item in data)
			{
				ModelElement me = item;
				if (Mode == ClipboardMode.Copy)
				{
					me = me.Copy();
				}
				if (collection.GenericType.IsAssignableFrom(me.GetType()))
				{
					// The index is raised before each insert, so items land after insertionIndex:
					// with insertionIndex 2, two fitting items go to 3 and 4, and a skipped item
					// uses no slot.
					collection.Insert(++insertionIndex, me);
				}
			}
			if (Mode == ClipboardMode.Cut) Clear();
		}

		public static void CutFromCollection(ModelCollection collection)
		{
			foreach (var item in data)
			{
				if (collection.TypicalContains(item))
				{
					collection.RemoveAt(collection.TypicalIndexOf(item));
				}
			}
		}
	}

	public static class CompareExtension
	{
		public static bool TypicalContains(this IEnumerable items, object element)
		{
			foreach (var item in items)
			{
				if (element == item) return true;		//--->
			}
			return false;
		}

		public static int TypicalIndexOf(this IEnumerable items, object element)
		{
			int retVal = 0;
			foreach (var item in items)
			{
				if (element == item) return retVal;		//--->
				retVal++;
			}
			return -1;
		}
	}
}
