/*
 * Wraps a FenestrationSurface:Detailed object from an IDF model and derives report values from it:
 * whether it counts as a skylight, window or door, its geometry, frame absorptance, air
 * permeability, and thermal and solar figures. Nothing is cached. Each read goes back to the
 * wrapped object's fields, the Construction and WindowProperty:FrameAndDivider objects it names,
 * or name-keyed dictionaries on OBRAVAN.Global.Instance. EsPuerta, built from Type and Tilt,
 * chooses the formula that Transmitancia and g use, so classification changes the numbers.
 */
using WelvaRo.Core.Models.Features.Processing.Referencia.Helpers;
using EpNet;
using EpNet.Helpers;

namespace Informes.Modelo;

public class Hueco : IdfObjectExtender
{
    public Hueco(IdfObject idf)
        : base(idf)
    {
        // Objects of any other class are rejected. The class name is compared ignoring case.
        if (idf.IdfClass.Equals("FenestrationSurface:Detailed", StringComparison.OrdinalIgnoreCase) == false)
        {
            throw new Exception("El objeto debe ser de tipo FenestrationSurface:Detailed");
        }
    }

    public string Nombre
    {
        get => IdfObject[0].Value;
        set => IdfObject[0].Value = value;
    }

    public double Area => IdfObject.GetArea(true);

    public string Parent => IdfObject[3].Value;

    public OrientacionCTE Orientation => IdfObject.GetOrientationCTE();
    public double Tilt => IdfObject.GetTilt();

    public bool Habitable { get; set; } = true;

    /// <summary>
    /// Tilt must lie strictly between -60 and 60. A window tilted 30 is a skylight, and one tilted
    /// exactly 60 falls to EsHueco instead.
    /// </summary>
    public bool EsLucernario =>
        Tilt < 60 && Tilt > -60 && Type.Equals("Window", StringComparison.OrdinalIgnoreCase);

    public bool EsHueco => Tilt >= 60 && Type.Equals("Window", StringComparison.OrdinalIgnoreCase) && !EsPuerta;

    /// <summary>
    /// A window whose tilt is within 0.1 of 90 becomes a door when the Acristalamiento check
    /// passes. EsHueco is then false for it.
    /// </summary>
    public bool EsPuerta =>
        Type.Equals("Door", StringComparison.OrdinalIgnoreCase) ||
        (Tilt.IsApproximatelyEqual(90, .1) && Acristalamiento.EsPuertaConSuperficieAcristaladaMenor50pc(IdfObject));

    public string Zona
    {
        get
        {
            // Matches the surface whose field 0 equals this object's parent field 3. First throws
            // when no surface matches.
            var superficie = Idf["BuildingSurface:Detailed"].First(s => s[0] == IdfObject[3]);
            return (string)superficie[3];
        }
    }

    public double Absortividad =>
        IdfObject.IdfReader["WindowProperty:FrameAndDivider"]
            .FirstOrDefault(f => f.Name.Equals(IdfObject[6].Value, StringComparison.OrdinalIgnoreCase))?[6].Number ??
        0;

