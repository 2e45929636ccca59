using System;
using System.Collections.Generic;
using System.Linq;
using EpNet;
using WelvaRo.Core.Models.Features.Processing.Referencia.Helpers.Qsol;
using WelvaRo.Core.Reporting.Modelo.Helpers;

namespace Informes.Modelo
{
    /// <summary>
    /// The building read from an IDF: zones, opaque envelope, openings, double partitions and, for
    /// the building itself (esObjeto), the ground floor U values and the facades.
    /// </summary>
    public class ModeloEdificio
    {
        public IdfReader Idf { get; }
        public ListaZonas Zonas { get; }
        public List<Cerramiento> Cerramientos { get; }
        public List<Hueco> Huecos { get; }
        public List<ParticionDoble> ListaParticiones { get; } = new List<ParticionDoble>();
        public List<Fachada> Fachadas { get; } = new List<Fachada>();

        /// <summary>
        /// The construction of each surface, keyed by surface name.
        /// </summary>
        public Dictionary<string, Construccion> Construcciones { get; }

        /// <summary>
        /// The surfaces that belong to the thermal envelope.
        /// </summary>
        public IEnumerable<Cerramiento> EnvolventeOpaca => Cerramientos.Where(c => c.Tipo != TipoCerramiento.NoEnvolvente);

        public ModeloEdificio(IdfReader idf, bool esObjeto)
        {
            Idf = idf;

            // Habitable: a thermostat or "Ocupada" other than "0"; conditioned: a thermostat.
            var habitables = QsolHelper.ZonasHabitables(idf);
            var termostatos = idf["ZoneControl:Thermostat"];
            Zonas = new ListaZonas(idf["Zone"].Select(z =>
            {
                var termostato = termostatos.FirstOrDefault(t => t[1].Value.EqualsIgnoreCase(z.Name));
                var consignas = termostato?.Values(3, 2) ?? Enumerable.Empty<string>();
                return new Zona(z)
                {
                    EsNoHabitable = !habitables.Contains(z.Name),
                    EsNoAcondicionada = termostato == null,
                    DaCalefaccion = consignas.Any(c => c.ContainsIgnoreCase("Heating") || c.ContainsIgnoreCase("DualSetpoint")),
                    DaRefrigeracion = consignas.Any(c => c.ContainsIgnoreCase("Cooling") || c.ContainsIgnoreCase("DualSetpoint"))
                };
            }));

            Cerramientos = idf["BuildingSurface:Detailed"].Select(s => new Cerramiento(s)).ToList();
            Huecos = idf["FenestrationSurface:Detailed"].Select(h => new Hueco(h)).ToList();
            Construcciones = Cerramientos.Where(c => c.Construccion != null)
                .ToDictionary(c => c.Nombre, c => new Construccion(c.Construccion), StringComparer.OrdinalIgnoreCase);

            var envolvente = new EnvolventeProcessor(this);
            envolvente.AsignarTipos();
            envolvente.GenerarParticionesDobles();
            if (esObjeto)
            {
                envolvente.GenerarTransmitanciaSoleras();
                envolvente.GenerarHuecosyFachadas();
            }
        }
    }
}
