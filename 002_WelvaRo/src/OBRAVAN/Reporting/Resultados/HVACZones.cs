/*
 * Builds one HVACZone for every ZoneHVAC:EquipmentConnections object, reading its equipment list
 * into components. Equipment that is an air distribution unit is replaced by the terminal unit it
 * wraps, so the result shows the terminal's own type and name.
 */
using EpNet;

namespace OBRAVAN.Reporting.Resultados
{
    public class HVACZones
    {
        public List<HVACZone> List { get; set; } = new List<HVACZone>();

        public HVACZones(IdfReader Idf)
        {
            Generar(Idf);
        }

        private void Generar(IdfReader Idf)
        {
            // Both lookups are keyed by the unit's name (field 0); one gives the wrapped
            // terminal's name (field 3), the other its type (field 2).
            var unidades = Idf["ZoneHVAC:AirDistributionUnit"].GetData<string>(0, 3);
            var tipos = Idf["ZoneHVAC:AirDistributionUnit"].GetData<string>(0, 2);

            foreach (var epq in Idf["ZoneHVAC:EquipmentConnections"])
            {
                HVACZone model = new HVACZone
                {
                    Name = epq.Name,
                };

                // Field 1 of the connections object names the zone's equipment list.
                var nList = Idf["ZoneHVAC:EquipmentList"].Find(epq[1]);

                // Equipment lists repeat in groups of six fields from index 2, with the type first
                // and the name second.
                for (int i = 2; i < nList.Count; i += 6)
                {
                    string specificEquipment = nList[i + 1].Value;
                    string tipo = nList[i].Value;

                    // For example, a unit named ADU1 wrapping terminal T1 is stored as T1 with
                    // T1's type instead of ADU1.
                    if (unidades.TryGetValue(specificEquipment, out var adu))
                    {
                        tipo = tipos[specificEquipment];
                        specificEquipment = adu;
                    }

                    model.Equipment.Add(new Component { Name = specificEquipment, Type = tipo });
                }



                List.Add(model);
            }

        }
    }
}
