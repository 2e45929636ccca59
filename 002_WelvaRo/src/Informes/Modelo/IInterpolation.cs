/*
 * Contract for an interpolation: Check returns a bool, Calculate takes 2D points, and Interpolate
 * returns a double for x.
 */
namespace Informes.Modelo
{
    public interface IInterpolation
    {
        bool Check();
        void Calculate(List<Cartesian2D> points);
        double Interpolate(double x);
    }
}
