/*
 * For each tank type that is not solar, builds a Generador from the recopilador's per-name
 * seasonal efficiency, nominal efficiency, power and fuel. It registers that generator as heating,
 * as hot water, or as both. Heat pump tanks also pass their monthly consumption and demand to
 * AddMedioambiente.
 */
using OBRAVAN.Reporting.Resultados;
using static Informes.Xml.InstalacionesTermicas;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.ACS.Manager;

internal class GeneradorTanquesYMedioambienteBombas
{
    public void GenerarTanquesYMedioambienteBombas( RecopiladorDatosSistemas recopilador)
    {
        foreach (TipoTanque tipoTanque in recopilador.TiposDeTanque.Where(t => !t.EsSolar))
        {
            Generador generacion = new Generador();
            // These lookups use the tank's Nombre as the key, so the recopilador must already hold
            // entries for every tank type that is not solar.
            generacion.RendimientoEstacional = recopilador.RendimientosEstacionales[tipoTanque.Nombre];
            generacion.RendimientoNominal = recopilador.RendimientosNominales[tipoTanque.Nombre];
            generacion.PotenciaNominal = recopilador.Potencias[tipoTanque.Nombre];
            generacion.VectorEnergetico = recopilador.MeterToVector(tipoTanque.Fuel);
            generacion.Nombre = tipoTanque.Nombre;
            generacion.Tipo = IdfClassTranslator.Translate(tipoTanque.IdfClass);
            generacion.ModoDeObtencion = "Usuario";
            // A tank that gives both heating and hot water puts the same Generador instance into
            // both lists.
            if (tipoTanque.DaCalefaccion) recopilador.GeneradoresDeCalefaccion.Add(generacion);
            if (tipoTanque.DaACS) recopilador.InstalacionesACS.Add(generacion);
            if (tipoTanque.EsBombaCalor)
                recopilador.AddMedioambiente(tipoTanque.Nombre, tipoTanque.ConsumoMensual, tipoTanque.DemandaMensual,
                    tipoTanque.DaACS);
        }
    }
}
