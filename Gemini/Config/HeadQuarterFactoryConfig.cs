/*
 * Recognizes a fixed list of creation ids and finds the CreationType whose GetId matches a given
 * id.
 */
using GeServerAgent.Model.Entity.Define;

using System;
using System.Collections.Generic;

namespace Gemini.Config {
    public static class HeadQuarterFactoryConfig {
        public static List<long> CreationsIds {get {return creationsIds;}}

        private static List<long> creationsIds = new List<long> {
            2004L, 2005L, 2006L,
        };

        public static bool IsCreationsId(long id) {
            return creationsIds.Contains(id);
        }

        public static CreationType GetCreationType(long id) {
            // Scans the enum values in order and returns the first whose id matches; an id with no
            // match gives CreationType.Non.
            foreach (CreationType type in Enum.GetValues(typeof(CreationType))) 
                if (type.GetId() == id) {
                    return type;
                }

            return CreationType.Non;
        }
    }
}
