namespace Informes.Modelo
{
    /// <summary>
    /// A point of a curve: X and Y.
    /// </summary>
    public struct Cartesian2D
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
