/*
 * Writes U, g and VT onto each window construction of an IDF. It runs a stripped model holding
 * only window materials, spectral data and the constructions using them, then reads the
 * WindowConstruction table from the EIO output. U comes from EN673Calculator when it has the
 * construction, otherwise from the table; g and VT always come from the table.
 */
using OBRAVAN;
using OBRAVAN.Models;
using EpNet;
using EpNet.Results;

namespace WelvaRo.Core.Models.Features.Helpers;

public static class UyGCalculator
{
    private const string _tipo = "OtrosCalculos";

    public static void Calculate(IdfReader idf)
    {
        Calcular(Global.Instance, idf);
    }

    private static void Calcular(Global global, IdfReader idf)
    {
        var simulator = new Simulador(GetIdfForUandG(idf), _tipo, false)
        {
            RecogerResultados = false,
            WaitForExit = true
        };
        // The response is not inspected: the EIO file is read whatever the run reports.
        simulator.OnSimulationFinished += errorResponse => Simulado(global, idf);
        simulator.Simular();
    }

    private static void Simulado(Global global, IdfReader idf)
    {
        LeeResultados(global, idf);
    }

    private static void LeeResultados(Global global, IdfReader idf)
    {
        var windowConstructions = new EioReader(global.EioDefaultFile(_tipo)).GetTable("WindowConstruction", "WindowConstruction", "Shadowing");
        var uvalues = new EN673Calculator(idf).Uvalues;

        // Each map is keyed by column 0; columns 4, 5 and 7 give the fallback U, the g and the VT
        // written below.
        var fenestrations = windowConstructions.GetData(0, 4);
        var gvalue = windowConstructions.GetData(0, 5);
        var vt = windowConstructions.GetData(0, 7);

        foreach (var construccion in idf["Construction"])
        {
            // Only constructions found in the EIO table are written; all others are left
            // untouched.
            if (!fenestrations.ContainsKey(construccion.Name)) continue;

            if (uvalues.ContainsKey(construccion.Name))
                construccion.WriteData("U", uvalues[construccion.Name].ToText());
            else
                construccion.WriteData("U", fenestrations[construccion.Name].ToText());

            construccion.WriteData("g", gvalue[construccion.Name].ToText());
            construccion.WriteData("VT", vt[construccion.Name].ToText());
        }
    }

    private static IdfReader GetIdfForUandG(IdfReader idf)
    {
        // Besides the input's Version, the model has a design day, Output:Constructions for the
        // construction tables, and an EMS program calling @FatalHaltEp at BeginNewEnvironment,
        // which stops the run at the start of its first environment.
        var idfuandg = new IdfReader("Version, " + idf["Version"].First()[0].Value + ";Site:Location,Title,51.4,0,0,10;\r\nSizingPeriod:DesignDay,Winter,1,15,WinterDesignDay,20,0,,,WetBulb,20,,,,,100582.4,12.7,0,No,No,No,,,,,,0;\r\nBuilding,Building,0,Suburbs,0.5,0.5,MinimalShadowing,1;\r\nGlobalGeometryRules,UpperLeftCorner,CounterClockWise,World;Output:Constructions,Constructions;\r\nEnergyManagementSystem:ProgramCallingManager,KillCaller,BeginNewEnvironment,Kill;\r\nEnergyManagementSystem:Program,Kill,Set Error=@FatalHaltEp 1;");

        idfuandg["Version"].First()[0].Value = idf["Version"].First()[0].Value;

        List<IdfObject> windowMaterials = new();
        foreach (IdfObject material in idf)
        {
            if (material.IdfClass.StartsWith("WindowMaterial", StringComparison.OrdinalIgnoreCase))
            {
                windowMaterials.Add(material);
                idfuandg.Add(material);
            }
        }
        foreach (IdfObject spectralData in idf["MaterialProperty:GlazingSpectralData"])
        {
            idfuandg.Add(spectralData);
        }
        List<string> materialNames = windowMaterials.Select(x => x[0].Value).ToList();
        foreach (var construction in idf["Construction"])
        {
            foreach (var field in construction.Fields)
            {
                // Matched ignoring case, like the window test in EN673Calculator.
                if (materialNames.Contains(field.Value, StringComparer.OrdinalIgnoreCase))
                {
                    // break adds each construction once even when several of its fields name
                    // window materials.
                    idfuandg.Add(construction);
                    break;
                }
            }
        }

        return idfuandg;
    }
}
