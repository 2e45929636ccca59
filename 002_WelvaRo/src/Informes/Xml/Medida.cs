/*
 * Carries the results of one measure for the report: descriptive text, demand, final energy,
 * non-renewable primary energy and emissions, split into global, heating, cooling, ACS and
 * lighting. It also holds the letters assigned to some of these values and the A to F scale limits
 * with the position on each scale. Medida only stores what callers assign, and nothing in it is
 * computed or checked. Medidas wraps a list of these for enumeration, counting and appending.
 */
using System.Collections;
using System.Collections.Generic;

namespace Informes.Xml
{
    public class Medida
    {
        public string Nombre { get; set; }
        /// <summary>
        /// Descriptive fields are free text, including Coste, which is kept as a string rather than
        /// a number.
        /// </summary>
        public string Caracteristicas { get; set; }
        public string Coste { get; set; }
        public string Otros { get; set; }
        public double DemandaGlobal { get; set; }
               

        public double DemandaCalefaccion { get; set; }
              

        public double DemandaRefrigeracion { get; set; }
              

        /// <summary>
        /// Letters are stored only for heating and cooling demand, so DemandaGlobal has no matching
        /// letter.
        /// </summary>
        public string LetraDemandaCalefaccion { get; set; }
        public string LetraDemandaRefrigeracion { get; set; }

              
        /// <summary>
        /// Final energy uses the same five-way split as the primary energy and emission blocks
        /// below, but has no letters.
        /// </summary>
        public double EnergiaFinalGlobal { get; set; }
        public double EnergiaFinalCalefaccion { get; set; }
        public double EnergiaFinalRefrigeracion { get; set; }
        public double EnergiaFinalACS { get; set; }
        public double EnergiaFinalIluminacion { get; set; }

              
        
        /// <summary>
        /// The NR block repeats the global, heating, cooling, ACS and lighting split, with one
        /// letter per value in the block that follows.
        /// </summary>
        public double EnergiaPrimariaNRGlobal { get; set; }
        public double EnergiaPrimariaNRCalefaccion { get; set; }
        public double EnergiaPrimariaNRRefrigeracion { get; set; }
        public double EnergiaPrimariaNRACS { get; set; }
        public double EnergiaPrimariaNRIluminacion { get; set; }

        public string LetraEnergiaPrimariaNRGlobal { get; set; }
        public string LetraEnergiaPrimariaNRCalefaccion { get; set; }
        public string LetraEnergiaPrimariaNRRefrigeracion { get; set; }
        public string LetraEnergiaPrimariaNRACS { get; set; }
        public string LetraEnergiaPrimariaNRIluminacion { get; set; }

              
        /// <summary>
        /// Emissions follow the same five-way split, again with a matching letter for each value.
        /// </summary>
        public double EmisionesGlobal { get; set; }
        public double EmisionesCalefaccion { get; set; }
        public double EmisionesRefrigeracion { get; set; }
        public double EmisionesACS { get; set; }
        public double EmisionesIluminacion { get; set; }

              
        public string LetraEmisionesGlobal { get; set; }
        public string LetraEmisionesCalefaccion { get; set; }
        public string LetraEmisionesRefrigeracion { get; set; }
        public string LetraEmisionesACS { get; set; }
        public string LetraEmisionesIluminacion { get; set; }

        /// <summary>
        /// Scale limits A to F for non-renewable primary energy, plus the position on that scale. E
        /// is declared before D, so anything that relies on member order rather than name sees them
        /// out of alphabetical order.
        /// </summary>
        public double EnergiaPrimariaNoRenovableEscalaGlobalA { get; set; }
        public double EnergiaPrimariaNoRenovableEscalaGlobalB { get; set; }
        public double EnergiaPrimariaNoRenovableEscalaGlobalC { get; set; }
        public double EnergiaPrimariaNoRenovableEscalaGlobalE { get; set; }
        public double EnergiaPrimariaNoRenovableEscalaGlobalD { get; set; }
        public double EnergiaPrimariaNoRenovableEscalaGlobalF { get; set; }
        public double EnergiaPrimariaNoRenovablePosicion { get; set; }
               
        /// <summary>
        /// Uses the same six-limit layout for emissions, declared here in alphabetical order and
        /// followed by the position on that scale.
        /// </summary>
        public double EmisionesCO2EscalaGlobalA { get; set; }
        public double EmisionesCO2EscalaGlobalB { get; set; }
        public double EmisionesCO2EscalaGlobalC { get; set; }
        public double EmisionesCO2EscalaGlobalD { get; set; }
        public double EmisionesCO2EscalaGlobalE { get; set; }
        public double EmisionesCO2EscalaGlobalF { get; set; }
        public double EmisionesCO2Posicion { get; set; }
               
        /// <summary>
        /// Heating demand has its own six limits, again declared with E before D, and its own
        /// position.
        /// </summary>
        public double DemandaEscalaCalefaccionA { get; set; }
        public double DemandaEscalaCalefaccionB { get; set; }
        public double DemandaEscalaCalefaccionC { get; set; }
        public double DemandaEscalaCalefaccionE { get; set; }
        public double DemandaEscalaCalefaccionD { get; set; }
        public double DemandaEscalaCalefaccionF { get; set; }
        public double DemandaPosicionCalefaccion { get; set; }
               
        /// <summary>
        /// Cooling demand has limits and a position separate from the heating scale above.
        /// </summary>
        public double DemandaEscalaRefrigeracionA { get; set; }
        public double DemandaEscalaRefrigeracionB { get; set; }
        public double DemandaEscalaRefrigeracionC { get; set; }
        public double DemandaEscalaRefrigeracionE { get; set; }
        public double DemandaEscalaRefrigeracionD { get; set; }
        public double DemandaEscalaRefrigeracionF { get; set; }

        public double DemandaPosicionRefrigeracion { get; set; }

    }
    public class Medidas: IEnumerable<Medida>
    {
        private List<Medida> medidas;

        /// <summary>
        /// The foreach casts each element of the untyped sequence to Medida, so any other type
        /// throws InvalidCastException. Null elements pass the cast and are stored, and a null
        /// sequence throws when enumerated.
        /// </summary>
        public Medidas(IEnumerable lista)
        {
            medidas = new List<Medida>();
            foreach (Medida medida in lista)
                Add(medida);
        }

        /// <summary>
        /// Number of measures held, read from the wrapped list.
        /// </summary>
        public int Count { get { return medidas.Count; } }

        public void Add(Medida medida)
        {
            medidas.Add(medida);
        }
        /// <summary>
        /// Returns the list's own enumerator, so calling Add while enumerating makes the next
        /// MoveNext throw InvalidOperationException.
        /// </summary>
        public IEnumerator<Medida> GetEnumerator()
        {
            return medidas.GetEnumerator();
        }
        /// <summary>
        /// Non-generic form required by IEnumerable, forwarding to the generic enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
