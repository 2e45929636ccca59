/*
 * Computes a U-value for each glazed construction of an IDF from pane resistances and gas-gap
 * conductances, and offers polynomial conversions between NFRC and EN 673 U-values. The
 * constructor picks constructions that name a WindowMaterial:Glazing, walks their layers pairing
 * each pane with the gap after it, and gives each gap the emissivities of the panes on both sides.
 * Gap resistances, pane resistances and a fixed 0.17 are summed and inverted. Results land in
 * Uvalues, keyed by construction name ignoring case. The two static converters read no IDF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpNet;

namespace WelvaRo.Core.Models.Features.Helpers
{
    internal class EN673Calculator
    {
        public enum GasType
        {
            air,
            argon
        }

        private class Glass
        {
            public double R { get; }

            /// <summary>
            /// Pane resistance is field 3 divided by field 13, done as a product with the
            /// reciprocal.
            /// </summary>
            public Glass(IdfObject idf)
            {
                var d = idf[3].Number;
                var lambda = 1 / idf[13].Number;

                R = d * lambda;
            }
        }

        private class GasSpace
        {
            public string Name { get; set; }
            /// <summary>
            /// Temperature difference across the gap used by hg; stays 15 for a lone gap and is
            /// reset by the constructor when there are several.
            /// </summary>
            public double deltaT { get; set; } = 15;
            public double s { get; set; }
            public double rho { get; set; }
            public double c { get; set; }
            public double lambda { get; set; }
            public double mu { get; set; }
            /// <summary>
            /// e1 comes from field 12 of the pane before the gap and e2 from field 11 of the pane
            /// after it; hr divides by both.
            /// </summary>
            public double e1 { get; set; }
            public double e2 { get; set; }

            /// <summary>
            /// For a GasMixture, field 1 is the gap width, field 2 the number of gases, then each
            /// gas takes a name and fraction pair from field 3 on; a plain Gas has its width in
            /// field 2 and one gas at fraction 1. Objects of any other class leave every property
            /// 0.
            /// </summary>
            public GasSpace(IdfObject idf)
            {
                Name = idf.Name;
                if (idf.IdfClass.EqualsIgnoreCase("WindowMaterial:GasMixture"))
                {
                    s = idf[1].Number;
                    var numGases = idf[2].Value.ToInt();
                    var index = 3;
                    for (var k = 0; k < numGases; k++)
                    {
                        SumaPropiedades(idf[index].Value, idf[index + 1].Number);
                        index += 2;
                    }
                }
                else if (idf.IdfClass.EqualsIgnoreCase("WindowMaterial:Gas"))
                {
                    s = idf[2].Number;
                    SumaPropiedades(idf[1].Value);
                }
            }

            /// <summary>
            /// Each gas takes four entries in the order rho, mu, lambda, c, so gas id starts at id
            /// * 4. Mixtures are fraction-weighted sums: 0.9 Argon with 0.1 Air gives rho 0.9 ×
            /// 1.699 + 0.1 × 1.232 = 1.6523. An unknown gas name gives id -1 and a negative index,
            /// which throws.
            /// </summary>
            private void SumaPropiedades(string gas, double fraccion = 1)
            {
                var properties = new List<double>
                {
                    //air
                    1.232, 1.761e-5, 0.02496, 1008,
                    //argon
                    1.699, 2.164e-5, 0.01684, 519,
                    //krypton
                    3.56, 2.4e-5, 0.009, 245,
                    //xenon
                    5.689, 2.226e-5, 0.00529, 161
                };
                var gases = new List<string> { "Air", "Argon", "Krypton", "Xenon" };
                var id = gases.FindIndex(g => g.EqualsIgnoreCase(gas));
                rho += fraccion * properties[id * 4];
                c += fraccion * properties[id * 4 + 3];
                lambda += fraccion * properties[(id * 4) + 2];
                mu += fraccion * properties[(id * 4) + 1];
            }

            /// <summary>
            /// Gap conductance; the constructor uses 1 / hs as the gap's resistance.
            /// </summary>
            public double hs => hg() + hr();

            private double hg()
            {
                const double g = 9.81;
                const int Tm = 283;
                // dithav is g·rho²·deltaT·s³ / (Tm·mu²) and Nk is mu·c / lambda; their product
                // raised to 0.380 and scaled by 0.035 gives a ratio floored at 1, so a narrow gap
                // falls back to plain conduction lambda / s.
                var dithav = (g * Math.Pow(rho, 2) * deltaT * Math.Pow(s, 3)) / (Tm * Math.Pow(mu, 2));
                var Nk = (mu * c) / lambda;
                const double A = 0.035;
                const double n = 0.380;
                return Math.Max(1, A * Math.Pow(dithav * Nk, n)) * lambda / s;
            }

            private double hr()
            {
                const double SIGMA = 5.670e-8;
                const int Tm = 283;
                // Two panes of 0.837 give eps = 1.1947 × 2 − 1 ≈ 1.389, so hr ≈ 4 × 5.670e-8 ×
                // 283³ / 1.389 ≈ 3.7.
                var eps = 1 / e1 + 1 / e2 - 1;
                var eps_ = 1 / eps;
                return 4 * SIGMA * Math.Pow(Tm, 3) * eps_;
            }
        }

        public Dictionary<string, double> Uvalues { get; }

        public EN673Calculator(IdfReader Idf)
        {
            var glazings = Idf["WindowMaterial:Glazing"];
            var glazingMaterials = glazings.Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // A construction counts as a window when any field after its name names a glazing,
            // compared ignoring case.
            var windows = Idf["Construction"].Where(c => c.Fields.Skip(1).Any(f => glazingMaterials.Contains((string)f)));
            Uvalues = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            // Select is deferred, so each FirstOrDefault below builds fresh GasSpace objects; e1,
            // e2 and deltaT set on a gap of one construction never reach another construction
            // using the same gas material.
            var allGasMaterials =
                Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("WindowMaterial:Gas")).Select(x => new GasSpace(x));
            foreach (var construction in windows)
            {
                var glasses = new List<Glass>();
                var gasSpaces = new List<GasSpace>();
                var firstGlass = true;
                var eOut = 0.837;
                var eIn = 0.837;
                // Layers are read in alternation: while expecting a pane, non-glazing layers are
                // skipped; after a pane, layers are skipped until a gas is found. A gap gets e1
                // when added and e2 only when a later pane is met, so a trailing gap keeps e2 at
                // 0.
                for (var i = 1; i < construction.Count; i++)
                {
                    if (firstGlass)
                    {
                        var glass = glazings.FirstOrDefault(g => construction[i].Value.EqualsIgnoreCase(g.Name));
                        if (glass != null)
                        {
                            glasses.Add(new Glass(glass));
                            eOut = glass[11].Number;
                            eIn = glass[12].Number;
                            firstGlass = false;
                            //Last gap s.e2
                            if (gasSpaces.Any()) gasSpaces.Last().e2 = eOut;
                        }
                    }
                    else
                    {
                        var gasMaterial = allGasMaterials.FirstOrDefault(g => construction[i].Value.EqualsIgnoreCase(g.Name));
                        if (gasMaterial != null)
                        {
                            gasMaterial.e1 = eIn; //Gap1 start with previous glass
                            gasSpaces.Add(gasMaterial);
                            firstGlass = true;
                        }
                    }
                }


                var sg = 0.0;
                // With several gaps the total of 15 is shared: first equally (two gaps start at
                // 7.5 each), then four passes give each gap 15 times its share of the summed
                // resistance and recompute the sum, since hg depends on deltaT. With no gap sg is
                // 0 and only panes and 0.17 remain.
                if (gasSpaces.Count > 1)
                {
                    var deltaT = 15d / gasSpaces.Count;
                    foreach (var gasSpace in gasSpaces)
                    {
                        gasSpace.deltaT = deltaT;
                        sg += 1 / gasSpace.hs;
                    }

                    for (var i = 0; i < 4; i++)
                    {
                        foreach (var gasSpace in gasSpaces)
                            gasSpace.deltaT = 15 * (1 / gasSpace.hs) / sg;
                        sg = gasSpaces.Sum(g => 1 / g.hs);
                    }
                }
                else
                    sg = gasSpaces.Sum(g => 1 / g.hs);

                var rt = 0.17 + sg;
                foreach (var glass in glasses)
                    rt += glass.R;
                
                // Dictionary.Add throws if two window constructions share a name ignoring case.
                Uvalues.Add(construction.Name, Math.Round(1 / rt, 3));
            }
        }

        /// <summary>
        /// Cubic polynomial in gap width and U with cross terms; air uses one coefficient set and
        /// every other GasType the second. Inputs are used as given, with no unit conversion.
        /// </summary>
        internal static double NFRCtoEN673(GasType gasType, double gapThickness, double U)
        {
            var gapWidth = gapThickness;
            var nfrc = U;

            switch (gasType)
            {
                case GasType.air:
                    return (2.03708253437669 - 0.000369795510205502 * gapWidth - 0.0178953687213815 * Math.Pow(gapWidth, 2) -
                            1.64489035747151 * nfrc + 0.817540104086394 * Math.Pow(nfrc, 2) +
                            0.15956050979838 * gapWidth * nfrc + 0.000447649045126614 * Math.Pow(gapWidth, 3) -
                            0.0777532642969907 * Math.Pow(nfrc, 3) - 0.000190006519726225 * Math.Pow(gapWidth, 2) * nfrc -
                            0.0284750172572868 * Math.Pow(nfrc, 2) * gapWidth);
                default:
                    return (0.606759946418374 + 0.0254893791086215 * gapWidth - 0.0143943699092949 * Math.Pow(gapWidth, 2) +
                            0.0255777226786551 * nfrc + 0.234324050479082 * Math.Pow(nfrc, 2) + 0.110170123079547 * gapWidth * nfrc +
                            0.000405783007587733 * Math.Pow(gapWidth, 3) - 0.0128756381826438 * Math.Pow(nfrc, 3) -
                            0.000849018497285903 * Math.Pow(gapWidth, 2) * nfrc - 0.0165618305099491 * Math.Pow(nfrc, 2) * gapWidth);
            }
        }

        /// <summary>
        /// Reverse of NFRCtoEN673 with its own fitted coefficients, again air versus all others;
        /// the fits are separate, so converting one way and back need not return the starting U
        /// exactly.
        /// </summary>
        internal static double EN673toNFRC(GasType gasType, double gapThickness, double U)
        {
            var gapWidth = gapThickness;
            var en673 = U;

            switch (gasType)
            {
                case GasType.air:
                    return (0.0990750483440315 - 0.049933813803622 * gapWidth + 0.0124427904011563 * Math.Pow(gapWidth, 2) +
                            1.04635256572302 * en673 + 0.103563482067712 * Math.Pow(en673, 2) - 0.063536451029992 * gapWidth * en673 -
                            0.000350254357464057 * Math.Pow(gapWidth, 3) - 0.0230859420402614 * Math.Pow(en673, 3) +
                            0.0007631618672279 * Math.Pow(gapWidth, 2) * en673 + 0.00615015972822182 * Math.Pow(en673, 2) * gapWidth);
                default:
                    return (0.154072210888562 - 0.0536257045367295 * gapWidth + 0.0110199991562929 * Math.Pow(gapWidth, 2) +
                            1.01538273619904 * en673 + 0.0803646056022509 * Math.Pow(en673, 2) - 0.0503909627700616 * gapWidth * en673 -
                            0.000324353948690482 * Math.Pow(gapWidth, 3) - 0.0169941772404462 * Math.Pow(en673, 3) +
                            0.000860662407302358 * Math.Pow(gapWidth, 2) * en673 + 0.00374328570719435 * Math.Pow(en673, 2) * gapWidth);
            }
        }
    }
}
