namespace Gemini
{
	using System;

	/// <summary>
	/// TabMenuComponentで置き換える
	/// 
	/// TabBase
	/// </summary>
	[Obsolete("use TabMenuComponent")]
	public abstract class TabBaseBinder : BaseBinder
	{
		/// <summary>
		/// Layer flag name in View
		/// </summary>
		public abstract override ViewLayerFlagName MyLayerFlagName { get; }

		/// <summary>
		/// Change tab
		/// </summary>
		/// <param name="model">Scene model.</param>
		/// <param name="index">Tab No.</param>
		protected abstract void ChangeTab(SceneModel model, int index);

		/// <summary>
		/// Generate binder
		/// </summary>
		public override void Bind(SceneModel model)
		{
			// Only forwards to BaseBinder, which sets up the layer enter and leave subscriptions.
			base.Bind(model);
		}
	}
}
