/*
 * Builds the HE report data for a building model and hands it to the report generator, either for
 * the full HE set or for HE1 alone. Both entry points first run Qsol. Qsol reads an ESO results
 * file converted to kWh and stores QSol, per-window g-gl values and per-window shading factors on
 * the shared Global instance. The HE1 data, the HE0/HE4/HE5 data and a selector are then added to
 * a GeneradorInformesHE, which generates the output. The HE0/HE4/HE5 data takes primary-energy
 * totals and per-vector final energy from the XMLCollector.
 */
using Calrovia;
using WelvaRo.Core.Reporting.CTE;
using WelvaRo.Core.Reporting.CTE.Threads;
using EpNet;
using EpNet.Helpers;
using EpNet.Results;
using Informes;
using Informes.Modelo;
using Informes.Xml;

namespace OBRAVAN.Reporting.Resultados.XMLCollector;

public class InformesHE
{
    private readonly ModeloEdificio _modelo;
    private readonly Global _global = Global.Instance;

    /// <summary>
    /// Stamps the shared Global with the construction time as yyMMddHHmmss, overwriting any stamp
    /// set by an earlier instance.
    /// </summary>
    public InformesHE(ModeloEdificio modelo)
    {
        _modelo = modelo;
        _global.TimeStamp  = $"{DateTime.Now:yyMMddHHmmss}";
    }

    /// <summary>Genera los informes de justificación del cumplimiento del CTE-DB-HE. Parametrizable.</summary>
    /// <returns>true: operación válida</returns>
    public bool GenerarInformesHE(XMLCollector xMLCollector)
    {
        //calculo Qsol/Ggl para HE1 y HE0
        Qsol();

        //Carga datos en un objeto de ese tipo
        var HE1Xml = HE1();
        // Qsol above divides by the Global Area as it already stands; unlike GenerarInformeHE1,
        // this path does not set Area first.
        var selector = new SelectorGeneracionInformes();
        var Generador = new GeneradorInformesHE();
        Generador.AddObject(HE1Xml);

        var HE0H4 = HE0H4HE5(xMLCollector);
        Generador.AddObject(HE0H4);

        // The selector is both added as data and passed to Generar; it keeps its defaults here,
        // whereas the HE1-only path turns off HE0 and HE4.
        Generador.AddObject(selector);

        //Genera el PDF
        return Generador.Generar("HE", selector);
    }

    /// <summary>HE1 solo</summary>
    public bool GenerarInformeHE1()
    {
        // Area has to be set before Qsol, because CalculateGgl divides the summed solar gain by
        // it.
        _global.Area = _modelo.Zonas.AreaHabitable;
        Qsol();
        var HE1Xml = HE1();
        var Generador = new GeneradorInformesHE();
        Generador.AddObject(HE1Xml);

        var selector = new SelectorGeneracionInformes();
        selector.GenerarHE0 = false;
        selector.GenerarHE4 = false;
        Generador.AddObject(selector);
        return Generador.Generar("HE", selector);
    }


    internal HE1 HE1()
    {
        // Both preparation steps run on the new HE1 object before it is returned to be added to
        // the generator.
        var HE1Xml = new HE1(_modelo);
        HE1Xml.GenerarCerramientosHuecosKLim();
        HE1Xml.Calcularn50();
        return HE1Xml;
    }
    
    
    internal HE0H4H5 HE0H4HE5(XMLCollector xmlcollector)
    {
        var HE0H4HE5Xml = new HE0H4H5(xmlcollector);

        HE0H4HE5Xml.Cepnren = xmlcollector.Consumo.EnergiaPrimariaNoRenovable.Global;
        HE0H4HE5Xml.Ceptotal = xmlcollector.Consumo.EnergiaPrimariaTotal.Global;
        HE0H4HE5Xml.EnergiaFinalPorServicios = ProcesarResultadosEPDB(xmlcollector);

        return HE0H4HE5Xml;
    }
    
    internal Dictionary<string, List<double>> ProcesarResultadosEPDB(XMLCollector xmlcollector)
    {
        // Agrupar por Vector
        var ResultadosEpDBAgrupados = xmlcollector._generadorSalidaEPDB.ResultadosEPDB.GroupBy(r => r.Vector);

        // Generar el nuevo diccionario con la key formateada
        var dict = new Dictionary<string, List<double>>();


        // One entry per vector, keyed by the vector's text, combining the Valores of every result
        // in that group through the Sum extension; two vectors with the same text would make Add
        // throw.
        foreach (var grupo in ResultadosEpDBAgrupados)
        {
            dict.Add(grupo.Key.ToString(), grupo.Select(x=>x.Valores).Sum().ToList());
        }

        return dict;
    }

