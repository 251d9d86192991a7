/*
 * Creates a UI name label for each zone icon announced by the quest model and keeps it over the
 * icon every frame. Each announcement also resets the quest type to main story and refreshes the
 * background before the label is built. Labels are children of this layer and destroy themselves
 * once their icon is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Gemini.UI;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Area;
using Gemini;
using GeServerAgent.Model.Service;

namespace Gemini
{
	/// <summary>
	/// クエスト地図のエリアゾーンアイコン名表示レイヤーのコンポーネント
	/// </summary>
	public class QuestMapAreaZoneIconLayer : DefaultBinder
	{
		/// <summary>
		/// 選択中のエリアゾーン名表示のプレハブ
		/// </summary>
		[SerializeField]
		private GameObject areaZoneIconNamePrefab;

		///<summary>
		/// 表示予定のエリアエンティティを保存
		///</summary>
		private AreaEntity saveArea;

		/// <summary>
		/// 引数からクエスト機能のビューモデルを取得
		/// </summary>
		/// <param name="model"></param>
		public override void Bind( SceneModel model )
		{
			// クエスト機能のモデルを取得
			var quest = model.FindModel<QuestModel>();
			// Every emission builds a new label, so an icon announced twice gets two labels.
			quest.OnInitZoneIcon.Subscribe(icon =>
			{
				// Both types are set to MainStory before UpdateBackground, so the refreshed
				// background matches main story.
				quest.InitialQuestType = QuestType.MainStory;
				quest.SelectedQuestType = QuestType.MainStory;
				quest.UpdateBackground();

				MakeAreaZoneIconName( model, icon );
			} ).AddTo( Disposables );
		}

		/// <summary>
		/// エリアゾーンのアイコン名を生成
		/// </summary>
		/// <param name="model"></param>
		/// <param name="icon"></param>
		private void MakeAreaZoneIconName( SceneModel model, QuestMapAreaZoneIcon icon )
		{
			// areaZoneIconNamePrefabを自分の子として作成
			var name = GameObject.Instantiate( areaZoneIconNamePrefab, this.transform );
			// 名前を入れる
			name.GetComponentInChildren<Text>().text = string.Format("{0} {1}",
				icon.Entity.ZoneNumber,
				icon.Entity.Name);

			// The label's RectTransform is positioned in the local space of this layer's
			// RectTransform.
			var r = name.transform as RectTransform;
			var parent = this.transform as RectTransform;

			//Updateごとに移動させる
			name.gameObject.UpdateAsObservable().Subscribe(_ =>
			{
				// Unity's null check is true once the icon's GameObject has been destroyed, e.g.
				// by a zone clear, so the orphaned label removes itself.
				if (icon == null)
				{
					if (name != null) Destroy(name.gameObject);
					return;
				}

				// Runs every frame; AddTo(name) ends the subscription when the label is destroyed.
				r.localPosition = model.Camera.WorldToUiLocal(icon.NamePosition, parent);
			}).AddTo(name);
		}
	}
}
