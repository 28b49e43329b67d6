/*
 * Immutable enable flag and interval, defaulting to disabled and 30; values are stored unchecked.
 */
namespace BraneTia;

public class SelfCleanParameters
{
    public SelfCleanParameters(bool isEnabled = false, int timeInterval = 30)
    {
        IsEnabled = isEnabled;
        TimeInterval = timeInterval;
    }

    public bool IsEnabled { get; }
    public int TimeInterval { get; }
}
