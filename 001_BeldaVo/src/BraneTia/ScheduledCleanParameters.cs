/*
 * Immutable settings for a scheduled clean: an enable flag and three times of day, each split into
 * an hour and a minute.
 */
namespace BraneTia;

public class ScheduledCleanParameters
{
    /// <summary>
    /// Every argument defaults to false or zero. Values are stored unchecked, so an hour of 25 is
    /// kept as given.
    /// </summary>
    public ScheduledCleanParameters(
        bool isEnabled = false,
        int timeOneHours = 0,
        int timeOneMinutes = 0,
        int timeTwoHours = 0,
        int timeTwoMinutes = 0,
        int timeThreeHours = 0,
        int timeThreeMinutes = 0)
    {
        IsEnabled = isEnabled;
        TimeOneHours = timeOneHours;
        TimeOneMinutes = timeOneMinutes;
        TimeTwoHours = timeTwoHours;
        TimeTwoMinutes = timeTwoMinutes;
        TimeThreeHours = timeThreeHours;
        TimeThreeMinutes = timeThreeMinutes;
    }

    public bool IsEnabled { get; }
    public int TimeOneHours { get; }
    public int TimeOneMinutes { get; }
    public int TimeTwoHours { get; }
    public int TimeTwoMinutes { get; }
    public int TimeThreeHours { get; }
    public int TimeThreeMinutes { get; }
}
