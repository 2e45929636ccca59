/*
 * Returns a climate zone code for a province name and an altitude. A table keyed by province holds
 * 24 codes per province, and the altitude picks one of the 24 by band. Index 0 takes everything
 * below 51. Indices 1 to 19 are 50-wide bands from 51 up to 1001. Indices 20 to 23 split the range
 * from 1001 upward into bands of unequal width. Everything happens inside one static method with
 * no shared state, so calls need no particular order.
 */
using System.Collections.Generic;

namespace DBCTEUI.Helpers
{
    /// <summary>
    /// Nothing is cached between calls, so each call builds the whole table again.
    /// </summary>
    public static class ZonaClimaticaProvider
    {
        /// <summary>
        /// provincia must match a key exactly, because the dictionary uses the default
        /// case-sensitive ordinal comparer; that includes accents, slashes and the "Name, Article"
        /// forms such as "Coruña, A". altitud is compared against the same bounds used in the
        /// switches. Any value, including negatives and NaN, ends in one of the 24 slots.
        /// </summary>
        public static string GetZona(string provincia, double altitud)
        {
            // Every array must hold exactly 24 entries, because the switches below index up to 23;
            // a shorter array would throw IndexOutOfRangeException for high altitudes. Consecutive
            // entries belong to consecutive altitude bands. For example, Madrid's ten leading "C3"
            // entries cover altitudes below 501, and its "E1" entries start at index 20, that is
            // at 1001. Codes are returned exactly as stored, including the entries that start with
            // the Greek letter α, so callers comparing codes must use the same characters.
            var datosClima = new Dictionary<string, string[]>
            {
                ["Albacete"] = new[] { "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "E1", "E1", "E1", "E1", "E1" },
                ["Alicante/Alacant"] = new[] { "B4", "B4", "B4", "B4", "B4", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Almería"] = new[] { "A4", "A4", "B4", "B4", "B4", "B3", "B3", "B3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Araba/Álava"] = new[] { "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Asturias"] = new[] { "C1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Ávila"] = new[] { "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Badajoz"] = new[] { "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Balears, Illes"] = new[] { "B3", "B3", "B3", "B3", "B3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3" },
                ["Barcelona"] = new[] { "C2", "C2", "C2", "C2", "C2", "D2", "D2", "D2", "D2", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Bizkaia"] = new[] { "C1", "C1", "C1", "C1", "C1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1" },
                ["Burgos"] = new[] { "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Cáceres"] = new[] { "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "E1", "E1", "E1" },
                ["Cádiz"] = new[] { "A3", "A3", "A3", "B3", "B3", "B3", "B3", "B3", "B3", "C3", "C3", "C3", "C2", "C2", "C2", "C2", "C2", "D2", "D2", "D2", "D2", "D2", "D2", "D2" },
                ["Cantabria"] = new[] { "C1", "C1", "C1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Castellón/Castelló"] = new[] { "B3", "B3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1" },
                ["Ceuta"] = new[] { "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3", "B3" },
                ["Ciudad Real"] = new[] { "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Córdoba"] = new[] { "B4", "B4", "B4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Coruña, A"] = new[] { "C1", "C1", "C1", "C1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1" },
                ["Cuenca"] = new[] { "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1" },
                ["Gipuzkoa"] = new[] { "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Girona"] = new[] { "C2", "C2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Granada"] = new[] { "A4", "B4", "B4", "B4", "B4", "B4", "B4", "C4", "C4", "C4", "C4", "C4", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "E1" },
                ["Guadalajara"] = new[] { "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D2", "E1", "E1", "E1", "E1" },
                ["Huelva"] = new[] { "A4", "B4", "B4", "B3", "B3", "B3", "B3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Huesca"] = new[] { "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Jaén"] = new[] { "B4", "B4", "B4", "B4", "B4", "B4", "B4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "E1", "E1" },
                ["León"] = new[] { "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Lleida"] = new[] { "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Lugo"] = new[] { "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Madrid"] = new[] { "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D2", "E1", "E1", "E1", "E1" },
                ["Málaga"] = new[] { "A3", "A3", "B3", "B3", "B3", "B3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Melilla"] = new[] { "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3", "A3" },
                ["Murcia"] = new[] { "B3", "B3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Navarra"] = new[] { "C2", "C2", "D2", "D2", "D2", "D2", "D2", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Ourense"] = new[] { "C3", "C3", "C3", "C2", "C2", "C2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Palencia"] = new[] { "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Palmas, Las"] = new[] { "α3", "α3", "α3", "α3", "α3", "α3", "α3", "A2", "A2", "A2", "A2", "A2", "A2", "A2", "A2", "B2", "B2", "B2", "B2", "B2", "C2", "C2", "C2", "C2" },
                ["Pontevedra"] = new[] { "C1", "C1", "C1", "C1", "C1", "C1", "C1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1", "D1" },
                ["Rioja, La"] = new[] { "C2", "C2", "C2", "C2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Salamanca"] = new[] { "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Santa Cruz de Tenerife"] = new[] { "α3", "α3", "α3", "α3", "α3", "α3", "α3", "A2", "A2", "A2", "A2", "A2", "A2", "A2", "A2", "B2", "B2", "B2", "B2", "B2", "C2", "C2", "C2", "C2" },
                ["Segovia"] = new[] { "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1" },
                ["Sevilla"] = new[] { "B4", "B4", "B4", "B4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4" },
                ["Soria"] = new[] { "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Tarragona"] = new[] { "B3", "B3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Teruel"] = new[] { "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1" },
                ["Toledo"] = new[] { "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "C4", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3" },
                ["Valencia/València"] = new[] { "B3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "C3", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1", "E1" },
                ["Valladolid"] = new[] { "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Zamora"] = new[] { "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "D2", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" },
                ["Zaragoza"] = new[] { "C3", "C3", "C3", "C3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "D3", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1", "E1" }
            };


            // The indexer throws KeyNotFoundException for a province that is not in the table, and
            // ArgumentNullException for a null name; there is no fallback zone.
            string[] zonas = datosClima[provincia];

            // High altitudes are split off first because their bands are not 50 wide. A value just
            // under the cut, such as 1000.5, fails this test and lands in the last low band, index
            // 19. NaN fails this test and every pattern below, so it ends at zonas[0].
            if (altitud >= 1001)
            {
                // Because of the enclosing check, every value here is at least 1001. From 1001 to
                // 1050 gives index 20, 1051 to 1250 gives index 21 (a band four times wider than
                // the others), and 1251 to 1300 gives index 22. The discard arm takes 1301 and
                // above, with no upper limit, and gives index 23. Example: altitud 1100 with
                // "Madrid" falls in the second band and returns zonas[21], which is "E1".
                return altitud switch
                {
                    >= 1001 and < 1051 => zonas[20],
                    >= 1051 and < 1251 => zonas[21],
                    >= 1251 and < 1301 => zonas[22],
                    _ => zonas[23]
                };
            }
            else
            {
                // Each arm is a half-open band [lower, lower + 50) that maps to index (lower - 1)
                // / 50. Because the bounds touch, fractional altitudes such as 100.5 still match
                // exactly one arm (index 1). Anything under 51, including zero and negatives,
                // falls to the discard arm and gets zonas[0]. Example: altitud 620 matches >= 601
                // and < 651, giving zonas[12], which is "D3" for Madrid and "E1" for Burgos.
                return altitud switch
                {
                    >= 51 and < 101 => zonas[1],
                    >= 101 and < 151 => zonas[2],
                    >= 151 and < 201 => zonas[3],
                    >= 201 and < 251 => zonas[4],
                    >= 251 and < 301 => zonas[5],
                    >= 301 and < 351 => zonas[6],
                    >= 351 and < 401 => zonas[7],
                    >= 401 and < 451 => zonas[8],
                    >= 451 and < 501 => zonas[9],
                    >= 501 and < 551 => zonas[10],
                    >= 551 and < 601 => zonas[11],
                    >= 601 and < 651 => zonas[12],
                    >= 651 and < 701 => zonas[13],
                    >= 701 and < 751 => zonas[14],
                    >= 751 and < 801 => zonas[15],
                    >= 801 and < 851 => zonas[16],
                    >= 851 and < 901 => zonas[17],
                    >= 901 and < 951 => zonas[18],
                    >= 951 and < 1001 => zonas[19],
                    _ => zonas[0]
                };
            }
        }
    }
}
