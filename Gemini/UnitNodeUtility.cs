/*
 * Helpers that pick a bone for a unit's shadow and move unit transforms between the active and
 * inactive world groups.
 */
using System.Linq;
using Gemini.Config;

using UnityEngine;

namespace Gemini {
	public static class UnitNodeUtility {
		public static string GetShadowBoneName(Spine.Unity.SkeletonAnimation sk) {
			if( sk == null)
				return null;

			// Returns the first name in the order body, chest, face, head that the skeleton has.
			// For example, a skeleton with only head and chest gives "chest". Returns null if none
			// match.
			return (new[] { "body", "chest", "face", "head" })
				.FirstOrDefault( boneName => sk.skeleton.FindBone( boneName ) != null );
		}

		public static SceneWorld.Group SetActiveLayer(bool isActive, System.Collections.Generic.IEnumerable<Transform> units, SceneModel model) {
            // With isActive true, the units go from UnitActive to UnitDeactive and UnitDeactive is
            // returned; false reverses both. Null entries are skipped.
            SceneWorld.Group currentGroup = isActive ? SceneWorld.Group.UnitActive : SceneWorld.Group.UnitDeactive;
            SceneWorld.Group targetGroup = isActive ? SceneWorld.Group.UnitDeactive : SceneWorld.Group.UnitActive;
            foreach( var u in units )
            {
                if( u == null)
                    continue;
                model.World.SetGroup( u.transform, currentGroup, targetGroup );
            }
            return targetGroup;
        }
	}
}
