namespace EpNet.Results
{
    /// <summary>
    /// Possible frequencies in which EnergyPlus can output the results
    /// </summary>
    public enum Frequencies
    {
        /// <summary>
        /// EnergyPlus results frequency
        /// </summary>
        Timestep,

        /// <summary>
        /// Hourly results frequency
        /// </summary>
        Hourly,

        /// <summary>
        /// Daily results frequency
        /// </summary>
        Daily,

        /// <summary>
        /// Monthly results frequency
        /// </summary>
        Monthly,

        /// <summary>
        /// Run-period results frequency
        /// </summary>
        RunPeriod,

        /// <summary>
        /// The annual results: the run period of a year's run.
        /// </summary>
        Annual = RunPeriod
    }
}
