// Stand-in for the game's server: the requests of the home area (options, home screen, player,
// title, tutorial, login popups, token check), answered from the one player's state in memory.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        partial void RegisterHomeApis()
        {
            // The settings sent are written over the player's "option" record.
            SetApi("option/save", request => WithPlayer(Answer(new JObject()), new[] { SetFields("option", request) }));

            // What the home screen reports, counted from the player's state and the masters open now.
            SetApi("home/status", request =>
            {
                var hidden = PlayerData["hidden_popups"].Select(p => (string)p["popup_image_id"]).ToList();
                return Answer(new JObject
                {
                    ["UnopenedCount"] = PlayerData["presents"].Count(p => (string)p["received"] != "1"),
                    ["AchievedCommonMissionCount"] = PlayerData["missions"].Count(m => (string)m["state"] == "Finished"),
                    ["PopupImages"] = new JArray(OpenNow("login_popup")
                        .Where(p => !hidden.Contains((string)p["popup_image_id"]))
                        .Select(p => new JObject { ["PopupImageId"] = p["popup_image_id"], ["ImageResourceId"] = p["image_resource_id"] })),
                    ["HasUncheckedFriendRequests"] = PlayerData["friends"].Any(f => (string)f["state"] == "Request"),
                    ["NHPIdsOnSale"] = new JArray(OpenNow("n_hour_product").Select(p => p["id"])),
                });
            });
            SetApi("home/parameter", request => WithPlayer(Answer(new JObject()), new string[0]));
            SetApi("home/custom_menu", request => WithPlayer(Answer(new JObject()), new[] { SetFields("home_setting", request) }));
            SetApi("home/sound_album_setting", request => WithPlayer(Answer(new JObject()), new[] { SetFields("home_setting", request) }));

            SetApi("login_popup/hide", request =>
            {
                var ids = ((string)request["popup_image_ids"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                PlayerData["hidden_popups"] = new JArray(ids.Select(id => new JObject { ["popup_image_id"] = id }));
                return WithPlayer(Answer(new JObject()), new[] { "hidden_popups" });
            });

            // Every unit of the master, and the other files of the master by group.
            SetApi("batch_download/files", request => Answer(new JObject
            {
                ["UnitIdArray"] = new JArray(ReadSection(Masters["unit"]).Select(u => long.Parse((string)u["unit_id"], CultureInfo.InvariantCulture))),
                ["FilePathDictionary"] = new JObject(ReadSection(Masters["batch_download_file"])
                    .GroupBy(f => (string)f["group"])
                    .Select(g => new JProperty(g.Key, new JArray(g.Select(f => f["path"]))))),
            }));

            // A token that reached a handler has been checked already.
            SetApi("auth/validate", request => Answer(new JObject()));
            SetApi("title/click", request => Answer(new JObject()));

            SetApi("tutorial/save", request =>
            {
                Player["tutorial_step"] = int.Parse((string)request["tutorial_step"], CultureInfo.InvariantCulture);
                return WithPlayer(Answer(new JObject()), new string[0]);
            });
            SetApi("tutorial_ui_scene/save", request =>
            {
                var seen = PlayerData["tutorial_ui_scenes"];
                if (!seen.Any(s => (string)s["tutorial_ui_scene_id"] == (string)request["tutorial_ui_scene_id"]))
                {
                    seen.Add(new JObject { ["tutorial_ui_scene_id"] = request["tutorial_ui_scene_id"] });
                }
                return WithPlayer(Answer(new JObject()), new[] { "tutorial_ui_scenes" });
            });
        }

        /// <summary>Writes the request's fields (less the token) over the section's one record.</summary>
        string SetFields(string section, JObject request)
        {
            var record = (JObject)PlayerData[section][0];
            foreach (var field in request.Properties().Where(p => p.Name != "token"))
            {
                record[field.Name] = field.Value.ToString();
            }
            return section;
        }

        /// <summary>The master's rows whose start_at has come and whose end_at has not.</summary>
        JObject[] OpenNow(string master)
        {
            var now = DateTime.Now;
            return ReadSection(Masters[master]).Cast<JObject>()
                .Where(r => string.IsNullOrEmpty((string)r["start_at"]) || ParseTime((string)r["start_at"]) <= now)
                .Where(r => string.IsNullOrEmpty((string)r["end_at"]) || now < ParseTime((string)r["end_at"]))
                .ToArray();
        }

        static DateTime ParseTime(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
