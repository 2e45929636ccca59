/*
 * Requests the listed water-use equipment variables for all components at each timestep, rather
 * than monthly or per run period.
 */
using EpNet;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.Results
{
    internal static class TimestepHelper
    {

        /// <summary>
        /// Adding a name here adds one more wildcard timestep request.
        /// </summary>
        private static readonly string[] TimestepResults = new[] { "Water Use Equipment Mixed Water Temperature", "Water Use Equipment Target Water Temperature", "Water Use Equipment Total Volume", "Water Use Equipment Cold Water Temperature" };

        internal static void Add(IdfReader Idf)
        {
            foreach (var result in TimestepResults)
            {
                Idf.Load("Output:Variable,*," + result + ",timestep;");
            }
        }
    }
}
