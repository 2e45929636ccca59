using System;

/// ASHRAE fundamentals
namespace EpNet.Psychrometrics {
    /// <summary>
    /// SI units throughout: temperatures in °C, pressures in Pa, energies in J/kg. Most methods
    /// floor humidity ratios at 0.00001 kg/kg.
    /// </summary>
    public static class Psychro {
        private static double KelvinOffset = 273.15;

        /// -------------------------------------------
		/// CpAirFnWTdb in J/kgK
        /// -------------------------------------------
		public static double CpAirFnWTdb(double w, double T) {
			w = Math.Max(w, 0.00001d);
			// Forward difference over 0.1 K, so multiplying by 10 gives J/kgK. It reduces to
			// 1004.84 + 1858.95 w, for example 1023.43 at w = 0.01.
			return (HFnTdbW(T + 0.1, w) - HFnTdbW(T, w)) * 10.0;
		}

        /// -------------------------------------------
		/// HFnTdbW in J/kg
        /// -------------------------------------------
		public static double HFnTdbW(double T, double w) {
			// At 20 °C and w = 0.01 this is 20096.8 + 0.01 × 2537119, about 45478 J/kg.
			return 1.00484e3 * T + Math.Max(w, 0.00001d) * (2.50094e6 + 1.85895e3 * T);
		}

        /// -------------------------------------------
		/// WFnTdbRhPb in kg/kg
        /// -------------------------------------------
		public static double WFnTdbRhPb(double T, double RH, double P) {
			double pSat = RH * PsatFnTemp(T);
			// The 1000 Pa floor keeps the denominator positive when the vapour pressure nears P.
			double val = pSat * (0.62198) / Math.Max(P - pSat, 1000);
			return Math.Max(val, 0.00001d);
		}

		/// -------------------------------------------
		/// PsatFnTemp  saturation pressure (partial pressure of H20) at the given temperature
		/// Ref: 2009 ASHRAE Fundamentals (SI) p. 6.2, Eqns. 5 & 6
		/// -------------------------------------------
		public static double PsatFnTemp(double T) {

			double TK = T + KelvinOffset;

			// Saturation Pressure
			// create constants used in saturated vapor pressure equations
			const double C1 = -5674.5359;
			const double C2 = 6.3925247;
			const double C3 = -0.009677843;
			const double C4 = 0.00000062215701;
			const double C5 = 0.0000000020747825;
			const double C6 = -0.0000000000009484024;
			const double C7 = 4.1635019;
			const double C8 = -5800.2206;
			const double C9 = 1.3914993;
			const double C10 = -0.048640239;
			const double C11 = 0.000041764768;
			const double C12 = -0.000000014452093;
			const double C13 = 6.5459673;

			// Below -100 °C and above 200 °C, fixed values are returned that match PSatMin and
			// PSatMax in TDewPointFnPb. The ice formula applies below 0 °C and the water formula
			// above it.
			if (TK < 173.15) {
				return 0.0017;

			} else if (TK < KelvinOffset) {

				return Math.Exp(
						C1 / TK
						+ C2
						+ TK * (C3 + TK * (C4 + TK * (C5 + TK * C6)))
						+ C7 * Math.Log(TK));

			} else if (TK <= 473.15) {

				return Math.Exp(
						C8 / TK
						+ C9
						+ TK * (C10 + TK * (C11 + TK * C12))
						+ C13 * Math.Log(TK));
			}
			//  default value to trigger warning and mollier diagram errors. 
			return 1.5550E6;
		}

		/// -------------------------------------------
		/// TdbFnHW in C
        /// -------------------------------------------
		public static double TdbFnHW(double H, double W) {
			W = Math.Max(W, 0.00001d);
			// Inverse of HFnTdbW with the same floor: H = 45478 and W = 0.01 give about 20 °C.
			return (H - 2.50094e6 * W) / (1.00484e3 + 1.85895e3 * W);
		}

		/// -------------------------------------------
		/// RhovFnTdbWPb - Specific humidity in kg/m3
        /// -------------------------------------------
		public static double RhovFnTdbWPb(double Tdb, double W, double P) {
			W = Math.Max(W, 0.00001d);
			return W * P / ((461.52) * (Tdb + KelvinOffset) * (W + 0.62198));
		}

		/// -------------------------------------------
		/// RhoAirFnPbTdbW  density of moist air in kg/m3
        /// -------------------------------------------
		public static double RhoAirFnPbTdbW(double pb, double tdb, double dw) {
			return pb / (287.0 * (tdb + KelvinOffset) * (1.0 + 1.6077687 * Math.Max(dw, 0.00001d)));
		}

		/// -------------------------------------------
		/// HfgAirFnWTdb  the amount of energy required to vaporize the moisture in the moist air in J/kg
        /// -------------------------------------------
		public static double HfgAirFnWTdb(double T) {
			// Negative temperatures are treated as 0 °C.
			double tt = Math.Max(T, 0.0);
			return 2.50094e6 + 1.85895e3 * tt - 4180 * tt;
		}

