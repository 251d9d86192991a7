/*
 * Makes a UI marker follow the mouse and plays particle effects on left clicks. Start fills a
 * fixed pool of ten click-effect copies under RootObj. Each frame, Update places rectTransform at
 * the mouse's world point: it uses GachaCamera while a gacha animation runs and the camera tagged
 * UICamera otherwise. On a press, it activates the first idle pooled effect and shows the drag
 * effect. A release hides the drag effect 0.2 seconds later.
 */
using GeServerAgent.Model.Service;
using UnityEngine;

public class MouseActionEffect : MonoBehaviour
{
	[SerializeField]
	RectTransform rectTransform;
	[SerializeField]
	ParticleSystem clickEffect;
	[SerializeField]
	ParticleSystem dragEffect;
	[SerializeField]
	Transform RootObj;

	// プールするエフェクトの数
	ParticleSystem[] poolEffect = new ParticleSystem[10];

	Camera uiCamera; // 通常のカメラ（UI用）

	public bool IsGachaAnim { get; set; }
	public Camera GachaCamera { get; set; }

	void Start()
	{
		// エフェクトをあらかじめプールしておく
		for (int i = 0; i < poolEffect.Length; i++)
		{
			var effect = Instantiate(clickEffect, RootObj);
			effect.gameObject.SetActive(false);
			poolEffect[i] = effect;
		}
	}

	void Update()
	{
		// ガチャアニメーションをしていないけれど、GachaCameraがセットされていたら、それをリセットする。
		if (!IsGachaAnim && GachaCamera != null)
		{
			// Clearing the stale camera here means a later gacha animation must set a fresh one.
			GachaCamera = null;
		}

		if (uiCamera == null)
			uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();

		// マウス位置を取得
		var mPos = uiCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1));
		if(IsGachaAnim && GachaCamera != null)
			mPos = GachaCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1));

		rectTransform.position = mPos;

		if (OptionService.Instance == null || OptionService.Instance.OptionData == null)
			return;

		// マウスが押された
		if (Input.GetMouseButtonDown(0) && OptionService.Instance.OptionData.IsEnabledParticleSystem)
		{
			// プールからアクティブになっていないものを探す
			foreach (var effect in poolEffect)
			{
				// When all ten pooled effects are active, this press gets no click effect.
				if (!effect.gameObject.activeSelf)
				{
					effect.gameObject.SetActive(true);
					effect.GetComponent<Transform>().position = mPos;
					break;
				}
			}

			dragEffect.gameObject.SetActive(true);

			// Cancels a hide still pending from a recent release, so a quick re-press keeps the
			// drag effect visible.
			CancelInvoke("DisableDragEffect");
		}

		// マウスが離された
		if (Input.GetMouseButtonUp(0))
		{
			Invoke("DisableDragEffect", 0.2f);
		}
	}

	void DisableDragEffect()
	{
		// 少し遅延させてエフェクトを消すように
		dragEffect.gameObject.SetActive(false);
	}
}
