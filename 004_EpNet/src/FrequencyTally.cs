/*
 * Keeps one integer count per reporting frequency, raised one item at a time by CountFrequency,
 * and combines two tallies with + into a new tally holding their per-frequency sums.
 */
using EpNet.Results;

internal class FrequencyTally
{
    /// <summary>
    /// A value that matches none of the five cases is ignored and changes no count.
    /// </summary>
    internal void CountFrequency(Frequencies frequency)
    {
        switch (frequency)
        {
            case Frequencies.Daily:
                DailyCount++;
                break;

            case Frequencies.Monthly:
                MonthlyCount++;
                break;

            case Frequencies.Hourly:
                HourlyCount++;
                break;

            case Frequencies.Timestep:
                TimestepCount++;
                break;

            case Frequencies.RunPeriod:
                RunPeriodCount++;
                break;
        }
    }

    /// <summary>
    /// Builds a new tally field by field, so neither operand changes; a null operand throws on
    /// property access.
    /// </summary>
    public static FrequencyTally operator +(FrequencyTally left, FrequencyTally right)
    {
        return new FrequencyTally
        {
            TimestepCount = left.TimestepCount + right.TimestepCount,
            HourlyCount = left.HourlyCount + right.HourlyCount,
            DailyCount = left.DailyCount + right.DailyCount,
            MonthlyCount = left.MonthlyCount + right.MonthlyCount,
            RunPeriodCount = left.RunPeriodCount + right.RunPeriodCount
        };
    }

    /// <summary>
    /// Counts start at zero.
    /// </summary>
    internal int TimestepCount { get; set; }

    internal int HourlyCount { get; set; }

    internal int DailyCount { get; set; }

    internal int MonthlyCount { get; set; }

    internal int RunPeriodCount { get; set; }
}
