/*
 * Builds the building's list of thermal bridges from per-zone bridge lengths and psi values,
 * merged by bridge type. Each habitable zone contributes ten PT records at fixed positions. These
 * are then grouped by type into Puente objects that carry the total length and the length-weighted
 * transmittance, named PT_001 upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EpNet;
using Informes.Modelo;
using static Informes.Xml.DatosEnvolventeTermica;

namespace WelvaRo.Core.Reporting.Resultados.XMLCollector.Helpers
{
    internal static class RecopiladorPuentes
    {
        /// <summary>
        /// Holds one zone's value for one bridge position and exists only inside Recopilar, before
        /// grouping.
        /// </summary>
        private class PT
        {
            public string Tipo { get; set; }
            public double Longitud { get; set; }
            public double Transmitancia { get; set; }
        }

        internal static List<Puente> Recopilar(ModeloEdificio modelo)
        {
            var puentesTermicos = new List<PT>();

            // Puentes térmicos definidos
            foreach (IdfObject zona in modelo.Idf["Zone"])
            {
                // Zones whose Name is in NoHabitables are skipped entirely and add no length.
                if (!modelo.Zonas.NoHabitables.Contains(zona.Name))
                {
                    // Extraer datos de puentes térmicos.
                    double[] longitudesPT = zona.ReadData("LongitudPuentes").Split(",").Select(o => o.ToNumber()).ToArray();
                    double[] transmitanciasPT = zona.ReadData("PsiPuentes").Split(",").Select(o => o.ToNumber()).ToArray();
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[0], Transmitancia = transmitanciasPT[0], Tipo = "Frente_de_forjado" }); // FF
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[1], Transmitancia = transmitanciasPT[1], Tipo = "Forjado_de_cubierta" }); // FC
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[2], Transmitancia = transmitanciasPT[2], Tipo = "Forjado_de_suelo_al_exterior" }); // FSE
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[3], Transmitancia = transmitanciasPT[3], Tipo = "Esquina_saliente" }); // ESQS
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[4], Transmitancia = transmitanciasPT[4], Tipo = "Esquina_entrante" }); // ESQE
                    // Positions 5, 6 and 7 share the type Hueco_de_ventana, so they merge into one
                    // Puente below.
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[5], Transmitancia = transmitanciasPT[5], Tipo = "Hueco_de_ventana" }); // HUEC1
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[6], Transmitancia = transmitanciasPT[6], Tipo = "Hueco_de_ventana" }); // HUEC2
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[7], Transmitancia = transmitanciasPT[7], Tipo = "Hueco_de_ventana" }); // HUEC3
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[8], Transmitancia = transmitanciasPT[8], Tipo = "Pilar" }); // PIL
                    puentesTermicos.Add(new PT { Longitud = longitudesPT[9], Transmitancia = transmitanciasPT[9], Tipo = "Union_entre_solera_en_contacto_con_el_terreno_y_muro_exterior" }); // UcSUT                                                                                                                  
                }
            }

            var puentesTermicosPorTipo = new List<Puente>();
            int contador = 1;
            // There are at most eight distinct types, because three positions share one.
            foreach (string tipo in puentesTermicos.Select(p => p.Tipo).Distinct())
            {
                double longitudTotal = puentesTermicos.Where(p => String.Equals(p.Tipo, tipo, StringComparison.OrdinalIgnoreCase)).Sum(p => p.Longitud);
                // Types whose summed length is not positive are skipped, which also avoids a
                // division by zero. The counter only advances for emitted entries, so the names
                // stay consecutive.
                if (longitudTotal > 0)
                {
                    // The transmittance is the length-weighted mean. For example, lengths 10 and
                    // 30 with psi 0.5 and 0.9 give a total of 40 and (0.5·10 + 0.9·30)/40 = 0.8.
                    puentesTermicosPorTipo.Add(new Puente 
                    {
                        Nombre = $"PT_{contador:000}", 
                        Tipo = tipo,
                        Longitud = longitudTotal,
                        Transmitancia = puentesTermicos.Where(p => String.Equals(p.Tipo, tipo, StringComparison.OrdinalIgnoreCase)).Sum(p => p.Transmitancia * p.Longitud / longitudTotal),
                        ModoDeObtencion = "Usuario"
                    });
                    contador++;
                }
            }

            // The list is empty when there are no habitable zones or when every summed length is
            // zero.
            return puentesTermicosPorTipo;
        }
    }
}
