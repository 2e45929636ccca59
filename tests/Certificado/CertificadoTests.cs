// The certificate and the HE reports as the program makes them: the models of EdificioFactory simulated
// with the EnergyPlus stand-in, then XMLCollector.Generar (balance through the cteepbd stand-in, the
// certificate XML, the certificate and HE PDFs, the measure file) and InformesHE.GenerarInformeHE1; and
// the limits that decide the rating letters and HE1 compliance.
using System.Xml.Linq;
using CommunityToolkit.Mvvm.Messaging;
using EpNet;
using Informes.Modelo;
using Informes.Xml;
using OBRAVAN;
using OBRAVAN.Features;
using OBRAVAN.Models;
using OBRAVAN.Reporting.Resultados.XMLCollector;
using WelvaRo.Core.Models.Features.Processing;
using WelvaRo.Core.Reporting.CTE;
using WelvaRo.Core.Reporting.CTE.Tablas;
using WelvaRo.Helpers;
using WelvaRo.Tests.Core;
using WelvaRo.Tests.Simulacion;
using Xunit;

namespace WelvaRo.Tests.Certificado;

/// <summary>
/// Each test changes the shared Global.Instance and the project folder, so the class joins the
/// "Global" xUnit collection, whose tests run one at a time. xUnit builds a new instance for each
/// test, so the constructor and Dispose run around every test.
/// </summary>
[Collection("Global")]
public class CertificadoTests : IDisposable
{
    private readonly Global _g = Global.Instance;
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the measure as it was
    /// before the constructor replaces it, and Dispose can put it back.
    /// </summary>
    private readonly Medida _medida = Global.Instance.MedidaDeMejora;

    /// <summary>
    /// The single list entry is what CertificaUnaVivienda later expects under
    /// MedidasDeMejora/Medida/Nombre in the certificate XML.
    /// </summary>
    public CertificadoTests()
    {
        // The measure the program loads when it opens a project (PrincipalViewModel.AbrirAsync).
        _g.MedidaDeMejora = new Medida { Nombre = "Situación inicial" };
        _g.ListaMedidas = [new Medida { Nombre = "Aislamiento por el exterior", Caracteristicas = "SATE de 8 cm", LetraEnergiaPrimariaNRGlobal = "C" }];
    }

    /// <summary>
    /// The measure is restored, but the list is emptied rather than restored.
    /// </summary>
    public void Dispose()
    {
        _g.MedidaDeMejora = _medida;
        _g.ListaMedidas = [];
        // AppProperties may still be null if no project was opened, so settings are loaded before
        // the flag is written.
        _g.AppProperties ??= Proyectos.Ajustes();
        // Two tests switch supplementary systems off; without this reset, later tests would build
        // models without them.
        _g.AppProperties["AgregarSuplementarios"] = true;
    }

    /// <summary>
    /// Runs one model to completion and fails the test with the engine's message if the run reports
    /// an error.
    /// </summary>
    private static void Simular(IdfReader modelo)
    {
        // The value is discarded, so this read matters only for what its getter does before any
        // Simulador is built.
        _ = Motor.Carpeta;
        SimulatorErrorResponse respuesta = null;
        // WaitForExit = true makes Simular block until the run ends, so the OnSimulationFinished
        // handler has set respuesta before the assertion below reads it.
        var simulador = new Simulador(modelo) { WaitForExit = true };
        simulador.OnSimulationFinished += r => respuesta = r;
        simulador.Simular();
        Assert.False(respuesta.Error, respuesta.ErrorSimulation);
    }

    /// <summary>
    /// Opens the project, builds its models and simulates them, as the program does before it
    /// generates the documentation.
    /// </summary>
    private static void Simulado(bool residencial)
    {
        // The tertiary project is opened with an extra argument; the residential one with the path
        // alone.
        var idf = residencial ? Proyectos.Abrir(Proyectos.Residencial) : Proyectos.Abrir(Proyectos.Terciario, "Edificio de uso terciario");
        if (residencial)
        {
            // The living room's ventilation, as DesignBuilder exports it.
            idf.Load("DesignSpecification:OutdoorAir,Salon Design Specification Outdoor Air Object,AirChanges/Hour,,,,0.63,On;");
        }
        else
        {
            // CFICalculator leaves the CFI at first open.
            idf.WriteData("CFI", "6");
        }
        // Generar returns false when the models are built; EdificioFactoryTests shows it returns
        // true when there are no conditioned zones.
        Assert.False(EdificioFactory.Generar());
        Simular(EdificioFactory.Objeto);
        Simular(EdificioFactory.Demanda);
        Simular(EdificioFactory.Qsol);
        // Only a tertiary building gets a reference model to simulate.
        if (!residencial)
            Simular(EdificioFactory.Referencia);
    }

