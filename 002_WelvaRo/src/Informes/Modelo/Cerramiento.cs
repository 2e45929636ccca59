/*
 * Wraps a BuildingSurface:Detailed IDF object so report code can read its geometry, thermal
 * resistance and construction through typed properties. Classification values such as Tipo,
 * Adyacencia, Habitable and Transmitancia are assigned by callers and held only on this wrapper.
 * Most read-only properties delegate to extension methods on the underlying object and recompute
 * on each access. The string properties read or write fields of that object directly by index, so
 * setting them changes the shared IDF object.
 */
using Informes.Xml;
using System;
using System.Linq;
using EpNet;
using EpNet.Helpers;

namespace Informes.Modelo
{
    public class Cerramiento : IdfObjectExtender
    {
        /// <summary>
        /// Field 0 holds the name, and the setter writes through to the IDF object, so anything
        /// else holding that object sees the change.
        /// </summary>
        public string Nombre { get { return IdfObject[0].Value; } set { IdfObject[0].Value = value; } } 
        public double Area { get { return IdfObject.GetArea(); } }
        public double AreaNeta { get { return IdfObject.GetNetArea(); } }
        public OrientacionCTE Orientation { get { return IdfObject.GetOrientationCTE(); } }
        public double Tilt { get { return IdfObject.GetTilt(); } }
        public double AreaAcristalada { get { return IdfObject.GetOpeningArea(); } }

        public double Rcaras { get { return IdfObject.GetResistance(); } }
        public double Raisl { get { return IdfObject.GetInsulationResistance(); } }
        /// <summary>
        /// Looked up again on every access. It is null when no object of the three searched
        /// construction classes carries the name stored in field 2.
        /// </summary>
        public IdfObject Construccion { get { return GetConstruction(); } }
        /// <summary>
        /// Fields 4 and 5 are read and written in place on the IDF object, like Nombre.
        /// </summary>
        public string Contorno { get { return IdfObject[4].Value; }  set { IdfObject[4].Value = value; } }
        public string Contorno2 { get { return IdfObject[5].Value; } set { IdfObject[5].Value = value; } }
        public string Zona { get { return IdfObject[3].Value; } }
        public string Type { get { return IdfObject[1].Value; } }

        /// <summary>
        /// Resolves the construction named in field 2 by searching Construction, then
        /// Construction:InternalSource, then Construction:FfactorGroundFloor, comparing names
        /// case-insensitively and returning the first match in that order.
        /// </summary>
        private IdfObject GetConstruction()
        {
            IdfObject construccion = IdfObject.IdfReader["Construction"].FirstOrDefault(c => string.Equals(c[0].Value, IdfObject[2].Value, StringComparison.OrdinalIgnoreCase));
            if (construccion == null)
            {
                construccion = IdfObject.IdfReader["Construction:InternalSource"].FirstOrDefault(c => string.Equals(c[0].Value, IdfObject[2].Value, StringComparison.OrdinalIgnoreCase));
                if (construccion == null)
                    construccion = IdfObject.IdfReader["Construction:FfactorGroundFloor"].FirstOrDefault(c => string.Equals(c[0].Value, IdfObject[2].Value, StringComparison.OrdinalIgnoreCase));
            }
            return construccion;
        }

        public string ModoDeObtencion { get; set; } = "Usuario";
        public TipoCerramiento Tipo { get; set; }
        public TipoAdyacencia Adyacencia { get; set; }
        public bool Habitable { get; set; } = true;
        public double Transmitancia { get; set; }

        /// <summary>
        /// Same value as Area, recomputed through GetArea on each read.
        /// </summary>
        public double Superficie { get { return Area; } }


        /// <summary>
        /// Throws for any object whose class is not BuildingSurface:Detailed (compared ignoring
        /// case), so the index-based fields above can rely on that class's field layout.
        /// </summary>
        public Cerramiento(IdfObject idf) : base(idf)
        {
            if (!string.Equals(idf.IdfClass, "BuildingSurface:Detailed", StringComparison.OrdinalIgnoreCase))
                throw new Exception("El objeto debe ser de tipo BuildingSurface: Detailed");
          

        }

        /// <summary>
        /// Only the IDF object is cloned. Tipo, Adyacencia, Transmitancia, Habitable and
        /// ModoDeObtencion start again at their defaults in the copy rather than being copied.
        /// </summary>
        public Cerramiento Clone()
        {
            return new Cerramiento(IdfObject.Clone());

        }

        /// <summary>
        /// Maps Tipo to a Spanish description for the report. Any value without its own case falls
        /// to the default text for an interior partition outside the thermal envelope.
        /// </summary>
        public string TipoTexto
        {
            get
            {
                switch (Tipo)
                {
                    case TipoCerramiento.Suelo:
                        return "suelo exterior";
                    case TipoCerramiento.SueloTerreno:
                        return "suelo en contacto con el terreno";
                    case TipoCerramiento.Adiabatico:
                        return "adiabático";
                    case TipoCerramiento.Cubierta:
                        return "cubierta exterior";
                    case TipoCerramiento.CubiertaEnterrada:
                        return "cubierta en contacto con el terreno";
                    case TipoCerramiento.Fachada:
                        return "muro en contacto con el aire exterior";
                    case TipoCerramiento.Medianeria:
                        return "medianería perteneciente a la envolvente térmica";
                    case TipoCerramiento.MuroTerreno:
                        return "muro en contacton con el terreno";
                    case TipoCerramiento.ParticionInteriorHorizontal:
                        return "suelo/cubierta en contacto con espacio no habitable";
                    case TipoCerramiento.ParticionInteriorVertical:
                        return "partición interior perteneciente a la envolvente térmica";
                    default:
                        return "partición interior no perteneciente a la envolvente térmica";
                }
            }
        }
    }
}