		/// -------------------------------------------
		/// HgAirFnWTdb in J/kg
        /// -------------------------------------------
        public static double HgAirFnWTdb(double T) {
            return 2.50094e+006 + 1858.95 * T;
        }

        /// -------------------------------------------
		/// RhovFnTdbRhLBnd0C - Vapor Density [kg/m3] for given temperature (C) and relative humidity
        /// (0.0 - 1.0), but  0C bounds to avoid crash
        /// -------------------------------------------
		public static double RhovFnTdbRhLBnd0C(double Tdb, double RH) {
			return RH / (461.52 * (Tdb + KelvinOffset)) * Math.Exp(23.7093 - 4111 / (Tdb + KelvinOffset - 35.45));
		}

        /// -------------------------------------------
		/// RhFnTdbRhovLBnd0C - Relative humidity for given temperature (C) and vapor density, but bound to 
        /// 0C = 273.15K
        /// -------------------------------------------
        public static double RhFnTdbRhovLBnd0C(double Tdb, double Rhovapor) {
            double val = (Rhovapor > 0) ? (Rhovapor * 461.52 * (Tdb + KelvinOffset) * Math.Exp(-23.7093 + 4111 / (Tdb + KelvinOffset - 35.45))) : 0;

            // An out-of-range result is clamped to [0.01, 1]. A non-positive vapour density still
            // yields exactly 0.
            if (val < 0 || val > 1) {
                return Math.Min(Math.Max(val, 0.01), 1);
            } else {
                return val;
            }
        }

        /// -------------------------------------------
		/// VFnTdbWPb - specific volume - m3/kg
        /// -------------------------------------------
		public static double VFnTdbWPb(double TDB, double dW, double PB) {
			double humRatio = Math.Max(dW, 0.00001d);

			double val = 159.473 * (1.0 + 1.6078 * humRatio) * (1.8 * TDB + 492.0) / PB;
			// A negative result, from temperatures below about -273 °C or a negative pressure, is
			// replaced by 0.83.
			if (val < 0)
				return 0.83;
			else
				return val;
		}

        /// -------------------------------------------
        /// WFnTdbTwbPb - HumRatio - kg/kg
        /// -------------------------------------------
		public static double WFnTdbTwbPb(double TDB, double TWB, double PB) {
			// Wet bulb is capped at dry bulb so the depression TDB - TWB is never negative.
			if (TWB > TDB) {
				TWB = TDB;
			}

			const double minRelativeHumidity = 0.0001;
			double pSatWB = PsatFnTemp(TWB);
			double HumRatioSat = 0.62198 * pSatWB / (PB - pSatWB);

			// sign on the xterm looks weird but is correct
			double humRatio = ((2501.0 - 2.381 * TWB) * HumRatioSat - (TDB - TWB)) / (2501.0 + 1.805 * TDB - 4.186 * TWB);
			// A negative result falls back to WFnTdbRhPb with 0.0001 as its RH argument.
			if (humRatio < 0.0) {
				return WFnTdbRhPb(TDB, minRelativeHumidity, PB);
			}

			return humRatio;
		}

        /// -------------------------------------------
        /// TwbFnTdbWPb -  degrees C wetbulb
        /// -------------------------------------------
		public static double TwbFnTdbWPb(double TDB, double dW, double Patm) {
			// set limit on iteration loop.  Make sure this is an even number so the HRLoop = 1 will occur
			const int loopLimit = 100;

			// Variables

			double PartA;
			double PartB;

			double PB = Patm;
			double PWS = -99999.0;
			double TWB = -99999.0;
			double TDPb = 0.0;
			double PartA1 = 0.0;
			double b = 0.0;
			double c = 0.0;
			double dTWB = 0.0;
			double PartB1 = 0.0;
			int HRLoop = 0;
			int NoFinish = 0;
			double humRatio = dW;

			// ASHRAE HOF 1997 Eq. 22 p. 6.9

			// estimate wet-bulb temperature
			// clamp HumRatio - protect against division by 0
			if (humRatio < 0.0) {
				// Only negative values are raised; zero passes through.
				humRatio = 0.00001d;
            }

			if (PB != PWS) {
				TDPb = TDewPointFnPb(PB);
            } else {
				TDPb = TWB;
            }

			TWB = TDB;

			// At most 100 secant steps; if none converge, the last estimate is used.
			for (HRLoop = 1; HRLoop <= loopLimit; HRLoop++) {
				// Keeps the estimate at least 0.1 below TDPb.
				if (TWB >= TDPb - 0.09) {
					TWB = TDPb - 0.1;
                }

				PartA1 = PsatFnTemp(TWB);

				// ASHRAE HOF 1997 Eq. 35 p. 6.17
				PartB1 = 0.62198 * PartA1 / (PB - PartA1);

				// ASHRAE HOF 1997 Eq. 37 p. 6.19
				PartA = ((2501.0 - 2.381 * TWB) * PartB1 - (TDB - TWB)) / (2501.0 + 1.805 * TDB - 4.186 * TWB);

				// ASHRAE HOF 1997 Eq. 38 p. 6.19
				PartB = humRatio - PartA;

				// ASHRAE HOF 1997 Eq. 39 p. 6.19
				IterateMethodSecant(ref dTWB, 0.0001, TWB, PartB, ref c, ref b, HRLoop, ref NoFinish);

				TWB = dTWB;

				// Stops when the secant step moved less than 0.0001, or when PartA1 lies just
				// above 611 Pa with a small residual after the fourth step.
				if (NoFinish == 1 || ((PartA1 > 611.0 && PartA1 < 611.25d) && Math.Abs(PartB) <= 0.0001 && HRLoop > 4)) {
					break;
				}
			}

			// The result never exceeds the dry bulb.
			dTWB = TWB;
			if (dTWB > TDB) {
				dTWB = TDB;
			}

			return dTWB;
		}

