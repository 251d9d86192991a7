/*
 * Hides its GameObject on bind and builds an async delegate that asks the server to update shop
 * purchase conditions, passing any exception to ExceptionHandler.
 */
namespace Gemini
{
    using GeServerAgent;
    using System.Threading.Tasks;

    public class HomeShopItemReleaseDialogBinder : DefaultBinder
    {
        public override void Bind(SceneModel model)
        {
            gameObject.SetActive(false);
            System.Func<Task> updatePurchaseCondition = async () =>
            {
                try
                {
                    await ServerProvider.Model.Shop.UpdatePurchaseCondition();
                }
                catch (System.Exception e)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                }
            };
        }
    }
}
