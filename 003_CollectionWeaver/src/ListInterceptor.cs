/*
 * Routes List<T> operations, each tagged with a field name, to the first registered handler that
 * accepts that name, or else runs the plain List<T> operation. RegisterHandler appends to Handlers
 * and empties handlerCache, and GetHandler then fills the cache one field name at a time, so the
 * search over Handlers runs once per name between registrations. Every Invoke method has the same
 * shape: it looks up the handler and passes it all arguments plus the field name, or it calls the
 * list directly and rewraps any exception in an Exception whose message names the operation and
 * field. The class is static and generic, so each T has its own handlers and cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CollectionWeaver.Core;
using System.Collections.Concurrent;

namespace CollectionWeaver
{
    /// <summary>
    /// As a static generic class, each closed type such as ListInterceptor&lt;string&gt; or
    /// ListInterceptor&lt;int&gt; has its own static fields, so a handler registered for one
    /// element type is never seen by another.
    /// </summary>
    public static class ListInterceptor<T>
    {
        /// <summary>
        /// Handlers are searched in the order they were added, so when two handlers accept the same
        /// field name the earlier one wins.
        /// </summary>
        public static List<ListInterceptorHandler<T>> Handlers { get; private set; } = new List<ListInterceptorHandler<T>>();

        /// <summary>
        /// Maps a field name to the handler found for it, including null when none matched, so a
        /// name without a handler is also searched only once until the next registration.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ListInterceptorHandler<T>> handlerCache = new ConcurrentDictionary<string, ListInterceptorHandler<T>>();

        /// <summary>Keeps a registration and a search over Handlers from running at once.</summary>
        private static readonly object registrationLock = new object();

        /// <summary>
        /// Appending under the lock keeps GetHandler from walking Handlers while the list grows.
        /// </summary>
        public static void RegisterHandler(ListInterceptorHandler<T> handler)
        {
            lock (registrationLock)
            {
                Handlers.Add(handler);
                // Without this, a field name cached as null before the registration would keep
                // bypassing the new handler.
                handlerCache.Clear();
            }
        }

        /// <summary>
        /// Returns the first handler whose ShouldHandleCall accepts the field name, or null.
        /// </summary>
        private static ListInterceptorHandler<T> GetHandler(string fieldName)
        {
            // Lock-free fast path: a hit, even a cached null, returns without touching Handlers.
            if (handlerCache.TryGetValue(fieldName, out var cached))
                return cached;
            // Searched under the lock, so a result decided before a registration is never cached
            // after it. A null result sends the call to the plain list operation.
            lock (registrationLock)
            {
                // Inside the lock, a second caller for the same name finds the entry the first
                // caller stored, so the search over Handlers runs only once for that name.
                return handlerCache.GetOrAdd(fieldName, fn =>
                    Handlers.FirstOrDefault(h => h.ShouldHandleCall(fn)));
            }
        }

        /// <summary>
        /// Example of the fallback: inserting at index 5 into a three-item list makes
        /// List&lt;T&gt;.Insert throw ArgumentOutOfRangeException, which surfaces as an Exception
        /// whose message begins "Error in Insert for field" and keeps the original as
        /// InnerException.
        /// </summary>
        public static void InvokeInsert(List<T> list, int index, T value, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.Insert(list, index, value, fieldName);
            }
            else
            {
                // Only the fallback is wrapped; exceptions thrown by a handler propagate
                // unchanged.
                try
                {
                    list.Insert(index, value);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Insert for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// The fallback compares with EqualityComparer&lt;T&gt;.Default and returns -1 when the
        /// value is absent.
        /// </summary>
        public static int InvokeIndexOf(List<T> list, T value, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.IndexOf(list, value, fieldName);
            }
            try
            {
                return list.IndexOf(value);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in IndexOf for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The fallback shifts later items down by one; index must be from 0 to Count - 1.
        /// </summary>
        public static void InvokeRemoveAt(List<T> list, int index, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.RemoveAt(list, index, fieldName);
            }
            else
            {
                try
                {
                    list.RemoveAt(index);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in RemoveAt for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Indexer read; on a two-item list, index 2 fails in the fallback and comes back wrapped
        /// with "Get_Item" in the message.
        /// </summary>
        public static T InvokeGet_Item(List<T> list, int index, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.GetItem(list, index, fieldName);
            }
            try
            {
                return list[index];
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in Get_Item for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Indexer write; it replaces an existing slot and cannot append, so an index equal to
        /// Count fails in the fallback.
        /// </summary>
        public static void InvokeSet_Item(List<T> list, int index, T value, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.SetItem(list, index, value, fieldName);
            }
            else
            {
                try
                {
                    list[index] = value;
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Set_Item for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Returns the List&lt;T&gt;.Enumerator struct, so a handler must produce that exact type
        /// rather than any IEnumerator&lt;T&gt;. The fallback enumerator throws if the list changes
        /// during the walk, but MoveNext raises that later, outside this try.
        /// </summary>
        public static List<T>.Enumerator InvokeGetEnumerator(List<T> list, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.GetEnumerator(list, fieldName);
            }
            try
            {
                return list.GetEnumerator();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in GetEnumerator for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The fallback appends at index Count.
        /// </summary>
        public static void InvokeAdd(List<T> list, T value, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.Add(list, value, fieldName);
            }
            else
            {
                try
                {
                    list.Add(value);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Add for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// The fallback removes only the first equal item and returns false, without throwing, when
        /// none is found.
        /// </summary>
        public static bool InvokeRemove(List<T> list, T value, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.Remove(list, value, fieldName);
            }
            try
            {
                return list.Remove(value);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in Remove for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Count read; for a non-null list the fallback cannot fail, so the catch only comes into
        /// play when list is null.
        /// </summary>
        public static int InvokeGet_Count(List<T> list, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.Count(list, fieldName);
            }
            try
            {
                return list.Count;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in Get_Count for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The fallback sets Count to 0 and keeps the list's capacity.
        /// </summary>
        public static void InvokeClear(List<T> list, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.Clear(list, fieldName);
            }
            else
            {
                try
                {
                    list.Clear();
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Clear for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Uses the same equality rule as IndexOf: the fallback gives true exactly when IndexOf
        /// would return 0 or more.
        /// </summary>
        public static bool InvokeContains(List<T> list, T value, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.Contains(list, value, fieldName);
            }
            try
            {
                return list.Contains(value);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in Contains for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The fallback copies every item starting at arrayIndex; copying four items into a
        /// five-slot array at arrayIndex 2 fails because only three slots remain.
        /// </summary>
        public static void InvokeCopyTo(List<T> list, T[] array, int arrayIndex, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.CopyTo(list, array, arrayIndex, fieldName);
            }
            else
            {
                try
                {
                    list.CopyTo(array, arrayIndex);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in CopyTo for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// The fallback enumerates values inside the try, so an error raised by that enumeration is
        /// wrapped too.
        /// </summary>
        public static void InvokeAddRange(List<T> list, IEnumerable<T> values, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.AddRange(list, values, fieldName);
            }
            else
            {
                try
                {
                    list.AddRange(values);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in AddRange for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Items from values go in at index in their own order and push the old item at index, and
        /// everything after it, further back; an index equal to Count appends.
        /// </summary>
        public static void InvokeInsertRange(List<T> list, int index, IEnumerable<T> values, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.InsertRange(list, index, values, fieldName);
            }
            else
            {
                try
                {
                    list.InsertRange(index, values);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in InsertRange for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Example: on five items, index 1 with count 2 removes the items at 1 and 2 and leaves
        /// three; index 4 with count 2 fails because it runs past the end.
        /// </summary>
        public static void InvokeRemoveRange(List<T> list, int index, int count, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.RemoveRange(list, index, count, fieldName);
            }
            else
            {
                try
                {
                    list.RemoveRange(index, count);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in RemoveRange for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Searches from the end, so with the value at positions 1 and 3 the fallback returns 3; it
        /// returns -1 when the value is absent.
        /// </summary>
        public static int InvokeLastIndexOf(List<T> list, T value, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.LastIndexOf(list, value, fieldName);
            }
            try
            {
                return list.LastIndexOf(value);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in LastIndexOf for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The fallback orders by Comparer&lt;T&gt;.Default; if T has no ordering, the
        /// InvalidOperationException this raises comes back wrapped.
        /// </summary>
        public static void InvokeSort(List<T> list, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.Sort(list, fieldName);
            }
            else
            {
                try
                {
                    list.Sort();
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Sort for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// The comparison delegate is called many times during the sort, and an exception thrown
        /// inside it is wrapped in the fallback like any other.
        /// </summary>
        public static void InvokeSort(List<T> list, Comparison<T> comparison, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.Sort(list, comparison, fieldName);
            }
            else
            {
                try
                {
                    list.Sort(comparison);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Sort(Comparison) for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// A null comparer makes the fallback use Comparer&lt;T&gt;.Default, the same as the
        /// parameterless overload.
        /// </summary>
        public static void InvokeSort(List<T> list, IComparer<T> comparer, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.Sort(list, comparer, fieldName);
            }
            else
            {
                try
                {
                    list.Sort(comparer);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Sort(IComparer) for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Reverses the whole list in place.
        /// </summary>
        public static void InvokeReverse(List<T> list, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.Reverse(list, fieldName);
            }
            else
            {
                try
                {
                    list.Reverse();
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Reverse for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Example: on [a, b, c, d, e], index 1 with count 3 gives [a, d, c, b, e]; items outside
        /// the range stay where they are.
        /// </summary>
        public static void InvokeReverse(List<T> list, int index, int count, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                handler.Reverse(list, index, count, fieldName);
            }
            else
            {
                try
                {
                    list.Reverse(index, count);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error in Reverse(int, int) for field '{fieldName}': {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// The fallback stops at the first item the predicate accepts; an empty list gives false.
        /// </summary>
        public static bool InvokeExists(List<T> list, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.Exists(list, predicate, fieldName);
            }
            try
            {
                return list.Exists(predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in Exists for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// When no item matches, the fallback returns default(T), which for value types cannot be
        /// told apart from a matching item equal to default.
        /// </summary>
        public static T InvokeFind(List<T> list, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.Find(list, predicate, fieldName);
            }
            try
            {
                return list.Find(predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in Find for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The fallback scans from index 0 and returns the first match, or -1.
        /// </summary>
        public static int InvokeFindIndex(List<T> list, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.FindIndex(list, predicate, fieldName);
            }
            try
            {
                return list.FindIndex(predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in FindIndex for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Scans from index to the end; an index equal to Count is allowed and simply finds
        /// nothing.
        /// </summary>
        public static int InvokeFindIndex(List<T> list, int index, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.FindIndex(list, index, predicate, fieldName);
            }
            try
            {
                return list.FindIndex(index, predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in FindIndex(int) for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Scans count items starting at index, so index 2 with count 3 checks positions 2, 3 and
        /// 4.
        /// </summary>
        public static int InvokeFindIndex(List<T> list, int index, int count, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.FindIndex(list, index, count, predicate, fieldName);
            }
            try
            {
                return list.FindIndex(index, count, predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in FindIndex(int, int) for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Works like Find but scans backward, so of two matches the one at the higher index is
        /// returned.
        /// </summary>
        public static T InvokeFindLast(List<T> list, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.FindLast(list, predicate, fieldName);
            }
            try
            {
                return list.FindLast(predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in FindLast for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// A backward scan over the whole list that returns -1 when nothing matches.
        /// </summary>
        public static int InvokeFindLastIndex(List<T> list, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.FindLastIndex(list, predicate, fieldName);
            }
            try
            {
                return list.FindLastIndex(predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in FindLastIndex for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Scans backward from index down to 0, so index 3 checks positions 3, 2, 1 and 0.
        /// </summary>
        public static int InvokeFindLastIndex(List<T> list, int index, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.FindLastIndex(list, index, predicate, fieldName);
            }
            try
            {
                return list.FindLastIndex(index, predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in FindLastIndex(int) for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Scans count items backward ending at index, so index 4 with count 2 checks positions 4
        /// and 3.
        /// </summary>
        public static int InvokeFindLastIndex(List<T> list, int index, int count, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.FindLastIndex(list, index, count, predicate, fieldName);
            }
            try
            {
                return list.FindLastIndex(index, count, predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in FindLastIndex(int, int) for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The fallback stops at the first item the predicate rejects; an empty list gives true.
        /// </summary>
        public static bool InvokeTrueForAll(List<T> list, Predicate<T> predicate, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.TrueForAll(list, predicate, fieldName);
            }
            try
            {
                return list.TrueForAll(predicate);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in TrueForAll for field '{fieldName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The fallback returns a new array of length Count, and later changes to the list do not
        /// show in it.
        /// </summary>
        public static T[] InvokeToArray(List<T> list, string fieldName)
        {
            var handler = GetHandler(fieldName);
            if (handler != null)
            {
                return handler.ToArray(list, fieldName);
            }
            try
            {
                return list.ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in ToArray for field '{fieldName}': {ex.Message}", ex);
            }
        }
    }
}