    private void Qsol2()
    {
        // Count-based variant: QSol is total transmitted solar energy over the Global Area, and
        // each window factor is a summed series divided by a count of positive hours.
        var eso = new EsoReader(_global.EsoTipoFile("Qsol")).ConvertToKwh();
        var Solar = eso.Results
            .Where(r => string.Equals(r.ReportType, "Zone Windows Total Transmitted Solar Radiation Energy",
                StringComparison.OrdinalIgnoreCase)).Sum();
        var Area = _global.Area;
        _global.QSol = Solar.Total() / Area;
        var Sunlit = eso.Results
            .Where(r => string.Equals(r.ReportType, "Surface Outside Face Sunlit Fraction",
                StringComparison.OrdinalIgnoreCase));


        var Beam = eso.Results
            .Where(z => string.Equals(z.ReportType, "Surface Outside Face Beam Solar Incident Angle Cosine Value",
                StringComparison.OrdinalIgnoreCase));

        var GGlass = eso.Results.Where(z => string.Equals(z.ReportType, "Surface Window System Solar Transmittance",
            StringComparison.OrdinalIgnoreCase));
        var FSH = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        var GGL = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        foreach (var k in Sunlit)
        {
            var ventana = k.Component;
            // First throws if a sunlit-fraction component has no matching transmittance or
            // beam-cosine series.
            var GT = GGlass.First(r => string.Equals(r.Component, ventana, StringComparison.OrdinalIgnoreCase));

            var SLtimes = GT.DataSet.Sum(x => x > 0 ? 1 : 0);
            var NotSunltimes = k.DataSet.Sum(x => x > 0 ? 1 : 0);
            var hours = Beam.First(r => string.Equals(r.Component, ventana, StringComparison.OrdinalIgnoreCase))
                .DataSet.Sum(x => x > 0 ? 1 : 0);
            // The divisor is the larger positive-hour count, e.g. a sunlit total of 300 with 600
            // positive sunlit hours and 500 beam hours gives 0.5.
            FSH.Add(ventana, k.Total() / Math.Max(NotSunltimes, hours));
            GGL.Add(ventana, GT.Total() / Math.Max(SLtimes, hours));
        }

        _global.FshVentanas = FSH;
        _global.GglVentanas = GGL;
    }

    private void Qsol()
    {
        // Both steps read the same converted data; CalculateGgl sets QSol and the g-gl values, and
        // CalculateFsh sets the shading factors.
        var eso = new EsoReader(_global.EsoTipoFile("Qsol")).ConvertToKwh();
        CalculateGgl(eso);
        CalculateFsh(eso);
    }


    /// <summary>
    /// Shading factors only: summed sunlit fraction over the larger of the positive sunlit-fraction
    /// and positive beam-cosine hour counts.
    /// </summary>
    private void CalculateFshSoloDirecto(EsoReader eso)
    {
        var FSH = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        var Sunlit = eso.Results
            .Where(r => string.Equals(r.ReportType, "Surface Outside Face Sunlit Fraction",
                StringComparison.OrdinalIgnoreCase));
        var Beam = eso.Results
            .Where(z => string.Equals(z.ReportType, "Surface Outside Face Beam Solar Incident Angle Cosine Value",
                StringComparison.OrdinalIgnoreCase));
        foreach (var k in Sunlit)
        {
            var ventana = k.Component;
            var SLtimes = k.DataSet.Sum(x => x > 0 ? 1 : 0);
            var hours = Beam.First(r => string.Equals(r.Component, ventana, StringComparison.OrdinalIgnoreCase))
                .DataSet.Sum(x => x > 0 ? 1 : 0);
            FSH.Add(ventana, k.Total() / Math.Max(SLtimes, hours));
        }

        _global.FshVentanas = FSH;
    }

    private void CalculateFsh(EsoReader eso)
    {
        var FSH = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, double> DatosPorComponente;


        // Run-period single values keyed case-insensitively, so components differing only in case
        // make ToDictionary throw.
        DatosPorComponente = eso[["Surface Outside Face Incident Solar Radiation Rate per Area"]].GetRunPeriod()
            .ToDictionary(k => k.Component, v => v.Single, StringComparer.OrdinalIgnoreCase);

        foreach (var componente in DatosPorComponente.Keys)
        {
            // Each component not ending in Rad is divided by its Rad-suffixed counterpart, e.g. 80
            // over 100 gives 0.8; a missing counterpart throws KeyNotFoundException.
            if (!componente.EndsWith("Rad", StringComparison.OrdinalIgnoreCase))
            {
                var ventanaRad = componente + "Rad";
                FSH.Add(componente, DatosPorComponente[componente] / DatosPorComponente[ventanaRad]);
            }
        }

        _global.FshVentanas = FSH;
    }

