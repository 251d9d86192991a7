/*
 * Each frame, copies three effect Images into the main image's material under shader properties
 * numbered 0 to 2. For each it sets the texture and colour, the rect's centre and size as
 * fractions of the main rect, and its z rotation in radians.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoodMedalEffect : MonoBehaviour
{
	private void SetEffectImage(string texId, string colorId, string rectId, string rotId, Image effectImage)
	{
		this.image.material.SetTexture(texId, effectImage.sprite.texture);
		this.image.material.SetColor(colorId, effectImage.color);
		RectTransform rectTransform = effectImage.rectTransform;
		Rect rect = this.image.rectTransform.rect;
		// Maps the effect rect's centre through world space into the main image's local space, so
		// the two can sit under different parents. For example, a centre 50 units right of the
		// main pivot on a 200-wide rect gives x ratio 0.25.
		Vector3 localCenter = this.image.rectTransform.worldToLocalMatrix.MultiplyPoint(rectTransform.localToWorldMatrix.MultiplyPoint(rectTransform.rect.center));
		Vector2 centerRatio = new Vector2(localCenter.x / rect.width, localCenter.y / rect.height);
		Vector2 sizeRatio = new Vector2(rectTransform.sizeDelta.x / rect.width, rectTransform.sizeDelta.y / rect.height);
		this.image.material.SetVector(rectId, new Vector4(centerRatio.x, centerRatio.y, sizeRatio.x, sizeRatio.y));
		float rotation = Mathf.Deg2Rad * rectTransform.localEulerAngles.z;
		this.image.material.SetFloat(rotId, rotation);
	}

	private void Update()
	{
		this.SetEffectImage("_EffectTex0", "_EffectColor0", "_EffectRect0", "_EffectRot0", this.EffectImage0);
		this.SetEffectImage("_EffectTex1", "_EffectColor1", "_EffectRect1", "_EffectRot1", this.EffectImage1);
		this.SetEffectImage("_EffectTex2", "_EffectColor2", "_EffectRect2", "_EffectRot2", this.EffectImage2);
	}

	[SerializeField]
	private Image image;

	[SerializeField]
	private Image EffectImage0;

	[SerializeField]
	private Image EffectImage1;

	[SerializeField]
	private Image EffectImage2;
}
