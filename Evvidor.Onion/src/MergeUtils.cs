using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evvidor.Onion.Validation;

namespace Evvidor.Onion
{
	/// <summary>
	/// How a merge settles a value that both sides have.
	/// </summary>
	public enum EMergeStrategy
	{
		/// <summary>The right value replaces the left one.</summary>
		Overwrite = 0,

		/// <summary>The right value replaces the left one only when it has a value.</summary>
		OverrideIfNotDefault = 1,

		/// <summary>The left value stays; the right one only fills a left value that is missing.</summary>
		TakeMine = 2,

		/// <summary>Two different values are an error; a missing one is filled.</summary>
		ErrorOnMismatch = 3,
	}

	public static class MergeUtils
	{
		public static T Merge<T>(T left, T right, EMergeStrategy strategy = EMergeStrategy.Overwrite)
		{
			bool leftMissing = IsMissing(left);
			bool rightMissing = IsMissing(right);
			switch (strategy)
			{
				case EMergeStrategy.OverrideIfNotDefault:
					return rightMissing ? left : right;
				case EMergeStrategy.TakeMine:
					return leftMissing ? right : left;
				case EMergeStrategy.ErrorOnMismatch:
					if (!leftMissing && !rightMissing && !Equals(left, right))
					{
						throw new InvalidOperationException(string.Format("Merge conflict: {0} vs {1}", left, right));
					}
					goto case EMergeStrategy.TakeMine;
				default:
					return right;
			}
		}

		/// <summary>
		/// Merges the right items into the left collection: an item found on both sides (by Id,
		/// then by local id) is merged into the left one, an item only on the right is added.
		/// </summary>
		public static void MergeObservableCollection<T>(ObservableCollection<T> left, ObservableCollection<T> right, EMergeStrategy strategy, IErrorReporter errorReporter) where T : IModelElement
		{
			if (left == null || right == null)
			{
				return;
			}
			foreach (var rightItem in right.ToList())
			{
				var leftItem = left.FirstOrDefault(it => it.Id == rightItem.Id);
				if (leftItem == null)
				{
					leftItem = left.FirstOrDefault(it => it.GetType() == rightItem.GetType() && it.GetLocalId() == rightItem.GetLocalId());
				}
				if (leftItem == null)
				{
					left.Add(rightItem);
					continue;
				}
				try
				{
					leftItem.MergeItem(rightItem, errorReporter);
				}
				catch (InvalidOperationException ex)
				{
					errorReporter.ReportError(ErrorType.Error, ex.Message, leftItem, leftItem.GetLocalId(), rightItem, rightItem.GetLocalId());
				}
			}
		}

		private static bool IsMissing<T>(T value)
		{
			return value == null || (value is string && ((string)(object)value).Length == 0);
		}
	}
}