    /// <summary>
    /// Single makes the test fail unless exactly one file in Documentación matches the pattern,
    /// wildcards included.
    /// </summary>
    private static string Documento(string patron) => Directory.GetFiles(Path.Combine(Proyectos.Carpeta, "Documentación"), patron).Single();

    /// <summary>
    /// Checks only the four-character header that every PDF file starts with.
    /// </summary>
    private static void EsPdf(string ruta) => Assert.Equal("%PDF", File.ReadAllText(ruta)[..4]);

    /// <summary>
    /// The XML writes decimals with a point, so parsing is culture-independent.
    /// </summary>
    private static double Numero(XElement e) => double.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public async Task CertificaUnaVivienda()
    {
        Simulado(residencial: true);
        var colector = new XMLCollector(EdificioFactory.ObjetoModel);

        // With false no measure file is written, which the last assertion of this test checks; the
        // tertiary test passes true and reads that file back.
        Assert.True(await colector.Generar(false));

        // The balance: supplementary heating (natural gas) and cooling (electricity), weighted by cteepbd.
        var epdb = File.ReadAllLines(_g.EpdbTipoFile);
        // Each balance line starts with vector, type, origin and service; CAL and REF are the
        // heating and cooling services.
        Assert.Contains(epdb, l => l.StartsWith("GASNATURAL, CONSUMO, EPB, CAL,"));
        Assert.Contains(epdb, l => l.StartsWith("ELECTRICIDAD, CONSUMO, EPB, REF,"));
        Assert.True(File.Exists(_g.EpdbJsonTipoFile));

        var xml = XDocument.Load(Documento("Casa_v21.xml")).Root;
        Assert.Equal("DatosEnergeticosDelEdificio", xml.Name.LocalName);
        Assert.Equal(60, Numero(xml.Element("DatosGeneralesyGeometria").Element("SuperficieHabitable")));
        // The living room is the one habitable zone, so the volume-weighted rate is its own.
        var salon = EdificioFactory.ObjetoModel.Zonas.Single(z => z.EsHabitable);
        // Requiring a positive rate first keeps the equality below from passing on two zeros.
        Assert.True(salon.renH > 0);
        // The XML keeps two decimals, so the model's value is rounded the same way before
        // comparing.
        Assert.Equal(Math.Round(salon.renH, 2), Numero(xml.Element("DatosGeneralesyGeometria").Element("VentilacionUsoResidencial")));
        Assert.Contains(xml.Element("DatosEnvolventeTermica").Descendants("Capa"), c => c.Element("Material").Value == "Aislante");
        Assert.Single(xml.Element("DatosEnvolventeTermica").Element("HuecosyLucernarios").Elements());
        // The six thermal bridges all appear in the envelope section.
        Assert.Equal(6, xml.Element("DatosEnvolventeTermica").Element("PuentesTermicos").Elements().Count());
        Assert.Equal("GasNatural", xml.Descendants("GeneradoresDeCalefaccion").Single().Element("Generador").Element("VectorEnergetico").Value);
        var objeto = colector.Demanda.EdificioObjeto;
        Assert.True(objeto.Calefaccion > 0 && objeto.Refrigeracion > 0);
        Assert.Equal(Math.Round(objeto.Calefaccion, 2), Numero(xml.Element("Demanda").Element("EdificioObjeto").Element("Calefaccion")));
        var consumo = xml.Element("Consumo");
        // Order sorts the vector names, so the check does not depend on the order in which the XML
        // lists them.
        Assert.Equal(["ElectricidadPeninsular", "GasNatural"], consumo.Descendants("EnergiaFinalVectores").Elements().Select(v => v.Element("Vector").Value).Order());
        var epnr = colector.Consumo.EnergiaPrimariaNoRenovable;
        Assert.True(epnr.Calefaccion > 0 && epnr.Refrigeracion > 0);
        Assert.Equal(Math.Round(epnr.Global, 2), Numero(consumo.Element("EnergiaPrimariaNoRenovable").Element("Global")));
        Assert.Equal(Math.Round(colector.EmisionesCO2.Global, 2), Numero(xml.Element("EmisionesCO2").Element("Global")));
        var calificacion = xml.Element("Calificacion");
        // The letters are taken from the collector's own rating, so the check is that the XML
        // carries them, not which letters they are.
        Assert.Equal(colector.Calificacion.EnergiaPrimariaNoRenovable.Letra, calificacion.Element("EnergiaPrimariaNoRenovable").Element("Global").Value);
        Assert.Equal(colector.Calificacion.Demanda.LetraCalefaccion, calificacion.Element("Demanda").Element("Calefaccion").Value);
        // This name comes from ListaMedidas as the constructor set it.
        Assert.Equal("Aislamiento por el exterior", xml.Element("MedidasDeMejora").Element("Medida").Element("Nombre").Value);

        EsPdf(Documento("Casa_Certificación*.pdf"));
        EsPdf(Documento("Casa_Verificación*.pdf"));
        // No measure file, because Generar was called with false.
        Assert.False(File.Exists(_g.MedidaTipoFile));
    }

