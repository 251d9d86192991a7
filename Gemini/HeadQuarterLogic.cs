/*
 * Binds headquarters scene reactions. When the headquarters scene finishes loading, it plays the
 * home character's loading voice. It turns construction results from the HeadQuarterModel into
 * dialogs.
 */
using GeServerAgent.Model.Entity.Define;
using System.Linq;
using UnityEngine;
using UniRx;

namespace Gemini
{

	public class HeadQuarterLogic : DefaultBinder
	{

		[SerializeField] HeadQuarterConstructionCompletedComponent completedPrefab;

		[SerializeField] FlowText unlockMessage;

		public override void Bind(SceneModel model)
		{
			var hq = model.FindModel<HeadQuarterModel>();
			var home = model.FindModel<HomeModel>();

			model.Loader.OnLoadCompleted.Where(s => s == SceneFlag.HeadQuarter).Subscribe(_ =>
			{
				VoiceSetting.CreateInstance(home.CharacterUnitId.ToString(), VoiceType.NowLoading).PlayVoice();
			}).AddTo(Disposables);

			hq.OnSuccessConstruction.Subscribe(p => {
				// A level of 1 or less after completion means a fresh build, and a higher level
				// means an enhancement; e.g. level 1 picks the construction wording and level 3
				// the enhancement wording.
				var title = p.Entity.FacilityLevel <= 1 ? "建設完了" : "強化完了";
				var message = "施設の" + (p.Entity.FacilityLevel <= 1 ? "建設" : "強化") + "が完了しました";
				// The first action opens the facility info dialog and the second skips it. The
				// last callback fills the created completed prefab with the place and the message.
				model.View.ShowConfirmDialog(title, completedPrefab.gameObject, () => {
					model.View.ShowDialog(new HeadQuarterFacilityInfoLayerArgs(p, () =>
					{
						ShowDungeonOpenInfoDialog(model, p);
					}));
				}, () => {
					ShowDungeonOpenInfoDialog(model, p);
				}, (obj, ok, close) =>
				{
					obj.GetComponent<HeadQuarterConstructionCompletedComponent>().Initialize(p, message);
				},"施設情報を見る");
			}).AddTo(Disposables);

			hq.OnFailConstruction.Subscribe(p => {
				model.View.ShowMessageDialog("エラー", "建設完了時にエラーが発生しました。", () => { });
			}).AddTo(Disposables);
		}

		private void ShowDungeonOpenInfoDialog(SceneModel model,HeadQuarterPlace p)
		{
		}
	}
}
