/*
 * Loads the facility and facility-icon sprite atlases held by a headquarters model and looks up
 * sprites in them by resource id. Initialize has to finish before either getter runs, because both
 * getters read the atlases through the stored model.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.U2D;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;

namespace Gemini
{
    /// <summary>
    /// フィールド上の施設（HQ_Image.png）、施設のアイコン（HQ_Icon.png）を格納するスプライトアトラス読み込み用のクラス
    /// </summary>
    public class FacilityAtlasSetting
    {
        HeadQuarterModel model;

        public async Task Initialize(HeadQuarterModel model)
        {
            this.model = model;

            await model.FacilityAtlasSetting.Load(true);
            await model.FacilityIconAtlasSetting.Load(true);
        }

        public Sprite GetFacilitySprite(string resouceId)
        {
            var atlas = model.FacilityAtlas;
            if(atlas != null)
            {
                // Every ".png" in the id is stripped before the lookup, so "HQ_01.png" is looked
                // up as "HQ_01"; an unloaded atlas or an unknown name yields null.
                var sprite = atlas.GetSprite(resouceId.Replace(".png", string.Empty));
                if (sprite != null)
                {
                    return sprite;
                }
            }

            return null;
        }

        public Sprite GetFacilityIconSprite(string resouceId)
        {
            var atlas = model.FacilityIconAtlas;
            if (atlas != null)
            {
                var sprite = atlas.GetSprite(resouceId.Replace(".png", string.Empty));
                if (sprite != null)
                {
                    return sprite;
                }
            }

            return null;
        }
    }
}
