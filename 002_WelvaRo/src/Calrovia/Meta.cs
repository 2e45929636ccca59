/*
 * Turns named values into lines of the form "#META KEY: value" and appends them to a StringBuilder
 * supplied by the caller. Every public method builds its text and passes it to Add, so lines
 * appear in the order the methods are called. Doubles are formatted through the ToText extension.
 * COGEN, RED1 and RED2 each take either three numbers, joined with ", ", or a string that is
 * written unchanged.
 */
using OBRAVAN;
using EpNet;
using System.Text;

namespace Calrovia
{
    public class Meta
    {
        /// <summary>
        /// This is the builder passed to the constructor and is not copied. Writer hands its own
        /// Text here, so these lines mix with whatever else writes into that builder.
        /// </summary>
        public StringBuilder Writer { get; set; }

        public Meta(StringBuilder writer)
        {
            Writer = writer;
        }

        public void CTE_AREAREF(double Area)
        {
            Add($"CTE_AREAREF: {Area.ToText()}");
        }

        public void CTE_ACS_DEMANDA_ANUAL(double demanda)
        {
            Add($"CTE_ACS_DEMANDA_ANUAL: {demanda.ToText()}");

        }

        public void CTE_KEXP(double factor)
        {
            Add($"CTE_KEXP: {factor.ToText()}");

        }

        public void CTE_LOCALIZACION(Localizacion localizacion)
        {
            Add($"CTE_LOCALIZACION: {localizacion.ToString()}");
        }

        public void CTE_COGEN(double renovable, double norenovable, double emisiones)
        {
            Add($"CTE_COGEN: {renovable.ToText()}, {norenovable.ToText()}, {emisiones.ToText()}");
        }

        /// <summary>
        /// The caller's string goes out verbatim with no number formatting, for example "CTE_COGEN:
        /// " followed by the given text.
        /// </summary>
        public void CTE_COGEN(string values)
        {
            Add($"CTE_COGEN: {values}");
        }

        public void CTE_RED1(string values)
        {
            Add($"CTE_RED1: {values}");
        }

        public void CTE_RED2(string values)
        {
            Add($"CTE_RED2: {values}");
        }


        public void CTE_RED1(double renovable, double norenovable, double emisiones)
        {
            Add($"CTE_RED1: {renovable.ToText()}, {norenovable.ToText()}, {emisiones.ToText()}");
        }

        public void CTE_RED2(double renovable, double norenovable, double emisiones)
        {
            Add($"CTE_RED2: {renovable.ToText()}, {norenovable.ToText()}, {emisiones.ToText()}");
        }

        public void CTE_DEMANDA_ACS_PCT_BIOMASA(double porcentaje)
        {
            // Unlike the other numeric methods, this one passes the "F2" format string to ToText.
            Add($"CTE_DEMANDA_ACS_PCT_BIOMASA: {porcentaje.ToText("F2")}");
        }

        public void CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA(double porcentaje)
        {
            Add($"CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA: {porcentaje.ToText("F2")}");
        }

        /// <summary>
        /// Every line starts with "#META " and ends with a line terminator. A null Writer makes
        /// each method throw NullReferenceException here.
        /// </summary>
        public void Add(string value)
        {
            Writer.AppendLine("#META " + value);
        }
    }
}
