/*
 * Wraps the home model's cached album sprite atlas. Initialize stores the model and loads the
 * atlas, after which GetSprite finds album images by resource path.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.U2D;

namespace Gemini
{
    public class SoundAlbumAtlasSetting
    {
        public async Task Initialize(HomeModel model)
        {
            this.model = model;

            await model.SoundAlbumAtlasSetting.Load(true);
        }

        /// <summary>
        /// 保持してるアトラスの中からリソースパスとImageの名前で対象スプライトを取得して返す
        /// </summary>
        public Sprite GetSprite(string resoucePath)
        {
            SpriteAtlas soundAlbumAtlas = model.SoundAlbumAtlasSetting.GetCachedSpriteAtlas();
            if(soundAlbumAtlas != null)
            {
                // Atlas sprite names have no .png extension, so it is stripped from the path.
                Sprite sprite = soundAlbumAtlas.GetSprite(resoucePath.Replace(".png", string.Empty));
                if(sprite != null)
                {
                    return sprite;
                }
            }

            //なかったらnullを返す
            return null;
        }

        HomeModel model;
    }
}
