using System;using System.Collections.Generic;using System.Linq;using System.Text;

namespace DynamicConnectivity.Lib {
  public class DynamicNode<T> {
    public T value;
    public DynamicNode() {
    }
    
    public override String ToString() {
      return String.Format("[DN:{0}]", value);
    }
  }
}// END DynamicConnectivity.Lib NAMESPACE

namespace DynamicConnectivity.Lib {
  /// <summary>
  /// Graph vertex with one Euler-tour vertex per level, where index equals level, and an adjacency
  /// list kept sorted by edge order. Create builds only level 0.
  /// </summary>
  public class DynamicVertex<T>: DynamicNode<T> {
    ///<summary>
    ///Used as a unique identifier to sort edges as Values are not required to
    ///implement IComparable<T>
    ///</summary>
    private static int KeyCounter;
    ///<summary>
    ///List of all the euler trees of this vertex. index = level.
    ///</summary>
    public List<EulerVertex<DynamicNode<T>>> euler;
    ///<summary>
    ///The adjacency list of the current Vertex.
    ///</summary>
    public List<DynamicEdge<T>> adjacent;
    
    public DynamicVertex() {
    }
    
    ///<summary>
    ///Checks whether the current vertex is connected to another vertex.
    ///</summary>
    public bool IsConnected(DynamicVertex<T> other) {
      return this.euler[0].IsConnected(other.euler[0]);
    }
    
    public DynamicEdge<T> Link(DynamicVertex<T> other, T value) {
      DynamicEdge<T> edge = new DynamicEdge<T>(value, DynamicVertex<T>.KeyCounter,
      this, other);
      DynamicVertex<T>.KeyCounter++;
      // Only edges that join two separate components enter the spanning forests. An edge inside a
      // component is kept only in the adjacency lists.
      if (!euler[0].IsConnected(other.euler[0])) {
        edge.LinkSpanningForests();
      }
      euler[0].SetFlag(true);
      other.euler[0].SetFlag(true);
      // The same edge object is inserted into both endpoints' lists, so removal must be done on
      // both sides.
      EdgeListUtility.InsertEdge<T>(this.adjacent, edge);
      EdgeListUtility.InsertEdge<T>(other.adjacent, edge);
      return edge;
    }
    
    ///<summary>
    ///Removes the edge from this vertex adjacency list. If it was the last edge
    ///of this level, the has-edges flag is updated as necessary.
    ///</summary>
    public void RemoveEdge(DynamicEdge<T> edge) {
      List<DynamicEdge<T>> list = this.adjacent;
      // The edge must be in the list. Otherwise the index can be -1 or point at another edge.
      int ix = EdgeListUtility.Index<T>(list, edge);
      list.RemoveAt(ix);
      // This relies on the list being ordered by level, as LevelIndex assumes, so same-level edges
      // are contiguous. The level flag is cleared only when neither neighbour of the freed slot
      // shares the removed edge's level.
      if (ix >= list.Count || list[ix].level != edge.level) {
        if(ix <= 0 || list[ix - 1].level != edge.level) {
          // Requires a Euler vertex to exist for the edge's level.
          euler[edge.level].SetFlag(false);
        }
      }
    }
    
    
    public static DynamicVertex<T> Create(T value) {
      DynamicVertex<T> vertex = new DynamicVertex<T> {
        value = value,
        adjacent = new List<DynamicEdge<T>>()
      };
      vertex.euler = new List<EulerVertex<DynamicNode<T>>>{ EulerVertex<DynamicNode<T>>.Create(vertex) };
      return vertex;
    }
  }
}// END DynamicConnectivity.Lib NAMESPACE

namespace DynamicConnectivity.Lib {
  public static class EdgeListUtility {
    /// <summary>
    /// Returns the first index whose edge compares greater than the given one, so equal edges stay
    /// before it. Example: comparisons [less, equal, greater] give 2.
    /// </summary>
    private static int GetUpperBound<T>(List<DynamicEdge<T>> list,
    DynamicEdge<T> edge) {
      int a = -1; // Exclusive lower bound.
      int b = list.Count; // Inclusive upper bound.
      while (a + 1 < b) {
        int mid = (a + b) >> 1;
        int v = list[mid].CompareTo(edge);
        if (v > 0) {
          b = mid;
        } else {
          a = mid;
        }
      }
      return b;
    }
    
    ///<summary>
    ///Inserts an edge to the correct position.
    ///</summary>
    public static void InsertEdge<T>(List<DynamicEdge<T>> list, DynamicEdge<T> edge) {
      list.Insert(GetUpperBound<T>(list, edge), edge);
    }
    
    ///<summary>
    ///Returns the index of the given edge in the list.
    ///</summary>
    public static int Index<T>(List<DynamicEdge<T>> list, DynamicEdge<T> edge) {
      // The last edge not greater than the given one. This is the edge itself only when it is
      // present and compares equal to nothing else.
      int result = GetUpperBound<T>(list, edge);
      return result - 1;
    }
    
