using Gemini.Config;
using GeServerAgent.Model.Entity.Define;
using Xunit;

namespace Gemini.Tests
{
    public class EntityDefineTests
    {
        [Fact]
        public void CancelDescriptionNamesTheRecipesWork()
        {
            Assert.StartsWith("料理を中止します。", CreationConfig.GetCancelDescription(RecipeType.Cook));
            Assert.StartsWith("製作を中止します。", CreationConfig.GetCancelDescription(RecipeType.ACCESSORY));
            Assert.Equal(CreationConfig.GetCancelDescription(RecipeType.Cook), CreationConfig.GetCancelDescription(RecipeType.defaults));
        }

        [Fact]
        public void RainbowCoinDialogTitleNamesTheCoin()
        {
            Assert.Equal("レインボーレアコイン獲得", GachaLabelConfig.GetRainbowCoinDialogTitle());
        }
    }
}
