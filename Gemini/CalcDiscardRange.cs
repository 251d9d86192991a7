/*
 * Copies a mask rectangle's world-space bounds into the _MaskRange vector of this object's Image
 * material on every frame once Initialize is called, and the per-frame subscription is disposed
 * with this component.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class CalcDiscardRange : MonoBehaviour
{
	public void Initialize(RectTransform maskRect)
	{
		this.material = base.gameObject.GetComponent<Image>().material;
        this.UpdateAsObservable()
            .Subscribe(delegate (Unit _)
            {
                maskRect.GetWorldCorners(this.corners);
                // GetWorldCorners order is bottom-left, top-left, top-right, bottom-right, giving
                // (minX, minY, maxX, maxY).
                this.maskRange.x = this.corners[0].x;
                this.maskRange.y = this.corners[0].y;
                this.maskRange.z = this.corners[2].x;
                this.maskRange.w = this.corners[1].y;
                this.material.SetVector("_MaskRange", this.maskRange);
            })
            .AddTo(this);
	}

	/// <summary>
	/// Reused each frame, and GetWorldCorners needs an array of at least four.
	/// </summary>
	private Vector3[] corners = new Vector3[4];

	private Vector4 maskRange;

	private Material material;
}
