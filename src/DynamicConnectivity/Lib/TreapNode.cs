using System;using System.Collections.Generic;

namespace DynamicConnectivity.Lib {
  ///<summary>
  ///Node of a randomised balanced binary tree (treap) that keeps an euler tour in order: an
  ///in-order walk gives the tour. Priorities come from XorShift, so the shapes repeat from run to
  ///run. Every node keeps the number of euler vertices below it and whether a flagged node is
  ///below it, so the root answers for its whole tree.
  ///</summary>
  public class TreapNode<T> {
    public T val;
    ///<summary>
    ///Number of euler vertices in the subtree; the root's count is the size of the component.
    ///</summary>
    public int count;
    private readonly int weight;
    private readonly uint priority;
    private bool flag;
    private bool flagged;
    private TreapNode<T> left, right, parent;
    
    ///<summary>
    ///A one-node tree holding an euler vertex (EulerVertex.Create).
    ///</summary>
    public TreapNode(T val) : this(val, 1) {
    }
    
    private TreapNode(T val, int weight) {
      this.val = val;
      this.weight = weight;
      this.count = weight;
      this.priority = XorShift.Get();
    }
    
    private void Update() {
      count = weight + (left == null ? 0 : left.count) + (right == null ? 0 : right.count);
      flagged = flag || (left != null && left.flagged) || (right != null && right.flagged);
    }
    
    private void UpdateToRoot() {
      for (TreapNode<T> n = this; n != null; n = n.parent) {
        n.Update();
      }
    }
    
    public TreapNode<T> GetRoot() {
      TreapNode<T> n = this;
      while (n.parent != null) {
        n = n.parent;
      }
      return n;
    }
    
    public void SetFlag(bool flag) {
      this.flag = flag;
      UpdateToRoot();
    }
    
    ///<summary>
    ///The flagged nodes of this tree; subtrees with none are skipped.
    ///</summary>
    public List<TreapNode<T>> GetFlagged() {
      List<TreapNode<T>> result = new List<TreapNode<T>>();
      Stack<TreapNode<T>> stack = new Stack<TreapNode<T>>();
      stack.Push(GetRoot());
      while (stack.Count > 0) {
        TreapNode<T> n = stack.Pop();
        if (n == null || !n.flagged) {
          continue;
        }
        if (n.flag) {
          result.Add(n);
        }
        stack.Push(n.right);
        stack.Push(n.left);
      }
      return result;
    }
    
    ///<summary>
    ///Joins two trees given by their roots, all of a before all of b; returns the new root.
    ///</summary>
    private static TreapNode<T> Join(TreapNode<T> a, TreapNode<T> b) {
      if (a == null) {
        return b;
      }
      if (b == null) {
        return a;
      }
      if (a.priority > b.priority) {
        a.right = Join(a.right, b);
        a.right.parent = a;
        a.Update();
        return a;
      }
      b.left = Join(a, b.left);
      b.left.parent = b;
      b.Update();
      return b;
    }
    
    ///<summary>
    ///Splits the tree after this node: left gets the nodes up to this one, right the rest (null
    ///when this node is the last).
    ///</summary>
    public void Split(out TreapNode<T> left, out TreapNode<T> right) {
      TreapNode<T> l = this, r = this.right, child = this, p = this.parent;
      if (r != null) {
        r.parent = null;
      }
      this.right = null;
      this.parent = null;
      this.Update();
      while (p != null) {
        TreapNode<T> next = p.parent;
        p.parent = null;
        if (p.right == child) {
          p.right = l;
          l.parent = p;
          l = p;
        } else {
          p.left = r;
          if (r != null) {
            r.parent = p;
          }
          r = p;
        }
        p.Update();
        child = p;
        p = next;
      }
      left = l;
      right = r;
    }
    
    ///<summary>
    ///Appends the other node's whole tree after this node's whole tree.
    ///</summary>
    public void Merge(TreapNode<T> other) {
      Join(this.GetRoot(), other.GetRoot());
    }
    
    ///<summary>
    ///Inserts a node right after this one and returns it. Inserted nodes hold the tour's half
    ///edges (EulerVertex.Link), which count as no vertex.
    ///</summary>
    public TreapNode<T> Insert(T value) {
      TreapNode<T> node = new TreapNode<T>(value, 0), l, r;
      this.Split(out l, out r);
      Join(Join(l, node), r);
      return node;
    }
    
    ///<summary>
    ///Takes this node out of its tree; the rest of the tour stays in order.
    ///</summary>
    public void Remove() {
      if (left != null) {
        left.parent = null;
      }
      if (right != null) {
        right.parent = null;
      }
      TreapNode<T> rest = Join(left, right);
      if (rest != null) {
        rest.parent = parent;
      }
      if (parent != null) {
        if (parent.left == this) {
          parent.left = rest;
        } else {
          parent.right = rest;
        }
        parent.UpdateToRoot();
      }
      left = right = parent = null;
      Update();
    }
  }
}// END DynamicConnectivity.Lib NAMESPACE
