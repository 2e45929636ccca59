/*
 * Adds a monthly Output:Meter request for each meter name that MeterProvider returns, in the order
 * it yields them.
 */
using EpNet;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.Results
{
    internal static class MeterHelper
    {
        internal static void Add(IdfReader Idf)
        {
            foreach (var meter in MeterProvider.GetMeters())
            {
                Idf.Load("Output:Meter," + meter + ",monthly;");
            }
        }
    }
}
