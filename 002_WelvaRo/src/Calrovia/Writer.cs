/*
 * Writer creates one StringBuilder and passes that same instance to its Meta and to Componente's
 * constructor; ToString returns the text accumulated so far. ResultadoEPDB groups a result set
 * with its vector, type, subtype, service and a comment.
 */
using System.Text;

namespace Calrovia
{
    public class Writer
    {
        public StringBuilder Text { get; set; }
        public Meta Meta { get; set; }
        public Componente Componente { get; set; }

        public Writer()
        {
            // Replacing Text later does not redirect Meta, whose Writer keeps the builder created
            // here.
            Text = new StringBuilder();
            Meta = new Meta(Text);
            Componente = new Componente(Text);
        }

        public override string ToString()
        {
            return Text.ToString();
        }
    }

    class ResultadoEPDB
    {
        public Vector Vector { get; set; }
        public Tipo Tipo { get; set; }
        public Subtipo SubTipo { get; set; }
        public Servicio Servicio { get; set; }
        public EpNet.Results.ResultSet Valores { get; set; }
        public string Comentario { get; set; } 

    }
}
