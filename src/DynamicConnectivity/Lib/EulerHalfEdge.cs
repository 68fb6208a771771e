using System;

namespace DynamicConnectivity.Lib {
  ///<summary>
  ///Directed half of a spanning-tree edge in an euler tour. The tour passes s -> t through one
  ///half and t -> s through its opposite; the tour of t's side lies between the two.
  ///</summary>
  public class EulerHalfEdge<T>: EulerNode<T> {
    public EulerVertex<T> s;
    public EulerVertex<T> t;
    public EulerHalfEdge<T> opposite;
    
    public EulerHalfEdge(T value, EulerVertex<T> s, EulerVertex<T> t) {
      this.value = value;
      this.s = s;
      this.t = t;
    }
    
    ///<summary>
    ///Cuts this half edge and its opposite out of the tour, which splits it in two: the part
    ///between the two halves becomes one tour, the parts around them are joined into the other.
    ///</summary>
    public void Cut() {
      TreapNode<EulerNode<T>> left, right, first, last;
      this.node.Split(out left, out right);
      bool oppositeAfter = right != null && opposite.node.GetRoot() == right.GetRoot();
      opposite.node.Split(out first, out last);
      TreapNode<EulerNode<T>> head = oppositeAfter ? left : first;
      TreapNode<EulerNode<T>> tail = oppositeAfter ? last : right;
      if (tail != null) {
        head.Merge(tail);
      }
      this.node.Remove();
      opposite.node.Remove();
    }
  }
}// END DynamicConnectivity.Lib NAMESPACE
