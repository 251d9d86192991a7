using System;

namespace GeServerAgent.Model.Entity.ViewModel.Recipe
{
    /// <summary>A making under way: the recipe, how many, and when it started and completes.</summary>
    public class RecipeProgressEntity
    {
        public long RecipeId { get; set; }
        public RecipeEntity Recipe { get; set; }
        public int Quantity { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime CompleteAt { get; set; }

        /// <summary>How far the making has come, 0 to 1, with the given seconds still to go.</summary>
        public float GetProgress(double remainSeconds)
        {
            var total = (CompleteAt - StartAt).TotalSeconds;
            if (total <= 0 || remainSeconds <= 0)
            {
                return 1f;
            }
            return (float)Math.Max(0d, 1d - remainSeconds / total);
        }

        /// <summary>The seconds still to go as "H:mm:ss" (hours past 24 are not wrapped).</summary>
        public string GetRemainingTimeText(double remainSeconds)
        {
            var time = TimeSpan.FromSeconds(Math.Max(0d, Math.Ceiling(remainSeconds)));
            return $"{(int)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}";
        }
    }
}
