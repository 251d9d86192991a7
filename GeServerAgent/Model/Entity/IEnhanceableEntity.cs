namespace GeServerAgent.Model.Entity
{
    /// <summary>A unit, guardian or accessory of the player's that can be enhanced.</summary>
    public interface IEnhanceableEntity
    {
        /// <summary>The player's id of the entity (player unit, guardian or accessory id).</summary>
        long GetId();

        string GetName();
    }
}
