/*
 * Reprint periods, each with two names (with and without the underscore after Year) sharing one
 * value from 1 to 8; None is 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ReprintRegularYearType
    {
        None = 0,
        Year_2018_01 = 1,
        Year2018_01 = 1,
        Year_2019_01 = 2,
        Year2019_01 = 2,
        Year_2019_02 = 3,
        Year2019_02 = 3,
        Year_2020_01 = 4,
        Year2020_01 = 4,
        Year_2020_02 = 5,
        Year2020_02 = 5,
        Year_2021_01 = 6,
        Year2021_01 = 6,
        Year_2021_02 = 7,
        Year2021_02 = 7,
        Year_2022_01 = 8,
        Year2022_01 = 8,
    }
}
