using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Cooking and crafting: recipes turn materials into an item over time, one recipe of each
    /// type at a time. Recipes, their results and the time campaigns are masters (recipe,
    /// recipe_result, recipe_campaign; materials written "ItemType:id:count[:plus];..."); the
    /// player's recipes and the ones in progress are sections (recipes, recipe_progress). Starting,
    /// cancelling, finishing and taking apart go to the server.
    /// </summary>
    public partial class RecipeService
    {
        public static RecipeService Instance { get; } = new RecipeService();

        /// <summary>The recipe of this type in progress; null when none is.</summary>
        public RecipeProgressEntity GetRecipeProgress(RecipeType recipeType)
        {
            return GetRecipeProgresses().FirstOrDefault(progress => progress.Recipe.RecipeType == recipeType);
        }

        public List<RecipeProgressEntity> GetRecipeProgresses()
        {
            return PlayerDataService.Instance.GetSection("recipe_progress").Select(row =>
            {
                var recipe = FindRecipe(row.GetLong("recipe_id"));
                return new RecipeProgressEntity
                {
                    RecipeId = recipe.Id,
                    Recipe = recipe,
                    Quantity = row.GetInt("quantity"),
                    StartAt = DateTime.ParseExact(row.GetString("start_at"), ServerClock.TimeFormat, CultureInfo.InvariantCulture),
                    CompleteAt = DateTime.ParseExact(row.GetString("complete_at"), ServerClock.TimeFormat, CultureInfo.InvariantCulture),
                };
            }).ToList();
        }

        /// <summary>Every recipe of the type, known to the player or not (the list is at hand, so the task is done).</summary>
        public Task<List<RecipeEntity>> GetAllRecipes(RecipeType recipeType)
        {
            var recipes = MasterData.GetRows("recipe").Where(row => ParseEnum<RecipeType>(row.GetString("recipe_type")) == recipeType).Select(ToRecipe).ToList();
            return Task.FromResult(recipes);
        }

        /// <summary>The recipe that makes this item; null when none does.</summary>
        public RecipeEntity FindRecipeByResult(ItemType itemType, long itemId)
        {
            return MasterData.GetRows("recipe").Select(ToRecipe).FirstOrDefault(recipe => recipe.DefaultItem.ItemType == itemType && recipe.DefaultItem.Id == itemId);
        }

        /// <summary>The campaign shortening recipe times now; null when none is held.</summary>
        public RecipeCampaignEntity FindRecipeCampaignInHolding()
        {
            var now = ServerClock.Now;
            var row = MasterData.GetRows("recipe_campaign").FirstOrDefault(c =>
                DateTime.ParseExact(c.GetString("start_at"), ServerClock.TimeFormat, CultureInfo.InvariantCulture) <= now
                && now < DateTime.ParseExact(c.GetString("end_at"), ServerClock.TimeFormat, CultureInfo.InvariantCulture));
            if (row == null)
            {
                return null;
            }
            return new RecipeCampaignEntity
            {
                Id = row.GetLong("campaign_id"),
                DivideValue = row.GetFloat("divide_value"),
                DetailTable = row.GetString("recipe_ids").Split(';').Where(id => id.Length > 0)
                    .ToDictionary(id => long.Parse(id, CultureInfo.InvariantCulture), id => new RecipeCampaignEntity.Detail { RecipeId = long.Parse(id, CultureInfo.InvariantCulture) }),
            };
        }

        /// <summary>The gems that finish the rest of the time now: one a minute begun.</summary>
        public int GetCompletionGemsCount(TimeSpan remaining)
        {
            return Math.Max(0, (int)Math.Ceiling(remaining.TotalMinutes));
        }

        /// <summary>Starts the recipe for quantity items; the server takes the materials.</summary>
        public async Task<ItemUsageState> CreateRecipe(long recipeId, int quantity)
        {
            var data = await ApiClient.Post("recipe/create", RecipeParameters(recipeId, quantity));
            return ParseEnum<ItemUsageState>(data.Value<string>("item_usage_state"));
        }

        /// <summary>Stops the recipe in progress; its materials come back.</summary>
        public async Task<bool> CancelRecipe(long recipeId)
        {
            var data = await ApiClient.Post("recipe/cancel", RecipeParameters(recipeId, 0));
            return data.Value<bool>("cancelled");
        }

        /// <summary>Takes quantity of the recipe's item apart into some of its materials.</summary>
        public async Task<bool> DisassembleRecipe(long recipeId, int quantity)
        {
            var data = await ApiClient.Post("recipe/disassemble", RecipeParameters(recipeId, quantity));
            return data.Value<bool>("disassembled");
        }

        /// <summary>Reloads the player's recipes and the ones in progress.</summary>
        public async Task UpdateRecipe()
        {
            await ApiClient.Post("recipe/update");
        }

        /// <summary>The seconds the recipe still needs, on the server's clock after asking it.</summary>
        public async Task<double> UpdateRemainSecondsTask(long recipeId)
        {
            await UpdateRecipe();
            var progress = GetRecipeProgresses().FirstOrDefault(p => p.RecipeId == recipeId);
            return progress == null ? 0 : Math.Max(0, (progress.CompleteAt - ServerClock.Now).TotalSeconds);
        }

        /// <summary>Takes the finished recipe's items; null when it is not finished.</summary>
        public Task<CompleteRecipeResult> CompleteRecipe(long recipeId, bool isTutorial)
        {
            return Complete(recipeId, false);
        }

        /// <summary>Finishes the recipe now for gems and takes its items; null when the server refused.</summary>
        public Task<CompleteRecipeResult> CompleteRecipeImmediately(long recipeId)
        {
            return Complete(recipeId, true);
        }

        async Task<CompleteRecipeResult> Complete(long recipeId, bool forced)
        {
            var parameters = RecipeParameters(recipeId, 0);
            parameters["forced"] = forced ? "1" : "0";
            var data = await ApiClient.Post("recipe/complete", parameters);
            if (!data.Value<bool>("completed"))
            {
                return null;
            }
            var formation = data["new_battle_formation"] as JObject;
            return new CompleteRecipeResult
            {
                RecipeResultType = ParseEnum<RecipeResultType>(data.Value<string>("result_type")),
                ItemReceiveState = ParseEnum<ItemReceiveState>(data.Value<string>("item_receive_state")),
                NewBattleFormation = formation == null ? null : new BattleFormationEntity
                {
                    BattleFormationId = formation.Value<long>("battle_formation_id"),
                    BattleFormationName = formation.Value<string>("name"),
                    IsHaving = true,
                },
            };
        }

        static Dictionary<string, string> RecipeParameters(long recipeId, int quantity)
        {
            return new Dictionary<string, string>
            {
                ["recipe_id"] = recipeId.ToString(CultureInfo.InvariantCulture),
                ["quantity"] = quantity.ToString(CultureInfo.InvariantCulture),
            };
        }

        static RecipeEntity FindRecipe(long recipeId)
        {
            return ToRecipe(MasterData.GetRows("recipe").First(row => row.GetLong("recipe_id") == recipeId));
        }

        static RecipeEntity ToRecipe(DataRecord row)
        {
            var recipeId = row.GetLong("recipe_id");
            var results = MasterData.GetRows("recipe_result").Where(r => r.GetLong("recipe_id") == recipeId).ToList();
            return new RecipeEntity
            {
                Id = recipeId,
                Name = row.GetString("name"),
                RecipeType = ParseEnum<RecipeType>(row.GetString("recipe_type")),
                Exp = row.GetLong("exp"),
                RequiredSecond = row.GetLong("required_second"),
                DefaultItem = Item(row.GetString("item_type"), row.GetLong("item_id"), 1),
                ResultAccessoryType = row.Has("result_accessory_type") ? ParseEnum<AccessoryType>(row.GetString("result_accessory_type")) : (AccessoryType?)null,
                MaterialList = row.GetString("materials").Split(';').Where(m => m.Length > 0).Select(m =>
                {
                    var parts = m.Split(':');
                    return new RecipeEntity.Material
                    {
                        item = Item(parts[0], long.Parse(parts[1], CultureInfo.InvariantCulture), HeldCount(long.Parse(parts[1], CultureInfo.InvariantCulture))),
                        requiredQuantity = int.Parse(parts[2], CultureInfo.InvariantCulture),
                        accessoryPlusValue = parts.Length > 3 ? int.Parse(parts[3], CultureInfo.InvariantCulture) : 0,
                    };
                }).ToList(),
                Probabilities = results.ToDictionary(r => ParseEnum<RecipeResultType>(r.GetString("result_type")), r => r.GetFloat("probability")),
                ResultList = results.Select(r => new RecipeEntity.Result
                {
                    type = ParseEnum<RecipeResultType>(r.GetString("result_type")),
                    item = Item(r.GetString("item_type"), r.GetLong("item_id"), r.GetInt("quantity")),
                }).ToList(),
                IsPossessed = PlayerDataService.Instance.GetSection("recipes").Any(r => r.GetLong("recipe_id") == recipeId),
                UnlockCondition = row.GetString("unlock_condition"),
            };
        }

        /// <summary>An item as the item master names it.</summary>
        static BaseItemEntity Item(string itemType, long itemId, int quantity)
        {
            var master = MasterData.GetRows("item").FirstOrDefault(i => i.GetLong("item_id") == itemId && i.GetString("item_type") == itemType);
            return new BaseItemEntity
            {
                Id = itemId,
                ItemType = ParseEnum<ItemType>(itemType),
                Name = master == null ? null : master.GetString("name"),
                Description = master == null ? null : master.GetString("description"),
                ResourceId = master == null ? null : master.GetString("resource_id"),
                Quantity = quantity,
            };
        }

        static int HeldCount(long itemId)
        {
            return PlayerDataService.Instance.GetSection("items").Where(i => i.GetLong("item_id") == itemId).Sum(i => i.GetInt("count"));
        }

        static T ParseEnum<T>(string name)
        {
            return (T)Enum.Parse(typeof(T), name);
        }

        /// <summary>What finishing a recipe gave: how well it went, and a battle formation learned on the way.</summary>
        public class CompleteRecipeResult
        {
            /// <summary>How well it went; null when the recipe was not finished yet.</summary>
            public RecipeResultType? RecipeResultType { get; set; }
            public ItemReceiveState ItemReceiveState { get; set; }
            public BattleFormationEntity NewBattleFormation { get; set; }
        }
    }
}
