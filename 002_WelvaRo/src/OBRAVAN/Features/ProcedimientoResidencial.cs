/*
 * Rewrites the EnergyPlus IDF held by a ModeloEdificio into a fixed residential setup: furniture
 * mass, occupancy, schedules, internal loads, hot water, thermostats, ideal air systems for
 * unconditioned zones, infiltration with night ventilation, and window shading. Procesar stores
 * the model, its IdfReader and the Global singleton in static members, then runs the steps in a
 * set order. Each step removes or edits IDF objects and adds new ones as IDF text through
 * Idf.Load. Later steps refer by name to objects that earlier steps create. SimplificaShading runs
 * last and merges equivalent window shades and shading controls.
 */
using CommunityToolkit.Mvvm.Messaging;
using Informes.Modelo;
using WelvaRo.Helpers;
using EpNet;
using EpNet.GeometryHelpers;
using EpNet.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;


namespace OBRAVAN.Features
{
    public static class ProcedimientoResidencial
    {
        /// <summary>
        /// State shared by every step below. Only Procesar assigns it, so no step can run before
        /// Procesar, and each new Procesar call replaces it for all of them.
        /// </summary>
        static Global _global;
        static IdfReader Idf { get; set; }
        static ModeloEdificio _modelo { get; set; }
        public static void Procesar(ModeloEdificio modelo)
        {
            _modelo = modelo;             
            Idf = modelo.Idf;
            _global = Global.Instance;
            // The order matters: HorariosResidenciales creates the schedules that the people,
            // equipment, water and thermostat objects name. ConsignasAcondicionadas rewires
            // existing thermostats before ConsignasyAireExteriorenNoAcondicionadas adds new ones.
            // Those new ones point straight at ConsignasResidencial, so they never pass through
            // that loop.
            MobiliarioResidencial();
            PersonasResidencial();
            HorariosResidenciales();
            CargasInternas();
            ACS();
            ConsignasAcondicionadas();
            ConsignasyAireExteriorenNoAcondicionadas();
            // Runs after the unconditioned zones have loaded their DesignSpecification:OutdoorAir
            // objects. This means its reset of field 6 to "Siempre" reaches those objects as well.
            InfiltracionesYNocturnasHabitables();
            MeterSombreado();
            SimplificaShading();
        }
        private static void MobiliarioResidencial()
        {

            // Any existing material and construction with this name are removed before being
            // loaded again. Repeated runs therefore leave one copy of each instead of duplicate
            // names.
            var oMobi = Idf["Material"].GetByName("MobiliarioResidencial");
            if (oMobi != null)
            {
                Idf.Remove(oMobi);
            }
            var oCMobi = Idf["Construction"].GetByName("MobiliarioResidencial");
            if (oCMobi != null)
            {
                Idf.Remove(oCMobi);
            }
            Idf.Load("Material,MobiliarioResidencial,MediumRough,0.1,0.18,450,1200,0.9,0.6,0.6;Construction,MobiliarioResidencial,MobiliarioResidencial;");
            // Drops every InternalMass whose name contains "_Mobiliario", in any case. This
            // removes the objects an earlier run created before new ones are added.
            Idf.RemoveAll(o => string.Equals(o.IdfClass, "InternalMass", StringComparison.OrdinalIgnoreCase) && o[0].Value.IndexOf("_Mobiliario", StringComparison.OrdinalIgnoreCase) >= 0);
            foreach (var zone in Idf["Zone"])
            {
                var area = zone.GetArea();
                // Zones whose computed area is zero or negative get no furniture mass. Every other
                // zone gets one InternalMass with a surface area of half its floor area. For
                // example, an 80 m² zone gets 40.
                if(area > 0)
                {
                    Idf.Load($"InternalMass,{zone.Name}_Mobiliario,MobiliarioResidencial,{zone.Name},{(area/2).ToText()}");
                }
            }
            
        }
        private static void PersonasResidencial()
        {
            // Only People objects whose field 1 matches a habitable zone are rewritten. People in
            // other zones keep their own schedules and density.
            var people = Idf["People"].Where(p => _modelo.Zonas.Habitables.Contains(p[1]));
            foreach(var p in people)
            {
                p[9].Value = "PersonasCTE";
                p[3].Value = "People/Area";
                // Field 3 switches the calculation method to People/Area, so field 5 holds the
                // density. It is set to 0.03, with the schedules created in HorariosResidenciales.
                p[5].Number = 0.03;
                p[2].Value = "OcupacionResidencial";
            }
        }
        private static void HorariosResidenciales()
        {
            List<IdfObject> schedulecompactos = Idf["Schedule:Compact"];
            string[] patrones = { "PersonasCTE", "OcupacionResidencial", "IluminacionEquiposResidencial", "ACSResidencial", "CalefaccionResidencial", "RefrigeracionResidencial", "Siempre 4" };
            // Removes every compact schedule whose name contains any of the patterns, in any case,
            // so names like "PersonasCTE2" go as well. ToList fixes the matches before any Remove
            // call runs.
            foreach (var h in
                schedulecompactos
                .Where(h => patrones.Any(p => h[0].Value.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList())
            {
                Idf.Remove(h);
            }
            // The thermostat schedules differ by season. Heating runs 20 from 07:00 to 23:00 and
            // 17 otherwise, but is -50 from June through September. From June through September,
            // cooling runs 27, then 99 until 15:00, 25 until 23:00 and 27 to midnight. In the
            // other months only the summer design day uses that profile, and every other day holds
            // 99.
            foreach (var item in new[] 
            {
                "Schedule:Compact,PersonasCTE,Any Number,Through:12/31,For:AllDays,Until:24:00,117.21;",
                "Schedule:Compact,OcupacionResidencial,Fraction,Through:31 Dec,For:Weekdays SummerDesignDay,Until:07:00,1,Until:15:00,0.25,Until:23:00,0.5,Until:24:00,1,For:Weekends Holidays,Until:24:00,1,For:AllOtherDays,Until:24:00,0;",
                "Schedule:Compact,IluminacionEquiposResidencial,Fraction,Through:31 Dec,For:WinterDesignDay,Until:24:00,0,For:AllOtherDays,Until:07:00,0.1,Until:18:00,0.3,Until:19:00,0.5,Until:23:00,1,Until:24:00,0.5;",
                "Schedule:Compact,ACSResidencial,Fraction,Through:31 Dec,For:AllDays,Until:01:00,0.01,Until:05:00,0,Until:06:00,0.01,Until:07:00,0.03,Until:08:00,0.1,Until:10:00,0.07,Until:12:00,0.06,Until:14:00,0.05,Until:15:00,0.04,Until:16:00,0.03,Until:18:00,0.04,Until:19:00,0.05,Until:20:00,0.07,Until:22:00,0.06,Until:24:00,0.05;",
                "Schedule:Compact,CalefaccionResidencial,Any Number,Through:31 May,For:AllDays,Until:07:00,17,Until:23:00,20,Until:24:00,17,Through:30 Sep,For:AllDays,Until:24:00,-50,Through:31 Dec,For:AllDays,Until:07:00,17,Until:23:00,20,Until:24:00,17;",
                "Schedule:Compact,RefrigeracionResidencial,Any Number,Through:31 May,For:SummerDesignDay,Until:07:00,27,Until:15:00,99,Until:23:00,25,Until:24:00,27,For:AllOtherDays,Until:24:00,99,Through:30 Sep,For:AllDays,Until:07:00,27,Until:15:00,99,Until:23:00,25,Until:24:00,27,Through:31 Dec,For:SummerDesignDay,Until:07:00,27,Until:15:00,99,Until:23:00,25,Until:24:00,27,For:AllOtherDays,Until:24:00,99;",
                "Schedule:Compact,Siempre 4,Any Number,Through:12/31,For:AllDays,Until:24:00,4;",
            })
            {
                Idf.Load(item);
            }
        }
        private static void CargasInternas()
        {
            var zonasHabitables = _modelo.Zonas.Habitables;
            // Removes only OtherEquipment whose zone field matches a habitable zone. Each
            // habitable zone then receives one new equipment object at 4.4 W per unit area,
            // following IluminacionEquiposResidencial.
            Idf.RemoveAll(o => string.Equals(o.IdfClass, "OtherEquipment", StringComparison.OrdinalIgnoreCase) && zonasHabitables.Contains(o[2]));
            foreach (var zona in zonasHabitables)
            {
                Idf.Load($"OtherEquipment,Equipos{zona},None,{zona},IluminacionEquiposResidencial,Watts/Area,,4.4,,0,0.7,0,0,Equipos;");
            }            
            // Unlike the equipment above, every Lights object in the model is rewritten, whatever
            // its zone, to 4.4 Watts/Area on the same schedule.
            foreach (var l in Idf["Lights"])
            {
                l[3].Value = "Watts/Area";
                l[2].Value = "IluminacionEquiposResidencial";
                l[5].Number = 4.4;
            }
        }
        private static void ACS()
        {
            foreach (var water in Idf["WaterUse:Equipment"])
            {
                water[3].Value = "ACSResidencial";
                // The flow stored under the "ACS" key replaces field 2 only when it is not empty.
                // With an empty value the existing flow stays and a warning dialog is sent
                // instead, once for each such object.
                var caudalACS = water.ReadData("ACS");
                if (string.Equals(caudalACS, "", StringComparison.OrdinalIgnoreCase))
                {
                    WeakReferenceMessenger.Default.Send(new ActivateDialogMessage("Aviso", "En Residencial, con el modo HVAC Detallado: 2-Datos de HVAC Detallado, tan solo se utiliza el caudal máximo de la Salida de agua.\r\n\r\nLa programación será sobreescrita por la correspondiente a ACS Residencial", true));
                }
                else
                {
                    water[2].Value = caudalACS;
                }
            }
        }
        private static void ConsignasAcondicionadas()
        {
            // All dual setpoint objects are deleted and one named ConsignasResidencial is loaded.
            // It combines the heating and cooling schedules built earlier. Every existing zone
            // thermostat is then pointed at it through field 4.
            Idf.RemoveAll(o => string.Equals(o.IdfClass, "ThermostatSetpoint:DualSetpoint", StringComparison.OrdinalIgnoreCase));
            Idf.Load("ThermostatSetpoint:DualSetpoint,ConsignasResidencial,CalefaccionResidencial,RefrigeracionResidencial;");
            foreach (var z in Idf["ZoneControl:Thermostat"])
            {
                z[4].Value = "ConsignasResidencial";
            }
        }
        private static void ConsignasyAireExteriorenNoAcondicionadas()
        {
            foreach (var zona in _modelo.Zonas.NoAcondicionadas)
            {
                // The control type schedule "Siempre 4" holds a constant 4, which EnergyPlus reads
                // as dual setpoint control. Each unconditioned zone also gets a 0.63
                // air-changes-per-hour outdoor air specification. The ideal loads system loaded
                // next refers to it by name.
                Idf.Load($"ZoneControl:Thermostat,{zona} Thermostat,{zona},Siempre 4,ThermostatSetpoint:DualSetpoint,ConsignasResidencial;");               
                Idf.Load($"DesignSpecification:OutdoorAir,{zona} Design Specification Outdoor Air Object,AirChanges/Hour,,,,0.63,Siempre;");
                AsignaSistemasIdeales(zona);
            }
        }
        private static void AsignaSistemasIdeales(string zona)
        {
            // The three objects are linked only by names built from the zone name. The system's
            // inlet node, the equipment list and the connections object must keep matching
            // strings: "{zona} Ideal Loads Supply Inlet" and "{zona} Equipment".
            Idf.Load($"ZoneHVAC:IdealLoadsAirSystem,{zona} Ideal Loads System, Siempre, {zona} Ideal Loads Supply Inlet,,, 50, 13, 0.0156, 0.0077, NoLimit,,,NoLimit,,,,,None,,None,{zona} Design Specification Outdoor Air Object,,None,NoEconomizer,None;");
            Idf.Load($"ZoneHVAC:EquipmentList,{zona} Equipment,SequentialLoad,ZoneHVAC:IdealLoadsAirSystem,{zona} Ideal Loads System,1,1,,;");
            Idf.Load($"ZoneHVAC:EquipmentConnections,{zona},{zona} Equipment,{zona} Ideal Loads Supply Inlet,,{zona}AirNode,{zona}ReturnNode;");
        }
        private static void InfiltracionesYNocturnasHabitablesCon063()
        {
            var zonasHabitables = _modelo.Zonas.Habitables;
            // Same per-zone formula as the method below, but each zone's night ventilation uses
            // its own all-year schedule on until 08:00, with no aggregate stored in Global.
            double infiltracionesEnRenh = new Infiltraciones(_modelo).Calcular();
            foreach (var d in Idf["DesignSpecification:OutdoorAir"])
            {
                d[6].Value = "Siempre";
            }
            foreach (string zona in zonasHabitables)
            {
                IdfObject z = Idf["Zone"].First(o => string.Equals(o[0].Value, zona, StringComparison.OrdinalIgnoreCase));
                double vol = z.GetVolume();
                double ventNat = z.GetOutdoorAirFlow() * 3600 / vol;
                double ventNatYloAdd_EnRenh_Nocturna = 4.0 - infiltracionesEnRenh - ventNat;
                if (ventNatYloAdd_EnRenh_Nocturna > 0)
                {
                    Idf.Load($"Schedule:Compact,Nocturna{zona}, Any Number, Through: 12/31, For:AllDays, Until:08:00,1,Until:24:00,0;");
                    LoadVentilacionNatural($"Nocturna{zona}", zona, ventNatYloAdd_EnRenh_Nocturna, $"Nocturna{zona}");
                }
                if (infiltracionesEnRenh > 0)
                {
                    LoadInfiltracionZona($"Infiltracion{zona}", zona, infiltracionesEnRenh);
                }
            }
        }
        private static void InfiltracionesYNocturnasHabitables()
        {
            var zonasHabitables = _modelo.Zonas.Habitables;
            var ventNat_YloAdd_PorZonaHabitable = new Dictionary<string, double>();
            double volHabitables = 0;
            double cauElemVentNatHabitables = 0.0;
            // Each habitable zone's outdoor air flow is turned into air changes per hour as flow ×
            // 3600 / volume. For example, 0.05 over 180 m³ gives 1.0. The Zone object is found by
            // case-insensitive name, and First throws if a habitable zone has no Zone object.
            foreach (string zona in zonasHabitables)
            {
                IdfObject z = Idf["Zone"].First(o => string.Equals(o[0].Value, zona, StringComparison.OrdinalIgnoreCase));
                double vol = z.GetVolume();
                volHabitables += vol;
                double cauElemVentNat = z.GetOutdoorAirFlow();
                cauElemVentNatHabitables += cauElemVentNat;
                double ventNat = cauElemVentNat * 3600 / vol;
                ventNat_YloAdd_PorZonaHabitable.Add(zona, ventNat);
            }
            // The same conversion over all habitable zones together, with summed flow and summed
            // volume, is stored in Global.RenHora. With no habitable zones both sums are 0 and the
            // division gives NaN.
            double ventNatHabitables_YloAdd_EnRenh = cauElemVentNatHabitables * 3600 / volHabitables;
            _global.RenHora = ventNatHabitables_YloAdd_EnRenh;
            double infiltracionesEnRenh = new Infiltraciones(_modelo).Calcular();
            foreach (var d in Idf["DesignSpecification:OutdoorAir"])
            {
                d[6].Value = "Siempre";
            }
            var oSch = Idf["Schedule:Compact"].GetByName("Nocturna");
            if (oSch != null)
            {
                Idf.Remove(oSch);
            }
            // The shared night schedule is 1 until 08:00 only from June through September, and 0
            // at all other times. Any earlier "Nocturna" schedule is removed first so the name is
            // unique.
            Idf.Load($"Schedule:Compact,Nocturna, Any Number, Through: 05/31, For:AllDays, Until:24:00,0,Through: 09/30, For:AllDays, Until:08:00,1,Until:24:00,0,Through: 12/31, For:AllDays,Until:24:00,0;");
            foreach (string zona in zonasHabitables)
            {
                double ventNat_YloAdd = ventNat_YloAdd_PorZonaHabitable[zona];
                // Night ventilation tops each zone up to 4 air changes per hour, after
                // infiltration and the zone's own ventilation. For example, 4.0 − 0.63 − 1.0 =
                // 2.37. A zone already at or above 4 gets none.
                double ventNatYloAdd_EnRenh_Nocturna = 4.0 - infiltracionesEnRenh - ventNat_YloAdd;
                if (ventNatYloAdd_EnRenh_Nocturna > 0)
                {
                    LoadVentilacionNatural($"Nocturna{zona}", zona, ventNatYloAdd_EnRenh_Nocturna, "Nocturna");
                }
                // Infiltration uses the same whole-building rate for every habitable zone. By
                // default it runs on the "Siempre" schedule, and it is added only when the
                // computed rate is positive.
                if (infiltracionesEnRenh > 0)
                {
                    LoadInfiltracionZona($"Infiltracion{zona}", zona, infiltracionesEnRenh);
                }
            }
        }

        private static void LoadVentilacionNatural(string name, string zona, double renh, string schedule)
        {
            var ventilationRate = renh.ToText();
            // The rate is given in AirChanges/Hour with Natural ventilation type. The trailing
            // fields are fixed and the same for every zone.
            var ventilationDesignFlowRate = $"ZoneVentilation:DesignFlowRate,{name},{zona},{schedule},AirChanges/Hour,,,,{ventilationRate},Natural, 0, 1, 1, 0, 0, 0, -100,, 100,, 1,, -100,,100,,40;";
            Idf.Load(ventilationDesignFlowRate);
        }
        private static void LoadInfiltracionZona(string name, string zona, double renh, string schedule = "Siempre")
        {
            var zonaInfiltration_DesignFlowRate = $"ZoneInfiltration:DesignFlowRate,{name},{zona},{schedule},AirChanges/Hour,,,,{renh.ToText()},1,0,0,0;";
            Idf.Load(zonaInfiltration_DesignFlowRate);
        }
        private static string LastDayOfMonth(string mes)
        {
            // Months are matched exactly against the Spanish names, with February always 28 days.
            // "Septiembre" gives "9/30". A name not in the list gives index 0, and dias[-1] then
            // throws.
            var meses = new List<string> { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" };
            List<string> dias = new List<string>();
            dias.Add("31");
            dias.Add("28");
            dias.Add("31");
            dias.Add("30");
            dias.Add("31");
            dias.Add("30");
            dias.Add("31");
            dias.Add("31");
            dias.Add("30");
            dias.Add("31");
            dias.Add("30");
            dias.Add("31");

            int mesIndex = meses.IndexOf(mes) + 1;
            var dia = dias[mesIndex - 1];
            return (mesIndex) + "/" + dia;
        }
        private static string FirstDayOfMonth(string mes)
        {
            var meses = new List<string> { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" };
            // Gives "month/1", such as "6/1" for "Junio". An unmatched name yields "0/1".
            int mesIndex = meses.IndexOf(mes) + 1;
            return (mesIndex) + "/1";
        }

        private static void MeterSombreado()
        {
            // The shading period comes from the "MesInicioSombreado" and "MesFinSombreado"
            // application properties. The start becomes the first day of its month and the end the
            // last day of its month.
            var mesInicial = _global.AppProperties["MesInicioSombreado"].ToString();
            var mesFinal = _global.AppProperties["MesFinSombreado"].ToString();
            var firstDay = FirstDayOfMonth(mesInicial);
            var lastDay = LastDayOfMonth(mesFinal);

            var winds = _modelo.Huecos
                .Where(h => string.Equals(h.Type, "Window", StringComparison.OrdinalIgnoreCase))
                .Select(h => h.IdfObject);

            // Before the first day of the start month the shade value is 0 until 08:00 and 1
            // after. Up to the end month's last day it is 1 until 08:00 and 0 after. From then to
            // year end it returns to 0 and then 1.
            Idf.Load($"Schedule:Compact,PersianasResidencialTop30,Any Number,Through:{firstDay},For:AllDays,Until:08:00,0,Until:24:00,1,Through:{lastDay},For:AllDays,Until:08:00,1,Until:24:00,0,Through:12/31,For:AllDays,Until:08:00,0,Until:24:00,1;");
            foreach (var ventana in winds)
            {
                MeterSombreadoTop30(ventana);
            }
        }
        private static void MeterSombreadoDeprecated()
        {
            // Collects every value from field 16 onward of each shading control, the window names
            // each control lists. Windows named there get the fixed top shade, while all others
            // get the movable shades.
            var winditems = Idf["WindowShadingControl"]
                .SelectMany(s => s.Fields.GetRange(16, s.Count - 16))
                .Select(s => s.Value);
            var mesInicial = _global.AppProperties["MesInicioSombreado"].ToString();
            var mesFinal = _global.AppProperties["MesFinSombreado"].ToString();
            var firstDay = FirstDayOfMonth(mesInicial);
            var lastDay = LastDayOfMonth(mesFinal);

            var winds = _modelo.Huecos
                .Where(h => string.Equals(h.Type, "Window", StringComparison.OrdinalIgnoreCase))
                .Select(h => h.IdfObject);

            var schedulesCompactos = Idf["Schedule:Compact"];
            string[] patrones = { "PersianasResidencial", "PersianasResidencial2", "PersianasResidencialTop30" };
            foreach (var h in 
                schedulesCompactos
                    .Where(h => patrones.Any(p => h[0].Value.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
                    .ToList())
            {
                Idf.Remove(h);
            }
            // Three schedules are rebuilt around the same period. The two "PersianasResidencial"
            // schedules switch the summer and winter shade controls. The Top30 variant here drops
            // to 0.7 rather than 0 during the period.
            Idf.Load($"Schedule:Compact,PersianasResidencial,Any Number,Through:{firstDay},For:AllDays,Until:24:00,0,Through:{lastDay},For:AllDays,Until:08:00,0,Until:24:00,1,Through:12/31,For:AllDays,Until:24:00,0;");
            Idf.Load($"Schedule:Compact,PersianasResidencial2,Any Number,Through:{firstDay},For:AllDays,Until:08:00,1,Until:24:00,0,Through:{lastDay},For:AllDays,Until:24:00,0,Through:12/31,For:AllDays,Until:08:00,1,Until:24:00,0;");
            Idf.Load($"Schedule:Compact,PersianasResidencialTop30,Any Number,Through:{firstDay},For:AllDays,Until:08:00,0,Until:24:00,1,Through:{lastDay},For:AllDays,Until:08:00,1,Until:24:00,0.7,Through:12/31,For:AllDays,Until:08:00,0,Until:24:00,1;");
            foreach (var ventana in winds)
            {
                if (winditems.Contains(ventana.Name))
                {
                    MeterSombreadoTop30(ventana);
                }
                else
                {
                    MeterSombreadoMovilDeprecated(ventana);
                }
            }
        }

        private static void MeterSombreadoMovilDeprecated(IdfObject ventana)
        {
            var material = ventana[2].Value;
            var construction = Idf["Construction"].First(c => string.Equals(c.Name, material, StringComparison.OrdinalIgnoreCase));
            // The construction's stored U value gives a shade resistance by gl = U·(0.7 + 0.3/(1 +
            // 0.165·U)), fc = 1/gl − 1/U, R = 0.01/fc. For U = 2, gl ≈ 1.851, fc ≈ 0.0402 and R ≈
            // 0.249.
            var u = construction.ReadData("U").ToNumber();
            var gl = u * (0.7 + 0.3 / (1 + 0.165 * u));
            var fc = (1 / gl) - (1 / u);
            var rshade = 0.01 / fc;
            // The host surface is the BuildingSurface:Detailed named in the window's field 3. Its
            // field 3 value is written into both shading controls, and First throws if no such
            // surface exists.
            var parent = Idf["BuildingSurface:Detailed"].First(s => s[0] == ventana[3])[3].Value;

            // Each window gets two controls over one group containing only itself. The summer
            // control uses the reflective shade on PersianasResidencial, and the winter control
            // uses the transparent shade on PersianasResidencial2. The first control also names
            // "_MaterialSombreado", which neither control uses.
            Idf.Load($"WindowShadingControl,{ventana.Name}_SombreadoMovil, {parent},1,ExteriorShade,,OnIfScheduleAllows,PersianasResidencial,, Yes,,{ventana.Name}_Verano,,,,,Group,{ventana.Name};");
            Idf.Load($"WindowMaterial:Shade,{ventana.Name}_MaterialSombreado,0.7,0.299,0.7,0.299,0.9,0,0.01,{rshade.ToText()},,,,,,;");

            Idf.Load($"WindowShadingControl,{ventana.Name}_SombreadoMovil2, {parent},1,ExteriorShade,,OnIfScheduleAllows,PersianasResidencial2,, Yes,,{ventana.Name}_Invierno,,,,,Group,{ventana.Name};");
            Idf.Load($"WindowMaterial:Shade,{ventana.Name}_Verano,0.7,0.299,0.7,0.299,0.9,0,0.01,{rshade.ToText()},,,,,,;");
            Idf.Load($"WindowMaterial:Shade,{ventana.Name}_Invierno,0,0.999,0,0.999,0.9,0,0.01,{rshade.ToText()},,,,,,;");
        }

        private static void MeterSombreadoTop30(IdfObject ventana)
        {
            // Only windows whose field 8 compares equal to 4 get a shading surface. The vertex
            // count in the text is fixed at 4, followed by each point from getTop as X, Y, Z.
            if (ventana[8] == 4)
            {
                var shadingExtra = ventana.CreateGeometry().getTop(0.30, 0.005);
                var persiana = $"Shading:Building:Detailed," + ventana.Name + "_Residencial";
                
                persiana += ",PersianasResidencialTop30,4";
                foreach (var shv in shadingExtra)
                {
                    persiana += "," + shv.X.ToText();
                    persiana += "," + shv.Y.ToText();
                    persiana += "," + shv.Z.ToText();
                }
                Idf.Load($"{persiana};");
            }            
        }

        private static void SimplificaShading()
        {
            HashSet<IdfObject> shades = Idf["WindowMaterial:Shade"].ToHashSet();
            HashSet<IdfObject> wsc = Idf["WindowShadingControl"].ToHashSet();
            var comparer = new ParameterComparer();
            // Shades that ParameterComparer treats as equal collapse to one kept object. dColapse,
            // built with the same comparer, maps any shade to the kept one of its group.
            var shadesDistintos = shades.Distinct(comparer).ToList();
            var toNameShades = new Dictionary<string, IdfObject>();
            // The first shade seen for each name wins. This lets a control's field 10 be looked up
            // by name even if names repeat.
            foreach (var d in shades)
            {
                if (!toNameShades.ContainsKey(d.Name))
                {
                    toNameShades[d.Name] = d;
                }
            }
            var dColapse = new Dictionary<IdfObject, IdfObject>(comparer);
            foreach (var d in shadesDistintos)
            {
                dColapse[d] = d;
            }
            foreach (var d in wsc)
            {
                // A control whose field 10 names no known shade is left as it is. Otherwise field
                // 10 is renamed to the kept equivalent, so the later grouping puts controls with
                // equal shades together.
                if (toNameShades.TryGetValue(d[10].Value, out var shade))
                {
                    if (dColapse.TryGetValue(shade, out var shadeConservado))
                    {
                        d[10].Value = shadeConservado.Name;
                    }                    
                }
            }
            // All shades are removed and only the kept ones are added back. Every control has
            // already been renamed to point at a kept shade.
            Idf.RemoveAll(x => shades.Contains(x));
            Idf.AddRange(shadesDistintos);
            // Controls sharing fields 1, 4, 6 and 10 are grouped, so they can be merged into one
            // control that lists several windows.
            var grupos = wsc.GroupBy(item => new
            {
                ObjetoVentana = item[1],
                Control = item[4],
                Programacion = item[6],
                NombreMaterial = item[10]
            });

            var resultado = new List<IdfObject>();
            foreach (var grupo in grupos)
            {
                IdfObject first = null;
                int count = 0;
                foreach (var item in grupo)
                {
                    // The first control of each group is kept, and the following ones add their
                    // field 16 window to it. A new kept control starts after every 10. For
                    // example, 23 controls give 3 controls listing 10, 10 and 3 windows. Controls
                    // with no field 16 still count toward the 10.
                    if (first == null || count == 10)
                    {
                        first = item;
                        resultado.Add(first);
                        count = 1;
                    }
                    else
                    {
                        if (item.Count > 16)
                        {
                            first.AddField(item[16], "");
                        }
                        count++;
                    }
                }
            }
            // Every shading control is removed, including the kept ones that now carry extra
            // windows. Only the merged list is then added back.
            Idf.RemoveAll(x => string.Equals(x.IdfClass, "WindowShadingControl", StringComparison.OrdinalIgnoreCase));
            Idf.AddRange(resultado);
        }
    }
}
