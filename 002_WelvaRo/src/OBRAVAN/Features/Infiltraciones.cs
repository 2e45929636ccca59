/*
 * Estimates the infiltration rate of the habitable part of a building beyond its ventilation rate,
 * or maps an airtightness class to a fixed value. The instance Calcular sums volume, opaque areas
 * and hole areas with their leakage coefficients from the model. calculaInfiltracion then bisects
 * for the interior pressure at which wind-driven flows through facades, doors and roof balance the
 * ventilation flow. It adds only the flows that enter, divides by volume and subtracts the
 * ventilation rate.
 */
using EpNet;
using Informes.Modelo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBRAVAN.Features
{
    class Infiltraciones
    {
        private Informes.Modelo.ModeloEdificio Modelo{ get; set; }
        private Global Global{ get; set; }
        public Infiltraciones(ModeloEdificio modelo){
            Global = Global.Instance;
            Modelo = modelo;
        }
        public Infiltraciones(IdfReader idf)
        {
            Global = Global.Instance;
            Modelo = new ModeloEdificio(idf, false);
        }
        public double Calcular() => Calcular(Modelo.Cerramientos, Modelo.Huecos, Modelo.Zonas);
        
        private double Calcular(List<Cerramiento> cerramientos, List<Hueco> huecos, ListaZonas zonas)
        {
            // Only habitable zones, enclosures and holes count; facades and roofs use net area,
            // holes use gross area.
            var V = zonas.Where(z => z.EsHabitable).Sum(z => z.Volumen);
            var Ao = cerramientos.Where(c => c.Habitable && c.Tipo == TipoCerramiento.Fachada).Sum(f => f.AreaNeta);
            var Ac = cerramientos.Where(c => c.Habitable && c.Tipo == TipoCerramiento.Cubierta).Sum(f => f.AreaNeta);
            var Ah = huecos.Where(h => h.Habitable && h.EsHueco).Sum(h => h.Area);
            var AhxCh = huecos.Where(h => h.Habitable && h.EsHueco).Sum(h => h.Area*h.C); //Ah * Ch
            var Ahc = huecos.Where(h => h.Habitable && h.EsLucernario).Sum(h => h.Area);
            var AhcxChc = huecos.Where(h => h.Habitable && h.EsLucernario).Sum(h => h.Area*h.C); //Ahc * Chc

            var k = 0.67;
            // 100^0.67 is about 21.9; dividing by it turns coefficients given at 100 Pa into
            // coefficients at 1 Pa for a flow law C * dP^0.67.
            var exp = Math.Pow(100, k);

            AhxCh /= exp;
            AhcxChc /= exp;
            var Apu = huecos.Where(h => h.Habitable && h.EsPuerta).Sum(h => h.Area);
            // Opaque coefficient at 100 Pa: 29 for existing buildings, 16 otherwise. It is scaled
            // by the same factor inside calculaInfiltracion.
            var Co100 = Global.EsExistente ? 29 : 16;
            var RenHs3 = Global.RenHora;
            // With a zero ventilation rate VentHs3 and C3 become zero, Cab stays zero and the
            // result is the raw inflow per volume.
            if(Global.EsTerciario)
            {
                RenHs3 = 0; 
            }

            return calculaInfiltracion(V, Ao, Ah, AhxCh, Co100, Ac, Ahc, AhcxChc, Apu, RenHs3 );
        }

        /// <summary>
        /// The switch compares a double with exact values, so only 1, 2, 3 and 4 get their own
        /// values; 0, 2.5 or any other value returns 10.
        /// </summary>
        public static double Calcular(double claseEstanqueidad)
        {
            switch (claseEstanqueidad)
            {
                case 1:
                    return (0); // Sin necesidad de Ventilacion
                case 2:
                    return (0.5); // 1,5 m3/h por m2 de la envolvente
                case 3:
                    return (1.0); // 3 m3/h por m2 de la envolvente
                case 4:
                    return (5.0); // 15 m3/h por m2 de la envolvente
                default:
                    return (10.0); // 30 m3/h por m2 de la envolvente
            }
        }
        /// <summary>
        /// The default of 0.63 applies only when the argument is omitted; Calcular always passes
        /// it.
        /// </summary>
        private static double calculaInfiltracion(double V, double Ao, double Ah, double AhxCh, double Co100, double Ac, double Ahc, double AhcxChc, double Apu, double RenHs3 = 0.63)
        {
            var n = 0.67;
            var rho = 1.2;
            var exp = Math.Pow(100.0, n);
            // Window coefficient 50 and door coefficient 60 are given at 100 Pa and scaled like
            // Co.
            var Ch = 50.0 / exp;
            var Co = Co100 / exp;
            var Cpu = 60.0 / exp;
            // Windward, leeward and roof pressure coefficients with wind speed 2.8 give a dynamic
            // pressure of 0.5 * 1.2 * 2.8^2 = 4.704 Pa, so 1.176 Pa windward, -2.352 Pa leeward
            // and -2.8224 Pa on the roof.
            var Cpe = 0.25;
            var Cpne = -0.50;
            var Cpc = -0.60;
            var w = 2.8;
            var VentHs3 = RenHs3 * V;
            // C3 is the pressure difference at which all leakage paths, holes taken at the common
            // coefficient Ch, carry exactly the ventilation flow.
            var C3 = Math.Pow((VentHs3 / (Ao * Co + (Ah + Ahc) * Ch + Apu * Cpu + Ac * Co)), (1 / n));
            // num is the ventilation flow left over when holes use their own coefficients at C3;
            // Cab sizes an extra square-root path that carries it, and the C3 check avoids
            // dividing by zero.
            var num = VentHs3 - (Ao * Co + AhxCh + Apu * Cpu + Ac * Co + AhcxChc) * Math.Pow(C3, n);
            var Cab = 0.0;

            if (C3 != 0.0)
            {
                Cab = Math.Abs(num / Math.Pow(Math.Abs(C3), 0.5));
            }


            // The net flow splits facades and doors half windward and half leeward, adds the roof
            // and subtracts the ventilation flow; its root between -100 and 100 Pa is the interior
            // pressure.
            var dP = Bisection(x =>
            {
                return
                0.5 * (Ao * Co + AhxCh + Apu * Cpu) * Math.Sign((0.5 * rho * Cpe * Math.Pow(w, 2.0) - x)) * Math.Pow(Math.Abs(0.5 * rho * Cpe * Math.Pow(w, 2) - x), n)
                + 0.5 * Cab * Math.Sign((0.5 * rho * Cpe * Math.Pow(w, 2.0) - x)) * Math.Pow(Math.Abs(0.5 * rho * Cpe * Math.Pow(w, 2) - x), 0.5) +
                0.5 * (Ao * Co + AhxCh + Apu * Cpu) * Math.Sign((0.5 * rho * Cpne * Math.Pow(w, 2.0) - x)) * Math.Pow(Math.Abs(0.5 * rho * Cpne * Math.Pow(w, 2) - x), n)
                + 0.5 * Cab * Math.Sign((0.5 * rho * Cpne * Math.Pow(w, 2.0) - x)) * Math.Pow(Math.Abs(0.5 * rho * Cpne * Math.Pow(w, 2) - x), 0.5) +
                (Ac * Co + AhcxChc) * Math.Sign((0.5 * rho * Cpc * Math.Pow(w, 2.0) - x)) * Math.Pow(Math.Abs(0.5 * rho * Cpc * Math.Pow(w, 2) - x), n) -
                VentHs3;
            }, -100.0, 100.0, 0.00000001, 1000);
            // -9999: the net flow keeps its sign down to -100 Pa, or the search stalls below
            // -16 Pa. Either way the balance lies below every exterior pressure, where every path
            // lets air in, the inflow equals the ventilation flow and no infiltration is left over.
            if (dP == -9999) return 0;

            // A keeps only positive terms, the paths where exterior pressure exceeds dP and air
            // comes in.
            double A = 0;
            double B = 0.5 * (Ao * Co + AhxCh + Apu * Cpu) * Math.Sign((0.5 * rho * Cpe * Math.Pow(w, 2.0) - dP)) * Math.Pow(Math.Abs(0.5 * rho * Cpe * Math.Pow(w, 2) - dP), n) +
                0.5 * Cab * Math.Sign((0.5 * rho * Cpe * Math.Pow(w, 2.0) - dP)) * Math.Pow(Math.Abs(0.5 * rho * Cpe * Math.Pow(w, 2) - dP), 0.5);
            double C = 0.5 * (Ao * Co + AhxCh + Apu * Cpu) * Math.Sign((0.5 * rho * Cpne * Math.Pow(w, 2.0) - dP)) * Math.Pow(Math.Abs(0.5 * rho * Cpne * Math.Pow(w, 2) - dP), n) +
                0.5 * Cab * Math.Sign((0.5 * rho * Cpne * Math.Pow(w, 2.0) - dP)) * Math.Pow(Math.Abs(0.5 * rho * Cpne * Math.Pow(w, 2) - dP), 0.5);
            double D = (Ac * Co + AhcxChc) * Math.Sign((0.5 * rho * Cpc * Math.Pow(w, 2.0) - dP)) * Math.Pow(Math.Abs(0.5 * rho * Cpc * Math.Pow(w, 2) - dP), n);

            if (B > 0) { A += B; }
            if (C > 0) { A += C; }
            if (D > 0) { A += D; }

            // Air changes of inflow minus those already supplied by ventilation.
            return (A / V) - RenHs3;


        }
        /// <summary>
        /// Returns a bound whose value is already within accuracy, or -9999 when both ends have the
        /// same sign, when the midpoint can no longer split the interval, or after maxIterations +
        /// 1 halvings without converging.
        /// </summary>
        private static double Bisection(Func<double, double> f, double lowerBound, double upperBound, double accuracy, int maxIterations)
        {
           

            double lowerResult = f(lowerBound);

            double upperResult = f(upperBound);

           

            if (Math.Abs(lowerResult) < accuracy)

                return lowerBound;



            if (Math.Abs(upperResult) < accuracy)

                return upperBound;



            double midPoint = 0.5 * (lowerBound + upperBound);



            if (Math.Sign(lowerResult) == Math.Sign(upperResult))

                return -9999;



            for (int i = 0; i <= maxIterations; i++)

            {

                // Convergence needs both a near-zero spread of values and an interval near machine
                // precision.
                if (Math.Abs(upperResult - lowerResult) < 0.5 * accuracy && (upperBound - lowerBound) < 2.22E-15)

                    return midPoint;



                if (lowerBound == midPoint || upperBound == midPoint)

                    return -9999;



                double midPointResult = f(midPoint);





                if (Math.Sign(midPointResult) == Math.Sign(lowerResult))

                {

                    lowerBound = midPoint;

                    lowerResult = midPointResult;

                }

                else if (Math.Sign(midPointResult) == Math.Sign(upperResult))

                {

                    upperBound = midPoint;

                    upperResult = midPointResult;

                }

                else

                {
                    // A midpoint value of exactly zero matches neither sign, so it is the root.
                    return midPoint;
                }



                midPoint = 0.5 * (lowerBound + upperBound);

            }
            return -9999;

        }
    }
}
