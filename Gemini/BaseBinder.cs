namespace Gemini
{
	using System;
	using System.Threading.Tasks;
	using UniRx;

	/// <summary>
	/// Base of Binder
	/// </summary>
	[Obsolete]
	public abstract class BaseBinder : DefaultBinder
	{
		/// <summary>
		/// Layer flag name in View
		/// </summary>
		public abstract ViewLayerFlagName MyLayerFlagName { get; }

		/// <summary>
		/// Create process on Layer
		/// </summary>
		public override void Bind(SceneModel model)
		{
			// Both subscriptions are tied to the model's lifetime and disposed with it.
			model.View.OnLayerChangeTo(this.MyLayerFlagName)
							.Subscribe(async layer =>
							{
								// Entering the layer does not wait for any earlier enter to
								// finish, so overlapping async enters can run at once.
								await this.OnEnterMyLayer(model);
							})
							.AddTo(model);

			model.View.OnLayerLeaveFrom(this.MyLayerFlagName)
							.Subscribe(layer =>
							{
								this.OnLeaveMyLayer(model);
							})
							.AddTo(model);
		}

		/// <summary>
		/// When the My layer is entered.
		/// </summary>
		/// <param name="model">Scene model.</param>
		/// <returns>Task.</returns>
		protected async Task OnEnterMyLayer(SceneModel model)
		{
			await this.OnEnterMyLayerAsync(model);
		}

		/// <summary>
		/// When the My layer is leaved.
		/// </summary>
		/// <param name="model">Scene model.</param>
		protected virtual void OnLeaveMyLayer(SceneModel model)
		{

		}

		/// <summary>
		/// Asynchronous process when the My layer is entered.
		/// </summary>
		protected virtual Task OnEnterMyLayerAsync(SceneModel model)
		{
			return Task.CompletedTask;
		}
	}

}
