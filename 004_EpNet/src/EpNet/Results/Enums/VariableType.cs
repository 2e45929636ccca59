namespace EpNet.Results.Enums
{
    /// <summary>
    /// Kind of an EnergyPlus result: a report variable or a meter.
    /// </summary>
    public enum VariableType
    {
        Variable,
        Meter
    }

    /// <summary>
    /// Key of a value in <see cref="ResultData"/>: the descriptor's id.
    /// </summary>
    public readonly record struct ResultDescriptorId(int Id);
}