    public string Type
    {
        get
        {
            var comentariosPrevios = IdfObject.PreComments;
            if (comentariosPrevios == null || comentariosPrevios.Count == 0)
            {
                return IdfObject[1].Value;
            }

            // Only the first pre-comment is checked. The literal "Sub-surface" makes every Window
            // or Door test above false.
            if (comentariosPrevios[0].IndexOf("Sub-surface", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Sub-surface";
            }

            return IdfObject[1].Value;
        }
    }

    public int ClasePermeabilidad// Clase 2: Q50 = 27 m³/h.m²; Clase 3: Q50 = 9 m³/h.m²; Clase 4: Q50 = 3 m³/h.m²
    {
        get =>
            IdfObject.ReadData("ClaseVent").Equals(String.Empty, StringComparison.OrdinalIgnoreCase)
                ? 2
                : int.Parse(IdfObject.ReadData("ClaseVent"));
    }

    public double C
    {
        get
        {
            switch (ClasePermeabilidad)
            {
                case 2:
                    return 27;
                case 3:
                    return 9;
                case 4:
                    return 3;
                default:
                    // Classes other than 2, 3 or 4 get 50.
                    return 50;
            }
        }
    }

    public double Ggl
    {
        // A per-name override wins. Otherwise the construction's g is used.
        get => OBRAVAN.Global.Instance.GglVentanas.TryGetValue(Nombre, out var ggl) ? ggl : g;
    }

    public double Fsh => OBRAVAN.Global.Instance.FshVentanas.TryGetValue(Nombre, out var fsh) ? fsh : 1.0;

    public double FF
    {
        // Frame plus divider area as a fraction of the area given by GetArea(true).
        get => (IdfObject.GetFrameArea(true) + IdfObject.GetDividerArea(true)) / IdfObject.GetArea(true);
    }

    public double Transmitancia
    {
        get
        {
            // For doors the inside resistance 0.17 is added. With R = 0.5, U = 1 / 0.67 ≈ 1.49.
            return EsPuerta == false
                ? UventanaCompleta()
                : 1 / (0.17 + IdfObject.GetResistance());
        }
    }

    public double g => EsPuerta == false
        ? Idf["Construction"].GetByName(IdfObject[2].Value).ReadData("g").ToNumber()
        : 0.028 * Transmitancia;

    public double Umarco
    {
        get
        {
            // Each part's U gets the inside resistance 0.17 added before area-weighting. A frame
            // only with uFrame = 2 gives 1 / (0.5 + 0.17) ≈ 1.49.
            double rSi = 0.17;
            double areaTotal = 0;
            double baseCalculoFijo = 0;
            double areaMarco = IdfObject.GetFrameArea(true);
            double areaDivisor = IdfObject.GetDividerArea(true);
            var fdl = IdfObject.IdfReader["WindowProperty:FrameAndDivider"]
                .FirstOrDefault(f => f.Name.Equals(IdfObject[6].Value, StringComparison.OrdinalIgnoreCase));
            if (fdl != null)
            {
                // Field 15 holds the divider U and field 4 the frame U. A part is skipped when its
                // area or its U is not positive.
                var uDivisor = fdl[15].Number; // Udivider
                if (areaDivisor > 0 && uDivisor > 0)
                {
                    var rDivisorCompleto = 1 / uDivisor + rSi;
                    baseCalculoFijo += areaDivisor / rDivisorCompleto;
                    areaTotal += areaDivisor;
                }

                var uFrame = fdl[4].Number; //Uframe

                if (areaMarco > 0 && uFrame > 0)
                {
                    var rTotalFrame = (1 / uFrame + rSi);
                    baseCalculoFijo += areaMarco / rTotalFrame;
                    areaTotal += areaMarco;
                }
            }

            // Without a frame record, or with no qualifying part, the result is 0.
            return areaTotal != 0 ? baseCalculoFijo / areaTotal : 0.0;
        }
    }

    private double UventanaCompleta()
    {
        double rSi = 0.17;
        double areaTotal = 0;
        double baseCalculoFijo = 0;
        double areaMarco = IdfObject.GetFrameArea(true);
        double areaDivisor = IdfObject.GetDividerArea(true);
        // The glass term uses the construction's U directly, with no 0.17 added.
        var areaAcristalMenor = IdfObject.GetNetGlassArea(true);

        areaTotal += areaAcristalMenor;

        var valorAcristalMenor = (Idf["Construction"].GetByName(IdfObject[2].Value).ReadData("U")
            .ToNumber() * areaAcristalMenor);

        var fdl = IdfObject.IdfReader["WindowProperty:FrameAndDivider"]
            .FirstOrDefault(f => f.Name.Equals(IdfObject[6].Value, StringComparison.OrdinalIgnoreCase));
        if (fdl != null)
        {
            var uDivisor = fdl[15].Number; // Udivider
            if (areaDivisor > 0 && uDivisor > 0)
            {
                var rDivisorCompleto = 1 / uDivisor + rSi;
                baseCalculoFijo += areaDivisor / rDivisorCompleto;
                areaTotal += areaDivisor;
            }

            var uFrame = fdl[4].Number; //Uframe

            if (areaMarco > 0 && uFrame > 0)
            {
                var rTotalFrame = (1 / uFrame + rSi);
                baseCalculoFijo += areaMarco / rTotalFrame;
                areaTotal += areaMarco;
            }
        }

        // Example: 1.5 m² of glass with U 2.8 gives 4.2, and 0.5 m² of frame with uFrame 2 gives
        // 0.746. The sum over 2 m² is ≈ 2.47.
        return (baseCalculoFijo + valorAcristalMenor) / areaTotal;
    }

    public double Uvidrio
    {
        get => Idf["Construction"].GetByName(IdfObject[2].Value).ReadData("U").ToNumber();
    }
}
