/*
 * Defines immutable two- and four-item holders whose equality and hash codes follow their items,
 * so instances can serve as dictionary keys or set entries. Each field is set once in the
 * constructor and read through a property. Equals and GetHashCode both go through
 * EqualityComparer<T>.Default, so items that compare equal give equal hashes.
 */
using System;
using System.Collections.Generic;

sealed class Pair<T0, T1>
{
    /// <summary>
    /// The fields are hidden in the debugger, so only the First and Second properties show.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T0 item1;

    [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T1 item2;

    public T0 First
    {
        get { return item1; }
    }

    public T1 Second
    {
        get { return item2; }
    }

    [System.Diagnostics.DebuggerHidden]
    public Pair(T0 Item1, T1 Item2)
    {
        this.item1 = Item1;
        this.item2 = Item2;
    }

    /// <summary>
    /// The == here compares references and is true for the same instance. Otherwise obj must be
    /// exactly a Pair&lt;T0, T1&gt;, so a null obj or a Pair with other type arguments gives false.
    /// If the types match, each item is compared by its default comparer.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        var tuple = obj as Pair<T0, T1>;
        return this == tuple
               || (tuple != null
               && EqualityComparer<T0>.Default.Equals(this.item1, tuple.item1)
               && EqualityComparer<T1>.Default.Equals(this.item2, tuple.item2));
    }

    /// <summary>
    /// Adds each item hash and multiplies between them. With item hashes a and b, the result is
    /// (-2128831035 + a) * 16777619 + b, so swapping the items usually changes the hash.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        return (((1 * -2128831035) + EqualityComparer<T0>.Default.GetHashCode(this.item1)) * 16777619) + EqualityComparer<T1>.Default.GetHashCode(this.item2);
    }

    /// <summary>
    /// string.Format writes null arguments as empty text, so a Pair of 1 and null prints as "(1,
    /// )".
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        return string.Format(null, "({0}, {1})"
          , (this.item1 != null) ? this.item1.ToString() : null
          , (this.item2 != null) ? this.item2.ToString() : null
        );
    }
}

sealed class Quadruple<T0, T1, T2, T3>
{
    [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T0 item1;

    [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T1 item2;

    [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T2 item3;

    [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T3 item4;
    public T0 First
    {
        get { return item1; }
    }
    public T1 Second
    {
        get { return item2; }
    }
    public T2 Third
    {
        get { return item3; }
    }
    public T3 Fourth
    {
        get { return item4; }
    }

    [System.Diagnostics.DebuggerHidden]
    public Quadruple(T0 Item1, T1 Item2, T2 Item3, T3 Item4)
    {
        this.item1 = Item1;
        this.item2 = Item2;
        this.item3 = Item3;
        this.item4 = Item4;
    }
    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        var tuple = obj as Quadruple<T0, T1, T2, T3>;
        return this == tuple
               || (tuple != null
               && EqualityComparer<T0>.Default.Equals(this.item1, tuple.item1)
               && EqualityComparer<T1>.Default.Equals(this.item2, tuple.item2)
               && EqualityComparer<T2>.Default.Equals(this.item3, tuple.item3)
               && EqualityComparer<T3>.Default.Equals(this.item4, tuple.item4));
    }

    /// <summary>
    /// Uses the same add-then-multiply chain as Pair, carried through all four item hashes in
    /// order.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        return ((((((1 * -2128831035) + EqualityComparer<T0>.Default.GetHashCode(this.item1)) * 16777619) + EqualityComparer<T1>.Default.GetHashCode(this.item2)) * 16777619) + EqualityComparer<T2>.Default.GetHashCode(this.item3)) * 16777619 + EqualityComparer<T3>.Default.GetHashCode(this.item4);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        return string.Format(null, "({0}, {1}, {2}, {3})"
          , (this.item1 != null) ? this.item1.ToString() : null
          , (this.item2 != null) ? this.item2.ToString() : null
          , (this.item3 != null) ? this.item3.ToString() : null
          , (this.item4 != null) ? this.item4.ToString() : null
        );
    }
}