		// -------------------------------------------
		// TdpFnPb -  degrees C DewPoint
		// -------------------------------------------
		private static double TDewPointFnPb(double PB) {
			// set limit on iteration loop.  Make sure this is an even number to avoid error
			const int loopLimit = 50;
			// Pressures at or beyond the PsatFnTemp out-of-range values map straight to 200 °C and
			// -100 °C, and 611 to 611.25 Pa maps to 0 °C.
			const double PSatMax = 1.555E6;
			const double PSatMin = 0.0017;
			const double PSatLimitMax = 200.0;
			const double PSatLimitMin = -100.0;
			const double PSatLimit32 = 0.0;

			// inital conditions for saturated vapor pressure, temp and flag (converged) for iterative method
			double temperature = 100.0;

			// want saturation press to converge to previous value of saturation press in iterative method
			 
			// determine if limits are exceeded.  Must have PSat (PB) when calling function
			// limit barometric correction of the dew-point temperature to -100C

			if (PB >= PSatMax) {
				temperature = PSatLimitMax;
			}
			else if (PB <= PSatMin) {
				temperature = PSatLimitMin;
			}
			else if (PB > 611.0 && PB < 611.25) {
				temperature = PSatLimit32;
			}
			else {

				// ASHRAE HOF 1997 Eq. 39 p. 6.19
				double PartA = 0.0;
				double PartB = 0.0;
				double SatPB = 0.0;

				int converged = 0;
				double dTemp = 0.0;
				double Press = 0.0;

				// Starts at 100 °C and solves PsatFnTemp(T) = PB in at most 50 steps, returning
				// the last estimate if unconverged.
				for (int HRLoop = 1; HRLoop <= loopLimit; HRLoop++) {
					Press = PsatFnTemp(temperature);
					SatPB = PB - Press;

					IterateMethodSecant(ref dTemp, 0.0001, temperature, SatPB, ref PartB, ref PartA, HRLoop, ref converged);

					temperature = dTemp;
					if (converged == 1) {
						break;
					}
				}
			}
			return temperature;
		}

		/// -------------------------------------------
		/// IterateMethodSecant - 
		/// Iterate using a secant method
		/// -------------------------------------------
		private static void IterateMethodSecant(ref double X, double accIn, double XVal, double FVal, ref double FVal1, ref double XVal1, int Loop, ref int Flag) {
			// converge within 0.0001
			const double SmallNumber = 0.000000001;
			const double BaseX = 0.1;
			double XAccuracy = accIn;

			double XDelta, denom;
			// One secant step. The first call only perturbs X by 10%, or sets it to 0.1 near zero,
			// to obtain a second point. Later calls set Flag to 1 and return XVal when the last
			// two X differ by less than accIn or FVal is exactly 0. Callers must pass the same ref
			// variables on every loop, since they carry the previous point.
			if (Loop != 1) {
				// converged Enum
				if (Math.Abs(XVal - XVal1) < XAccuracy || FVal == 0.0) {
					X = XVal;
					Flag = 1;
					return;
				}
			}
			Flag = 0;
			if (Loop == 1) {
				if (Math.Abs(XVal) > SmallNumber) {
					X = XVal * (1.0 + BaseX);
				} else {
					X = BaseX;
				}
			} else {
				denom = FVal - FVal1;
				// A near-zero denominator is replaced by +1e-9 so the step stays finite.
				if (Math.Abs(denom) < SmallNumber) {
					denom = SmallNumber;
				}
				// Root of the line through both points; for example, (0, -2) and (1, 2) give (2·0
				// - (-2)·1) / 4 = 0.5.
				X = (FVal * XVal1 - FVal1 * XVal) / denom;
			}
			// make sure last X is used in next iteration
			XVal1 = XVal;
			FVal1 = FVal;
			return;
		}
    }
}
