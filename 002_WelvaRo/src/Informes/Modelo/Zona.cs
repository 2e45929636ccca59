/*
 * Wraps an IDF object of class Zone and exposes its name, area, volume, conditioning flags and a
 * stored CFI value. Area and volume getters go through EpNet helpers, while their setters write
 * fields 9 and 8 directly.
 */
using System;
using EpNet;
using EpNet.Helpers;
using Informes.Modelo;

namespace Informes.Modelo
{
    public class Zona
    {
        public IdfObject Idf { get; set; }

        public string Nombre
        {
            get => Idf[0].Value;
            set => Idf[0].Value = value;
        }

        public double Area
        {
            get => Idf.GetArea(true);
            set => Idf[9].Number = value;
        }

        public double Volumen
        {
            get => Idf.GetVolume(true);
            set => Idf[8].Number = value;
        }
        public bool EsHabitable => !EsNoHabitable;
        public bool DaCalefaccion { get; set; }
        public bool DaRefrigeracion { get; set; }
        public bool EsNoHabitable { get; set; }
        public bool EsNoAcondicionada { get; set; }
        public bool EsAcondicionada => !EsNoAcondicionada && !EsNoHabitable;
        /// <summary>
        /// Outdoor air flow times 3600, divided by volume: a flow of 0.05 with a volume of 300
        /// gives 0.6. A zero volume yields infinity or NaN, not an exception.
        /// </summary>
        public double renH => Idf.GetOutdoorAirFlow() * 3600 / Volumen;
        public string Tipo
        {
            get
            {
                // Non-habitable is tested first, so a zone flagged both non-habitable and
                // non-conditioned reports No habitable.
                if (!EsHabitable)
                    return "No habitable";

                if (!EsAcondicionada)
                    return "No acondicionada";

                return "Acondicionada";
            }
        }

        public int NivelEstanqueidad { get; set; } = 3;

        public Zona(IdfObject idf)
        {
            // The class comparison ignores case, so ZONE is accepted; any other class throws
            // before Idf is set.
            if (!string.Equals(idf.IdfClass, "Zone", StringComparison.OrdinalIgnoreCase))
                throw new Exception("El objeto debe ser de tipo Zone");
            Idf = idf;
        }

        public double CFI
        {
            get => Idf.ReadData("CFI").ToNumber();
            set => Idf.WriteData("CFI", value.ToText());
        }

    }
}
