/*
 * Computes a consumption limit for the building's CTE HE0 report from fixed tables. CalculaCeplim
 * picks the non-renewable or total table set, then hands it to the residential or tertiary
 * routine. Both routines index the tables by Tabla311.IndiceZona and raise the limit off the
 * peninsula.
 */
using System;
using EpNet;

namespace WelvaRo.Core.Reporting.CTE.Tablas;

public static class TablasHE0
{

    internal static double CalculaCeplim(Informes.Modelo.ModeloEdificio modelo, bool noRenovable)
    {

        // Each table has six entries, so the zone index must be 0 to 5.
        double[] nuevos = (noRenovable) ? [20.0, 25.0, 28.0, 32.0, 38.0, 43.0]
                                         : [40.0, 50.0, 56.0, 64.0, 76.0, 86.0];
        double[] cambioReforma = (noRenovable) ? [40.0, 50.0, 55.0, 65.0, 70.0, 80.0]
                                        : [55.0, 75.0, 80.0, 90.0, 105.0, 115.0];
        double[] fijoT = (noRenovable) ? [70.0, 55.0, 50.0, 35.0, 20.0, 10.0]
                                           : [165.0, 155.0, 150.0, 140.0, 130.0, 120.0];
        int variableT = (noRenovable) ? 8 : 9;

        if (!OBRAVAN.Global.Instance.EsResidencial)
        {
            return CalculaCeprnrlimTerciario(modelo, fijoT, variableT);
        }
        else
        {
            return CalculaCeprnrlimResidencial(nuevos, cambioReforma, noRenovable);
        }
    }

    internal static double CalculaCeprnrlimResidencial(double[] nuevos, double[] cambioReforma, bool noRenovable)
    {

        var glob = OBRAVAN.Global.Instance;
        var tipoApp = glob.TipoDeAplicacion;
        int zona = Tablas.Tabla311.IndiceZona();

        double factorExtrapeninsular = (noRenovable) ? 1.25 : 1.15;
        // Only new buildings and extensions use the new-build table; every other application type
        // uses the change-of-use/reform table.
        double limite = (tipoApp is Informes.IdentificacionEdificio.TipoDeAplicacion.Nuevo or Informes.IdentificacionEdificio.TipoDeAplicacion.Ampliacion)
            ? nuevos[zona] : cambioReforma[zona];

        if (glob.EsPeninsular)
        {
            return limite;
        }
        // For example, non-renewable, zone 2, new building off the peninsula gives 1.25 × 28 = 35.
        return factorExtrapeninsular * limite;
    }

    internal static double CalculaCeprnrlimTerciario(Informes.Modelo.ModeloEdificio modelo, double[] fijo, double variable)
    {

        double cfi = modelo.Idf.ReadData("CFI").ToNumber();

        var glob = OBRAVAN.Global.Instance;

        int zona = Tablas.Tabla311.IndiceZona();

        // For example, non-renewable, zone 0, CFI 10 gives 70 + 8 × 10 = 150, and 210 off the
        // peninsula.
        double limite = fijo[zona] + variable * cfi;
        return (glob.EsPeninsular) ? limite : 1.4 * limite;
    }
}
