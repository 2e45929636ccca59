/*
 * Prepares an EnergyPlus model held in an IdfReader for a solar calculation, in one of two ways.
 * ConfiguraQsol keeps the building as it is: it limits the run to one month at six timesteps per
 * hour, forces window shading on in habitable zones and asks for solar outputs per zone and per
 * window. GeneraModeloQsol rewrites the model instead. It keeps only exterior windows of habitable
 * zones, strips outputs, internal loads and HVAC, and replaces all zones with one zone that has
 * fixed setpoints, an ideal loads system and rebuilt surfaces. ZonasHabitables supplies the
 * habitable zone names, and it must run before the thermostats it reads are deleted.
 */
using System;
using System.Collections.Generic;
using Informes.Modelo;
using System.Linq;
using EpNet;
using EpNet.Helpers;

namespace WelvaRo.Core.Models.Features.Processing.Referencia.Helpers.Qsol
{
    internal static class QsolHelper
    {
        internal static void ConfiguraQsol (ModeloEdificio Modelo, IdfReader idf)
        {
            // Fields 1–2 get month 7, day 1 and fields 4–5 get month 7, day 31, so the run covers
            // one month; First() throws if the model has no RunPeriod.
            var RunPeriod = idf["RunPeriod"].First();
            RunPeriod[1].Value = "7";
            RunPeriod[2].Value = "1";
            RunPeriod[5].Value = "31";
            RunPeriod[4].Value = "7";
            // Six timesteps per hour set the resolution of the timestep-level outputs requested
            // below.
            var Timestep = idf["Timestep"].First();
            Timestep[0].Value = "6";
            
            var windowShadingControls = idf["WindowShadingControl"];
            // Zones are matched to shading controls by name through field 1 of each
            // WindowShadingControl, ignoring case.
            foreach (var zone in Modelo.Zonas.Where (z => z.EsHabitable))
            {
                // poner a always on los huecos de las ventanas de esa zona
                foreach (var wsc in windowShadingControls.Where (x => string.Equals (x[1].Value, zone.Nombre, StringComparison.OrdinalIgnoreCase)))
                {
                    // Field 5 is overwritten with AlwaysOn whatever it held before, so these
                    // shades stay active for the whole run.
                    wsc[5].Value = "AlwaysOn";
                }

                // Each Load call adds one object written as IDF text; here that is one run-period
                // total per habitable zone.
                idf.Load (
                    $"Output:Variable,{zone.Nombre},Zone Windows Total Transmitted Solar Radiation Energy,RunPeriod");
            }
            // Doors and openings outside habitable spaces are skipped; every other opening gets
            // six timestep variables keyed by its name.
            foreach (var hueco in Modelo.Huecos.Where (h => !h.EsPuerta && h.Habitable))
            {
                idf.Load (
                    $"Output:Variable,{hueco.Nombre},Surface Outside Face Sunlit Fraction, timestep");
                idf.Load (
                    $"Output:Variable,{hueco.Nombre},Surface Outside Face Beam Solar Incident Angle Cosine Value, timestep");
                idf.Load (
                    $"Output:Variable,{hueco.Nombre},Surface Outside Face Incident Solar Radiation Rate per Area,timestep");
                idf.Load (
                    $"Output:Variable,{hueco.Nombre},Surface Window Heat Gain Rate,timestep");
                idf.Load (
                    $"Output:Variable,{hueco.Nombre},Surface Window Inside Face Frame and Divider Zone Heat Gain Rate,timestep");
                idf.Load (
                    $"Output:Variable,{hueco.Nombre},Surface Window Shortwave from Zone Back Out Window Heat Transfer Rate,timestep");
            }
        }

