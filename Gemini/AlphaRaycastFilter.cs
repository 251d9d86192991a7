/*
 * Lets a UI raycast hit this object only where the Image's sprite pixel under the pointer has
 * alpha above threshold; Awake caches the RectTransform and Image that the check reads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AlphaRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
	private void Awake()
	{
		this.rectTransform = (base.transform as RectTransform);
		this.image = base.GetComponent<Image>();
	}

	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
	{
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, screenPoint, eventCamera, out localPoint);
		// Turns the local point into a 0 to 1 fraction of the rect. For example, a point 25 units
		// right of the left edge of a 100-wide rect gives x 0.25, which picks the texel a quarter
		// of the way across the sprite's textureRect.
		Vector2 normalizedPoint = localPoint - this.rectTransform.rect.min;
		normalizedPoint.x /= this.rectTransform.rect.width;
		normalizedPoint.y /= this.rectTransform.rect.height;
		return this.image.sprite.texture.GetPixel((int)(this.image.sprite.textureRect.xMin + this.image.sprite.textureRect.width * normalizedPoint.x), (int)(this.image.sprite.textureRect.yMin + this.image.sprite.textureRect.height * normalizedPoint.y)).a > this.threshold;
	}

	private RectTransform rectTransform;

	private Image image;

	[SerializeField]
	[Range(0f, 1f)]
	private float threshold;
}
