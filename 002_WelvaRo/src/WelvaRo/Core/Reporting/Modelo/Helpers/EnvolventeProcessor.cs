/*
 * Classifies the building model's surfaces and rewrites their ground constructions for reporting,
 * all by changing the shared ModeloEdificio in place. AsignarTipos gives each surface a type, an
 * adjacency and a transmittance from its zone and boundary condition. The other methods filter on
 * those Tipo, Adyacencia and Transmitancia values. GenerarTransmitanciaSoleras replaces
 * ground-floor U values, and GenerarSolerasObjeto then builds constructions from them. Facades,
 * double partitions and the compactness ratio are derived from the same lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpNet;
using Informes.Modelo;

namespace WelvaRo.Core.Reporting.Modelo.Helpers
{
    internal class EnvolventeProcessor
    {
        /// <summary>
        /// Model read and changed by every method; all but Compacidad write to it.
        /// </summary>
        private ModeloEdificio _modelo;

        public EnvolventeProcessor(ModeloEdificio modelo)
        {
            _modelo = modelo;
        }

        /// <summary>
        /// Habitable zone volume divided by the opaque envelope area facing outside or ground; e.g.
        /// 600 of volume over 400 of area gives 1.5.
        /// </summary>
        internal double Compacidad()
        {
            var areaEnvolventeExterior = _modelo.EnvolventeOpaca
                    .Where(c => c.Adyacencia == TipoAdyacencia.Exterior || c.Adyacencia == TipoAdyacencia.Terreno)
                    .Sum(c => c.Area);

            var volumenTotal = _modelo.Zonas
                .Where(z => z.EsHabitable)
                .Sum(z => z.Volumen);

            return volumenTotal / areaEnvolventeExterior;
        }

        
        /// <summary>
        /// The calculator is built once over every surface and the IDF, then asked for a U value
        /// per ground floor; other surfaces keep theirs.
        /// </summary>
        internal void GenerarTransmitanciaSoleras()
        {
            var solerasCalculator = new SolerasCalulator(_modelo.Cerramientos, _modelo.Idf);
            foreach (var cerramiento in _modelo.Cerramientos)
            {
                // Only the floors on the ground are updated.
                if (cerramiento.Tipo == TipoCerramiento.SueloTerreno && cerramiento.Adyacencia == TipoAdyacencia.Terreno)
                {
                    cerramiento.Transmitancia = solerasCalculator.GetUsolera(cerramiento);
                }
            }
        }

        /// <summary>
        /// Gives each ground wall a construction of the form name_Terreno, with a ground layer and
        /// a virtual resistance prepended, so the wall matches its computed transmittance.
        /// </summary>
        internal void GenerarMurosTerreno()
        {
            // Subtracted from the total resistance 1/U to leave the virtual layer; the floor
            // version uses 0.17 instead.
            var rsi = 0.13;
            var rt = 0.25;
            // Construction names already rebuilt in this pass, so each gets one material and one
            // clone.
            var sdefined = new HashSet<string>();
            foreach (var cerramiento in _modelo.Cerramientos)
            {
                // Field 0 of the construction is its name; it is read for every surface but used
                // only for ground walls.
                var constructionname = cerramiento.Construccion[0].Value;
                if (cerramiento.Tipo == TipoCerramiento.MuroTerreno)
                {
                    if (sdefined.Contains(constructionname))
                    {
                        // A repeated construction name only repoints the surface, so the virtual
                        // layer keeps the U of the first wall seen with that name.
                        cerramiento.IdfObject[2].Value = constructionname + "_Terreno";
                    }
                    else
                    {
                        // Solves U = 1 / (rsi + rt + rvirt) for the virtual layer, so the rebuilt
                        // wall reproduces the computed transmittance; e.g. U = 0.5 gives 2 - 0.13
                        // - 0.25 = 1.62. A U of zero yields infinity and a U above about 2.6
                        // yields a negative resistance.
                        var rvirt = (1 / (cerramiento.Transmitancia) - rsi - rt);
                        // EnergyPlus Material:NoMass fields in order: name, roughness, thermal
                        // resistance, then thermal, solar and visible absorptance.
                        _modelo.Idf.Load($"Material:NoMass, RvirtMur_{constructionname},Rough,{rvirt.ToText()}, 0.9, 0.6, 0.6;");
                        sdefined.Add(constructionname);
                        // The clone is added before the construction is renamed below.
                        _modelo.Idf.Add(cerramiento.Construccion.Clone());
                        cerramiento.Construccion[0].Value = constructionname + "_Terreno";
                        // Field 2 of the surface object is pointed at the renamed construction.
                        cerramiento.IdfObject[2].Value = constructionname + "_Terreno";
                        // Field 1 is the outermost layer, so the order becomes Terreno_05, then
                        // the virtual material, then the original layers.
                        cerramiento.Construccion.InsertFields(1, "Terreno_05", "RvirtMur_" + constructionname);
                    }
                }
            }

        }
        
        /// <summary>
        /// Same rebuild as GenerarMurosTerreno for floors on the ground, with rsi 0.17 and the
        /// Rvirt_ prefix. It uses the Transmitancia written by GenerarTransmitanciaSoleras when
        /// that runs first.
        /// </summary>
        internal void GenerarSolerasObjeto()
        {
            var rsi = 0.17;
            var rt = 0.25;
            var sdefined = new HashSet<string>();
            foreach (var cerramiento in _modelo.Cerramientos)
            {
                var constructionname = cerramiento.Construccion[0].Value;
                if (cerramiento.Tipo == TipoCerramiento.SueloTerreno && cerramiento.Adyacencia == TipoAdyacencia.Terreno)
                {
                    if (sdefined.Contains(constructionname))
                    {
                        cerramiento.IdfObject[2].Value = constructionname + "_Terreno";
                    }
                    else
                    {
                        // Same inversion as for ground walls but with rsi 0.17; e.g. U = 0.4 gives
                        // 2.5 - 0.17 - 0.25 = 2.08.
                        var rvirt = (1/(cerramiento.Transmitancia) - rsi - rt);
                        _modelo.Idf.Load($"Material:NoMass, Rvirt_{constructionname},Rough,{rvirt.ToText()}, 0.9, 0.6, 0.6;");
                        sdefined.Add(constructionname);
                        _modelo.Idf.Add(cerramiento.Construccion.Clone());
                        // An F-factor floor carries the F-factor, area and exposed perimeter after
                        // its name instead of layers. Dropping those three fields and switching
                        // the class turns it into a layered Construction that can take the
                        // inserted layers.
                        if (string.Equals(cerramiento.Construccion.IdfClass, "Construction:FfactorGroundFloor", StringComparison.OrdinalIgnoreCase))
                        {
                            cerramiento.Construccion.IdfClass = "Construction";
                            cerramiento.Construccion.RemoveFields(1, 3);
                        }
                        cerramiento.Construccion[0].Value = constructionname + "_Terreno";
                        cerramiento.IdfObject[2].Value = constructionname + "_Terreno";
                        cerramiento.Construccion.InsertFields(1, "Terreno_05", "Rvirt_" + constructionname);                   
                    }
                }
            }
        }

        /// <summary>
        /// Builds one Fachada per orientation that has facade walls, with summed gross and glazed
        /// area; orientations without walls add nothing.
        /// </summary>
        internal void GenerarHuecosyFachadas()
        {

            foreach (var orientation in Enum.GetValues<OrientacionCTE>())
            {
                // The query is lazy and runs again for Any, each Sum and ToList.
                var muros = _modelo.Cerramientos.Where(c => c.Tipo == TipoCerramiento.Fachada & c.Orientation == orientation);
                if (muros.Any())
                {
                    var f = new Fachada()
                    {
                        Area = muros.Sum(f => f.Area),
                        Orientacion = orientation,
                        AreaAcristalada = muros.Sum(f => f.AreaAcristalada),
                        Muros = muros.ToList()
                    };
                    _modelo.Fachadas.Add(f);
                }
            }
        }

        internal void GenerarParticionesDobles()
        {
            // Interior surfaces keyed by name; two with the same Nombre make ToDictionary throw.
            var cerramientosinteriores = _modelo.Cerramientos.Where(x => string.Equals(x.Contorno, "Surface", StringComparison.OrdinalIgnoreCase)).ToDictionary(k => k.Nombre, v => v);

            // A pair whose two sides both point at each other yields two entries, one from each
            // side.
            foreach (var cerramiento in cerramientosinteriores)
            {
                var p = new ParticionDoble();
                p.Cerramiento = cerramiento.Value;
                p.Zona = _modelo.Zonas.First(z => string.Equals(z.Nombre, cerramiento.Value.Zona, StringComparison.OrdinalIgnoreCase));
                // Contorno2 must name another Surface-bounded surface, or the lookup throws; First
                // throws if no zone matches.
                p.ZonaAnexa = _modelo.Zonas.First(z => string.Equals(z.Nombre, cerramientosinteriores[cerramiento.Value.Contorno2].Zona, StringComparison.OrdinalIgnoreCase));
                p.EsHabitable = p.Zona.EsHabitable;
                p.EsAnexaHabitable = p.ZonaAnexa.EsHabitable;
                p.ParticionAnexa = cerramiento.Value.Contorno2;
                _modelo.ListaParticiones.Add(p);
            }
        }
        
        
        /// <summary>
        /// Branch order decides the result: a surface in a non-habitable zone is settled first,
        /// whatever its boundary. Adiabatic or self-referencing surfaces come next, then Surface,
        /// Outdoors and Ground. Any other Contorno leaves Tipo, Adyacencia and Transmitancia
        /// unchanged.
        /// </summary>
        internal void AsignarTipos()
        {
            // Case-sensitive set of zone names, so the zone match on openings and surfaces is
            // exact.
            var zonasnoHabitableNames = _modelo.Zonas.Where(z => z.EsNoHabitable).Select(z => z.Nombre).ToHashSet();
            foreach (var hueco in _modelo.Huecos)
            {
                if (zonasnoHabitableNames.Contains(hueco.Zona))
                {
                    hueco.Habitable = false;
                }
            }

            foreach (var cerramiento in _modelo.Cerramientos)
            {
                if (zonasnoHabitableNames.Contains(cerramiento.Zona))
                {
                    cerramiento.Habitable = false;
                    cerramiento.Adyacencia = TipoAdyacencia.Interior;
                    cerramiento.Tipo = TipoCerramiento.NoEnvolvente;
                }
                else if (string.Equals(cerramiento.Contorno, "Adiabatic", StringComparison.OrdinalIgnoreCase) || string.Equals(cerramiento.Nombre, cerramiento.Contorno2, StringComparison.OrdinalIgnoreCase))
                {
                    // Only a tilt of exactly 0 gives Adiabatico; every other tilt gives
                    // Medianeria.
                    if (cerramiento.Tilt == 0)
                    {
                        cerramiento.Tipo = TipoCerramiento.Adiabatico;
                    }
                    else
                    {
                        cerramiento.Tipo = TipoCerramiento.Medianeria;
                    }
                    cerramiento.Adyacencia = TipoAdyacencia.Interior;
                }
                else if (string.Equals(cerramiento.Contorno, "Surface", StringComparison.OrdinalIgnoreCase))
                {
                    // Contorno2 names the surface on the other side; its zone is checked.
                    if (zonasnoHabitableNames.Contains(UCalculator.ZonaAdyacente(_modelo, cerramiento)))
                    {
                        // Vertical by default, overridden when the tilt is exactly 0.
                        cerramiento.Tipo = TipoCerramiento.ParticionInteriorVertical;

                        if (cerramiento.Tilt == 0)
                        {
                            cerramiento.Tipo = TipoCerramiento.ParticionInteriorHorizontal;
                        }

                        cerramiento.Transmitancia = UCalculator.Unohabitable(_modelo,cerramiento);
                        cerramiento.Adyacencia = TipoAdyacencia.NoHabitable;
                    }
                    else
                    {
                        cerramiento.Tipo = TipoCerramiento.NoEnvolvente;
                        cerramiento.Transmitancia = UCalculator.Ub(cerramiento);
                        cerramiento.Adyacencia = TipoAdyacencia.Interior;
                    }

                }
                else if (string.Equals(cerramiento.Contorno, "Outdoors", StringComparison.OrdinalIgnoreCase))
                {
                    // A Type other than Wall, Floor or Roof keeps its earlier Tipo but still gets
                    // the exterior U and adjacency.
                    if (string.Equals(cerramiento.Type, "Wall", StringComparison.OrdinalIgnoreCase))
                    {
                        cerramiento.Tipo = TipoCerramiento.Fachada;
                    }
                    else if (string.Equals(cerramiento.Type, "Floor", StringComparison.OrdinalIgnoreCase))
                    {
                        cerramiento.Tipo = TipoCerramiento.Suelo;
                    }
                    else if (string.Equals(cerramiento.Type, "Roof", StringComparison.OrdinalIgnoreCase))
                    {
                        cerramiento.Tipo = TipoCerramiento.Cubierta;
                    }
                    cerramiento.Transmitancia = UCalculator.Uexterior(cerramiento);
                    cerramiento.Adyacencia = TipoAdyacencia.Exterior;
                }
                else if(string.Equals(cerramiento.Contorno, "Ground", StringComparison.OrdinalIgnoreCase) || string.Equals(cerramiento.Contorno, "GroundFCfactorMethod", StringComparison.OrdinalIgnoreCase))
                {
                    // Ground-bounded walls and floors become the MuroTerreno and SueloTerreno
                    // surfaces that the ground rebuild methods look for.
                    if (string.Equals(cerramiento.Type, "Wall", StringComparison.OrdinalIgnoreCase))
                    {
                        cerramiento.Tipo = TipoCerramiento.MuroTerreno;
                    }
                    else if (string.Equals(cerramiento.Type, "Floor", StringComparison.OrdinalIgnoreCase))
                    {
                        cerramiento.Tipo = TipoCerramiento.SueloTerreno;
                    }
                    else if (string.Equals(cerramiento.Type, "Roof", StringComparison.OrdinalIgnoreCase))
                    {
                        cerramiento.Tipo = TipoCerramiento.Cubierta;
                    }
                    // These ground U values are the ones GenerarMurosTerreno inverts; floors are
                    // recomputed by GenerarTransmitanciaSoleras.
                    cerramiento.Transmitancia = UCalculator.Uterreno(cerramiento);
                    cerramiento.Adyacencia = TipoAdyacencia.Terreno;
                }
            }
        }
    }
}
