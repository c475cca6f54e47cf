/*
 * Specifies a collection of child items that raises events when children are added, removed or
 * cleared. Children can be read by index, by predicate, or through a callback passed to
 * ForEachChild.
 */
using System;
using System.Collections.Generic;

namespace VALMELOR.Logical;

public interface IChildList<T>
{
    #region ChildAdded
    /// <summary>
    /// The atPos argument gives the index at which the new child was placed.
    /// </summary>
    public delegate void ChildAddedHandler(object sender, T child, int atPos);
    event ChildAddedHandler ChildAdded;
    #endregion

    #region ChildRemoved
    public delegate void ChildRemovedHandler(object sender, T child);
    event ChildRemovedHandler ChildRemoved;
    #endregion

    #region ChildrenCleared
    public delegate void ChildrenClearedHandler(object sender);
    event ChildrenClearedHandler ChildrenCleared;
    #endregion

    IEnumerable<T> Children { get; }
    T GetChildAt(int index);
    IEnumerable<T> GetChild(Func<T, bool> predicate);
    T GetFirstChild(Func<T, bool> predicate);
    void ForEachChild(Func<T, bool> cb);
    int ChildrenCount { get; }


    void AddChild(T child);
    void CopyChildrenTo(IList<T> collection);
    void RemoveChild(T child);
    void ClearChildren();
    bool HasChildOfType<Y>();
}
