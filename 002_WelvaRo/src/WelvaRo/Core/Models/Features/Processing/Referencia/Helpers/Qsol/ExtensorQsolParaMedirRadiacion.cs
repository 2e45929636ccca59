/*
 * For each fenestration surface, copies its parent building surface under the name "<window>Rad",
 * moves the copy and adds it to the IDF. It then requests the incident solar radiation per area on
 * that copy's outside face over the run period.
 */
using EpNet;

namespace WelvaRo.Core.Models.Features.Processing.Referencia.Helpers.Qsol
{
    internal class ExtensorQsolParaMedirRadiacion
    {
        #region Creación de superficies para determinar la radiación

        internal void CrearSuperficiesParaMedirRadiacion(IdfReader idf)
        {
            var superficiesEdificio = idf["BuildingSurface:Detailed"];

            foreach (IdfObject huecoExterior in idf["FenestrationSurface:Detailed"])
            {
                IdfObject cerramientoPadre = superficiesEdificio.GetByName(huecoExterior[3].Value).Clone();
                cerramientoPadre[0].Value = huecoExterior.Name + "Rad";
                // Adds 250 to every third field from index 12 to the end, one vertex coordinate
                // per vertex, so the copy is displaced from the original surface.
                for(int i = 12; i < cerramientoPadre.Count; i += 3)
                {
                    cerramientoPadre[i].Number += 250;
                }
                idf.Add(cerramientoPadre);
                idf.Load("Output:Variable," + cerramientoPadre.Name + ",Surface Outside Face Incident Solar Radiation Rate per Area,RunPeriod");
            }
        }

        #endregion
    }
}
