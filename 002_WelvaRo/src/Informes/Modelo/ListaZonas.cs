using System;
using System.Collections.Generic;
using System.Linq;

namespace Informes.Modelo
{
    /// <summary>
    /// The zones of a model, with the name sets the procedures work on.
    /// </summary>
    public class ListaZonas : List<Zona>
    {
        public ListaZonas(IEnumerable<Zona> zonas) : base(zonas) { }

        public double AreaHabitable => this.Where(z => z.EsHabitable).Sum(z => z.Area);

        public HashSet<string> Habitables => Nombres(z => z.EsHabitable);

        public HashSet<string> NoHabitables => Nombres(z => z.EsNoHabitable);

        public HashSet<string> Acondicionadas => Nombres(z => z.EsAcondicionada);

        /// <summary>
        /// Habitable zones with no conditioning.
        /// </summary>
        public HashSet<string> NoAcondicionadas => Nombres(z => z.EsHabitable && !z.EsAcondicionada);

        private HashSet<string> Nombres(Func<Zona, bool> condicion) =>
            this.Where(condicion).Select(z => z.Nombre).ToHashSet(StringComparer.OrdinalIgnoreCase);
    }
}