    [Fact]
    public async Task CertificaUnTerciarioYGuardaLaMedida()
    {
        Simulado(residencial: false);
        var colector = new XMLCollector(EdificioFactory.ObjetoModel);

        // true asks Generar to write the measure file that is read back below.
        Assert.True(await colector.Generar(true));

        // Unlike the dwelling, the tertiary balance carries a lighting (ILU) line.
        Assert.Contains(File.ReadLines(_g.EpdbTipoFile), l => l.StartsWith("ELECTRICIDAD, CONSUMO, EPB, ILU,"));
        var xml = XDocument.Load(Documento("Casa_v21.xml")).Root;
        Assert.Equal(colector.Calificacion.EmisionesCO2.Letra, xml.Element("Calificacion").Element("EmisionesCO2").Element("Global").Value);
        Assert.Equal("GasoleoC", xml.Descendants("GeneradoresDeCalefaccion").Single().Element("Generador").Element("VectorEnergetico").Value);
        EsPdf(Documento("Casa_Certificación*.pdf"));
        EsPdf(Documento("Casa_Verificación*.pdf"));

        // The measure file, as the program loads it back (PrincipalViewModel.CargarMedida).
        var medida = new Medida().Deserialize<Medida>(File.ReadAllText(_g.MedidaTipoFile));
        // The saved measure is the current MedidaDeMejora set in the constructor, not the entry of
        // ListaMedidas.
        Assert.Equal("Situación inicial", medida.Nombre);
        Assert.Equal(colector.Consumo.EnergiaPrimariaNoRenovable.Global, medida.EnergiaPrimariaNRGlobal);
        Assert.Equal(colector.Calificacion.EnergiaPrimariaNoRenovable.Letra, medida.LetraEnergiaPrimariaNRGlobal);
        Assert.Equal(colector.Calificacion.EmisionesCO2.EscalaGlobal.F, medida.EmisionesCO2EscalaGlobalF);
    }

    [Fact]
    public async Task LaCalderaDeBiomasaSeRestaDeLaEnergiaFinalPorMetroCuadrado()
    {
        // The living room heated by a biomass boiler through a water radiator, with no
        // supplementary systems.
        Proyectos.Abrir(Proyectos.Residencial.Replace(
            "ZoneHVAC:EquipmentList,Salon Equipment,SequentialLoad,ZoneHVAC:IdealLoadsAirSystem,Salon Ideal Loads,1,1,,;", """
            NodeList,Salon Inlet,Salon Entrada Aire;
            ZoneHVAC:EquipmentList,Salon Equipment,SequentialLoad,ZoneHVAC:Baseboard:Convective:Water,Salon Radiador,1,1,,;
            ZoneHVAC:Baseboard:Convective:Water,Salon Radiador,On,Radiador Entrada,Radiador Salida,HeatingDesignCapacity,autosize,,,autosize,autosize,0.001;
            Boiler:HotWater,Caldera,OtherFuel1,10000,0.85,LeavingBoiler,,autosize,0,1,1,Caldera Entrada,Caldera Salida,95,LeavingSetpointModulated,0,1,General;
            """));
        // Without supplementary systems the radiator and boiler are the only equipment serving the
        // room.
        _g.AppProperties["AgregarSuplementarios"] = false;
        Assert.False(EdificioFactory.Generar());
        // No reference model is needed for a residential building.
        foreach (var modelo in new[] { EdificioFactory.Objeto, EdificioFactory.Demanda, EdificioFactory.Qsol })
            Simular(modelo);
        var colector = new XMLCollector(EdificioFactory.ObjetoModel);

        Assert.True(await colector.Generar(true));

        // The boiler's renewable consumption is the whole biomass vector, so the final energy
        // left is that of the other vectors.
        Assert.Equal("Caldera", colector.EnergiasRenovables.Termica.Single().Nombre);
        // All vectors except biomass are summed, so the final energy per m² excludes the boiler's
        // biomass; the measure file keeps full precision (6 places) and the XML two decimals.
        var otros = colector.Consumo.Vectores.Where(v => v.Nombre != Calrovia.Vector.BIOMASA).Sum(v => v.Global);
        Assert.Equal(otros, new Medida().Deserialize<Medida>(File.ReadAllText(_g.MedidaTipoFile)).EnergiaFinalGlobal, 6);
        Assert.Equal(Math.Round(otros, 2), Numero(XDocument.Load(Documento("Casa_v21.xml")).Root.Element("Consumo").Element("EnergiaFinal").Element("Global")));
    }

