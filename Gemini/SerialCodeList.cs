/*
 * Lists serial-code banner icons, keyed by each code's id as a string. AddIcon clones the icon
 * prefab, fills it with the code and registers it under that key. FindIcon looks an icon up by the
 * same key and casts it back.
 */
using UnityEngine;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.SerialCode;

namespace Gemini
{
	public class SerialCodeList : ListBase
	{
		#region field      
		[SerializeField] private SerialCodeBannerIcon serialCodeIcon;
		#endregion

		#region property
		public override string DefaultEmptyText => "表示可能なシリアルコードがありません";
		#endregion

		#region c-sharp
		/// <summary>
		/// 一覧（サーバーから取得したもの）に追加するインスタンスを作成
		/// </summary>
		public SerialCodeBannerIcon AddIcon(SerialCodeEntity code)
		{
			// プレハブから複製
			SerialCodeBannerIcon newbornIcon = Instantiate(serialCodeIcon);
			// セット
			newbornIcon.SetSerialCode(code);
			// リストに追加
			_listBody.Add(code.SerialCodeId.ToString(), newbornIcon);

			return newbornIcon;
		}

	/// <summary>
	/// シリアルコードID一致するものを検索して返却
	/// </summary>
	public SerialCodeBannerIcon FindIcon(string id)
		{
			var icon = _listBody.Find(id);
			if (icon != null)
			{
				// The cast throws if an icon of another type was stored under this id.
				return (SerialCodeBannerIcon)icon;
			}

			// 該当なしはnull
			return null;
		}
		#endregion
	};
}
