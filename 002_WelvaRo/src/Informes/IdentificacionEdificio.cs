/*
 * Holds the building identification as plain text fields plus two enums, in a form XmlSerializer
 * can write and read; EsUnifamiliar is derived from the building type and is not stored.
 */
using System.Xml.Serialization;

namespace Informes
{
    /// <summary>
    /// Identification of the building in the certificate. The enum orders follow the lists shown
    /// in the program, which map to them by index.
    /// </summary>
    public class IdentificacionEdificio
    {
        /// <summary>
        /// Adding or moving a member shifts the index of every member after it, so the program
        /// lists must change with it.
        /// </summary>
        public enum TipoEdificio
        {
            ViviendaUnifamiliar,
            BloqueDeViviendaCompleto,
            ViviendaIndividualEnBloque,
            EdificioUsoTerciario,
            LocalUsoTerciario
        }

        public enum TipoDeAplicacion
        {
            Nuevo,
            Ampliacion,
            ReformaCambioDeUso
        }

        public string NombreDelEdificio { get; set; }
        public string Direccion { get; set; }
        public string Municipio { get; set; }
        public string CodigoPostal { get; set; }
        public string Provincia { get; set; }
        public string ComunidadAutonoma { get; set; }
        public string ZonaClimatica { get; set; }
        /// <summary>
        /// Kept as text, so no numeric check is made here.
        /// </summary>
        public string AnoConstruccion { get; set; }
        public string NormativaVigente { get; set; }
        public string ReferenciaCatastral { get; set; }
        public TipoEdificio TipoDeEdificio { get; set; }
        public TipoDeAplicacion TipoAplicacion { get; set; }

        /// <summary>
        /// Derived from TipoDeEdificio, so it is left out of the XML and changes whenever the type
        /// does.
        /// </summary>
        [XmlIgnore]
        public bool EsUnifamiliar => TipoDeEdificio == TipoEdificio.ViviendaUnifamiliar;
    }
}
