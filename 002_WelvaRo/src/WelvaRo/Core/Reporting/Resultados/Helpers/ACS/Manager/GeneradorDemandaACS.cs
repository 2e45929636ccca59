/*
 * Reads ESO timestep series for water use equipment and walks every equipment name listed in each
 * WaterUse:Connections object. For each one it adds the annual target volume rescaled to 60 °C and
 * the monthly energy that the supplied water fell short of its target. The daily litres at 60 °C
 * go into Global. When the unmet energy total is above 10, a natural gas boiler backup is also
 * created: its generator and its consumption series are added to the recopilador.
 */
using OBRAVAN;
using OBRAVAN.Reporting.Resultados;
using EpNet;
using EpNet.Results;
using static Informes.Xml.InstalacionesTermicas;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.ACS.Manager;

internal class GeneradorDemandaACS
{
    /// <summary>
    /// Returns the summed unmet demand in kWh and the annual consumption of the backup system
    /// that covers it.
    /// </summary>
    public (double, double) CalcularDemandaACS60CYDemandaInsatisfechakWh(IdfReader idf, RecopiladorDatosSistemas recopilador)
    {
        EsoReader eso = recopilador.Eso;
        var temperaturaRetornoGrifosACSMedias =
            eso[new[] { "Water Use Equipment Mixed Water Temperature" }].GetTimestep().ByComponent(); // WaterUse:Equipment
        var temperaturaObjetivoGrifosACSMedias =
            eso[new[] { "Water Use Equipment Target Water Temperature" }].GetTimestep().ByComponent(); // WaterUse:Equipment
        var volumenAguaTotalGrifosACSMedias = eso[new[] { "Water Use Equipment Total Volume" }].GetTimestep().ByComponent(); // WaterUse:Equipment
        var temperaturaAguaFriaMedia = eso[new[] { "Water Use Equipment Cold Water Temperature" }].GetTimestep().ByComponent(); // WaterUse:Equipment
        double demandaACSDiaria60 = 0.0;
        ResultSet demandaInsatisfecha = null;
        foreach (var waterUse in idf["WaterUse:Connections"])
        {
            List<Field> fields = waterUse.Fields;
            // Fields from index 10 onward are read as WaterUse:Equipment names, and each name is
            // used as the component key into the four ESO series.
            foreach (string item in fields.Slice(10, fields.Count - 10).Select((Field f) => f.Value))
            {
                demandaACSDiaria60 +=
                    CalculaDemandaObjetivoA60C(temperaturaObjetivoGrifosACSMedias[item], volumenAguaTotalGrifosACSMedias[item],
                        temperaturaAguaFriaMedia[item]);
                // demandaInsatisfecha stays null when no connection lists any equipment; the early
                // return below turns that case into (0, 0).
                demandaInsatisfecha += CalcularDemandaInsatisfechakWh(temperaturaRetornoGrifosACSMedias[item],
                    volumenAguaTotalGrifosACSMedias[item], temperaturaObjetivoGrifosACSMedias[item]);
            }
        }

        // The annual total is multiplied by 1000 and spread over 365 days; for example, an annual
        // total of 73 gives 1000·73/365 = 200.
        Global.Instance.DemandaACSa60C_ldia = 1000 * demandaACSDiaria60 / 365;
        if (demandaInsatisfecha == null) return (0, 0);
        var consumoAnualSustitucion = GenerarGeneradoresACSSustitucion(recopilador, demandaInsatisfecha);

        return (demandaInsatisfecha.Total(), consumoAnualSustitucion);
    }

    private double CalculaDemandaObjetivoA60C(ResultSet temperaturaObjetivoGrifos, ResultSet volumenAguaTotalGrifos,
        ResultSet temperaturaAguaFria)
    {
        // Mixing balance that rescales the volume to the amount of 60 °C water giving the same
        // heat above the cold water temperature; for example, 100 at 45 °C with 15 °C cold water
        // gives 100·30/45 ≈ 66.7.
        var volumenA60C = volumenAguaTotalGrifos * (temperaturaObjetivoGrifos - temperaturaAguaFria) /
                        ((-temperaturaAguaFria) + 60);
        return volumenA60C.Total();
    }

    private ResultSet CalcularDemandaInsatisfechakWh(ResultSet temperaturaRealGrifos, ResultSet volumenAguaTotalGrifos,
        ResultSet temperaturaObjetivoGrifos)
    {
        // Volume times the temperature shortfall times 4.17, converted to monthly frequency, then
        // divided by 3.6; for example, 1 unit of volume short by 5 K gives 1·5·4.17/3.6 ≈ 5.79.
        return (volumenAguaTotalGrifos * (temperaturaObjetivoGrifos - temperaturaRealGrifos) *
                4.17).ToFrequency(Frequencies.Monthly) / 3.6;
    }

    private double GenerarGeneradoresACSSustitucion(RecopiladorDatosSistemas recopilador, ResultSet demandaInsatisfecha)
    {
        // A total of 10 or less creates no backup generator and adds nothing to the ESO, and 0 is
        // returned.
        if (demandaInsatisfecha.Total() > 10)
        {
            // Consumption is demand divided by the seasonal efficiency; for example, 900 at an
            // efficiency of 0.9 gives 1000 of natural gas.
            var consumoMensualSustitucionGN = demandaInsatisfecha / Global.Instance.RtoEstacionalSuplementarioCalor;
            var generacion = new Generador
            {
                ConsumoMensual = consumoMensualSustitucionGN,
                DemandaMensual = demandaInsatisfecha,
                RendimientoEstacional = Global.Instance.RtoEstacionalSuplementarioCalor,
                Tipo = "Caldera",
                Nombre = "Sistema de sustitución ACS",
                ModoDeObtencion = "Usuario",
                PotenciaNominal = ValorNoAplicable,
                RendimientoNominal = Global.Instance.RtoNominalSuplementarioCalor,
                VectorEnergetico = Calrovia.Vector.GASNATURAL
            };
            recopilador.InstalacionesACS.Add(generacion);
            // The consumption series is also added to the ESO, tagged with report type ConsumoACS
            // and component NaturalGas.
            recopilador.Eso.Add((consumoMensualSustitucionGN.SetReportType("ConsumoACS")
                .SetComponent("NaturalGas")));
            return consumoMensualSustitucionGN.Total();
        }

        return 0;
    }
}
