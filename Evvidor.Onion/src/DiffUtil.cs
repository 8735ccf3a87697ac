/*
 * Compares two values of one named property of a model element and reports each mismatch to an
 * IErrorReporter, returning true when they match and false when a difference was reported.
 * Overloads cover strings, int, long, char, bool and DateTime with their nullable forms, nested
 * ModelElement values, and lists of elements or of primitive values. Every mismatch goes through
 * the private ReportError, so each report carries ErrorType.Error, the left element and its local
 * id; scalar overloads pass the left value's text as the model id, while the element and list
 * overloads pass the property key. A null left element or reporter throws ArgumentNullException
 * before any comparison.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Evvidor.Onion.Validation;
using System.Linq;

namespace Evvidor.Onion
{
    /// <summary>
    /// Holds no state; each call depends only on its arguments and on what the reporter does with a
    /// report.
    /// </summary>
    public static class DiffUtil
    {
        #region Diff Primitives
        /// <summary>
        /// A null and an empty string count as the same value, so null against an empty string
        /// returns true without a report. Otherwise string.Equals is used, which is ordinal and
        /// case-sensitive, so "Abc" against "abc" is reported.
        /// </summary>
        public static bool Diff(IModelElement left, string key, string value1, string value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (string.IsNullOrEmpty(value1) && string.IsNullOrEmpty(value2))
            {
                return true;
            }

            // Testing value1 for null or empty first keeps a null left value from being
            // dereferenced; a null or empty left against a non-empty right falls through to the
            // report.
            if (!string.IsNullOrEmpty(value1) && value1.Equals(value2))
            {
                return true;
            }

            // GetType().Name gives the runtime class of the left element, not the interface type.
            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "string", value1, value2);
            // The left value's text doubles as the model id of the report; there is no context
            // element for scalar mismatches.
            ReportError(msg, left, null, value1, errorReporter);
            return false;
        }

        /// <summary>
        /// Value types cannot be null, so after the argument checks only the equality test decides;
        /// both values are printed with invariant culture.
        /// </summary>
        public static bool Diff(IModelElement left, string key, int value1, int value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == value2)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "int", value1.ToString(CultureInfo.InvariantCulture), value2.ToString(CultureInfo.InvariantCulture));
            ReportError(msg, left, null, value1.ToString(CultureInfo.InvariantCulture), errorReporter);
            return false;
        }

        /// <summary>
        /// A null on one side only is a mismatch: 5 against null reports "5 vs " because
        /// SafeToString renders null as an empty string.
        /// </summary>
        public static bool Diff(IModelElement left, string key, int? value1, int? value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == null && value2 == null)
            {
                return true;
            }

            if (value1 != null && value2 != null && value1.Value == value2.Value)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "int?", SafeToString(value1), SafeToString(value2));
            ReportError(msg, left, null, SafeToString(value1), errorReporter);
            return false;
        }

        /// <summary>
        /// Same shape as the int overload, with a "long" type label in the message.
        /// </summary>
        public static bool Diff(IModelElement left, string key, long value1, long value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == value2)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "long", value1.ToString(CultureInfo.InvariantCulture), value2.ToString(CultureInfo.InvariantCulture));
            ReportError(msg, left, null, value1.ToString(CultureInfo.InvariantCulture), errorReporter);
            return false;
        }

        public static bool Diff(IModelElement left, string key, long? value1, long? value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == null && value2 == null)
            {
                return true;
            }

            if (value1 != null && value2 != null && value1.Value == value2.Value)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "long?", SafeToString(value1), SafeToString(value2));
            ReportError(msg, left, null, SafeToString(value1), errorReporter);
            return false;
        }

        /// <summary>
        /// Chars compare by UTF-16 code unit, so 'a' and 'A' differ.
        /// </summary>
        public static bool Diff(IModelElement left, string key, char value1, char value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == value2)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "char", value1.ToString(CultureInfo.InvariantCulture), value2.ToString(CultureInfo.InvariantCulture));
            ReportError(msg, left, null, value1.ToString(CultureInfo.InvariantCulture), errorReporter);
            return false;
        }

        /// <summary>
        /// DateTime equality compares ticks only and ignores Kind, so the same clock time marked
        /// Utc on one side and Local on the other counts as equal.
        /// </summary>
        public static bool Diff(IModelElement left, string key, DateTime value1, DateTime value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == value2)
            {
                return true;
            }

            // The type label is "date", and the invariant general pattern prints no fractions of a
            // second, so two values differing only in milliseconds are reported but can look
            // identical in the message.
            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "date", value1.ToString(CultureInfo.InvariantCulture), value2.ToString(CultureInfo.InvariantCulture));
            ReportError(msg, left, null, value1.ToString(CultureInfo.InvariantCulture), errorReporter);
            return false;
        }

        /// <summary>
        /// Boolean.ToString prints True or False here, while the nullable overload prints lowercase
        /// through SafeToString.
        /// </summary>
        public static bool Diff(IModelElement left, string key, bool value1, bool value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == value2)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "bool", value1.ToString(CultureInfo.InvariantCulture), value2.ToString(CultureInfo.InvariantCulture));
            ReportError(msg, left, null, value1.ToString(CultureInfo.InvariantCulture), errorReporter);
            return false;
        }

        /// <summary>
        /// Null matches only null; true against null is reported as "true vs ".
        /// </summary>
        public static bool Diff(IModelElement left, string key, bool? value1, bool? value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == null && value2 == null)
            {
                return true;
            }

            if (value1 != null && value2 != null && value1.Value == value2.Value)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "bool?", SafeToString(value1), SafeToString(value2));
            ReportError(msg, left, null, SafeToString(value1), errorReporter);
            return false;
        }

        /// <summary>
        /// Same null handling as the other nullable overloads; a single char prints as a
        /// one-character string.
        /// </summary>
        public static bool Diff(IModelElement left, string key, char? value1, char? value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            if (value1 == null && value2 == null)
            {
                return true;
            }

            if (value1 != null && value2 != null && value1.Value == value2.Value)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "char?", SafeToString(value1), SafeToString(value2));
            ReportError(msg, left, null, SafeToString(value1), errorReporter);
            return false;
        }

        /// <summary>
        /// The comparison goes through the Value properties, so the tick-only equality of the
        /// non-nullable DateTime overload applies here too.
        /// </summary>
        public static bool Diff(IModelElement left, string key, DateTime? value1, DateTime? value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }


            if (value1 == null && value2 == null)
            {
                return true;
            }


            if (value1 != null && value2 != null && value1.Value == value2.Value)
            {
                return true;
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different value (type: {3}). {4} vs {5}", left.GetType().Name, left.GetLocalId(), key, "date?", SafeToString(value1), SafeToString(value2));
            ReportError(msg, left, null, SafeToString(value1), errorReporter);
            return false;
        }
        #endregion

        #region Diff ModelElement and List
        /// <summary>
        /// Both null is a match. A non-null left hands the whole comparison, including a null right
        /// side, to the left element's own Diff together with the reporter. Only a null left
        /// against a non-null right is reported here, with the key as model id.
        /// </summary>
        public static bool Diff<T>(IModelElement left, string key, T value1, T value2, IErrorReporter errorReporter) where T : ModelElement
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }


            if (value1 == null && value2 == null)
            {
                return true;
            }

            if (value1 != null)
            {
                return value1.Diff(value2, errorReporter);
            }


            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} is null on the left side.", left.GetType().Name, left.GetLocalId(), key);
            ReportError(msg, left, null, key, errorReporter);
            return false;
        }

        /// <summary>
        /// Null lists are treated as empty, so null against an empty list matches. A count mismatch
        /// is reported once with the owner as context and returns at once without comparing any
        /// element: lists of 2 and 3 elements give exactly one report.
        /// </summary>
        public static bool DiffList<T>(IModelElement left, string key, IList<T> value1, IList<T> value2, IErrorReporter errorReporter) where T : ModelElement
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            bool ret = true;

            IList<T> list1 = value1 ?? new List<T>();
            IList<T> list2 = value2 ?? new List<T>();

            if (list1.Count == 0 && list2.Count == 0)
            {
                return true;
            }

            if (list1.Count != list2.Count)
            {
                string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different number of elements. {3} vs {4}", left.GetType().Name, left.GetLocalId(), key, list1.Count.ToString(CultureInfo.InvariantCulture), list2.Count.ToString(CultureInfo.InvariantCulture));
                ReportError(msg, left, left, key, errorReporter);
                return false;
            }

            // Each left element is paired through FindCandidateItemIn. Matched right elements stay
            // in list2, so two left elements can pair with the same right element, and nothing
            // here walks list2 looking for elements that are only on the right.
            foreach (T item in list1)
            {
                T candidate = FindCandidateItemIn(list2, item);

                if (candidate == null)
                {
                    ret = false;
                    string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} at property {2} the {3}: {4} is only on the left side.", left.GetType().Name, left.GetLocalId(), key, item.GetType().Name, item.GetLocalId());
                    // The context element here is the unmatched item itself rather than the owner.
                    ReportError(msg, left, item, key, errorReporter);
                    continue;
                }

                // The &= operator still calls Diff on every pair after ret has turned false, so
                // every differing pair is reported, not just the first.
                ret &= item.Diff(candidate, errorReporter);
            }

            return ret;
        }

        /// <summary>
        /// Null, empty and count handling match DiffList, but elements are compared by value and
        /// reports carry no context element. Presence is checked per left item without counting, so
        /// [1, 1, 2] against [1, 2, 2] passes with no report.
        /// </summary>
        public static bool DiffPrimitiveList<T>(IModelElement left, string key, IList<T> value1, IList<T> value2, IErrorReporter errorReporter)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            bool ret = true;

            IList<T> list1 = value1 ?? new List<T>();
            IList<T> list2 = value2 ?? new List<T>();


            if (list1.Count == 0 && list2.Count == 0)
            {
                return true;
            }

            if (list1.Count != list2.Count)
            {
                string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} property {2} has a different number of elements. {3} vs {4}", left.GetType().Name, left.GetLocalId(), key, list1.Count.ToString(CultureInfo.InvariantCulture), list2.Count.ToString(CultureInfo.InvariantCulture));
                ReportError(msg, left, left, key, errorReporter);
                return false;
            }

            foreach (T item in list1)
            {
                // item is passed as object, so a value-type element is boxed and compared through
                // object.Equals; a null item returns default(T) without scanning.
                T candidate = FindPrimitiveCandidateItemIn(list2, item);

                // Presence is asked of the list itself, so a missing 0 or null is caught here too.
                if (!list2.Contains(item))
                {
                    ret = false;
                    // Where DiffList prints a local id, this message prints the item itself,
                    // formatted with invariant culture.
                    string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} at property {2} the {3}: {4} is only on the left side.", left.GetType().Name, left.GetLocalId(), key, typeof(T).Name, item);
                    ReportError(msg, left, null, key, errorReporter);
                    continue;
                }

                // Only an item that itself differs is reported.
                if (!Equals(item, candidate))
                {
                    ret = false;
                    string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0}: {1} at property {2}. Values do not match: {3} != {4}.", left.GetType().Name, left.GetLocalId(), key, item, candidate);
                    ReportError(msg, left, null, key, errorReporter);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the first element for which item.Equals holds, or default(T). Because default(T)
        /// can also be a real element, such as 0 for int, the result alone cannot tell a found 0
        /// from no match.
        /// </summary>
        private static T FindPrimitiveCandidateItemIn<T>(IList<T> list, object item)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (item == null)
            {
                return default(T);
            }

            foreach (T candidateItem in list)
            {
                if (item.Equals(candidateItem))
                {
                    return candidateItem;
                }
            }

            return default(T);
        }

        /// <summary>
        /// A candidate matches on Id first and otherwise on local id, so two elements with the same
        /// local id but different Ids still pair up when no element has the same Id.
        /// </summary>
        private static T FindCandidateItemIn<T>(IEnumerable<T> list, T item) where T : ModelElement
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (item == null)
            {
                return default(T);
            }

            // The whole list is searched for an Id match before any local-id check, so an Id match
            // late in the list beats a local-id match early in it; the list may be enumerated
            // twice.
            T sameId = list.FirstOrDefault(candidateItem => item.Id.Equals(candidateItem.Id));
            if (sameId != null)
            {
                return sameId;
            }

            foreach (T candidateItem in list)
            {
                if (item.Id.Equals(candidateItem.Id))
                {
                    return candidateItem;
                }

                // Among local-id matches, the first in list order is returned.
                if (item.GetLocalId().Equals(candidateItem.GetLocalId()))
                {
                    return candidateItem;
                }
            }

            return default(T);
        }
        #endregion

        /// <summary>
        /// Reports a null right side for the given left element. The element is passed as both
        /// owner and context, and its local id is the model id. Nothing is returned, so the caller
        /// chooses the result.
        /// </summary>
        public static void ReportRightNull(IModelElement value1, IErrorReporter errorReporter)
        {
            if (value1 == null)
            {
                throw new ArgumentNullException("value1");
            }

            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Diff: In {0} {1} Right object is null.", value1.GetType().Name, value1.GetLocalId());
            ReportError(msg, value1, value1, value1.GetLocalId(), errorReporter);
        }

        /// <summary>
        /// Every report goes through here, so the severity is always ErrorType.Error. The left
        /// element's local id is computed here and passed alongside the caller's model id, which
        /// may be the left value's text, the property key, or a local id.
        /// </summary>
        private static void ReportError(string msg, IModelElement left, IModelElement contextElement, string modelId, IErrorReporter errorReporter)
        {
            errorReporter.ReportError(ErrorType.Error, msg, left, left.GetLocalId(), contextElement, modelId);
        }

        #region safe to string

        /// <summary>
        /// Null renders as an empty string, which leaves that side of the "x vs y" part of the
        /// message blank; non-null values use invariant culture.
        /// </summary>
        private static string SafeToString(long? value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        private static string SafeToString(int? value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        private static string SafeToString(bool? value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Lowercase literals are used here, whereas Boolean.ToString would give True or False.
            return value.Value ? "true" : "false";
        }

        private static string SafeToString(char? value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Convert.ToString of a char yields a one-character string.
            return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }

        private static string SafeToString(DateTime? value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Invariant general date-time form, to whole seconds.
            return value.Value.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