    private void CalculateGgl(EsoReader eso)
    {
        var DatosPorComponente =
            eso[["Surface Window System Solar Transmittance"]].GetRunPeriod().ByComponentSingle();
        var QsolComponente =
            eso[["Surface Outside Face Incident Solar Radiation Rate per Area"]].GetRunPeriod().ByComponentSingle();
        double QsolTemp = 0;
        Dictionary<string, double> gglPorVentana = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        // Each window adds transmittance × incident radiation per area × net glass area, e.g. 0.6
        // × 400 × 2 = 480, which with Area 100 gives QSol 4.8; a window missing from Huecos or the
        // incident series throws.
        foreach (var componente in DatosPorComponente.Keys)
        {
            var areaVidrioPorHueco = _modelo.Huecos.ToDictionary(h => h.Nombre,
                h => h.IdfObject.GetNetGlassArea(), StringComparer.OrdinalIgnoreCase); //Area de cristal del hueco

            double areaVidrio = areaVidrioPorHueco[componente];
            QsolTemp += DatosPorComponente[componente] * QsolComponente[componente] * areaVidrio;
            // The stored g-gl is the run-period transmittance itself.
            gglPorVentana.Add(componente, DatosPorComponente[componente]);
        }

        _global.QSol = QsolTemp / _global.Area;

        _global.GglVentanas = gglPorVentana;
    }

    /// <summary>
    /// Timestep variant: g-gl is net window heat gain over incident solar times glass area, both
    /// summed only where incident radiation is positive.
    /// </summary>
    private void CalculateGglDeprecated(EsoReader eso)
    {
        var GGL = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        var areaVidrioPorHueco = _modelo.Huecos.ToDictionary(h => h.Nombre, h => h.IdfObject.GetNetGlassArea(), StringComparer.OrdinalIgnoreCase); //Area de cristal del hueco

        var QsolPorComponente =
            eso[["Surface Outside Face Incident Solar Radiation Rate per Area"]].GetRunPeriod().GetTimestep().ToList(); //Incidencia en cada fachada
        var QHueco =
            eso[["Surface Window Heat Gain Rate"]].GetRunPeriod().GetTimestep().ToList(); // Suma transmisión y reradiación
        var WinFrame =
            eso[["Surface Window Inside Face Frame and Divider Zone Heat Gain Rate"]].GetRunPeriod().GetTimestep()
                .ToList(); //Ganancia del marco
        var WinShortwave =
            eso[["Surface Window Shortwave from Zone Back Out Window Heat Transfer Rate"]].GetRunPeriod().GetTimestep()
                .ToList(); //La parte de onda corta


        double HWindowQsol = 0;
        double HWindow = 0;
        double QsolTotal = 0;
        foreach (var k in QsolPorComponente)
        {
            HWindow = 0;
            HWindowQsol = 0;
            var W = k.Component;
            var areaVidrio = areaVidrioPorHueco[W];

            var hWindow = QHueco.First(r => string.Equals(r.Component, W, StringComparison.OrdinalIgnoreCase));
            var hFrame = WinFrame.FirstOrDefault(r => string.Equals(r.Component, W, StringComparison.OrdinalIgnoreCase));
            var hShortWave =
                WinShortwave.FirstOrDefault(r => string.Equals(r.Component, W, StringComparison.OrdinalIgnoreCase));

            // Indexes all series by the incident series' timestep count; frame and shortwave terms
            // are subtracted only when the window has them.
            for (int i = 0; i < k.Count; i++)
            {
                if (k[i] > 0)
                {
                    HWindowQsol += k[i] * areaVidrio;
                    HWindow += hWindow[i];
                    if (hFrame != null)
                    {
                        HWindow -= hFrame[i];
                    }

                    if (hShortWave != null)
                    {
                        HWindow -= hShortWave[i];
                    }

                    QsolTotal += hWindow[i];
                }
            }

            // A window with no positive-incident timestep gives 0/0 here, stored as NaN.
            GGL.Add(W, HWindow / HWindowQsol);
        }


        _global.GglVentanas = GGL;
        // QsolTotal sums the raw window heat gain, not the net value used for g-gl.
        _global.QSol = QsolTotal / (6000 * _global.Area);
    }
}
