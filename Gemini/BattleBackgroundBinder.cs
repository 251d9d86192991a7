/*
 * Builds the battle backdrop during preloading, not in Bind. It lights the ally and enemy group
 * centers, loads the context's background sprite, fits it to the main camera and tilts it by the
 * battle camera angle. It then applies background color changes for as long as Disposables lives.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class BattleBackgroundBinder : DefaultBinder, IScenePreloader
    {
        [SerializeField]
        private SpriteRenderer backgroundSprite;

        public override void Bind(SceneModel model)
        {
        }

        public async System.Threading.Tasks.Task Preload(SceneModel model)
        {
            var battle = model.FindModel<BattleModel>();
            AddPointLights(battle);

            backgroundSprite.sprite = (await BackgroundImageSetting.CreateInstance(battle.Context.BackgroundResourceId).Load(true));
            // This runs before positioning because the next line reads the rescaled bounds. It
            // matches the sprite's half-width to the camera's: aspect 16/9 and size 5 need 8.89,
            // so a sprite with extents.x 4.44 doubles its scale.
            backgroundSprite.transform.localScale *= Camera.main.aspect * Camera.main.orthographicSize / backgroundSprite.bounds.extents.x;
            // The offset is built unrotated, lowering the sprite so its bottom edge meets the
            // camera's bottom edge 2.3 units deep, and is then turned about X by the camera angle.
            backgroundSprite.transform.position = Quaternion.Euler(battle.Camera.CameraAngle, 0f, 0f) * new Vector3(0, backgroundSprite.bounds.extents.y - Camera.main.orthographicSize, 2.3f);
            backgroundSprite.transform.rotation = Quaternion.Euler(battle.Camera.CameraAngle, 0f, 0f);

            IDisposable stream = null;
            battle.OnChangeBackgroundColor.Subscribe(args =>
            {
                // Cancels a tint that is still running, so two tints never drive the color at
                // once.
                if (null != stream)
                {
                    stream.Dispose();
                    stream = null;
                }
                if (args.length > 0f)
                {
                    // Tying the tween to the sprite ends it if the sprite is destroyed mid-tint.
                    stream = Observable.FromCoroutine(_ => backgroundSprite.TintTo(args.color, args.length, TimeNode.Battle)).Subscribe().AddTo(backgroundSprite);
                }
                else
                {
                    backgroundSprite.color = args.color;
                }
            }).AddTo(Disposables);
        }

        public void Dispose()
        {
        }

        public void AddPointLights(BattleModel battle)
        {
            var poses = new List<Vector3>
            {
                battle.Field.GroupCenter,
                battle.Field.EnemyGroupCenter
            };

            foreach (var pos in poses)
            {
                var lightObject = new GameObject("PointLight");
                var light = lightObject.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = Color.white;
                light.range = 5;
                light.intensity = 3;

                lightObject.transform.position = pos;
                // Parenting keeps each light's world position and ties its lifetime to this
                // binder.
                lightObject.transform.SetParent(this.transform);
            }
        }
    }
}
