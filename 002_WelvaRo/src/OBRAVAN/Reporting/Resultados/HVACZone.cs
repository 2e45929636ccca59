/*
 * A zone's name and the equipment its equipment list names.
 */
namespace OBRAVAN.Reporting.Resultados
{
    public class HVACZone
    {

        public string Name { get; set; }
        public List<Component> Equipment { get; set; } = new List<Component>();

    }

}
