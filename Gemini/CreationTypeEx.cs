/*
 * Maps a CreationType to an id by using its integer value as an index into
 * HeadQuarterFactoryConfig.CreationsIds; an out-of-range index yields -1.
 */
using System;
using Gemini.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;

namespace Gemini
{
    public static class CreationTypeEx
    {
        public static long GetId(this CreationType type)
        {
            try
            {
                return HeadQuarterFactoryConfig.CreationsIds[(int)type];
            }
            catch (IndexOutOfRangeException)
            {
                return -1;
            }
        }
    }
}
