namespace OBRAVAN.Reporting.Resultados
{
    /// <summary>
    /// One plant loop as reported: the equipment on its supply and demand sides.
    /// </summary>
    public class PlantLoop
    {
        public string Name { get; set; }
        public List<Component> SupplyEquipment { get; set; } = new List<Component>();
        public List<Component> DemandEquipment { get; set; } = new List<Component>();
    }
}
