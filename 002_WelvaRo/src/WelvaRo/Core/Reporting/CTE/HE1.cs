/*
 * Builds the HE1 envelope compliance data for a report from a building model and the shared
 * `Global.Instance` settings. The constructor computes compacity once, and that value later drives
 * both the n50 limit and the K limit. `GenerarCerramientosHuecosKLim` runs the opaque-element pass
 * and the opening pass in parallel. Each pass merges like elements into rows with their own U
 * limit. The method then gathers the rows into zones by name and turns the area sums, plus thermal
 * bridges, into area-weighted K and Ktabla. `Calcularn50` is separate and computes the
 * airtightness value and its limit from habitable areas, window permeability and habitable volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBRAVAN;
using WelvaRo.Core.Reporting.CTE.Tablas;
using WelvaRo.Core.Properties;
using Informes;
using Informes.Xml;
using WelvaRo.Core.Reporting.Resultados.XMLCollector;
using WelvaRo.Core.Reporting.Resultados.XMLCollector.Helpers;
using Informes.Modelo;
using WelvaRo.Core.Reporting.Modelo.Helpers;
using WelvaRo.Core.Reporting.Resultados;
using Capa = Informes.Xml.DatosEnvolventeTermica.Elemento.Capa;
using Puente = Informes.Xml.DatosEnvolventeTermica.Puente;

namespace WelvaRo.Core.Reporting.CTE
{
    internal class HE1
    {
        private readonly ModeloEdificio modelo;

        public HE1(ModeloEdificio modelo)
        {
            this.modelo = modelo;

            // Compacity is computed once here from the model. `Calcularn50` uses it for n50lim,
            // and `Tabla311` uses it for the K limit; `Construcciones` starts empty and is filled
            // by `GenerarCerramientos`.
            this.Compacidad = new EnvolventeProcessor(this.modelo).Compacidad();
            this.Construcciones = new Dictionary<string, List<Capa>>();
        }

        /// <summary>
        /// Stays null until `GenerarCerramientosHuecosKLim` runs, so the three summed counters
        /// below must not be read before that call.
        /// </summary>
        public List<ZonaHE1> ZonasHE1 { get; set; }



        /// <summary>
        /// Holds the merged rows of one zone name; element rows and opening rows land in the same
        /// instance when their Zona strings match exactly.
        /// </summary>
        internal class ZonaHE1
        {
            /// <summary>
            /// OrderBy on a bool puts false before true, so failing elements are listed first; the
            /// sort is stable, so insertion order is kept within each group.
            /// </summary>
            public List<CerramientoHE1> CerramientosOrdenados => this.Cerramientos.OrderBy(c => c.Cumple).ToList();

            /// <summary>
            /// An opening passes only when both its U and its permeability pass; openings failing
            /// either check come first.
            /// </summary>
            public List<HuecoHE1> HuecosOrdenados => this.Huecos.OrderBy(h => h.CumpleU && h.CumplePerm).ToList();

            public string Nombre { get; set; }

            public List<CerramientoHE1> Cerramientos { get; set; } = new List<CerramientoHE1>();
            public List<HuecoHE1> Huecos { get; set; } = new List<HuecoHE1>();

            public bool HayCerramientos => this.Cerramientos.Count > 0;

            public bool HayHuecos => this.Huecos.Count > 0;

            public int CerramientosNoCumplen => this.Cerramientos.Where(c => !c.Cumple).Count();

            public int HuecosNoCumplenU => this.Huecos.Where(c => !c.CumpleU).Count();

            public int HuecosNoCumplenPerm => this.Huecos.Where(c => !c.CumplePerm).Count();

            
        }

        /// <summary>
        /// Sums over all zones: two zones with 1 and 2 failing openings give 3.
        /// </summary>
        public int HuecosNoCumplenPerm => this.ZonasHE1.Select(c => c.HuecosNoCumplenPerm).Sum();

        public int HuecosNoCumplenU => this.ZonasHE1.Select(c => c.HuecosNoCumplenU).Sum();

        public int CerramientosNoCumplen => this.ZonasHE1.Select(c => c.CerramientosNoCumplen).Sum();
        /// <summary>
        /// Set by `GenerarCerramientosHuecosKLim` as the area-weighted mean transmittance including
        /// thermal bridges; Ktabla is the same mean using each row's limit U, with no bridge term.
        /// </summary>
        public double K { get; set; }
        public double Ktabla { get; set; }
        public double Klim { get; set; }
        public double n50 { get; set; }
        public double n50lim { get; set; }
        public double PermeabilidadLim { get; set; }
        public double Compacidad;
        public double Qsol => this.Datos.QSol;
        /// <summary>
        /// Chosen only by use: 2 when residential, 4 otherwise.
        /// </summary>
        public double Qsollim => this.Datos.EsResidencial ? 2 : 4;
        public bool EsResidencial => this.Datos.EsResidencial;
        /// <summary>
        /// Every read goes to the shared singleton, so the values reflect its state when read, not
        /// when this object was built.
        /// </summary>
        public Global Datos => Global.Instance;
        /// <summary>
        /// Keyed by construction name; the first layer list recorded for a name is kept.
        /// </summary>
        public Dictionary<string, List<Capa>> Construcciones;

        public void Calcularn50()
        {
            

            // Starts at 16 and becomes 29 for existing buildings; it multiplies the opaque area
            // term below.
            double aEnvolvente = 16.0;

            if(this.Datos.EsExistente)
            {
                aEnvolvente = 29;
            }

            // Only habitable facade and roof net areas count towards At; other element types are
            // left out.
            double At = modelo.Cerramientos
                .Where(c => c.Habitable && (c.Tipo == TipoCerramiento.Fachada || c.Tipo == TipoCerramiento.Cubierta))
                .Sum(f => f.AreaNeta);

            // Doors are excluded, and each window area is weighted by its own permeability C.
            double Ah = modelo.Huecos
                .Where(h => h.Habitable && !h.EsPuerta)
                .Sum(h => h.Area * h.C);

            double V = modelo.Zonas.Where(z => z.EsHabitable).Sum(z => z.Volumen);

            // Example: Ah = 10 m² × 27 = 270, At = 200, factor 16 and V = 500 give 0.629 × (270 +
            // 3200) / 500 ≈ 4.37.
            this.n50 = (0.629 * (Ah + aEnvolvente * At)) / V;

            double compacidad = this.Compacidad;
            // The limit is 6 up to compacity 2, 3 from 4 upward, and linear in between: compacity
            // 3 gives 6 − 1.5 × 1 = 4.5.
            if (compacidad <= 2)
            {
                n50lim = 6;
                return;
            }
            if (compacidad >= 4)
            {
                n50lim = 3;
                return;
            }

            // Entre 2 y 4
            this.n50lim = 6 - 1.5 * (compacidad - 2);
            return;

        }

        public double Area => Global.Instance.Area;
        public List<Puente> PuentesTermicos { get; set; }

        /// <summary>
        /// Any application type other than new or extension falls to the renovation or
        /// change-of-use text.
        /// </summary>
        public string TipoAplicacion
        {
            get
            {
                switch (Datos.IdentificacionEdificio.TipoAplicacion)
                {
                    case Informes.IdentificacionEdificio.TipoDeAplicacion.Nuevo:
                        {
                            return "Nuevo";
                        }
                    case Informes.IdentificacionEdificio.TipoDeAplicacion.Ampliacion:
                        {
                            return "de Ampliación";
                        }
                    default:
                        {
                            return "de Reforma o Cambio de Uso";
                        }
                }
            }
        }

        /// <summary>
        /// Resets K and Ktabla and builds element and opening rows, merging them into zones while
        /// accumulating the sums. It then adds thermal bridges and divides by the total area to get
        /// means.
        /// </summary>
        public void GenerarCerramientosHuecosKLim()
        {
            K = 0;
            Ktabla = 0;
            double sumArea = 0;

            Dictionary<string, ZonaHE1> zonasHE1Dic = new Dictionary<string, ZonaHE1>();
            // One table instance serves both passes; its limits depend only on compacity and the
            // global climate zone.
            Tabla311 Tabla = new Tabla311(Compacidad);

            List<HuecoHE1> huecosPerm = new List<HuecoHE1>();
            List<CerramientoHE1> cerrList = new List<CerramientoHE1>();

            // Parallel.Invoke returns only after both actions finish, so both lists are complete
            // before the loops below read them; each action fills its own list.
            System.Threading.Tasks.Parallel.Invoke(
                () => GenerarCerramientos(cerrList,Tabla),
                () => GenerarHuecos(huecosPerm, Tabla));

            foreach (var item in cerrList)
            {
                ZonaHE1 zonaHE1;
                // A zone is created the first time its name appears, so a zone that has only
                // openings still gets an entry.
                if(!zonasHE1Dic.TryGetValue(item.Zona, out zonaHE1) )
                {
                    zonaHE1 = new ZonaHE1() { Nombre = item.Zona };
                    zonasHE1Dic.Add(item.Zona, zonaHE1);
                }
                zonaHE1.Cerramientos.Add(item);

                // K collects area × actual U and Ktabla collects area × limit U; sumArea is their
                // common denominator.
                K += item.Area * item.U;
                Ktabla += item.Area * item.Ulim;
                sumArea += item.Area;
            }
            foreach (var item in huecosPerm)
            {

                ZonaHE1 zonaHE1;
                if (!zonasHE1Dic.TryGetValue(item.Zona, out zonaHE1))
                {
                    zonaHE1 = new ZonaHE1() { Nombre = item.Zona };
                    zonasHE1Dic.Add(item.Zona, zonaHE1);
                }

                zonaHE1.Huecos.Add(item);

                // Openings contribute their whole-window U (Uventana), not the glass or frame
                // value.
                K += item.Area * item.Uventana;
                Ktabla += item.Area * item.Ulim;
                sumArea += item.Area;
            }

            // Bridges are gathered from the model and kept for the report; their length × linear
            // transmittance is added to K only.
            this.PuentesTermicos = RecopiladorPuentes.Recopilar(this.modelo);

            //Puentes Térmicos
            K += PuentesTermicos.Sum(p => p.Longitud * p.Transmitancia);
        
            // Example: a 100 m² wall at U 0.5, a 20 m² window at U 2.0 and a 10 m bridge at 0.1
            // give K = (50 + 40 + 1) / 120 ≈ 0.76; bridges add to the numerator but not to the
            // area.
            K /= sumArea;
            Ktabla /= sumArea;
            ZonasHE1 = zonasHE1Dic.Values.ToList();

            // Klim comes from the table for compacity, use and application type, independently of
            // the rows built above.
            Klim = Tabla.Klim();
        }

        /// <summary>
        /// Merges opaque elements sharing type, zone, orientation, construction name and
        /// transmittance into one row, skipping zones listed as non-habitable; areas are summed and
        /// member names kept in Componentes.
        /// </summary>
        public void GenerarCerramientos(List<CerramientoHE1> cerramientos, Tabla311 Tabla)
        {
            var grupos = this.modelo.EnvolventeOpaca
            .GroupBy(c => new
            {
                c.Tipo,
                c.Zona,
                c.Orientation,
                c.Construccion.Name,
                c.Transmitancia
            })
            .ToList();

            foreach (var g in grupos)
            {
                if (this.modelo.Zonas.NoHabitables.Contains(g.Key.Zona))
                {
                    continue;
                }

                var area = g.Sum(c => c.AreaNeta);
                var orientacion = g.Key.Orientation;
                var U = g.Key.Transmitancia;
                // Layers are looked up with the first group member's Nombre; TryAdd keeps the
                // first list stored under a construction name and ignores later ones.
                var capas =  this.modelo.Construcciones[g.First().Nombre].Capas;
                var construccion = g.Key.Name;
                var tipo = g.Key.Tipo;

                Construcciones.TryAdd(construccion, capas);

                var cerramientoHE1 = new CerramientoHE1
                {
                    Zona = g.Key.Zona,
                    
                    Orientacion = orientacion,

                    Tipo = tipo,
                    Area = area,
                    U = U,
                    Componentes = g.Select(c => c.Nombre).ToList(),
                    Construccion = construccion,

                };

                // The limit is set after the row is built because `Tabla311` reads the row's Tipo.
                cerramientoHE1.Ulim = Tabla.Limite(cerramientoHE1);

                cerramientos.Add(cerramientoHE1);
            }
        }
        /// <summary>
        /// Same merging for openings, keyed on thermal, solar, orientation, zone and permeability
        /// values; FF, g and EsPuerta are not in the key and are taken from the group's first
        /// member.
        /// </summary>
        private void GenerarHuecos(List<HuecoHE1> huecos, Tabla311 Tabla)
        {
            // The limit is 9 when the winter zone string is exactly C, D or E (case-sensitive),
            // otherwise 27; it is written to the shared property and copied into each row.
            PermeabilidadLim = new string[] { "C", "D", "E" }
                                        .Contains(Datos.ZonaClimaticaInvierno)
                                        ? 9 : 27;
            

            var gruposHuecos = this.modelo.Huecos
            .GroupBy(h => new
            {
                h.Transmitancia,
                h.Umarco,
                h.Uvidrio,
                h.Absortividad,
                h.Ggl,
                h.Fsh,
                h.Orientation,
                h.Zona,
                h.C,
            })
            .ToList();

                foreach (var g in gruposHuecos)
                {
                if(this.modelo.Zonas.NoHabitables.Contains(g.Key.Zona))
                {
                    continue;
                }

                    var areaTotal = g.Sum(h => h.Area);

                    var orientacion = g.Key.Orientation;
                    var U = g.Key.Transmitancia;
                    var Umarco = g.Key.Umarco;
                    var Uvidrio = g.Key.Uvidrio;
                    var Ggl = g.Key.Ggl;
                    var Fsh = g.Key.Fsh;
                    var FF = g.First().FF;
                    var gg = g.First().g;
                    var absortividad = g.First().Absortividad;
                    var Permeabilidad = g.First().C;

                    var hueco = new HuecoHE1
                    {
                        Zona = g.Key.Zona,
                        Area = areaTotal,
                        Orientacion = orientacion,
                        Uvidrio = Uvidrio,
                        Umarco = Umarco,
                        Uventana = U,
                        Ggl = Ggl,
                        Fsh = Fsh,
                        FF = FF,
                        g = gg,
                        Absortividad = absortividad,
                        Componentes = g.Select(h => h.Nombre).ToList(),
                        EsPuerta = g.First().EsPuerta,
                        Permeabilidad = Permeabilidad,
                        PermeabilidadLim = PermeabilidadLim,
                    };
                // A door gets the fixed door limit; any other opening gets the window limit for
                // the climate zone.
                hueco.Ulim = Tabla.Limite(hueco);
                huecos.Add(hueco);
                }

            }

        /// <summary>
        /// One merged row of opaque envelope, which passes when U is at most its limit: a wall at
        /// 0.45 against 0.41 fails.
        /// </summary>
        internal class CerramientoHE1
        {
            public string Zona { get; set; }
            public OrientacionCTE Orientacion { get; set; }
            public TipoCerramiento Tipo { get; set; }
            public double Area { get; set; }
            public double U { get; set; }
            public double Ulim { get; set; }
            public List<Capa> Capas { get; set; }
            public string Construccion { get; set; }
            public List<string> Componentes { get; set; }

            public bool Cumple => this.U <= this.Ulim;

            /// <summary>
            /// Unlisted types, NoEnvolvente among them, fall through to the default text.
            /// </summary>
            public string TipoTexto
            {
                get
                {
                    switch (this.Tipo)
                    {
                        case TipoCerramiento.Suelo:
                            return "Suelo";
                        case TipoCerramiento.SueloTerreno:
                            return "Suelo sobre el terreno";
                        case TipoCerramiento.Adiabatico:
                            return "Adiabático";
                        case TipoCerramiento.Cubierta:
                            return "Cubierta";
                        case TipoCerramiento.CubiertaEnterrada:
                            return "Cubierta enterrada";
                        case TipoCerramiento.Fachada:
                            return "Fachada";
                        case TipoCerramiento.Medianeria:
                            return "Medianería";
                        case TipoCerramiento.MuroTerreno:
                            return "Muro enterrado";
                        case TipoCerramiento.ParticionInteriorHorizontal:
                            return "Partición horizontal";
                        case TipoCerramiento.ParticionInteriorVertical:
                            return "Partición vertical";
                        default:
                            return "Cerramiento no perteneciente a la envolvente térmica";
                    }
                }
            }
        }

        /// <summary>
        /// One merged row of openings; U and permeability are checked separately.
        /// </summary>
        internal class HuecoHE1
        {
            public string Zona { get; set; }
            public OrientacionCTE Orientacion { get; set; }
            public double Fsh { get; set; }
            public double FF { get; set; }
            public double Ggl { get; set; }
            public double Area { get; set; }
            public double Uvidrio { get; set; }
            public double Umarco { get; set; }
            public double Uventana { get; set; }
            public double Ulim { get; set; }
            public double g { get; set; }
            public double Absortividad { get; set; }
            public List<string> Componentes { get; set; }

            public bool CumpleU => this.Uventana <= this.Ulim;

            /// <summary>
            /// Doors always pass the permeability check whatever their value; a window with C 27
            /// passes only where the limit is 27.
            /// </summary>
            public bool CumplePerm => this.EsPuerta || this.Permeabilidad <= this.PermeabilidadLim;

            public bool Cumple => this.CumpleU && this.CumplePerm;

            public bool EsPuerta { get; set; }
            public double Permeabilidad { get; set; }
            public double PermeabilidadLim { get; set; }
        }

    }
}
