/*
 * Drives one quest spot on an expedition map. Initialize stores the spot and its connected spot
 * ids, reads the spot's state from ExpeditionService through RefreshNode, sets the frame and icon
 * sprites, and wires the quest button. RefreshNode can run again later to redraw the lock, new and
 * remaining-count visuals. A click picks one of three actions: release conditions when locked, a
 * limit dialog when no tries are left, or unit selection. Edge images added with AddConnectEdge
 * fade in with the node, are toggled with it and are destroyed with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gemini;
using Gemini.Expedition;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

public class ExpeditionQuestNode : MonoBehaviour
{
	public RectTransform Rect
	{
		get
		{
			return this.rect;
		}
	}

	public Button ExpeditionQuestButton
	{
		get
		{
			return this.questButton;
		}
	}

	public IReadOnlyList<long> ConnectSpotIds
	{
		get
		{
			return this.connectSpotIds;
		}
	}

	/// <summary>
	/// Must run before AddConnectEdge, the Switch methods or the appear coroutines, because
	/// connectEdges is created here and they use it without a null check. connectSpotIds is copied
	/// to an array, so later changes to the source do not reach ConnectSpotIds.
	/// </summary>
	public void Initialize(long spotId, string assetPath, IReadOnlyDictionary<string, Sprite> questIconResource, RectTransform maskRect, SpriteAtlas framAtlas, IEnumerable<long> connectSpotIds, IDeployerComponent deployer, SceneModel model)
	{
		this.connectEdges = new HashSet<Image>();
		this.connectSpotIds = connectSpotIds.ToArray<long>();
		this.spotId = spotId;
		ExpeditionService.MapQuest mapQuest = this.RefreshNode(maskRect, model);
		this.frameImage.sprite = this.GetFrame(framAtlas, mapQuest.FrameType);
		Sprite sprite;
		// The key has the form assets/{assetPath}/{IconResouce}; on a miss iconImage keeps the
		// sprite it already had.
		if (questIconResource.TryGetValue("assets/" + assetPath + "/" + mapQuest.IconResouce, out sprite))
		{
			this.iconImage.sprite = sprite;
		}
		this.BindExpeditionQuestButton(spotId, deployer, model, mapQuest.ResetType, mapQuest.QuestName);
	}

	public ExpeditionService.MapQuest RefreshNode(RectTransform maskRect, SceneModel model)
	{
		// All visual state here comes from the service's MapQuest for spotId, so calling this
		// again redraws the node without rebinding the quest button.
		ExpeditionService.MapQuest mapQuestInfo = ExpeditionService.Instance.GetMapQuestInfo(this.spotId);
		// Kept for the click handlers, so the reset date and limit dialog use the time of the last
		// refresh, not the time of the click.
		this.now = TimeService.Instance.NowOnServer;
		this.remainingTimes = mapQuestInfo.RemainingCount;
		this.isLock = mapQuestInfo.IsLock;
		this.newImage.gameObject.SetActive(mapQuestInfo.IsNew);
		this.calcDiscardRange.gameObject.SetActive(mapQuestInfo.IsNew);
		this.isNewQuest = mapQuestInfo.IsNew;
		// Cloned only once, the first time the spot is new, so changes stay on this node;
		// OnDestroy destroys the clone.
		if (mapQuestInfo.IsNew && this.effectMaterial == null)
		{
			this.effectMaterial = UnityEngine.Object.Instantiate<Material>(this.frameEffectMaterial);
			this.frameEffectImage.material = this.effectMaterial;
			this.calcDiscardRange.Initialize(maskRect);
		}
		if (this.remainingTimes != null)
		{
			this.remainingCount.text = string.Format("残り {0}/{1}", mapQuestInfo.RemainingCount, mapQuestInfo.LimitCount);
			// The counter button is bound only while its image is still hidden, so repeated
			// refreshes do not add more click handlers.
			if (!this.remainingCountImage.gameObject.activeSelf)
			{
				this.remainingCountImage.gameObject.SetActive(true);
				this.BindRemainingButton(model, mapQuestInfo.ResetType);
			}
		}
		this.lockImage.gameObject.SetActive(mapQuestInfo.IsLock);
		this.frameImage.color = ((!mapQuestInfo.IsLock) ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f));
		this.iconImage.color = ((!mapQuestInfo.IsLock) ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f));
		return mapQuestInfo;
	}

	private void BindExpeditionQuestButton(long spotId, IDeployerComponent deployer, SceneModel model, CountResetType resetType, string spotName)
	{
        // The action is picked on each click, so it follows isLock and remainingTimes from the
        // latest RefreshNode.
        UIButtonExtentions.OnClick(this.ExpeditionQuestButton, delegate(Button _)
        {
            Action actionByOnClick = this.GetActionByOnClick(spotId, deployer, model, resetType, spotName);
            if (actionByOnClick != null)
            {
                actionByOnClick();
            }
        }, 0.5f, null);
	}

	private void BindRemainingButton(SceneModel model, CountResetType resetType)
	{
        UIButtonExtentions.OnClick(this.remainingCountButton, delegate(Button _)
        {
            SceneViewModel view = model.View;
            string title = "挑戦回数";
            string resetDate = model.FindModel<ExpeditionModel>().GetResetDate(this.now, resetType);
            Action leftFunc = delegate()
            {
            };
            view.ShowMessageDialog(title, resetDate, leftFunc, null, true, null, null, true, false, false, null);
        }, 0.5f, null);
	}

	private Action GetActionByOnClick(long spotId, IDeployerComponent deployer, SceneModel model, CountResetType resetType, string questName)
	{
		ExpeditionModel expeditionModel = model.FindModel<ExpeditionModel>();
		// Lock is checked first, so a locked spot with no tries left still shows its release
		// conditions.
		if (this.isLock)
		{
            // The delegate is async, so invoking it starts the request and panel deployment and
            // returns before they finish.
            return async delegate ()
			{
                List<MissionEntity> releaseConditions = await ExpeditionService.Instance.GetMissionsByAreaOrSpot(null, new long?(spotId));
				await expeditionModel.DeployExpeditionReleaseConditionPanel(questName, releaseConditions, deployer);
			};
		}
		// Matches only a non-null count of zero or less. For example, null goes on to unit
		// selection, while 0 shows the limit dialog.
		if (this.remainingTimes.GetValueOrDefault() <= 0 && this.remainingTimes != null)
		{
			return expeditionModel.ShowLimitMessageDialog(model, this.now, resetType);
		}
        return async delegate()
        {
            ExpeditionUnitSelectDialog.ShowParameter parameter = new ExpeditionUnitSelectDialog.ShowParameter(ExpeditionService.Instance.GetExpeditionQuestInfo(spotId), expeditionModel.SelectSquadNum, null, null, null, false);
            await expeditionModel.DeployExpeditionUnitSelectPanel(parameter, deployer);
        };
	}

	/// <summary>
	/// Returns null when the atlas is missing or the type is none of the three handled, which
	/// leaves frameImage without a sprite.
	/// </summary>
	private Sprite GetFrame(SpriteAtlas framAtlas, ExpeditionIconFrameType type)
	{
		if (framAtlas != null)
		{
			switch (type)
			{
			case ExpeditionIconFrameType.Normal:
				return framAtlas.GetSprite("normal_frame");
			case ExpeditionIconFrameType.Trigger:
				return framAtlas.GetSprite("trigger_frame");
			case ExpeditionIconFrameType.Important:
				return framAtlas.GetSprite("important_frame");
			}
		}
		return null;
	}

	/// <summary>
	/// Fades the six node images from zero to the alphas they held at the start, over totalTime
	/// seconds. completeAction runs only after both this fade and every edge fade have ended.
	/// </summary>
	public IEnumerator AppearLittleByLittle(float totalTime, Action completeAction)
	{
		bool isCompleteEdegsAppear = false;
		float newImageAlpha = this.newImage.color.a;
		float remainingCountImageAlpha = this.remainingCountImage.color.a;
		float frameImageAlpha = this.frameImage.color.a;
		float lockImageAlpha = this.lockImage.color.a;
		float iconImageAlpha = this.iconImage.color.a;
		float iconBackgroundImageAlpha = this.iconBackgroundImage.color.a;
		// Time grows by frame time, so with totalTime 0.5 at 60 fps the loop runs about 31 frames
		// and usually stops short of a ratio of exactly 1.
		for (float currentTime = 0f; currentTime <= totalTime; currentTime += Time.deltaTime)
		{
			float imageAlpha = Mathf.Lerp(0f, newImageAlpha, currentTime / totalTime);
			float countImageAlpha = Mathf.Lerp(0f, remainingCountImageAlpha, currentTime / totalTime);
			float frameAlpha = Mathf.Lerp(0f, frameImageAlpha, currentTime / totalTime);
			float lockAlpha = Mathf.Lerp(0f, lockImageAlpha, currentTime / totalTime);
			float mainImageAlpha = Mathf.Lerp(0f, iconImageAlpha, currentTime / totalTime);
			float backgroundAlpha = Mathf.Lerp(0f, iconBackgroundImageAlpha, currentTime / totalTime);
			this.SetImageAlpha(imageAlpha, countImageAlpha, frameAlpha, lockAlpha, mainImageAlpha, backgroundAlpha);
			yield return null;
			// The node is activated only after the first zero-alpha frame has been applied and
			// yielded; the edge fades start on that same step.
			if (currentTime == 0f)
			{
				base.gameObject.SetActive(true);
                base.StartCoroutine(this.AppearEdge(totalTime, delegate()
				{
					isCompleteEdegsAppear = true;
				}));
			}
		}
		// Snaps every image back to its starting alpha, since the loop may end just below full.
		this.SetImageAlpha(newImageAlpha, remainingCountImageAlpha, frameImageAlpha, lockImageAlpha, iconImageAlpha, iconBackgroundImageAlpha);
		if (this.isNewQuest)
		{
			this.frameEffectImage.gameObject.SetActive(true);
		}
		// Waits here when the node fade ends before the edge fades, which start one frame apart.
		while (!isCompleteEdegsAppear)
		{
			yield return null;
		}
        if (completeAction != null)
        {
            completeAction();
        }
		yield break;
	}

	private void SetImageAlpha(float newImageAlpha, float remainingCountImageAlpha, float frameImageAlpha, float lockImageAlpha, float iconImageAlpha, float iconBackgroundImageAlpha)
	{
		this.newImage.SetAlpha(newImageAlpha);
		this.remainingCountImage.SetAlpha(remainingCountImageAlpha);
		this.frameImage.SetAlpha(frameImageAlpha);
		this.lockImage.SetAlpha(lockImageAlpha);
		this.iconImage.SetAlpha(iconImageAlpha);
		this.iconBackgroundImage.SetAlpha(iconBackgroundImageAlpha);
	}

	/// <summary>
	/// Activates the node and fades in only its edges; the node's own images keep their current
	/// alpha.
	/// </summary>
	public void AppearEdges(float totalTime, Action completeAction)
	{
		base.gameObject.SetActive(true);
        base.StartCoroutine(this.AppearEdge(totalTime, completeAction));
	}

	private IEnumerator AppearEdge(float totalTime, Action completeAction)
	{
		// With no edges the callback runs at once. Otherwise it runs when the number of finished
		// edge fades reaches connectEdges.Count.
		if (this.connectEdges.Count == 0)
		{
            if (completeAction != null)
            {
                completeAction();
            }
		}
		else
		{
			int appearEdgeCount = 0;
			foreach (Image edge in this.connectEdges)
			{
                base.StartCoroutine(this.AppearEdgeLittleByLittle(edge, totalTime, delegate()
				{
					appearEdgeCount++;
                    if (this.connectEdges.Count <= appearEdgeCount && completeAction != null)
					{
                        completeAction();
					}
				}));
				yield return null;
			}
		}
		yield break;
	}

	/// <summary>
	/// Fades one edge from zero to its starting alpha, activates it after the first frame, then
	/// restores that alpha exactly.
	/// </summary>
	public IEnumerator AppearEdgeLittleByLittle(Image edge, float totalTime, Action completeAction)
	{
		float edgeAlpha = edge.color.a;
		for (float currentTime = 0f; currentTime <= totalTime; currentTime += Time.deltaTime)
		{
			edge.SetAlpha(Mathf.Lerp(0f, edgeAlpha, currentTime / totalTime));
			yield return null;
			if (currentTime == 0f)
			{
				edge.gameObject.SetActive(true);
			}
		}
		edge.SetAlpha(edgeAlpha);
        if (completeAction != null)
        {
            completeAction();
        }
		yield break;
	}

	/// <summary>
	/// Edge GameObjects are destroyed along with the node, and the cloned effect material is
	/// released.
	/// </summary>
	private void OnDestroy()
	{
		if (this.connectEdges != null)
		{
			foreach (Image image in this.connectEdges)
			{
				UnityEngine.Object.Destroy(image.gameObject);
			}
			this.connectEdges = null;
		}
		if (this.effectMaterial != null)
		{
			UnityEngine.Object.Destroy(this.effectMaterial);
			this.effectMaterial = null;
		}
	}

	public void AddConnectEdge(Image edge)
	{
		this.connectEdges.Add(edge);
	}

	public void SetActive()
	{
		this.SwitchNodeState(true);
		this.SwitchConnectEdgeState(true);
	}

	public void SetInActive()
	{
		this.SwitchNodeState(false);
		this.SwitchConnectEdgeState(false);
	}

	private void SwitchConnectEdgeState(bool isActive)
	{
		foreach (Image image in this.connectEdges)
		{
			image.gameObject.SetActive(isActive);
		}
	}

	private void SwitchNodeState(bool isActive)
	{
		base.gameObject.SetActive(isActive);
		if (this.isNewQuest)
		{
			this.frameEffectImage.gameObject.SetActive(isActive);
		}
	}

	[SerializeField]
	private Button questButton;

	[SerializeField]
	private Image iconBackgroundImage;

	[SerializeField]
	private Image newImage;

	[SerializeField]
	private Button remainingCountButton;

	[SerializeField]
	private Image remainingCountImage;

	[SerializeField]
	private Text remainingCount;

	[SerializeField]
	private Image frameImage;

	[SerializeField]
	private Image lockImage;

	[SerializeField]
	private Image iconImage;

	[SerializeField]
	private Image frameEffectImage;

	[SerializeField]
	private CalcDiscardRange calcDiscardRange;

	[SerializeField]
	private Material frameEffectMaterial;

	[SerializeField]
	private RectTransform rect;

	private DateTime now;

	private Material effectMaterial;

	/// <summary>
	/// A HashSet, so adding the same edge twice stores it once and AppearEdge counts it once.
	/// </summary>
	private HashSet<Image> connectEdges;

	private IReadOnlyList<long> connectSpotIds;

	private bool isNewQuest;

	/// <summary>
	/// Null when the service gives no remaining count; the counter is then not set up and clicks
	/// never reach the limit dialog.
	/// </summary>
	private int? remainingTimes;

	private bool isLock;

	private long spotId;
}
