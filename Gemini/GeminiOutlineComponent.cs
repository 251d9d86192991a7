/*
 * Adds coloured outline layers behind a UI graphic's mesh. For each entry in outlineColors,
 * ModifyMesh's call to AddOutlines adds four copies of the vertices, offset by effectDistance
 * toward each diagonal and drawn in that colour. Nothing is done while the GameObject itself is
 * inactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GeminiOutlineComponent : Shadow
{
	public Color32[] OutlineColors
	{
		get
		{
			return this.outlineColors;
		}
	}

	public override void ModifyMesh(VertexHelper verts)
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		List<UIVertex> list = ListPool<UIVertex>.Get();
		verts.GetUIVertexStream(list);
		// Reserves room for count times 5 to the power of the colour count. For example, 6
		// vertices with 2 colours reserve 150.
		int capacity = list.Count * (int)Mathf.Pow(5f, (float)this.outlineColors.Length);
		if (list.Capacity < capacity)
		{
			list.Capacity = capacity;
		}
		int start = 0;
		int count = list.Count;
		this.AddOutlines(list, this.outlineColors, start, count, this.effectDistance.x, this.effectDistance.y, 0);
		verts.Clear();
		verts.AddUIVertexTriangleStream(list);
		ListPool<UIVertex>.Release(list);
	}

	private void AddOutlines(List<UIVertex> verts, Color32[] outlineColors, int start, int end, float x, float y, int count = 0)
	{
		if (outlineColors.Length > count)
		{
			Color32 shadowColor = outlineColors[count];
			base.ApplyShadowZeroAlloc(verts, shadowColor, start, verts.Count, x, y);
			// start and end move to the block the previous call added. Each offset, and then the
			// next colour, works on the newest block, so 6 vertices with 2 colours end as 6 + 24 +
			// 24 = 54.
			start = end;
			end = verts.Count;
			base.ApplyShadowZeroAlloc(verts, shadowColor, start, verts.Count, x, -y);
			start = end;
			end = verts.Count;
			base.ApplyShadowZeroAlloc(verts, shadowColor, start, verts.Count, -x, y);
			start = end;
			end = verts.Count;
			base.ApplyShadowZeroAlloc(verts, shadowColor, start, verts.Count, -x, -y);
			this.AddOutlines(verts, outlineColors, end, verts.Count, x, y, count + 1);
		}
	}

	[SerializeField]
	private Color32[] outlineColors = new Color32[0];

	[SerializeField]
	private Vector2 effectDistance = new Vector2(1f, 1f);
}
