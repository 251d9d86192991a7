/*
 * A menu slot that shows the scene assigned to it. SceneType is not serialized, so it only ever
 * gets a value at runtime, through Initialize or SetSceneType. The int overload converts positive
 * numbers to the enum and clears the slot for zero or less. The enum overload looks up the scene's
 * sprite in the menu atlas and only then stores the scene.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HomeMenuCustomizePallet : IconBase
    {
        [SerializeField] private Image Icon;
        [SerializeField] private DraggableBasic _draggable;
        /// <summary>
        /// Zero means an empty slot. The dialog reads this to find duplicate scenes and to swap
        /// slots.
        /// </summary>
        [NonSerialized] public int SceneType;
        public DraggableBasic DragComponent => _draggable;

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }

        public void Initialize(int sceneNumber)
        {
            SetSceneType(sceneNumber);
            // Pallets start unselected, so a pallet must be clicked before icon clicks have a
            // target.
            Select(false);
        }

        //仕方なし対応
        public void SetSceneType(int sceneNumber)
        {
            // For example, 3 is cast to its scene, while 0 or -1 empties the slot and hides the
            // image.
            if (sceneNumber > 0)
            {
                SetSceneType((UiSceneType)sceneNumber);
            }
            else
            {
                SceneType = 0;
                Icon.gameObject.SetActive(false);
            }
        }

        public void SetSceneType(UiSceneType sceneType)
        {
            Sprite icon = null;

            // Each case maps one scene to a sprite name; any scene without a case leaves icon
            // null.
            switch (sceneType)
            {
                case UiSceneType.Story:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("story_icon");
                    break;
                case UiSceneType.Cook:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("cook_icon");
                    break;
                case UiSceneType.Craft:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("craft_icon");
                    break;
                case UiSceneType.DayOfWeek:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("dayofweek_icon");
                    break;
                case UiSceneType.Dungeon:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("dungeon_icon");
                    break;
                case UiSceneType.Event:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("event_icon");
                    break;
                case UiSceneType.Exchange:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("exchange_icon");
                    break;
                case UiSceneType.Fishing:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("fishing_icon");
                    break;
                case UiSceneType.Friend:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("friend_icon");
                    break;
                case UiSceneType.Friendship:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("friendship_icon");
                    break;
                case UiSceneType.Item:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("item_icon");
                    break;
                case UiSceneType.Raid:
                    icon = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("raid_icon");
                    break;
            }

            // When no sprite is found nothing changes: the previous SceneType and image stay, so a
            // positive scene number with no case can't be stored.
            if (icon != null)
            {
                SceneType = (int)sceneType;
                Icon.sprite = icon;
                Icon.gameObject.SetActive(true);
            }
        }

        public void Select(bool isSelected)
        {
            if (isSelected)
            {
                Select();
            }
            else
            {
                Unselect();
            }

            // The highlight image is toggled on top of the base Select or Unselect call, so it
            // always matches isSelected.
            selectedImage.gameObject.SetActive(isSelected);
        }
    }
}
