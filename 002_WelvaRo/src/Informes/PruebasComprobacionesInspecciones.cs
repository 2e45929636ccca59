using System.Collections.ObjectModel;

namespace Informes
{
    /// <summary>
    /// Visits, tests and checks made by the certifier.
    /// </summary>
    public class PruebasComprobacionesInspecciones
    {
        public class Visita
        {
            public string FechaVisita { get; set; }
            public string Datos { get; set; }
        }

        public ObservableCollection<Visita> Visitas { get; set; } = new ObservableCollection<Visita>();
    }
}
