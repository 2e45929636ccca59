/*
 * Holds the building's energy consumption: conversion factors per carrier from final energy to
 * non-renewable primary energy and to emissions, primary energy totals by service, and one Vector
 * entry per carrier. The constructor creates the carrier list and both primary energy objects but
 * leaves FactoresdePaso null, so it must be assigned before use. Each Vector converts its carrier
 * into a Factores property name through DocumentoXML.ToVector.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class Consumo
    {
        public FactoresdePasoBase FactoresdePaso { get; set; }

        public EnergiaPrimaria EnergiaPrimariaNoRenovable { get; set; }

        public EnergiaPrimaria EnergiaPrimariaTotal { get; set; }

        public List<Consumo.Vector> Vectores { get; set; }

        public Consumo()
        {
                Vectores = [];
                EnergiaPrimariaNoRenovable = new EnergiaPrimaria();
                EnergiaPrimariaTotal = new EnergiaPrimaria();
        }

        public class FactoresdePasoBase
        {
            public FactoresdePasoBase()
            {
                    FinalAEmisiones = new Factores();
                    FinalAPrimariaNoRenovable = new Factores();
            }

            public Factores FinalAPrimariaNoRenovable { get; set; }

            public Factores FinalAEmisiones { get; set; }

            /// <summary>
            /// There is one property for each of the eleven names DocumentoXML.ToVector can return,
            /// so every result of that method names a field here.
            /// </summary>
            public class Factores
            {
                public double GasNatural { get; set; }

                public double GasoleoC { get; set; }

                public double GLP { get; set; }
   
                public double Carbon { get; set; }

                public double BiomasaPellet { get; set; }

                public double BiomasaOtros { get; set; }

                public double ElectricidadPeninsular { get; set; }

                public double ElectricidadCanarias { get; set; }

                public double ElectricidadBaleares { get; set; }

                public double ElectricidadCeutayMelilla { get; set; }

                public double Biocarburante { get; set; }
            }
        }

        public class EnergiaPrimaria
        {
            public double Global { get; set; }

            public double Calefaccion { get; set; }

            public double Refrigeracion { get; set; }

            public double ACS { get; set; }

            public double Iluminacion { get; set; }
        }

        public class Vector
        {
            public Calrovia.Vector Nombre { get; set; }

            /// <summary>
            /// Recomputed on each read. For electricity the result depends on the region flags in
            /// Global.Instance, so the same Nombre can yield a different name if those flags
            /// change.
            /// </summary>
            public string NombreXML21
            {
                get
                {
                    return DocumentoXML.ToVector(Nombre);
                }
            }

            public double Global { get; set; }

            public double Calefaccion { get; set; }

            public double Refrigeracion { get; set; }

            public double ACS { get; set; }

            public double Iluminacion { get; set; }
        }
    }
}
