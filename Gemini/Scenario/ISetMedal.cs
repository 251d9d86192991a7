/*
 * Read-only medal settings: target slot, medal type name, burst value and enemy flag.
 */
namespace Gemini.Scenario
{
    public interface ISetMedal
    {
        int TargetSlot { get; }
        string MedalType { get; }
        int BurstValue { get; }
        bool IsEnemy { get; }
    }
}