    [Fact]
    public async Task SinEquiposLasHorasFueraDeConsignaImpidenCertificar()
    {
        var idf = Proyectos.Abrir(Proyectos.Residencial);
        // The living room keeps its thermostat but loses its equipment, and none is added.
        idf.RemoveAll(o => o.IdfClass.StartsWith("ZoneHVAC:", StringComparison.OrdinalIgnoreCase));
        // Otherwise supplementary equipment would be added and the hours out of setpoint would not
        // arise.
        _g.AppProperties["AgregarSuplementarios"] = false;
        Assert.False(EdificioFactory.Generar());
        foreach (var modelo in new[] { EdificioFactory.Objeto, EdificioFactory.Demanda, EdificioFactory.Qsol })
            Simular(modelo);
        string aviso = null;
        var receptor = new object();
        // The handler stands in for the user: it records the dialog text and completes the message
        // with true, so Generar does not wait for an answer.
        WeakReferenceMessenger.Default.Register<ActivateDialogMessage>(receptor, (_, m) => { aviso = m.Message; m.CompletionSource.SetResult(true); });
        try
        {
            Assert.False(await new XMLCollector(EdificioFactory.ObjetoModel).Generar(false));
        }
        finally
        {
            // Unregistering in finally stops this handler from capturing the dialogs of later
            // tests, even when Generar throws.
            WeakReferenceMessenger.Default.Unregister<ActivateDialogMessage>(receptor);
        }

        // The 4% limit on hours outside the setpoints is what stops the certificate here.
        Assert.StartsWith("Las horas fuera de consignas superaron el 4%", aviso);
        // Generar returns before the certificate XML is written.
        Assert.False(File.Exists(_g.XmlOutputFile));
    }

    [Fact]
    public async Task SinResultadosNoSeCertifica()
    {
        Proyectos.Abrir(Proyectos.Residencial);
        // The models are built but never simulated, so there are no results to read.
        Assert.False(EdificioFactory.Generar());

        // The program checks the results first and turns the failure into false
        // (PrincipalViewModel.GenerarDocumentacion).
        await Assert.ThrowsAsync<FileNotFoundException>(() => new XMLCollector(EdificioFactory.ObjetoModel).Generar(false));
        // The failure happens before the balance input for cteepbd is written.
        Assert.False(File.Exists(_g.EpdbTipoFile));
    }

    [Fact]
    public void GeneraElInformeHE1()
    {
        Proyectos.Abrir(Proyectos.Residencial);
        // Only the Qsol model is simulated, and before Generar(true) builds the model the report
        // reads; the QSol check at the end depends on that order.
        EdificioFactory.GenerateQsol();
        Simular(EdificioFactory.Qsol);
        EdificioFactory.Generar(true);

        Assert.True(new InformesHE(EdificioFactory.ObjetoModel).GenerarInformeHE1());

        EsPdf(_g.HE1PdfOutputFile);
        // The report's HTML is left beside the PDF under the same name, which makes its text easy
        // to check.
        var html = File.ReadAllText(Path.ChangeExtension(_g.HE1PdfOutputFile, ".html"));
        Assert.Contains("HE1 Condiciones para el control de la demanda energética", html);
        // The HE1 report does not include the HE0 section.
        Assert.DoesNotContain("HE0 Limitación", html);
        Assert.Contains("Zona Salon", html);
        Assert.True(_g.QSol > 0);
    }

