/*
 * One component's object type and name, plus tank flags that plant-loop analysis sets.
 */
namespace OBRAVAN.Reporting.Resultados
{

    public class Component
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool EsTanqueAcsOCalefaccion { get; set; }
        public bool EsTanqueSolar { get; set; }
        
    }

}
