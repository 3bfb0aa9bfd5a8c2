/*
 * Holds the schedule used to watch a bookmark. A new instance is Periodically at 08:00, with
 * WeeklyDay and PeriodicallyPeriod at their enums' zero values; Clone copies all four value-type
 * fields into a new object.
 */
namespace FavCommonData
{
    public class SchedulingData
    {
        public WatchSchedulingTypes WatchSchedulingType = WatchSchedulingTypes.Periodically;
        public WeeklyDays WeeklyDay;
        public DailyTimes DailyTime = DailyTimes._08_00;
        public PeriodicallyPeriods PeriodicallyPeriod;

        public SchedulingData()
        {
        }

        // ディープコピーを行うので注意
        // 構造体のメンバにclassや構造体がある場合、
        // それぞれのメンバも別の値としてコピーする
        public SchedulingData Clone()
        {
            SchedulingData copy = new SchedulingData();
            copy.WatchSchedulingType = WatchSchedulingType;
            copy.WeeklyDay = WeeklyDay;
            copy.DailyTime = DailyTime;
            copy.PeriodicallyPeriod = PeriodicallyPeriod;
            return copy;
        }
    }
}
