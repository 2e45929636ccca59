/*
 * Writes one comma-separated line per Add into the shared StringBuilder: vector, type, subtype,
 * service and the values, then an optional "#" comment.
 */
using EpNet;
using System.Text;

namespace Calrovia
{
    public class Componente
    {
        public StringBuilder Writer { set; get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="writer"></param>
        public Componente(StringBuilder writer)
        {
            Writer = writer;
        }

        public void Add(Vector vector, Tipo tipo, Subtipo subtipo, Servicio servicio, 
                        IEnumerable<double> valores, string comment = "", Excluye excluye = Excluye.NONE)
        {
            if (excluye != Excluye.NONE) comment += $" {excluye}";
            // A non-NONE exclusion joins the comment. For example, an empty comment with exclusion
            // X becomes " X", and then "# X".
            if (!string.Equals(comment, "", StringComparison.OrdinalIgnoreCase)) comment = "# " + comment.Trim();

            // Opaque constructive entries always write NDEF, whatever service is passed.
            var serv = (vector == Vector.OPACO && tipo == Tipo.CONSTRUCTIVO) ? Servicio.NDEF : servicio;

            Writer.AppendLine($"{vector}, {tipo}, {subtipo}, {serv}, {String.Join(", ", valores.Select(valor => valor.ToText()))} {comment}");
        }
    }
}
