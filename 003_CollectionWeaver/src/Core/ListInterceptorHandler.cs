using System;
using System.Collections.Generic;

namespace CollectionWeaver.Core
{
    /// <summary>
    /// Base of the handlers that <see cref="ListInterceptor{T}"/> routes woven List&lt;T&gt; calls to.
    /// A handler claims fields by name through <see cref="ShouldHandleCall"/> and overrides only
    /// the operations it changes; every other operation runs the plain List&lt;T&gt; call.
    /// Mark a subclass with [InterceptorHandler] and give it a public parameterless constructor
    /// so <see cref="InterceptorRegistry"/> can register it.
    /// </summary>
    public abstract class ListInterceptorHandler<T>
    {
        /// <summary>
        /// True when this handler takes the calls on the field named "Type.field". The answer is
        /// cached per name, so it must not change or have side effects.
        /// </summary>
        public abstract bool ShouldHandleCall(string fieldName);

        public virtual void Insert(List<T> list, int index, T value, string fieldName) => list.Insert(index, value);

        public virtual int IndexOf(List<T> list, T value, string fieldName) => list.IndexOf(value);

        public virtual void RemoveAt(List<T> list, int index, string fieldName) => list.RemoveAt(index);

        public virtual T GetItem(List<T> list, int index, string fieldName) => list[index];

        public virtual void SetItem(List<T> list, int index, T value, string fieldName) => list[index] = value;

        public virtual List<T>.Enumerator GetEnumerator(List<T> list, string fieldName) => list.GetEnumerator();

        public virtual void Add(List<T> list, T value, string fieldName) => list.Add(value);

        public virtual bool Remove(List<T> list, T value, string fieldName) => list.Remove(value);

        public virtual int Count(List<T> list, string fieldName) => list.Count;

        public virtual void Clear(List<T> list, string fieldName) => list.Clear();

        public virtual bool Contains(List<T> list, T value, string fieldName) => list.Contains(value);

        public virtual void CopyTo(List<T> list, T[] array, int arrayIndex, string fieldName) => list.CopyTo(array, arrayIndex);

        public virtual void AddRange(List<T> list, IEnumerable<T> values, string fieldName) => list.AddRange(values);

        public virtual void InsertRange(List<T> list, int index, IEnumerable<T> values, string fieldName) => list.InsertRange(index, values);

        public virtual void RemoveRange(List<T> list, int index, int count, string fieldName) => list.RemoveRange(index, count);

        public virtual int LastIndexOf(List<T> list, T value, string fieldName) => list.LastIndexOf(value);

        public virtual void Sort(List<T> list, string fieldName) => list.Sort();

        public virtual void Sort(List<T> list, Comparison<T> comparison, string fieldName) => list.Sort(comparison);

        public virtual void Sort(List<T> list, IComparer<T> comparer, string fieldName) => list.Sort(comparer);

        public virtual void Reverse(List<T> list, string fieldName) => list.Reverse();

        public virtual void Reverse(List<T> list, int index, int count, string fieldName) => list.Reverse(index, count);

        public virtual bool Exists(List<T> list, Predicate<T> predicate, string fieldName) => list.Exists(predicate);

        public virtual T Find(List<T> list, Predicate<T> predicate, string fieldName) => list.Find(predicate);

        public virtual int FindIndex(List<T> list, Predicate<T> predicate, string fieldName) => list.FindIndex(predicate);

        public virtual int FindIndex(List<T> list, int index, Predicate<T> predicate, string fieldName) => list.FindIndex(index, predicate);

        public virtual int FindIndex(List<T> list, int index, int count, Predicate<T> predicate, string fieldName) => list.FindIndex(index, count, predicate);

        public virtual T FindLast(List<T> list, Predicate<T> predicate, string fieldName) => list.FindLast(predicate);

        public virtual int FindLastIndex(List<T> list, Predicate<T> predicate, string fieldName) => list.FindLastIndex(predicate);

        public virtual int FindLastIndex(List<T> list, int index, Predicate<T> predicate, string fieldName) => list.FindLastIndex(index, predicate);

        public virtual int FindLastIndex(List<T> list, int index, int count, Predicate<T> predicate, string fieldName) => list.FindLastIndex(index, count, predicate);

        public virtual bool TrueForAll(List<T> list, Predicate<T> predicate, string fieldName) => list.TrueForAll(predicate);

        public virtual T[] ToArray(List<T> list, string fieldName) => list.ToArray();
    }
}
