/*
 * Checks a bound input value as an identity number whose last letter must match the check letter
 * computed from the digits before it; empty input passes. Validate delegates to Verificar_NIF,
 * which rebuilds the expected code through CalculaNIF and compares the two.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;

namespace DBCTEUI.Helpers
{
    public class validacionNif : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Convert.ToString turns null into an empty string, so a null or empty field counts as
            // valid and only non-empty text is checked.
            if (string.Equals(Convert.ToString(value), "", StringComparison.OrdinalIgnoreCase) || Verificar_NIF(Convert.ToString(value)))
            {
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, "Por favor, revisa el NIF");
            }
        }

        private string CalculaNIF(string nif)
        {
            int Total = default, Cociente = default, Resto = default, numero = default;

            StringBuilder digitos = new StringBuilder();
            nif = Microsoft.VisualBasic.Strings.Trim(nif);
            if (Microsoft.VisualBasic.Strings.Len(nif) == 0)
            {
                return "";
            }

            // Only ASCII digits are kept, so any other characters are dropped before the number is
            // parsed.
            for (int n = 0; n <= nif.Length - 1; n++)
            {
                if ("0123456789".IndexOf(nif[n]) > -1)
                {
                    digitos.Append(nif[n]);
                }
            }

            nif = digitos.ToString();

            Total = 0;

            // A number too large for an int is no NIF: the empty result fails the comparison.
            if (Microsoft.VisualBasic.Conversion.Val(nif) > int.MaxValue)
            {
                return "";
            }

            numero = Convert.ToInt32(Microsoft.VisualBasic.Conversion.Val(nif));
            // Summing the base-24 digits keeps the number's remainder mod 23, because 24 leaves
            // remainder 1 when divided by 23. For 12345678 the remainder is 14, which picks Z.
            do
            {
                Cociente = Convert.ToInt32(Microsoft.VisualBasic.Conversion.Int(numero / 24d));
                Resto = numero - 24 * Cociente;
                Total += Resto;
                numero = Cociente;
            }
            while (Cociente != 0);

            Cociente = Convert.ToInt32(Microsoft.VisualBasic.Conversion.Int(Total / 23d));
            Resto = Total - 23 * Cociente;
            // Mid counts from 1, so the remainder 0..22 is shifted by one. The digits keep any
            // leading zeros of the input.
            return nif + Microsoft.VisualBasic.Strings.Mid("TRWAGMYFPDXBNJZSQVHLCKE", Convert.ToInt32(Resto + 1), 1);
        }

        public bool Verificar_NIF(string valor)
        {
            valor = valor.ToUpper();

            // The last character is taken as the check letter and the rest as the number; at least
            // seven numeric characters are required.
            string NIFCalculado = valor.Substring(0, valor.Length - 1);

            if (NIFCalculado.Length >= 7 && Microsoft.VisualBasic.Information.IsNumeric(NIFCalculado))
            {
                NIFCalculado = CalculaNIF(valor.Substring(0, valor.Length - 1));
            }
            else
            {
                return false;
            }

            // Passes only if the input equals the digits plus the computed letter, ignoring case.
            if (!string.Equals(valor, NIFCalculado, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }
}
