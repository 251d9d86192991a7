using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.ViewModel.Loading;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// What the loading screens show: master "loading_message" (type, image_resource_id, unit_id,
    /// message, batch_download: 1 for the screen of the batch download) and master
    /// "loading_screen_setting" (the second loading screen's units and banner).
    /// </summary>
    public class LoadingScreenService
    {
        public static LoadingScreenService Instance { get; } = new LoadingScreenService();

        /// <summary>A loading message's kind, its "type".</summary>
        public enum LoadingType
        {
            Tips = 1,
            Still = 2,
        }

        static readonly Random random = new Random();

        /// <summary>One of the messages for that screen (and kind, when given), at random; null when there is none.</summary>
        public LoadingMessageEntity GetRandomLoadingMessage(bool isBatchDownload, LoadingType? type = null)
        {
            var rows = MasterData.GetRows("loading_message")
                .Where(r => r.GetBool("batch_download") == isBatchDownload && (type == null || r.GetInt("type") == (int)type.Value))
                .ToList();
            if (rows.Count == 0)
            {
                return null;
            }
            var row = rows[random.Next(rows.Count)];
            return new LoadingMessageEntity
            {
                Type = row.GetInt("type"),
                ImageResourceId = row.GetString("image_resource_id"),
                UnitId = row.GetLong("unit_id"),
                Message = row.GetString("message"),
            };
        }

        public List<LoadingScreenSettingEntity> GetLoadingScreenSettings()
        {
            return MasterData.GetRows("loading_screen_setting").Select(r => new LoadingScreenSettingEntity
            {
                LeftUnitId = r.GetLong("left_unit_id"),
                LeftUnitWords = r.GetString("left_unit_words"),
                RightUnitId = r.GetLong("right_unit_id"),
                RightUnitWords = r.GetString("right_unit_words"),
                BannerResourceId = r.GetString("banner_resource_id"),
            }).ToList();
        }
    }
}
