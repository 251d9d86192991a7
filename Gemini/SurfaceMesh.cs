/*
 * Builds a parametric surface mesh on top of a DynamicMesh. AddSurface samples a position function
 * and a color function over a regular grid in u and v. UpdateColor and ScrollUV then rewrite
 * colors or UVs in place and push them straight to the mesh.
 */
using UnityEngine;

namespace Gemini
{
	public class SurfaceMesh
	{
		public delegate Vector3 SurfaceFunc(float u, float v);
		public delegate Color SurfaceColor(float u, float v);

		DynamicMesh dmesh;
		public Mesh mesh { get { return dmesh.mesh; } }

		public SurfaceMesh()
		{
			dmesh = new DynamicMesh();
		}

		public void Clear()
		{
			dmesh.Clear();
		}

		public void Update()
		{
			dmesh.Update();
		}

		public void AddSurface(SurfaceFunc surface, SurfaceColor surfaceColor, int splits)
		{
			// New vertices are appended after any existing ones, so indices are offset and several
			// surfaces can share one mesh.
			int indexOffset = dmesh.vertices.Count;
			// Uses splits+1 samples per side. For example, splits=2 gives 3×3=9 vertices and 2×2
			// cells, which makes 8 triangles.
			for(int i=0; i<=splits; i++)
			{
				float v=((float)i)/splits;
				for(int j=0; j<=splits; j++)
				{
					float u=((float)j)/splits;
					dmesh.vertices.Add(surface(u, v));
					dmesh.colors.Add(surfaceColor(u, v));
					dmesh.uvs.Add(new Vector2(u, v));
				}
			}
			for(int i=0; i<splits;i ++)
			{
				for(int j=0; j<splits; j++)
				{
					// Vertex (i,j) of this surface sits at row-major index i*(splits+1)+j, and
					// each grid cell becomes two triangles.
					int offset = indexOffset + j + (splits + 1) * i;
					dmesh.triangles.Add(offset);
					dmesh.triangles.Add(offset + (splits + 1) + 1);
					dmesh.triangles.Add(offset + 1);

					dmesh.triangles.Add(offset);
					dmesh.triangles.Add(offset + (splits + 1));
					dmesh.triangles.Add(offset + (splits + 1) + 1);
				}
			}
		}

		public void UpdateColor(SurfaceColor surfaceColor)
		{
			// Colors are recomputed from the current UVs, so after ScrollUV the color function
			// receives the shifted coordinates.
			for(int i=0; i<dmesh.uvs.Count; i++)
			{
				Vector2 uv = dmesh.uvs[i];
				dmesh.colors[i] = surfaceColor(uv.x, uv.y);
			}
			dmesh.mesh.SetColors(dmesh.colors);
		}

		public void ScrollUV(Vector2 delta)
		{
			for(int i=0; i<dmesh.uvs.Count; i++)
				dmesh.uvs[i] += delta;
			dmesh.mesh.SetUVs(0, dmesh.uvs);
		}
	}
}
