/*
 * Fills the general-data and geometry block held on the shared Global instance and returns that
 * same object. Glazing percentages come from the model's facades. Overall ventilation comes from a
 * table in the CSV results file chosen by building type. Habitable volume and residential
 * ventilation come from the habitable zones. The remaining values come from the IDF, an envelope
 * processor, zone areas and the Global hot-water demand.
 */
using Calrovia;
using WelvaRo.Core.Reporting.Modelo.Helpers;
using EpNet;
using EpNet.Results;
using Informes.Modelo;

namespace OBRAVAN.Reporting.Resultados.XMLCollector;

public static class DatosGeneralesyGeometriaCollector
{
    /// <summary>
    /// Writes into the object stored in Global rather than a new one, so a second call overwrites
    /// the earlier values.
    /// </summary>
    public static Informes.Xml.DatosGeneralesyGeometria Get(ModeloEdificio modelo)
    {
        var idf = modelo.Idf;
        var global = Global.Instance;


        // Ajuste de línea de cálculos para edificios residenciales
        string reportType;
        if (global.EsResidencial) reportType = "Residencial";
        else reportType = "Terciario";

        var dg = global.DatosGeneralesyGeometria;

        foreach (var f in modelo.Fachadas)
        {
            // Only these six orientations are stored; other orientations are skipped, and if two
            // facades share one, the later facade wins.
            switch (f.Orientacion)
            {
                case OrientacionCTE.E:
                    dg.PorcentajeSuperficieAcristaladaE = f.PorcentajeAcristalamiento;
                    break;
                case OrientacionCTE.N:
                    dg.PorcentajeSuperficieAcristaladaN = f.PorcentajeAcristalamiento;
                    break;
                case OrientacionCTE.O:
                    dg.PorcentajeSuperficieAcristaladaO = f.PorcentajeAcristalamiento;
                    break;
                case OrientacionCTE.S:
                    dg.PorcentajeSuperficieAcristaladaS = f.PorcentajeAcristalamiento;
                    break;
                case OrientacionCTE.SE:
                    dg.PorcentajeSuperficieAcristaladaSE = f.PorcentajeAcristalamiento;
                    break;
                case OrientacionCTE.SO:
                    dg.PorcentajeSuperficieAcristaladaSO= f.PorcentajeAcristalamiento;
                    break;
            }
        }

        double totalVolumeAccumulated = 0.0;
        double totalRatioVolumeAccumulated = 0.0;
        var lector = new TableReader(global.CsvTipoFile(reportType), ',');
        var tabla = lector.GetTable("Average Outdoor Air During Occupied Hours");
        totalVolumeAccumulated = 0.0;
        totalRatioVolumeAccumulated = 0.0;
        // Each row weighs the sum of columns 4 to 7 by its column 3 volume; an empty table gives
        // 0/0, so the average below becomes NaN.
        foreach (var row in tabla.Rows)
        {
            double volume = row[3].ToNumber();
            totalVolumeAccumulated = totalVolumeAccumulated + volume;
            totalRatioVolumeAccumulated = totalRatioVolumeAccumulated + (volume * (row[4].ToNumber() +
                                                                                   row[5].ToNumber() +
                                                                                   row[6].ToNumber() +
                                                                                   row[7].ToNumber()));
        }

        // E.g. rows (volume 100, rate sum 0.5) and (300, 1.0) give (50 + 300) / 400 = 0.875,
        // stored as 0.88.
        dg.VentilacionTotal = Math.Round(totalRatioVolumeAccumulated / totalVolumeAccumulated, 2);
        dg.VentilacionUsoResidencial = 0.0;
        //Ajuste de línea de cálculos para edificios residenciales
        if (global.EsResidencial)
        {
            // Reuses the accumulators for a volume-weighted renH over habitable zones only; no
            // habitable zones gives NaN.
            totalVolumeAccumulated = 0;
            totalRatioVolumeAccumulated = 0;
            foreach (var z in modelo.Zonas.Where(z => z.EsHabitable))
            {
                totalVolumeAccumulated += z.Volumen;
                totalRatioVolumeAccumulated += z.renH * z.Volumen;
            }
            dg.VentilacionUsoResidencial = Math.Round(totalRatioVolumeAccumulated / totalVolumeAccumulated, 2);
        }


        if (global.EsTerciario)
        {
            totalVolumeAccumulated = 0;
            foreach (var z in modelo.Zonas.Where(z => z.EsHabitable))
            {
                totalVolumeAccumulated += z.Volumen;
            }
        }


        // Holds the habitable volume from whichever branch ran; with neither flag set it keeps the
        // column 3 total from the CSV table.
        dg.VolumenEspacioHabitable = totalVolumeAccumulated;

        dg.DensidadFuentesInternas = idf.ReadData("CFI").ToNumber();
        dg.Compacidad = new EnvolventeProcessor(modelo).Compacidad();

        double sumHabitables = modelo.Zonas.Where(z => z.EsHabitable).Sum(z => z.Area);
        double sumCalefa = modelo.Zonas.Where(z => z.DaCalefaccion).Sum(z => z.Area);
        double sumRefri = modelo.Zonas.Where(z => z.DaRefrigeracion).Sum(z => z.Area);
        // Stored as fractions, e.g. 80 m² heated out of 100 m² habitable gives 0.8; no habitable
        // area divides by zero.
        dg.PorcentajeSuperficieHabitableCalefactada = sumCalefa / sumHabitables;
        dg.PorcentajeSuperficieHabitableRefrigerada = sumRefri / sumHabitables;
        dg.SuperficieHabitable = sumHabitables;
        dg.DemandaDiariaACS = global.DemandaACSa60C_ldia;

        return dg;
    }
}