    ///<summary>
    ///Removes the given edge from the list.
    ///</summary>
    public static void RemoveEdge<T>(List<DynamicEdge<T>> list, DynamicEdge<T> edge) {
      list.RemoveAt(Index<T>(list, edge));
    }
    
    ///<summary>
    ///Returns the index of the first edge in the list with the given level.
    ///If not found, the index points to the first edge with a higher level,
    ///or to the end of the list.
    ///</summary>
    public static int LevelIndex<T>(List<DynamicEdge<T>> list, int level) {
      // Lower bound on level: the first index whose level is at least the given one.
      int a = -1; // Exclusive lower bound.
      int b = list.Count; // Inclusive upper bound.
      while (a + 1 < b) {
        int mid = (a + b) >> 1;
        if(list[mid].level >= level) {
          b = mid;
        } else {
          a = mid;
        }
      }
      return b;
    }
  }//END EdgeListUtility CLASS
}// END DynamicConnectivity.Lib NAMESPACE

namespace DynamicConnectivity.Lib {
  ///<summary>
  ///Node embedded in euler tree representation of the dynamic connectivity datastructure. It is either
  ///a distinct vertex (EulerVertex) or a directed edge between two vertices (EulerHalfEdge). Both the EulerVertex
  ///and the EulerHalfEdge hold a reference to its corresponding node in the treap.
  ///</summary>
  public class EulerNode<T> {
    public T value;
    public TreapNode<EulerNode<T>> node;
    
    public EulerNode() {
    }
    
    
    public override String ToString() {
      return String.Format("{0}", this.value);
    }
  }
}// END DynamicConnectivity.Lib NAMESPACE

namespace DynamicConnectivity.Lib {
  ///<summary>
  ///EulerVertex is a node in one of the treap trees used to keep an euler
  ///tour representation of the connectivity of the graph. Each vertex
  ///will have one EulerVertex for each level.
  ///</summary>
  public class EulerVertex<T>: EulerNode<T> {
    public EulerVertex() {
    }
    
    
    public void SetFlag(bool flag) {
      this.node.SetFlag(flag);
    }
    
    
    ///<summary>
    ///Two vertexes are connected iff their corresponding nodes in the treap trees
    ///are in the same tree, i.e, they have the same root.
    ///</summary>
    public bool IsConnected(EulerVertex<T> other) {
      // Vertices in different components always have different roots, so there is no need to walk
      // the tour.
      return this.node.GetRoot() == other.node.GetRoot();
    }
    
    
    ///<summary>
    ///Makes the current vertex the root of the tree that contains it by splitting
    ///around it and swapping the two sublists.
    ///</summary>
    public void MakeRoot() {
      TreapNode<EulerNode<T>> left, right;
      this.node.Split(out left, out right);
      // With no right part the order is left unchanged.
      if (right != null) {
        right.Merge(left);
      }
    }
    
    ///<summary>
    ///Links the two vertices by creating two Euler half edges (representing the
    ///full edge internally in the euler tree) and merges all three together
    ///into a single tree. The resulting tree will represent the tour of the
    ///spanning tree if this edge is a tree edge.
    ///</summary>
    public EulerHalfEdge<T> Link(EulerVertex<T> other, T value) {
      // Both tours are rerooted first so that the inserted half edges and the merge join the two
      // tours end to end. The returned half edge reaches its twin through opposite.
      this.MakeRoot();
      other.MakeRoot();
      EulerHalfEdge<T> edge1 = new EulerHalfEdge<T>(value, this, other);
      EulerHalfEdge<T> edge2 = new EulerHalfEdge<T>(value, other, this);
      edge2.opposite = edge1;
      edge1.opposite = edge2;
      edge1.node = this.node.Insert(edge1);
      edge2.node = other.node.Insert(edge2);
      this.node.Merge(other.node);
      return edge1;
    }
    
    
    public int GetCount() {
      // The root's count covers the whole tree, so this is the size of the component's tour, not a
      // single node.
      return this.node.GetRoot().count;
    }
    
    /// <summary>
    /// Afterwards node is null, so IsConnected, Link and GetCount on this vertex throw
    /// NullReferenceException.
    /// </summary>
    public void CleanUp() {
      this.node.Remove();
      this.node.val = null;
      this.node = null;
    }
    
    public static EulerVertex<T> Create(T value) {
      EulerVertex<T> vertex = new EulerVertex<T> {
        value = value
      };
      // A fresh vertex is a one-node treap, meaning its own component.
      vertex.node = new TreapNode<EulerNode<T>>(vertex);
      return vertex;
    }
  }
}// END DynamicConnectivity.Lib NAMESPACE
