/*
 * Mission categories numbered 0 to 7, with Cook as the default value 0 and Others last.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum MissionCategoryType
    {
        Cook = 0,
        Craft = 1,
        Main = 2,
        Daily = 3,
        Weekly = 4,
        Event = 5,
        Campaign = 6,
        Others = 7,
    }
}
