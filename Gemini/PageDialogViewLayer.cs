/*
 * Tracks the dialog components shown on a shared view layer and keeps the layer visible while any
 * of them remain. Show records a component and shows the layer. Hide removes the component and
 * hides the layer once the list is empty. ForceHide and SpecificHide loop over an array copy of
 * the list, so the list can change during the loop without breaking enumeration. Enter, leave and
 * bind do nothing for this layer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;

using GeServerAgent.Model.Entity.Define;

using Gemini.Party;

namespace Gemini {
	public class PageDialogViewLayer : ViewLayerBase {
		private ViewLayer _viewLayer;
		public ViewLayer ViewLayer {
			get { return _viewLayer; }
		}

		public override ViewLayerFlagName MyLayerFlagName { get { return ViewLayerFlagName.None; } }
		protected override UiSceneType? MySceneType { get { return null; } }

		public List<DeployableComponentBase> ActiveDialogComponents = new List<DeployableComponentBase>();

		/// <summary>
		/// The ViewLayer is fetched lazily here and in Hide. Duplicates are kept: Show(A) twice
		/// then Hide(A) once removes one entry and leaves a count of 1, so the layer stays visible.
		/// </summary>
		public void Show(DeployableComponentBase dialogComponent) {
			if( null == _viewLayer ) {
				_viewLayer = GetComponent<ViewLayer>();
			}
			ActiveDialogComponents.Add( dialogComponent );
			_viewLayer.Show();
		}
		public void Hide(DeployableComponentBase dialogComponent) {
			if( null == _viewLayer ) {
				_viewLayer = GetComponent<ViewLayer>();
			}
			if( ActiveDialogComponents.Contains( dialogComponent ) ) {
				ActiveDialogComponents.Remove( dialogComponent );
			}
			// This check runs even when the component was not in the list, so hiding an unknown
			// component still hides the layer if nothing else is active.
			if( ActiveDialogComponents.Count == 0 ) {
				_viewLayer.Hide();
			}
		}

		/// 全てのコンポーネントを裏で消す
		public void ForceHide() {
			// Only the six listed dialog types get Hide called; components of any other type
			// remain in the list.
			foreach( var c in ActiveDialogComponents.ToArray() ) {
				if( c is SquadDetailDialog ) {
					( c as SquadDetailDialog ).Hide();

				} else if( c is Party.SupportUnitSelectDialog ) {
					( c as Party.SupportUnitSelectDialog ).Hide();

				} else if( c is PartyEditDialog ) {
					(c as PartyEditDialog).Hide();

				} else if( c is BattleFormationSelectDialog ) {
					(c as BattleFormationSelectDialog).Hide();

				} else if( c is Party.PartySellDialog ) {
					(c as Party.PartySellDialog).Hide();

				} else if ( c is AccessoryIconListDialog )
                {
                    (c as AccessoryIconListDialog).Hide();
                }

            }
        }
		/// <summary>
		/// ジェネリック特化の終了用
		/// </summary>
		/// <typeparam name="ShowParameterType"></typeparam>
		public void SpecificHide<ShowParameterType>() {
			foreach( var c in ActiveDialogComponents.ToArray() ) {
				// Matches only components derived from DialogComponentBase with exactly this type
				// argument; dialogs built on another parameter type are skipped.
				if( c is DialogComponentBase<ShowParameterType> ) {
					( c as DialogComponentBase<ShowParameterType> ).Hide();
				}
			}
		}

		protected override Task OnEnterViewLayer(bool isFirstEnter) {
			return Task.CompletedTask;
		}

		protected override Task OnLeaveViewLayer() {
			return Task.CompletedTask;
		}

		protected override void ViewLayerBind(SceneModel model) {
		}
	}
}
