/*
 * States of a headquarter place, numbered 0 to 7, with Running as the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum HeadQuarterPlaceState
    {
        Running = 0,
        Opened = 1,
        Constructing = 2,
        Enhancing = 3,
        Locked = 4,
        Launched = 5,
        UnderConstruction = 6,
        Developing = 7,
    }
}
