/*
 * Wraps a construction IDF object and turns its layer names into Capa records for the
 * thermal-envelope data, resolving each name against the Material and Material:NoMass objects of
 * the same file. The constructor accepts only the three construction classes that
 * Cerramiento.GetConstruction searches. Capas rebuilds its list on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpNet;
using Informes.Modelo;
using Informes.Xml;

namespace Informes.Modelo
{
    public class Construccion : IdfObjectExtender
    {
        public List<DatosEnvolventeTermica.Elemento.Capa> Capas {  
            get
            {
                List<DatosEnvolventeTermica.Elemento.Capa> capas = new List<DatosEnvolventeTermica.Elemento.Capa>();
                List<IdfObject> materiales = Idf["Material"];
                // Layer names start at field 1, except for Construction:InternalSource, whose
                // fields 0 to 5 are not layers, so the scan starts at 6.
                for (int j=(IdfObject.IdfClass.Equals("Construction:InternalSource", StringComparison.OrdinalIgnoreCase) ? 6 : 1); j< this.IdfObject.Count;j++)
                {
                    
                    IdfObject material = materiales.FirstOrDefault(m => string.Equals(m[0].Value, this.IdfObject[j].Value, StringComparison.OrdinalIgnoreCase));

                    // A name found in neither material class adds no layer, so the result can be
                    // shorter than the number of fields scanned.
                    if (material == null)
                    {
                        material = Idf["Material:NoMass"].FirstOrDefault(m => string.Equals(m[0].Value, this.IdfObject[j].Value, StringComparison.OrdinalIgnoreCase));
                        if (material != null)
                        {
                            DatosEnvolventeTermica.Elemento.Capa capa = new DatosEnvolventeTermica.Elemento.Capa();
                            capa.Material = material[0].Value;
                            // A no-mass layer gets a fixed conductivity of 0.04 and a thickness of
                            // field 2 times 0.04, so thickness over conductivity gives back field
                            // 2: with 2.5 in field 2, thickness is 0.1 and 0.1 / 0.04 = 2.5.
                            capa.Espesor = material[2].Number*0.04;
                            capa.ConductividadTermica = 0.04;
                            capa.CalorEspecifico = 0;
                            capa.Densidad = 0;
                            capa.FactorResistenciaVapor = 1;
                            capas.Add(capa);
                        }
                    }
                    else
                    {
                        DatosEnvolventeTermica.Elemento.Capa capa = new DatosEnvolventeTermica.Elemento.Capa();
                        capa.Material = material[0].Value;
                        // Fields are read as thickness (2), conductivity (3), density (4) and
                        // specific heat (5).
                        capa.Espesor = material[2].Number;
                        capa.ConductividadTermica = material[3].Number;
                        capa.CalorEspecifico = material[5].Number;
                        capa.Densidad = material[4].Number;
                        // The vapour factor comes from the extra data entry "FRVapor" on the
                        // material, found again by name.
                        capa.FactorResistenciaVapor = Idf["Material"].GetByName(material[0].Value).ReadData("FRVapor").ToNumber();
                        capas.Add(capa);
                    }
                }
                return capas;
            }
        }

        public Construccion(IdfObject idf) : base(idf)
        {
            if (!string.Equals(idf.IdfClass, "Construction", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(idf.IdfClass, "Construction:InternalSource", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(idf.IdfClass, "Construction:FfactorGroundFloor", StringComparison.OrdinalIgnoreCase)) 
                throw new Exception("El objeto debe ser de tipo " + "Construction");
        }
    }
}
