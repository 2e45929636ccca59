/*
 * Lists the four TipoFactorDePaso kinds, Epren, Epnren, Ep and CO2, valued 0 to 3.
 */
namespace WelvaRo.Core.Reporting.Resultados.Helpers
{
    public enum TipoFactorDePaso
    {
        Epren,
        Epnren,
        Ep,
        CO2
    }
}
