/*
 * Plain record of the certifier's identity, company, address, contact, qualification and date.
 * Everything is stored as text, including Fecha, with no validation.
 */
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class DatosDelCertificador
    {
        public string NombreYApellidos { get; set; }

        public string NIF { get; set; }

        public string RazonSocial { get; set; }

        public string NIFEntidad { get; set; }

        public string Domicilio { get; set; }

        public string Municipio { get; set; }

        public string CodigoPostal { get; set; }

        public string Provincia { get; set; }

        public string ComunidadAutonoma { get; set; }

        public string Email { get; set; }

        public string Telefono { get; set; }

        public string Titulacion { get; set; }

        public string Fecha { get; set; }
    }
}
