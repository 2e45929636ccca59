/*
 * Adds an EnergyPlus ideal loads air system to every conditioned zone whose equipment list lacks
 * one, and asks for hourly outputs of occupancy schedules, editing the model's IDF in place.
 * Agregar does nothing unless the global flag is set. For each conditioned zone it finds the
 * equipment connections object named after the zone and follows its field 1 to the equipment list.
 * It wires the new inlet and exhaust nodes into the connections, appends an entry to the list and
 * loads the matching system object.
 */
using EpNet;
using Informes.Modelo;
using System;
using System.Linq;

namespace OBRAVAN.Features
{
    static class EquiposSuplementarios
    {
        public static void Agregar(ModeloEdificio modelo)
        {
            IdfReader idf = modelo.Idf;
            if(!Global.Instance.AgregarSuplementarios)
                return;
            var zonas = modelo.Zonas;
            var infZCEs = idf["ZoneHVAC:EquipmentConnections"];
            var infZCELs = idf["ZoneHVAC:EquipmentList"];
            var infNLs = idf["NodeList"];
            foreach (var zona in zonas.Where(x => x.EsAcondicionada))
            {
                var supplyInlet = $"{zona.Nombre} Ideal Loads Supply Inlet";
                var supplyExhaust = $"{zona.Nombre} Ideal Loads Supply Exhaust";
                var infZCE = infZCEs.GetByName(zona.Nombre);
                var infZCEL = infZCELs.GetByName(infZCE[1].Value);
                // The type name is searched among all field values of the list, so a zone that
                // already has an ideal loads system is skipped.
                if (!infZCEL.Fields.Select(f => f.Value).Contains("ZoneHVAC:IdealLoadsAirSystem"))
                {
                    var inletNodeName = infZCE[2].Value;
                    var exhaustNodeName = infZCE[3].Value;
                    var sirquin = infZCE[4].Value;
                    var sirquout = infZCE[5].Value;
                    // An empty node field gets the new node name directly; a filled one is taken
                    // as the name of a NodeList, and the new node is appended to it.
                    if(string.Equals(inletNodeName, "", StringComparison.OrdinalIgnoreCase))
                    {
                        infZCE[2].Value = supplyInlet; 
                    }
                    else
                    {
                        infNLs.GetByName(inletNodeName).AddField(supplyInlet);
                    }
                    if (string.Equals(exhaustNodeName, "", StringComparison.OrdinalIgnoreCase))
                    {
                        infZCE[3].Value = supplyExhaust;
                    }
                    else
                    {
                        infNLs.GetByName(exhaustNodeName).AddField(supplyExhaust);
                    }
                    // Integer division gives the next sequence number: with 8 fields, (8 - 2) / 6
                    // + 1 = 2; with 2 fields it is 1. It is used as both the cooling and the
                    // heating sequence.
                    var num = (infZCEL.Count - 2) / 6 + 1;
                    infZCEL.AddFields("ZoneHVAC:IdealLoadsAirSystem", $"{zona.Nombre} Ideal Loads System", num.ToText(), num.ToText(), "Siempre", "Siempre");
                    // The system name and node names must match the list entry and the connection
                    // nodes written just above.
                    idf.Load($"ZoneHVAC:IdealLoadsAirSystem,{zona.Nombre} Ideal Loads System, Siempre, {supplyInlet},{supplyExhaust},, 50, 13, 0.0156, 0.0077, NoLimit,,,NoLimit,,,,,None,,None;");
                }
            }
        }
      
        public static void AgregarResultados(ModeloEdificio modelo)
        {
            IdfReader idf = modelo.Idf;
            var zonas = modelo.Zonas;
            Global _global = Global.Instance;

            // Tertiary buildings use conditioned zones, others use habitable zones.
            var zonasATratar = _global.EsTerciario ? zonas.Where(x => x.EsAcondicionada).Select(x => x.Nombre).ToList() : zonas.Where(x => x.EsHabitable).Select(x => x.Nombre).ToList();
            // Field 1 of a People object is compared with the zone names and field 2 is taken as
            // the schedule; Distinct keeps one output request per schedule.
            foreach(var key in idf["People"].Where(o => zonasATratar.Contains(o[1].Value)).Select(x => x[2].Value).Distinct())
            {
                idf.Load($"Output:Variable,{key},Schedule Value,hourly;");
            }
        }
    }
}
