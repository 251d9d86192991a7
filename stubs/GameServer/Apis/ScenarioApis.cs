// The game server stand-in's handling of the stories (see GameServer.cs for the protocol).
//   POST /api/scenario/view_unit   scenario_id -> data {"viewed": true|false}; a unit's episode
//                                  opens once the player's unit has its friendship
//                                  ("unit_scenario".friendship <= "units".friendship), and is then
//                                  kept in "viewed_unit_scenarios" and its story (resource_id) in
//                                  "read_scenarios", which the answer carries.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        partial void RegisterScenarioApis()
        {
            SetApi("scenario/view_unit", request =>
            {
                var scenarioId = request.Value<string>("scenario_id");
                var scenario = ReadSection(Masters["unit_scenario"]).Children<JObject>().FirstOrDefault(s => s.Value<string>("id") == scenarioId);
                if (scenario == null)
                {
                    return Refuse(CodeApiApplicationError, "unknown scenario " + scenarioId);
                }
                var friendship = PlayerData["units"].Children<JObject>()
                    .Where(u => u.Value<string>("unit_id") == scenario.Value<string>("unit_id"))
                    .Select(u => int.TryParse(u.Value<string>("friendship"), out var f) ? f : 0)
                    .DefaultIfEmpty(0)
                    .Max();
                if (friendship < int.Parse(scenario.Value<string>("friendship")))
                {
                    return Answer(new JObject { ["viewed"] = false });
                }
                foreach (var (section, field, value) in new[] { ("viewed_unit_scenarios", "scenario_id", scenarioId), ("read_scenarios", "scenario_resource_id", scenario.Value<string>("resource_id")) })
                {
                    if (!PlayerData[section].Children<JObject>().Any(v => v.Value<string>(field) == value))
                    {
                        PlayerData[section].Add(new JObject { [field] = value });
                    }
                }
                return WithPlayer(Answer(new JObject { ["viewed"] = true }), new[] { "viewed_unit_scenarios", "read_scenarios" });
            });
        }
    }
}
