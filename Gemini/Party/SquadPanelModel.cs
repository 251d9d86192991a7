/*
 * Holds the squad shown in the formation panel and which part of it is being edited. Both are
 * ReactiveProperty values that views observe. SetConvertedMode maps the shared Party.Mode enum
 * onto the panel's own SquadPanelMode.
 */
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Service.ApiTask;
using UniRx;

namespace Gemini.Party
{
	public class SquadPanelModel
	{
		/// <summary>
		/// 編成パネルの表示モード
		/// </summary>
		public enum SquadPanelMode
		{
			/// <summary>
			/// ユニット編成状態
			/// </summary>
			MemberUnits,

			/// <summary>
			/// ガーディアン編成状態
			/// </summary>
			Guardian,

			/// <summary>
			/// サポート編成状態
			/// </summary>
			GuestUnits,
		}

		/// <summary>
		/// Mode values are matched one for one by name, e.g. Party.Mode.Guardian sets Mode.Value to
		/// SquadPanelMode.Guardian, which notifies Mode subscribers if the value changed.
		/// </summary>
		public void SetConvertedMode(Mode mode) {
			switch (mode) {
				case Party.Mode.MemberUnits:
					Mode.Value = SquadPanelMode.MemberUnits;
					break;
				case Party.Mode.Guardian:
					Mode.Value = SquadPanelMode.Guardian;
					break;
				case Party.Mode.GuestUnits:
					Mode.Value = SquadPanelMode.GuestUnits;
					break;
				// Support has no panel mode, so Mode keeps its previous value. Any other value not
				// listed here also leaves Mode unchanged.
				case Party.Mode.Support:
					break;
			}
		}

		/// <summary>
		/// 編成エンティティー
		/// </summary>
		public ReactiveProperty<SquadEntity> Squad { get; } = new ReactiveProperty<SquadEntity>();

		/// <summary>
		/// モード
		/// </summary>
		public ReactiveProperty<SquadPanelMode> Mode { get; } = new ReactiveProperty<SquadPanelMode>();
	}
}
