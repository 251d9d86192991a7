/*
 * Holds editable vertex, UV, color and triangle lists beside a Mesh. Callers fill the lists, and
 * Update then copies them into the mesh.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Gemini {
/// <summary>
/// 動的メッシュ
/// </summary>
public class DynamicMesh {
  public Mesh mesh { get; private set; }
  public List<Vector3> vertices;
  public List<Vector2> uvs;
  public List<Color> colors;
  public List<int> triangles;

  public DynamicMesh() {
    mesh = new Mesh();
    vertices = new List<Vector3>();
    colors = new List<Color>();
    uvs = new List<Vector2>();
    triangles = new List<int>();
  }

  /** バッファクリア */
  public void Clear () {
    vertices.Clear();
    uvs.Clear();
    colors.Clear();
    triangles.Clear();
  }

  public void Update() {
    // Dropping the old indices first lets a shorter vertex list be set without indices pointing
    // past its end.
    mesh.triangles = null;
    mesh.SetVertices(vertices);
    mesh.SetColors(colors);
    mesh.SetUVs(0, uvs);
    mesh.SetTriangles(triangles, 0);
  }

  /** UVのスクロール */
  public void ScrollUV(Vector2 delta) {
    for (var i = 0; i < uvs.Count; ++i) {
      uvs[i] += delta;
    }

    // Only the UVs are pushed to the mesh, so other list edits wait for Update.
    mesh.SetUVs(0, uvs);
  }
}

}
