/*
 * For tertiary buildings, switches every Lights object to a fixed lighting level taken from the
 * "RLight" data of its zone's Zone object; for other buildings the IDF is left unchanged.
 */
using EpNet;
using EpNet.Helpers;
using Scriban;
using Scriban.Runtime;
using Informes.Modelo;
using OBRAVAN;
using WelvaRo.Core.Reporting.Modelo;

namespace WelvaRo.Core.Models.Features.Processing.Referencia.Helpers
{
    internal static class Iluminacion
    {
        internal static void Add(IdfReader idf)
        {
            AsignaIluminacion(idf);
        }

        private static void AsignaIluminacion(IdfReader Idf)
        {
            if (Global.Instance.EsTerciario)
            {
                var luces = Idf["Lights"];
                var zonas = Idf["Zone"];
                foreach (var light in luces)
                {
                    // Field 1 of a Lights object is its zone name, which is used to find the Zone
                    // object whose RLight data holds the value.
                    double rlight = zonas.GetByName(light[1].Value).ReadData("RLight").ToNumber();
                    // Setting the calculation method to LightingLevel makes EnergyPlus read the
                    // power from field 4, written on the next line.
                    light[3].Value = "LightingLevel";
                    light[4].Number = rlight;
                }
            }
        }
    }
}
