using System;using System.Collections.Generic;
using DynamicConnectivity.Lib;

namespace DynamicConnectivity {
  ///<summary>
  ///Fully dynamic connectivity over the vertices 0..n-1: edges are linked and cut one at a time,
  ///and IsConnected tells whether a path of present edges joins two vertices.
  ///</summary>
  public class DynamicConnectivity {
    private readonly DynamicVertex<int>[] vertices;
    ///<summary>
    ///The edge that Link added for each pair, keyed by the smaller vertex * n + the larger.
    ///</summary>
    private readonly Dictionary<long, DynamicEdge<int>> edges = new Dictionary<long, DynamicEdge<int>>();
    
    public DynamicConnectivity(int n) {
      vertices = new DynamicVertex<int>[n];
      for (int i = 0; i < n; i++) {
        vertices[i] = DynamicVertex<int>.Create(i);
      }
    }
    
    private long Key(int a, int b) {
      return (long)Math.Min(a, b) * vertices.Length + Math.Max(a, b);
    }
    
    ///<summary>
    ///Adds the undirected edge a-b; a pair that has its edge already keeps it.
    ///</summary>
    public void Link(int a, int b) {
      long key = Key(a, b);
      if (!edges.ContainsKey(key)) {
        edges.Add(key, vertices[a].Link(vertices[b], 0));
      }
    }
    
    ///<summary>
    ///Removes the edge a-b; a pair with no edge changes nothing.
    ///</summary>
    public void Cut(int a, int b) {
      DynamicEdge<int> edge;
      if (edges.TryGetValue(Key(a, b), out edge)) {
        edges.Remove(Key(a, b));
        edge.Cut();
      }
    }
    
    public bool IsConnected(int a, int b) {
      return vertices[a].IsConnected(vertices[b]);
    }
  }
}// END DynamicConnectivity NAMESPACE
