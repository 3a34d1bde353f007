/*
 * Defines a fixed-length tuple of comparable values that can be sorted and used as a dictionary
 * key. MyNTuple keeps its own copy of the constructor's array. It orders element by element, with
 * nulls first and strings compared case-insensitively. Equality and hashing use each element's own
 * Equals and GetHashCode. The generic MyTuple classes only fix the number of values and add typed
 * accessors that cast the stored elements back.
 */
using System;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace Tellatro.Place.KosztyProjektow
{
  public interface IMyTuple : IComparable
  {
    int Size { get; }
    object this[int i] { get; }
  }

  public class MyNTuple : IMyTuple
  {
    #region fields

    private System.IComparable[] items;

    #endregion fields

    #region constructors

    public MyNTuple(params System.IComparable[] items)
    {
      // The argument array is copied, so later changes to the caller's array do not alter this
      // tuple's contents or its hash.
      this.items = new System.IComparable[items.Length];
      Array.Copy(items, this.items, items.Length);
    }

    #endregion constructors

    #region IMyTuple Members

    public int Size
    {
      get { return items.Length; }
    }

    public object this[int i]
    {
      get { return items[i]; }
    }

    #endregion IMyTuple Members

    #region IComparable Members

    /// <summary>
    /// The first non-zero element result wins, so position 0 is the most significant. For example,
    /// ("A", 2) against ("a", 5) ties at position 0 and returns negative from 2 against 5. Throws
    /// ArgumentException when other is not a MyNTuple or has a different size.
    /// </summary>
    public int CompareTo(object other)
    {
      MyNTuple tuple = other as MyNTuple;

      if (tuple == null || Size != tuple.Size)
        throw new ArgumentException();

      int result;

      for (int i = 0; i < Size; ++i)
        if ((result = Compare(items[i], tuple.items[i])) != 0)
          return result;

      return 0;
    }

    /// <summary>
    /// XOR of element hashes, skipping nulls. Order does not matter, so (x, y) and (y, x) hash
    /// alike, and (x, x) hashes to 0.
    /// </summary>
    public override int GetHashCode()
    {
      int result = 0;

      foreach (var item in items)
        if (item != null)
          result ^= item.GetHashCode();

      return result;
    }

    /// <summary>
    /// The exact subclass is not checked, so a MyTuple&lt;T1,T2&gt; and a plain MyNTuple holding
    /// the same two values are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      MyNTuple tuple = obj as MyNTuple;

      if (tuple != null && Size == tuple.Size)
      {
        for (int i = 0; i < Size; ++i)
          if (!Equal(items[i], tuple.items[i]))
            return false;

        return true;
      }
      
      return false;
    }

    #endregion IComparable Members

    #region private

    /// <summary>
    /// Null sorts before any value and two nulls tie. Non-null values must share a runtime type or
    /// ArgumentException is thrown, so a boxed int and a boxed long in one position cannot be
    /// compared.
    /// </summary>
    private static int Compare(System.IComparable a, System.IComparable b)
    {
      if (a == null)
        return b == null ? 0 : -1;
      else if (b == null)
        return 1;
      
      if (a.GetType() != b.GetType())
        throw new ArgumentException();

      // Strings are compared ignoring case under the current culture, so "abc" and "ABC" tie here.
      if (a is string)
        return string.Compare((string)a, (string)b, true);

      return a.CompareTo(b);
    }

    /// <summary>
    /// Null equals only null. Otherwise the first element's Equals decides, and for strings that
    /// comparison is ordinal and case-sensitive.
    /// </summary>
    private static bool Equal(System.IComparable a, System.IComparable b)
    {
      if (a == null)
        return b == null;
      else if (b == null)
        return false;

      return a.Equals(b);
    }

    #endregion private
  }

  public class MyTuple<T> : MyNTuple where T : IComparable
  {
    public MyTuple(T value) : base(value) { }

    /// <summary>
    /// The cast matches what the constructor stored at position 0.
    /// </summary>
    public T Value { get { return (T)this[0]; } }
  }

  public class MyTuple<T1, T2> : MyNTuple
    where T1 : IComparable
    where T2 : IComparable
  {
    public MyTuple(T1 value1, T2 value2) : base(value1, value2) { }

    public T1 Value1 { get { return (T1)this[0]; } }
    public T2 Value2 { get { return (T2)this[1]; } }
  }

  public class MyTuple<T1, T2, T3> : MyNTuple
    where T1 : IComparable
    where T2 : IComparable
    where T3 : IComparable
  {
    public MyTuple(T1 value1, T2 value2, T3 value3) : base(value1, value2, value3) { }

    public T1 Value1 { get { return (T1)this[0]; } }
    public T2 Value2 { get { return (T2)this[1]; } }
    public T3 Value3 { get { return (T3)this[2]; } }
  }

  public class MyTuple<T1, T2, T3, T4> : MyNTuple
    where T1 : IComparable
    where T2 : IComparable
    where T3 : IComparable
    where T4 : IComparable
  {
    public MyTuple(T1 value1, T2 value2, T3 value3, T4 value4) : base(value1, value2, value3, value4) { }

    public T1 Value1 { get { return (T1)this[0]; } }
    public T2 Value2 { get { return (T2)this[1]; } }
    public T3 Value3 { get { return (T3)this[2]; } }
    public T4 Value4 { get { return (T4)this[3]; } }
  }

  public class MyTuple<T1, T2, T3, T4, T5> : MyNTuple
    where T1 : IComparable
    where T2 : IComparable
    where T3 : IComparable
    where T4 : IComparable
    where T5 : IComparable
  {
    public MyTuple(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5) : base(value1, value2, value3, value4, value5) { }

    public T1 Value1 { get { return (T1)this[0]; } }
    public T2 Value2 { get { return (T2)this[1]; } }
    public T3 Value3 { get { return (T3)this[2]; } }
    public T4 Value4 { get { return (T4)this[3]; } }
    public T5 Value5 { get { return (T5)this[4]; } }
  }
}