        /// <summary>
        /// Order matters here. The window, wall and zone maps and the habitable set are read before
        /// outputs, thermostats and zones are deleted. The single zone name is taken from the first
        /// thermostat before all thermostats go.
        /// </summary>
        internal static void GeneraModeloQsol (IdfReader idf)
        {
            var RunPeriod = idf["RunPeriod"].First ();
            RunPeriod[1].Value = "7";
            RunPeriod[2].Value = "1";
            RunPeriod[5].Value = "31";
            RunPeriod[4].Value = "7";
            var Timestep = idf["Timestep"].First ();
            Timestep[0].Value = "6";
            // Like RunPeriod and Timestep, ShadowCalculation must already exist, because First()
            // throws on an empty sequence.
            var shadowCalculation = idf["ShadowCalculation"].First();
            shadowCalculation[0].Value = "PixelCounting";
            shadowCalculation[2].Value = "31";

            // coger los datos del calculo total 
            Dictionary<string, string> WindowToWall = new ();
            Dictionary<string, string> WallToZone = new ();
            var Fenestrations = idf["FenestrationSurface:Detailed"];
            foreach (var Fenestration in Fenestrations)
            {
                // Maps each window to its field 3, the host surface name; Add throws if two
                // windows share a name.
                WindowToWall.Add (Fenestration[0].Value, Fenestration[3].Value);
            }

            foreach (var Wall in idf["BuildingSurface:Detailed"])
            {
                // Maps each building surface to the zone in its field 3, so a window resolves to
                // window, then wall, then zone; a duplicate surface name throws.
                WallToZone.Add (Wall[0].Value, Wall[3].Value);
            }

            // Read now, because ZonasHabitables depends on ZoneControl:Thermostat objects that are
            // deleted further down.
            var Habitables = ZonasHabitables (idf);

            // Remove all outputs
            idf.RemoveAll (x => x.IdfClass.ContainsIgnoreCase ("Output"));

            // Remove the windows that are not in a habitable zone
            // add qsol output for checking
            foreach (var Fenestration in Fenestrations)
            {
                var nombreFenestration = Fenestration[0].Value;
                // Throws KeyNotFoundException when a window's host is not a
                // BuildingSurface:Detailed name, since both dictionaries were filled only from
                // those classes.
                var nombreZona = WallToZone[WindowToWall[nombreFenestration]];

                // A window survives only if its zone is habitable, its type is Window and field 4,
                // the outside boundary condition object, is empty.
                if (!Habitables.Contains (nombreZona) || 
                    !Fenestration[1].Value.EqualsIgnoreCase ("Window") ||
                    !string.Equals(Fenestration[4].Value, "", StringComparison.OrdinalIgnoreCase))
                {
                    idf.Remove (Fenestration);
                }
                else
                {
                    // solar factor obtained from window
                    idf.Load (
                        $"Output:Variable,{nombreFenestration},Surface Window System Solar Transmittance, RunPeriod");
                    // external incident radiation
                    idf.Load (
                        $"Output:Variable,{nombreFenestration},Surface Outside Face Incident Solar Radiation Rate per Area,RunPeriod");
                }
            }

            // ahora genera las superficies que miden la irradiancia anual
            ExtensorQsolParaMedirRadiacion medirRadiacion = new ExtensorQsolParaMedirRadiacion ();
            // Runs after the windows are pruned and before walls and loads are stripped, so it
            // sees only the kept windows and the original zones.
            medirRadiacion.CrearSuperficiesParaMedirRadiacion (idf);

            // Remove Walls
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("Wall:Exterior"));
            // Remove InternalMasss
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("InternalMass"));
            // Remove People
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("People"));
            // Remove Lights
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("Lights"));
            // Remove Electric Equipmenet
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("OtherEquipment"));
            // Remove Infiltration
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("ZoneInfiltration:DesignFlowRate"));
            // Remove Ventilation
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("ZoneVentilation:DesignFlowRate"));
            // Remove Outdoor Air
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("DesignSpecification:OutdoorAir"));
            // Remove those that define the ideal loads system (temp, speed day, etc)
            DemandHVACManager.EliminaHVACExistentes (idf);
            // Remove Environmental Impact of CO2
            idf.RemoveAll (x => x.IdfClass.EqualsIgnoreCase("EnvironmentalImpactFactors"));
            // Remove ZoneCrossMixing objects
            idf.RemoveAll (o => o.IdfClass.EqualsIgnoreCase("ZoneCrossMixing"));
            // Remove Sizing:Zone
            idf.RemoveAll (o => o.IdfClass.EqualsIgnoreCase("Sizing:Zone"));
            // Remove ConvectionCoefficients
            idf.RemoveAll (o => o.IdfClass.EqualsIgnoreCase("SurfaceProperty:ConvectionCoefficients"));
            // Remove DesignSpecification:ZoneAirDistribution
            idf.RemoveAll (o => o.IdfClass.EqualsIgnoreCase("DesignSpecification:ZoneAirDistribution"));
            // Remove Daylighting
            idf.RemoveAll (o => o.IdfClass.StartsWithIgnoreCase("Daylighting"));

            
            // IMPOSE THAT THE DEMAND BE CALCULATED ON A SINGLE ZONE
            // calcular la superficie máxima, el volumen total y la superficie total de la construcción
            var zonas = idf["Zone"];
            // The summed zone area and volume become the floor area and volume of the single
            // replacement zone loaded below.
            var areaTotal = zonas.Sum (z => z.GetArea (true));
            var volumenTotal = zonas.Sum (z => z.GetVolume (true));
            // Side of a square with the total area, rounded: an area of 150 gives a square root of
            // about 12.25, so the ground floor is 12 by 12.
            var ladoSuelo = Math.Round ( Math.Sqrt  (areaTotal));
            // Borrar todas las zonas existentes
            idf.RemoveAll (o => o.IdfClass.EqualsIgnoreCase("Zone"));
            // Crear una zona con el nombre de la primera que había
            var zonaUnica = idf["ZoneControl:Thermostat"].First()[1].Value;
            // Borrar todos los termostatos del idf
            idf.RemoveAll (x => x.IdfClass.ContainsIgnoreCase("Thermostat"));
            // Push ZoneControl:Thermostat, TermostatoUnico , zonaUnica, 0, Dual setpoint with deadband -> to a single zone (zonaUnica)
            idf.Load (
                $"ZoneControl:Thermostat,termostato,{zonaUnica},siempredual,ThermostatSetpoint:DualSetpoint, Dual Setpoint;");
            // The dual setpoint uses constant schedules of 20 for heating and 25 for cooling, and
            // the control type schedule holds 4 all year.
            idf.Load (
                "ThermostatSetpoint:DualSetpoint, Dual Setpoint,Heating Sch,Cooling Sch;");
            idf.Load ("Schedule:Compact,siempredual,Any Number,Through:31 Dec,For:AllDays,Until:24:00,4;");
            idf.Load ("Schedule:Compact,Heating Sch,Temperature,Through:31 Dec,For:AllDays,Until:24:00,20;");
            idf.Load ("Schedule:Compact,Cooling Sch,Temperature,Through:31 Dec,For:AllDays,Until:24:00,25;");
            // Push Zone, NombreUnico,0,0,0,0,1,1,5999,+sup+, + vol + ,TARP ,,Yes;
            idf.Load ($"Zone,{zonaUnica},0,0,0,0,1,1,,{volumenTotal.ToText()},{areaTotal.ToText()},TARP,,Yes;");
            zonas[0][6].Number = 1;
            zonas[0][8].Number=volumenTotal;
            zonas[0][9].Number=areaTotal;
            // Push Floor:GroundContact, SingleFloor ,Concrete, termostato, 90 ,180 ,0 ,0 ,0 ,ALSol,ALSol;
            idf.Load ($"Floor:GroundContact,SingleFloor,Concrete,{zonaUnica},90,180,0,0,0,{ladoSuelo},{ladoSuelo}");
            // recorrer las superficies
            // Delete all the surfaces that are not floor or exterior walls
            foreach (var Superficie in idf["BuildingSurface:Detailed"])
            {
                // Drops interzone surfaces, whose field 4 is Surface, and every type other than
                // Wall or Roof, which includes the old floors that SingleFloor replaces.
                if (
                    Superficie[4].Value.EqualsIgnoreCase("Surface") ||
                    (!Superficie[1].Value.EqualsIgnoreCase("Wall") &&
                     !Superficie[1].Value.EqualsIgnoreCase("Roof"))
                )
                {
                    idf.Remove (Superficie);
                    continue;
                }

                // The remaining exterior walls and roofs are moved to the single zone and given
                // the Concrete construction.
                Superficie[3].Value = zonaUnica;
                Superficie[2].Value = "Concrete";
            }

            // Node and object names are built from zonaUnica, so the ideal loads system, the
            // equipment list and the equipment connections refer to one another.
            idf.Load ($"ZoneHVAC:IdealLoadsAirSystem,{zonaUnica} Ideal Loads System, , {zonaUnica} Ideal Loads Supply Inlet,,, 50, 13, 0.0156, 0.0077, NoLimit,,,NoLimit,,,,,None,,None;");
            idf.Load ($"ZoneHVAC:EquipmentList,{zonaUnica} Equipment,SequentialLoad,ZoneHVAC:IdealLoadsAirSystem,{zonaUnica} Ideal Loads System,1,1,,;");
            idf.Load ($"ZoneHVAC:EquipmentConnections,{zonaUnica},{zonaUnica} Equipment,{zonaUnica} Ideal Loads Supply Inlet,,{zonaUnica}AirNode,{zonaUnica}ReturnNode;");
            // Push qsol shading
            foreach (var shade in idf["WindowShadingControl"])
            {
                // Each shading control named a zone that no longer exists; pointing it at
                // zonaUnica keeps it valid, and AlwaysOn keeps it active.
                shade[1].Value = zonaUnica;
                shade[5].Value = "AlwaysOn";
            }

            // Push Material, Concrete ,Rough ,0.2 ,2.3 ,2400 ,1000 ,0.9 ,0.6 ,0.6
            idf.Load ("Material,Concrete,Rough,0.2,2.3,2400,1000,0.9,0.6,0.6");
            // Push Construction,Concrete,Concrete
            idf.Load ("Construction,Concrete,Concrete");
            // Field 5 of Building is the solar distribution, set so that the rebuilt geometry is
            // computed with exterior reflections.
            idf["Building"].First () [5].Value =
                "FullExteriorWithReflections";
        }

        /// <summary>
        /// Returns the zone names from all thermostats, plus every zone whose Ocupada data is
        /// anything other than "0". The set uses the default comparer, so lookups in
        /// GeneraModeloQsol must match case exactly.
        /// </summary>
        internal static HashSet<string> ZonasHabitables (IdfReader idf)
        {
            // obtener los nombres de cada idf contenidodo en 
            var habitables = idf["ZoneControl:Thermostat"]
                              .Select (o => o[1].Value)
                              .ToHashSet();
            
            foreach (var Zone in idf["Zone"])
            {
                if (!habitables.Contains (Zone.Name) &&
                    !string.Equals (Zone.ReadData ("Ocupada"), "0", System.StringComparison.OrdinalIgnoreCase))
                {
                    habitables.Add (Zone.Name);
                }
            }

            return habitables;
        }
    }
}
