/// <summary>
/// Cardinal point
/// </summary>
public enum Orientation
{
    /// <summary>
    /// North
    /// </summary>
    N,
    /// <summary>
    /// East
    /// </summary>
    E,
    /// <summary>
    /// South
    /// </summary>
    S,
    /// <summary>
    /// West
    /// </summary>
    W
}

/// <summary>
/// Cardinal and intercardinal points
/// </summary>
public enum OrientacionCTE
{
    // NOTE: Labels should be the same as in EnergyPlus's Facility output :S

    /// <summary>
    /// North
    /// </summary>
    N,
    /// <summary>
    /// North-east
    /// </summary>
    NE,
    /// <summary>
    /// North-west
    /// </summary>
    NO,
    /// <summary>
    /// East
    /// </summary>
    E, // East
    /// <summary>
    /// West
    /// </summary>
    O, // West
    /// <summary>
    /// South
    /// </summary>
    S,
    /// <summary>
    /// South-east
    /// </summary>
    SE,
    /// <summary>
    /// South-west
    /// </summary>
    SO
};
