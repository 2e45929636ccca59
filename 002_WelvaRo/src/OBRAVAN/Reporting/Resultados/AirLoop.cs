/*
 * Holds what the air-loop scan records for one AirLoopHVAC: its components, zones, fan names, and
 * flags for economizer, recovery, evaporative cooling and outdoor air.
 */
namespace OBRAVAN.Reporting.Resultados
{
    public class AirLoop
    {

        public string Name { get; set; }
        public List<Component> Components { get; set; } = new List<Component>();
        public List<string> Zones { get; set; } = new List<string>();
        public bool Economizer { get; set; }
        public bool Recovery { get; set; }
        public bool Evaporative { get; set; }
        public List<string> Fans { get; set; } = new List<string>();
        public bool HasOutdoor { get; set; }
    }
}