    [Theory]
    [InlineData(19.99, "B")]
    [InlineData(20, "C")]
    public void LaLetraCambiaEnElLimite(double valor, string letra)
    {
        // With B = 20, a value of 19.99 gets B and 20 already gets C: each letter's limit is an
        // exclusive upper bound.
        var escala = new Calificacion.Escala { A = 10, B = 20, C = 30, D = 40, E = 50, F = 60 };
        Assert.Equal(letra, escala.Letra(valor));
    }

    [Fact]
    public void LimitesDeHE1PorZonaClimatica()
    {
        Proyectos.Abrir(Proyectos.Residencial, zona: "α3");
        // The argument is the compactness; the zone is not fixed here, since the same table gives
        // D3 values after the project is reopened below.
        var tabla = new Tabla311(1);
        var fachada = new HE1.CerramientoHE1 { Tipo = TipoCerramiento.Fachada, U = 0.8 };
        fachada.Ulim = tabla.Limite(fachada);
        Assert.Equal(0.8, fachada.Ulim);
        // Cumple holds at U equal to Ulim (0.8) and fails at 0.81, so the limit is inclusive.
        Assert.True(fachada.Cumple);
        fachada.U = 0.81;
        Assert.False(fachada.Cumple);

        Proyectos.Abrir(Proyectos.Residencial, zona: "D3");
        Assert.Equal(0.35, tabla.Limite(new HE1.CerramientoHE1 { Tipo = TipoCerramiento.Cubierta }));
        var ventana = new HE1.HuecoHE1 { Uventana = 1.9, Permeabilidad = 9, PermeabilidadLim = 9 };
        ventana.Ulim = tabla.Limite(ventana);
        Assert.Equal(1.8, ventana.Ulim);
        // A U of 1.9 against a limit of 1.8 fails, while a permeability equal to its limit of 9
        // passes and 10 fails.
        Assert.False(ventana.CumpleU);
        Assert.True(ventana.CumplePerm);
        ventana.Permeabilidad = 10;
        Assert.False(ventana.CumplePerm);
        Assert.Equal(5.7, tabla.Limite(new HE1.HuecoHE1 { EsPuerta = true }));

        // K: a new dwelling in D, between compactness 1 and 4.
        Assert.Equal(0.48, new Tabla311(1).Klim());
        // Klim is linear between the two ends: 0.48 + (0.67 − 0.48) × (2.5 − 1) / (4 − 1) = 0.575.
        Assert.Equal(0.575, new Tabla311(2.5).Klim(), 6);
        Assert.Equal(0.67, new Tabla311(4).Klim());
    }

    [Fact]
    public void LimiteDeN50SegunLaCompacidad()
    {
        Proyectos.Abrir(Proyectos.Residencial);
        Assert.False(EdificioFactory.Generar());
        var he1 = new HE1(EdificioFactory.ObjetoModel);

        // n50lim falls by 1.5 per unit of compactness (6 at 2, 4.5 at 3, 3 at 4), and Calcularn50
        // must run after each new Compacidad.
        foreach (var (compacidad, n50lim) in new[] { (2.0, 6.0), (3.0, 4.5), (4.0, 3.0) })
        {
            he1.Compacidad = compacidad;
            he1.Calcularn50();
            // The expected n50 after the loop works out to 0.629 × (55.35 + 2109.6) / 180 ≈ 7.565.
            Assert.Equal(n50lim, he1.n50lim, 6);
        }
        // The living room: 131.85 m² of facades and roof (class 16, new), a 6.15 m² class 3 window, 180 m³.
        Assert.Equal(0.629 * (6.15 * 9 + 16 * 131.85) / 180, he1.n50, 3);
    }

    [Fact]
    public void LaVentilacionQueSuperaLasFugasNoDejaInfiltracion()
    {
        Proyectos.Abrir(Proyectos.Residencial);
        Assert.False(EdificioFactory.Generar());
        // Ventilation elements that move more air than the envelope lets in at 100 Pa.
        _g.RenHora = 20;

        // When the ventilation exceeds the leakage, the result is zero rather than negative.
        Assert.Equal(0, new Infiltraciones(EdificioFactory.ObjetoModel).Calcular(), 6);
    }
}
