/*
 * Wraps a Unity object loaded from a Resources path so it can be serialized together with that
 * path and loaded or released on demand. Load fetches the object only when none is held. Unload
 * releases it and clears the field, so the pair can be repeated. The subclasses fix the object
 * type for sprites, audio clips, game objects, action effect data and unit reactions.
 */
using System;
using UnityEngine;
using Gemini.Config;

namespace Gemini.Database
{
    [Serializable]
    public class ResourceProperty<ResourceType> where ResourceType : UnityEngine.Object
    {
        [SerializeField]
        private ResourceType value = default(ResourceType);

        [SerializeField]
        private string path = null;


        public bool IsLoaded
        {
            get
            {
                return this.value != null;
            }
        }
        public ResourceType Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public ResourceProperty()
        {
        }
        public ResourceProperty( string path )
        {
            this.path = path;
        }

        public void Load() {
            if (!IsLoaded) {
                // If nothing exists at path, Resources.Load returns null, IsLoaded stays false,
                // and a later Load tries again.
                value = Resources.Load<ResourceType>( path );
            }
        }
        public void Unload() {
            if ( value != null ) {
                Resources.UnloadAsset( value );
                // Clearing the field after UnloadAsset makes IsLoaded false, so the next Load
                // reloads from path instead of keeping the released reference.
                value = default( ResourceType );
            }
        }
    }

    [Serializable]
    public class SpriteResource : ResourceProperty<UnityEngine.Sprite> { }

    [Serializable]
    public class AudioClipResource : ResourceProperty<UnityEngine.AudioClip> { }

    [Serializable]
    public class GameObjectResource : ResourceProperty<UnityEngine.GameObject> { }

    [Serializable]
    public class ActionEffectResource : ResourceProperty<ActionEffectData> { }
    
    [Serializable]
    public class ReactionsResource : ResourceProperty<BattleUnitReactions> { }
}
