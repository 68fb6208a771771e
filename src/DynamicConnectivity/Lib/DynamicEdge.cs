using System;using System.Collections.Generic;using System.Linq;

namespace DynamicConnectivity.Lib {
  ///<summary>
  ///Undirected edge between two DynamicVertex. Its level only rises. A spanning-forest (tree) edge
  ///holds one euler half edge for each level from 0 to its own; a non-tree edge holds none.
  ///</summary>
  public class DynamicEdge<T>: DynamicNode<T>, IComparable<DynamicEdge<T>> {
    public int key;
    public int level;
    public DynamicVertex<T> s;
    public DynamicVertex<T> t;
    ///<summary>
    ///Tour edges of this tree edge, index = level; null for a non-tree edge.
    ///</summary>
    public List<EulerHalfEdge<DynamicNode<T>>> euler;
    
    public DynamicEdge(T value, int key, DynamicVertex<T> s, DynamicVertex<T> t) {
      this.value = value;
      this.key = key;
      this.s = s;
      this.t = t;
    }
    
    ///<summary>
    ///Ordered by level, then by key.
    ///</summary>
    public int CompareTo(DynamicEdge<T> other) {
      return level != other.level ? level.CompareTo(other.level) : key.CompareTo(other.key);
    }
    
    ///<summary>
    ///Returns the vertex's euler vertex of the given level, creating the missing levels.
    ///</summary>
    private static EulerVertex<DynamicNode<T>> EulerAt(DynamicVertex<T> vertex, int level) {
      while (vertex.euler.Count <= level) {
        vertex.euler.Add(EulerVertex<DynamicNode<T>>.Create(vertex));
      }
      return vertex.euler[level];
    }
    
    ///<summary>
    ///Makes this a tree edge by linking its endpoints in the spanning forests of levels 0 to its
    ///own.
    ///</summary>
    public void LinkSpanningForests() {
      euler = new List<EulerHalfEdge<DynamicNode<T>>>();
      for (int i = 0; i <= level; i++) {
        euler.Add(EulerAt(s, i).Link(EulerAt(t, i), this));
      }
    }
    
    ///<summary>
    ///Moves the edge one level up: into the next forest when it is a tree edge, and in both
    ///adjacency lists, whose level flags follow.
    ///</summary>
    private void Raise() {
      s.RemoveEdge(this);
      t.RemoveEdge(this);
      level++;
      if (euler != null) {
        euler.Add(EulerAt(s, level).Link(EulerAt(t, level), this));
      }
      EulerAt(s, level).SetFlag(true);
      EulerAt(t, level).SetFlag(true);
      EdgeListUtility.InsertEdge<T>(s.adjacent, this);
      EdgeListUtility.InsertEdge<T>(t.adjacent, this);
    }
    
    ///<summary>
    ///Removes the edge from the graph. When it was a tree edge its tour edges are cut, and a
    ///non-tree edge that joins the two parts again, if there is one, becomes a tree edge in its
    ///place.
    ///</summary>
    public void Cut() {
      s.RemoveEdge(this);
      t.RemoveEdge(this);
      if (euler == null) {
        return;
      }
      foreach (EulerHalfEdge<DynamicNode<T>> half in euler) {
        half.Cut();
      }
      euler = null;
      for (int i = level; i >= 0; i--) {
        if (Replace(i)) {
          return;
        }
      }
    }
    
    ///<summary>
    ///Searches the smaller of the two trees that the cut left at the given level, through its
    ///flagged vertices. First its tree edges of that level rise one level; then its non-tree edges
    ///of that level rise too while they stay inside it, until one leads out of it: that one becomes
    ///a tree edge.
    ///</summary>
    private bool Replace(int level) {
      EulerVertex<DynamicNode<T>> small = s.euler[level];
      if (small.GetCount() > t.euler[level].GetCount()) {
        small = t.euler[level];
      }
      List<DynamicVertex<T>> flagged = small.node.GetFlagged().ConvertAll(node => (DynamicVertex<T>)node.val.value);
      foreach (DynamicVertex<T> vertex in flagged) {
        foreach (DynamicEdge<T> edge in EdgesAt(vertex, level)) {
          if (edge.euler != null) {
            edge.Raise();
          }
        }
      }
      foreach (DynamicVertex<T> vertex in flagged) {
        foreach (DynamicEdge<T> edge in EdgesAt(vertex, level)) {
          if (!edge.s.euler[level].IsConnected(edge.t.euler[level])) {
            edge.LinkSpanningForests();
            return true;
          }
          edge.Raise();
        }
      }
      return false;
    }
    
    private static List<DynamicEdge<T>> EdgesAt(DynamicVertex<T> vertex, int level) {
      int ix = EdgeListUtility.LevelIndex<T>(vertex.adjacent, level);
      return vertex.adjacent.Skip(ix).TakeWhile(edge => edge.level == level).ToList();
    }
  }
}// END DynamicConnectivity.Lib NAMESPACE
