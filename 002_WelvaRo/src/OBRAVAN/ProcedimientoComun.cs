/*
 * Applies a fixed set of edits to a building's EnergyPlus input before simulation: a minimum
 * timestep, fixed reflectances, absorptances and convection coefficients, radiant fractions, a
 * climate-zone ground temperature, a full-year run period, a mains water temperature and a
 * constant schedule. ComunTodosEdificios stores the model, its IdfReader and the Global singleton
 * in static fields, then runs the steps in order. EliminaCargasNoHabitables,
 * VentilacionNoHabitables and MobiliarioNoResidencial read that static state, so they act on the
 * last model passed in and need it to have run first; infiltration loaded before that call would
 * be deleted by EliminarInfiltraciones.
 */
using WelvaRo.Core.Models.Features.Puentes;
using OBRAVAN.Features;
using WelvaRo.Core.Reporting.Resultados.Helpers;
using EpNet;
using EpNet.Helpers;
using Informes.Modelo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBRAVAN
{
    internal static class ProcedimientoComun
    {
        static Global _global;

        static IdfReader Idf;

        static ModeloEdificio _modelo { get; set; }

        internal static void ComunTodosEdificios(ModeloEdificio modelo)
        {
            Idf = modelo.Idf;
            _modelo = modelo;
            _global = Global.Instance;
            TimeStepAMinimo6();
            Reflectancia02();
            Absorcion06();
            Convection20_2();
            FraccionesRadiantes();
            TemperaturasTerreno();
            PersonasFracciones();
            PeriodoSimulacion();
            EliminarInfiltraciones();
            TemperaturaACS();
            ScheduleSiempre();
            WelvaRo.Core.Models.Features.Helpers.VentilacionInfiltracionProvider.UpdateSchedules(modelo);
            ResultInserter.Insert(modelo.Idf);
        }

        private static void TimeStepAMinimo6()
        {
            // SingleOrDefault throws if the IDF holds more than one Timestep object. With no
            // Timestep object, or one with no fields, nothing changes. The value is only ever
            // raised: 4 becomes 6, while 10 is kept.
            IdfObject timestep = Idf["Timestep"].SingleOrDefault();
            if (timestep == null || timestep.Count == 0)
            {
                return;
            }

            if (timestep[0].Number < 6)
            {
                timestep[0].Number = 6;
            }
        }

        internal static void EliminaCargasNoHabitables(IdfReader idf)
        {
            var lights = idf["Lights"];
            var people = idf["People"];
            // Lights and people are matched to a non-habitable zone by their zone field, ignoring
            // case. Their calculation method is switched to an absolute level of 0, so the load is
            // zero whatever method was set before.
            foreach (var item in _modelo.Zonas.Where(z => z.EsNoHabitable))
            {
                foreach (var light in lights.Where(l => string.Equals(l[1].Value, item.Nombre, StringComparison.OrdinalIgnoreCase)))
                {
                    light[3].Value = "LightingLevel";
                    light[4].Number = 0;
                }
                foreach (var person in people.Where(l => string.Equals(l[1].Value, item.Nombre, StringComparison.OrdinalIgnoreCase)))
                {
                    person[3].Value = "People";
                    person[4].Number = 0;
                }
            }
        }

        private static void Reflectancia02()
        {
            // First() throws if there is no Building or Site:GroundReflectance object. Field 5 of
            // Building is the solar distribution setting, and every monthly ground reflectance
            // becomes 0.2.
            Idf["Building"].First()[5].Value = "FullExteriorWithReflections";
            foreach (Field item in Idf["Site:GroundReflectance"].First().Fields)
            {
                item.Value = "0.2";
            }

            // Only reflectance properties whose name matches a site shading surface are set; other
            // shading reflectances keep their values.
            var sombraSite = Idf["Shading:Site:Detailed"].Select(o => o[0].Value).ToHashSet();
            foreach (var reflectancia in Idf["ShadingProperty:Reflectance"])
            {
                if (sombraSite.Contains(reflectancia[0].Value))
                {
                    reflectancia[1].Value = "0.2";
                    reflectancia[2].Value = "0.2";
                }
            }
        }

        private static void Absorcion06()
        {
            // The last layer name of each multi-layer construction. A construction lists its
            // layers from the outside in, so these are the inner layers whose absorptances get
            // reset; the outer layers keep their own.
            var capasInteriores = Idf["Construction"]
                .Where(o => o.Count > 2)
                .Select(o => o.Last().Value)
                .ToHashSet();
            // When the RefMat data reads No, every material gets the inner-layer values, not just
            // the innermost layers.
            bool RefMat = string.Equals(Idf.ReadData("RefMat"), "No", StringComparison.OrdinalIgnoreCase);
            foreach (var mat in Idf["Material"])
            {
                // Fields 7 and 8 are solar and visible absorptance and field 6 is thermal
                // absorptance, as labelled in TemperaturasTerreno. Thermal absorptance is set to
                // 0.9 on every material.
                if (RefMat || capasInteriores.Contains(mat.Name))
                {
                    mat[7].Value = "0.6";
                    mat[8].Value = "0.6";
                }
                mat[6].Value = "0.9";
            }
            foreach (var mat in Idf["Material:NoMass"])
            {
                // In Material:NoMass the same three absorptances sit at fields 3 to 5, because a
                // single thermal resistance field replaces the four physical property fields of
                // Material.
                if (RefMat || capasInteriores.Contains(mat.Name))
                {
                    mat[4].Value = "0.6";
                    mat[5].Value = "0.6";
                }
                mat[3].Value = "0.9";
            }
        }

        private static void Convection20_2()
        {
            // Every existing convection setting is removed first, so the two objects below are the
            // only ones. Interior surfaces get 2 W/m²K on both faces; exterior surfaces get 2
            // inside and 20 outside.
            Idf.RemoveAll(x => x.IdfClass.StartsWith("SurfaceProperty:Convection", StringComparison.OrdinalIgnoreCase) ||
                                    x.IdfClass.StartsWith("SurfaceConvection", StringComparison.OrdinalIgnoreCase));
            Idf.Load("SurfaceProperty:ConvectionCoefficients:MultipleSurface,AllInteriorSurfaces,Inside,Value,2,,,Outside,Value,2;");
            Idf.Load("SurfaceProperty:ConvectionCoefficients:MultipleSurface,AllExteriorSurfaces,Inside,Value,2,,,Outside,Value,20;");
        }

        private static void PersonasFracciones()
        {
            foreach (var p in Idf["People"])
            {
                p[7].Value = "0.6";
                p[8].Value = "0.61249";
            }
        }
        private static void FraccionesRadiantes()
        {
            //Personas
            foreach (var p in Idf["People"])
            { p[7].Value = "0.6"; }
            //Iluminación
            foreach (var ln in Idf["Lights"])
            {
                ln[8].Value = "0.8";
                ln[9].Value = "0";
                // Caps field 7 at 0.2: 0.35 becomes 0.2, while 0.1 stays.
                ln[7].Number = Math.Min(0.2, ln[7].Number);
            }
            //Equipos
            foreach (var eq in Idf["OtherEquipment"])
            {
                // The share in field 10 is taken out of the design value before field 10 is
                // zeroed. The method name picks the field: a name containing level scales field 5,
                // one containing area scales field 6, and anything else scales field 7. With
                // EquipmentLevel 1000 and field 10 at 0.2, the level becomes 800.
                double fL = eq[10].Number;
                if (fL > 0)
                {
                    if (eq[4].Value.ContainsIgnoreCase("level"))
                    {

                        eq[5].Number *= (1 - fL);
                    }
                    else if (eq[4].Value.ContainsIgnoreCase("area"))
                    {
                        eq[6].Number *= (1 - fL);

                    }
                    else
                    {
                        eq[7].Number *= (1 - fL);

                    }
                }
                double fC = eq[9].Number;
                // Field 8 is rescaled by 0.3 over what remains after fields 9 and 10. With 0.3 and
                // 0.2, rad is 0.5, so 0.2 in field 8 becomes 0.12. When rad is zero or negative,
                // field 8 is left as is, which avoids a division by zero.
                double rad = 1 - fC - fL;
                if (rad > 0)
                {
                    eq[8].Number *= 0.3 / rad;
                }
                // The fuel type in field 1 is set to None, and fields 9 and 10 are fixed at 0.7
                // and 0 only after both were read above.
                eq[1].Value = "None";
                eq[9].Value = "0.7";
                eq[10].Value = "0";
            }
        }
        private static void Carpinteria()
        {
            foreach (var cp in Idf["WindowProperty:FrameAndDivider"])
            {
                cp[6].Value = "0.7";
                cp[7].Value = "0.7";
                cp[8].Value = "0.9";
            }
        }

        private static void TemperaturasTerreno()
        {
            // When EsCanarias is set, the zone gets a c suffix before the lookup, so C1 becomes
            // C1c and then c1c.
            string zc = _global.ZonaClimatica;
            if (_global.EsCanarias)
                zc += "c";

            var mat = Idf["Material"].GetByName("Terreno_05");
            if (mat != null)
            {
                Idf.Remove(mat);
            }
            var op = new IdfObject(["Material",
                                "Terreno_05",//Name
                "Rough",//Roughness
                ".06",//Thickness
                "2",//Conductivity
                "2000",//Density
                "1000",//Specific Heat
                "0.9",//Thermal Absorptance
                "0.6",//Solar Absorptance
                "0.6" //Visible Absorptance
        ]);
            op.PreComments.Add("! FRVapor#1");
            Idf.Add(op);

            List<string> zc_list = [
        "α1c",
        "α2c",
        "α3c",
        "α4c",
        "a1c",
        "a2c",
        "a3c",
        "a4c",
        "a1c",
        "a2c",
        "a3",
        "a3c",
        "a4",
        "a4c",
        "b1c",
        "b2c",
        "b3",
        "b3c",
        "b4",
        "b4c",
        "c1",
        "c1c",
        "c2",
        "c2c",
        "c3",
        "c3c",
        "c4",
        "c4c",
        "d1",
        "d1c",
        "d2",
        "d2c",
        "d3",
        "d3c",
        "e1",
        "e1c"];
            double[] values = [18.85, 19.7, 20.37, 20.98, 18.85, 19.7, 20.37, 20.98, 16.64, 17.17, 17.96, 17.97, 18.52, 18.52, 14.97, 16.19, 17.05, 17.05, 17.6, 17.61, 13.72, 13.76, 14.48, 14.49, 15.35, 15.35, 15.9, 15.91, 12.0, 12.18, 12.76, 12.77, 13.62, 13.63, 10.49, 10.47];
            // The two lists are parallel and matched in lower case. IndexOf returns the first
            // match, so a key listed twice uses its earlier value. c1 maps to index 20 and 13.72;
            // a zone missing from the list gives -1, and the indexer throws.
            var temperatura = values[zc_list.IndexOf(zc.ToLower())];
            var temp = Idf["Site:GroundTemperature:BuildingSurface"];
            if (temp.Count > 0)
            {
                Idf.Remove(temp[0]);
            }
            // The first existing ground temperature object is removed above, and the same value is
            // written for all twelve months.
            Idf.Load($"Site:GroundTemperature:BuildingSurface,{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()},{temperatura.ToText()};");
        }

        private static void IntroducePuentesTermicos()
        {
            PuentesTermicosManager.InsertPuentes(_modelo);
        }

        private static void TemperaturaACS()
        {
            var tempAgua = _global.GetTemperaturasACS();
            // Mains temperature points at the schedule by name. Any old schedule of that name is
            // removed before it is rebuilt from twelve monthly values, indexed 0 to 11, with
            // February ending on the 28th.
            Idf.RemoveAll(x => string.Equals(x.IdfClass, "Site:WaterMainsTemperature", StringComparison.OrdinalIgnoreCase));
            Idf.Load("Site:WaterMainsTemperature,Schedule,Temperatura CTE Agua Fria;");
            var schTemp = Idf["Schedule:Compact"].GetByName("Temperatura CTE Agua Fria");
            if (schTemp != null)
            {
                Idf.Remove(schTemp);
            }
            Idf.Load($"Schedule:Compact,Temperatura CTE Agua Fria,Any Number,Through:1/31,For:AllDays,Until: 24:00,{tempAgua[0].ToText()}, " +
                $"Through:2/28, For:AllDays, Until: 24:00,{tempAgua[1].ToText()}, " +
                $"Through:3/31,For: AllDays, Until: 24:00,{tempAgua[2].ToText()}," +
                $"Through: 4 / 30,For: AllDays,Until: 24:00,{tempAgua[3].ToText()}," +
                $"Through: 5 / 31,For: AllDays,Until: 24:00,{tempAgua[4].ToText()}," +
                $"Through: 6 / 30,For: AllDays,Until: 24:00,{tempAgua[5].ToText()}," +
                $"Through: 7 / 31,For: AllDays,Until: 24:00,{tempAgua[6].ToText()}," +
                $"Through: 8 / 31,For: AllDays,Until: 24:00,{tempAgua[7].ToText()}," +
                $"Through: 9 / 30,For: AllDays,Until: 24:00,{tempAgua[8].ToText()}," +
                $"Through: 10 / 31,For: AllDays,Until: 24:00,{tempAgua[9].ToText()}," +
                $"Through: 11 / 30,For: AllDays,Until: 24:00,{tempAgua[10].ToText()}," +
                $"Through: 12 / 31,For: AllDays,Until: 24:00,{tempAgua[11].ToText()}; ");
        }

        private static void ScheduleSiempre()
        {
            var schTemp = Idf["Schedule:Compact"].GetByName("Siempre");
            if (schTemp != null)
            {
                Idf.Remove(schTemp);
            }
            // Holds a constant value of 1 all year; LoadInfiltracionZona uses it as its default
            // schedule.
            Idf.Load("Schedule:Compact,Siempre,Any Number, Through:12/31,For:AllDays,Until:24:00,1;");
        }

        private static void EliminarInfiltraciones()
        {
            Idf.RemoveAll(o => string.Equals(o.IdfClass, "ZoneInfiltration:DesignFlowRate", StringComparison.OrdinalIgnoreCase));
            Idf.RemoveAll(o => string.Equals(o.IdfClass, "ZoneVentilation:DesignFlowRate", StringComparison.OrdinalIgnoreCase));
            Idf.RemoveAll(o => string.Equals(o.IdfClass, "ZoneCrossMixing", StringComparison.OrdinalIgnoreCase));
        }

        private static void PeriodoSimulacion()
        {
            // First() throws without a RunPeriod. Fields 1 and 2 are the begin month and day, and
            // 4 and 5 the end month and day, giving 1 January to 31 December.
            var runPeriod = Idf["RunPeriod"].First();
            runPeriod[1].Value = "1";
            runPeriod[2].Value = "1";
            runPeriod[5].Value = "31";
            runPeriod[4].Value = "12";
        }

        internal static void VentilacionNoHabitables(ModeloEdificio modelo)
        {
            foreach (var item in modelo.Zonas.Where(z => z.EsNoHabitable))
            {
                // Reads the zone's Est data as a number and turns it into air changes per hour.
                // The object goes into the static Idf, not modelo.Idf, so ComunTodosEdificios must
                // have stored the same model.
                var infilNH = Features.Infiltraciones.Calcular(item.Idf.ReadData("Est").ToNumber());
                LoadInfiltracionZona(item.Nombre, infilNH, "Siempre");
            }
        }


        private static void LoadInfiltracionZona(string zona, double renh, string schedule = "Siempre")
        {
            // Coefficients 1, 0, 0, 0 keep only the constant term, so the flow does not vary with
            // temperature or wind speed. Each object is named Infiltracion plus the zone name.
            Idf.Load($"ZoneInfiltration:DesignFlowRate,Infiltracion{zona},{zona},{schedule},AirChanges/Hour,,,,{renh.ToText()},1,0,0,0;");
        }

        internal static void MobiliarioNoResidencial(ModeloEdificio modelo)
        {
            Idf.Load("Material,MobiliarioNoResidencial,MediumRough,0.1,0.18,300,1200,0.9,0.6,0.6;Construction,MobiliarioNoResidencial,MobiliarioNoResidencial;");
            // Earlier furniture masses, found by _Mobiliario in their name, are removed first so
            // repeated calls do not add a second mass per zone.
            Idf.RemoveAll(o => string.Equals(o.IdfClass, "InternalMass", StringComparison.OrdinalIgnoreCase) && o[0].Value.IndexOf("_Mobiliario", StringComparison.OrdinalIgnoreCase) >= 0);
            var acondicionadas = modelo.Zonas.Where(z => z.EsAcondicionada);
            foreach (var z in acondicionadas)
            {
                var area = z.Area;
                // Zones with zero area get no mass; otherwise the surface area is half the zone
                // area, so 120 gives 60.
                if (area > 0)
                {
                    Idf.Load($"InternalMass,{z.Nombre}_Mobiliario,MobiliarioNoResidencial,{z.Nombre},{(area / 2).ToText()}");
                }
            }
        }
    }
}
