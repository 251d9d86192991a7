/*
 * Holds what every vote section layer shares. This includes the section, its contents, the scene
 * model and a completion callback, plus a list filter deployed on first use. Initialize sets that
 * state, then calls SetMask and InitializeList, which subclasses implement. Both rely on
 * IsAnnouncedResult, which compares the section's end time with server time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Vote;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using UnityEngine;

namespace Gemini
{
  public abstract class VoteSectionLayer : DeployableComponentBase
  {
    /// <summary>
    /// The same text is used both for the list overlay and for the dialog shown when a closed
    /// section is clicked.
    /// </summary>
    protected readonly string message = "投票期間が終了しました、現在結果発表中です。";


    /// <summary>
    /// Created on the first deploy and reused after that. Subclasses reset it and attach their sort
    /// and filter callbacks.
    /// </summary>
    protected ListFilterComponent _listFilter;

    #region Prperties

    public override bool UseFrameWindow => false;

    public VoteEventSectionEntity Section { get; set; }

    public HashSet<VoteEventSectionContentEntity> Contents { get; set; }

    public Action<long> MainPanelVoteOnComplete { get; set; }

    /// <summary>
    /// It is looked up from SceneModel on every access, so it only works once Initialize has set
    /// SceneModel.
    /// </summary>
    public VotePageModel VotePageModel => SceneModel.FindModel<VotePageModel>();

    #endregion

    #region VotePageModel呼び出し

    public void Bind(VotePageModel voteModel)
    {
    }

    #endregion


    #region Deploy/Undeploy

    public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
      if (null == _listFilter)
      {
        // The filter is placed 755 from the left and 40 from the top under this transform.
        var listFilter = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance
          .DeployListFilter(deployer, new LayoutOption()
          {
            MarginLeft = 755,
            MarginTop = 40,
          }, this.transform);
        _listFilter = listFilter;
      }
    }

    public override void OnUndeploy()
    {
      _listFilter = null;
    }

    public abstract void SetMask();

    protected bool IsAnnouncedResult()
    {
      var now = GeServerAgent.ServerProvider.Model.Time.NowOnServer;
      // True only when EndAt is strictly before server time: with EndAt at 12:00, a server time of
      // 12:00 gives false and 12:01 gives true.
      return Section.EndAt.CompareTo(now) < 0;
    }

    #endregion

    #region 各項目表示

    //コンテンツをアイコンデータに変換し
    //アイコン群を表示する
    //それぞれのアイコンに押下時の処理を登録する
    public void Initialize(HashSet<VoteEventSectionContentEntity> contents, VoteEventSectionEntity section,
      SceneModel sceneModel, Action<long> action)
    {
      // Section must be set before SetMask, because IsAnnouncedResult reads Section.EndAt. SetMask
      // runs before InitializeList, so the overlay is in place before handlers are attached.
      Contents = contents;
      Section = section;
      SceneModel = sceneModel;
      MainPanelVoteOnComplete = action;
      SetMask();
      InitializeList();
    }

    protected abstract void InitializeList();

    protected ListLayoutOption GetListLayoutOption()
    {
      return new ListLayoutOption
      {
        Width = 995,
        Height = 360,
        MarginTop = 73,
        MarginLeft = 50,
        UseCenterAnchor = true,
      };
    }

    #endregion
  }
}
