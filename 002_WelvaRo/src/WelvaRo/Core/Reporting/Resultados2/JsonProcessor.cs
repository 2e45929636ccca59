/*
 * Parses an energy balance JSON into several results: per-service final energy, renewable,
 * non-renewable and CO2 totals, conversion factors, electric CO2, the renewable share of hot
 * water, and self-consumed electricity. From these it derives CO2 emissions and primary energy per
 * service, both in total and per square metre of Global.Instance.Area. Procesar must run parsing
 * first, because both generators read RenNrenCo2PorServicio and EmisionesCO2Electricas.
 * Humidification is folded into heating and dehumidification into cooling, while ventilation,
 * control and undefined uses are split half to each. The global figures add only heating, cooling,
 * lighting and hot water.
 */
using OBRAVAN;
using Informes.Xml;
using Newtonsoft.Json.Linq;

namespace WelvaRo.Core.Reporting.Resultados2;

internal class JsonProcessor
{
    public Energia TotalRenNoRenCO2 { get; set; }
    public Energia RenNrenCo2Global { get; set; }
    public Dictionary<string, Energia> RenNrenCo2PorServicio { get; set; }
    public List<Energia> FactoresConversion { get; set; }
    public Dictionary<string, double> EFinalPorServicio { get; set; }

    public Informes.Xml.EmisionesCO2 EmisionesGlobales { get; set; }
    public Informes.Xml.EmisionesCO2 EmisionesCO2m2 { get; set; }
    public Informes.Xml.Consumo ConsumoGlobal { get; set; }
    public Informes.Xml.Consumo Consumom2 { get; set; }

    public double PorcentajeRenovableACS { get; set; }
    public double Autoconsumida { get; set; }

    /// <summary>
    /// Stays at its current value when the JSON has no ELECTRICIDAD entry under balance_cr.
    /// </summary>
    private double EmisionesCO2Electricas { get; set; }


    public void Procesar(JObject jObject)
    {
        ProcesarJson(jObject);
        GenerarEmisiones();
        GenerarEnergiaPrimaria();
    }
    
    private void ProcesarJson(JObject jObject)
    {
        // Maps the JSON service codes to the display names used as EFinalPorServicio keys; a code
        // missing from this table makes the dictionary lookup below throw KeyNotFoundException.
        var NombresServicios = new Dictionary<string, string>()
        {
            { "CAL", "Calefacción" },
            { "REF", "Refrigeración" },
            { "ILU", "Iluminación" },
            { "ACS", "Agua Caliente Sanitaria" },
            { "HU", "Humidificación" },
            { "DHU", "Deshumidificación" },
            { "VEN", "Ventilación" },
            { "BAC", "Control" },
            { "NDEF", "Otros" }
        };

        // The balance paths are required: if an intermediate key is missing, indexing the
        // resulting null throws instead of yielding empty results.
        var jObjectBalanceEFinalPorServicio = (JObject)jObject["balance"]["used_EPB_byuse"];
        EFinalPorServicio = new Dictionary<string, double>();

        foreach (var item in jObjectBalanceEFinalPorServicio)
        {
            EFinalPorServicio.Add(NombresServicios[item.Key], (double)item.Value);
        }

        //Balance Energia
        //Renovable, No renovable, CO2
        var jObjectBalanceRENNRENCO2 = (JObject)jObject["balance"]["A"];
        RenNrenCo2Global = new Energia
        {
            Ren = (double)jObjectBalanceRENNRENCO2["ren"],
            NRen = (double)jObjectBalanceRENNRENCO2["nren"],
            CO2 = (double)jObjectBalanceRENNRENCO2["co2"]
        };
        // Unlike EFinalPorServicio, these keys stay as the raw codes (CAL, REF, HU, ...), which
        // are the names GenerarEmisiones and GenerarEnergiaPrimaria look up.
        var jObjectBalanceRenNrenCO2PorServicio = (JObject)jObject["balance"]["A_byuse"];
        RenNrenCo2PorServicio = new Dictionary<string, Energia>();

        foreach (var item in jObjectBalanceRenNrenCO2PorServicio)
        {
            var nombre = item.Key;
            Energia energia = new Energia
            {
                Ren = (double)item.Value["ren"],
                NRen = (double)item.Value["nren"],
                CO2 = (double)item.Value["co2"],
            };
            RenNrenCo2PorServicio.Add(nombre, energia);
        }

        var jObjectFactoresConversion = (JArray)jObject["wfactors"]["wdata"];
        FactoresConversion = new List<Energia>();

        foreach (var item in jObjectFactoresConversion.ToList())
        {
            JObject factor = (JObject)item;
            // Factors whose dest is A_RED, compared case-insensitively, are left out of
            // FactoresConversion.
            if (string.Equals((string)factor["dest"], "A_RED", StringComparison.OrdinalIgnoreCase)) continue;

            Energia energia = new Energia
            {
                Carrier = (string)factor["carrier"],
                Source = (string)factor["source"],
                Ren = (double)factor["ren"],
                NRen = (double)factor["nren"],
                CO2 = (double)factor["co2"]
            };

            FactoresConversion.Add(energia);
        }

        // Obtener Emisiones electricas
        var jObjectBalanceCrEmisionesCO2 = jObject["balance_cr"]["ELECTRICIDAD"]?["we_an"]["co2"];
        if (jObjectBalanceCrEmisionesCO2 != null)
            EmisionesCO2Electricas = (double)jObjectBalanceCrEmisionesCO2;

        //ACS
        double cociente = (double)jObject["misc"]["fraccion_renovable_demanda_acs_nrb"];
        // The fraction is stored as a percentage; for example, 0.7 becomes 70.
        PorcentajeRenovableACS = 100 * cociente;

        //Electricidad autoconsumida
        var jObjectBalanceCrElectricidadAutoconsumida = (JArray)jObject["balance_cr"]["ELECTRICIDAD"]?["produced_used_EPus"];
        // Sums every element of the array; if ELECTRICIDAD is absent, Autoconsumida keeps its
        // current value.
        if (jObjectBalanceCrElectricidadAutoconsumida != null)
            Autoconsumida = jObjectBalanceCrElectricidadAutoconsumida.Sum(x => (double)x);
    }

    private void GenerarEmisiones()
    {
        EmisionesGlobales = new Informes.Xml.EmisionesCO2();

        // One out variable is reused throughout; a service code absent from the JSON contributes
        // nothing.
        if (RenNrenCo2PorServicio.TryGetValue("CAL", out var energia))
            EmisionesGlobales.Calefaccion = energia.CO2;
        if (RenNrenCo2PorServicio.TryGetValue("REF", out energia))
            EmisionesGlobales.Refrigeracion = energia.CO2;
        if (RenNrenCo2PorServicio.TryGetValue("ILU", out energia))
            EmisionesGlobales.Iluminacion = energia.CO2;
        if (RenNrenCo2PorServicio.TryGetValue("ACS", out energia))
            EmisionesGlobales.ACS = energia.CO2;
        // HU and DHU add to the values that CAL and REF assign, so they must come after them;
        // moving them earlier would let the assignments overwrite them.
        if (RenNrenCo2PorServicio.TryGetValue("HU", out energia))
            EmisionesGlobales.Calefaccion += energia.CO2;
        if (RenNrenCo2PorServicio.TryGetValue("DHU", out energia))
            EmisionesGlobales.Refrigeracion += energia.CO2;
        if (RenNrenCo2PorServicio.TryGetValue("VEN", out energia))
        {
            // The CO2 is split evenly; for example, 10 from ventilation adds 5 to heating and 5 to
            // cooling.
            EmisionesGlobales.Calefaccion += energia.CO2 / 2;
            EmisionesGlobales.Refrigeracion += energia.CO2 / 2;
        }

        if (RenNrenCo2PorServicio.TryGetValue("BAC", out energia))
        {
            EmisionesGlobales.Calefaccion += energia.CO2 / 2;
            EmisionesGlobales.Refrigeracion += energia.CO2 / 2;
        }

        if (RenNrenCo2PorServicio.TryGetValue("NDEF", out energia))
        {
            EmisionesGlobales.Calefaccion += energia.CO2 / 2;
            EmisionesGlobales.Refrigeracion += energia.CO2 / 2;
        }

        // Global adds only the four categories, and the shared uses were already split into
        // heating and cooling above.
        EmisionesGlobales.Global = EmisionesGlobales.Calefaccion + EmisionesGlobales.Refrigeracion +
                                   EmisionesGlobales.Iluminacion + EmisionesGlobales.ACS;

        EmisionesGlobales.TotalConsumoElectrico = EmisionesCO2Electricas;
        // Non-electric emissions are what remains after the electric ones; for example, 100 global
        // and 60 electric leaves 40.
        EmisionesGlobales.TotalConsumoOtros = EmisionesGlobales.Global - EmisionesGlobales.TotalConsumoElectrico;

        // These are double divisions, so an area of zero yields infinity or NaN rather than an
        // exception.
        var area = Global.Instance.Area;
        EmisionesCO2m2 = new Informes.Xml.EmisionesCO2();
        EmisionesCO2m2.Global = EmisionesGlobales.Global / area;
        EmisionesCO2m2.Calefaccion = EmisionesGlobales.Calefaccion / area;
        EmisionesCO2m2.Refrigeracion = EmisionesGlobales.Refrigeracion / area;
        EmisionesCO2m2.ACS = EmisionesGlobales.ACS / area;
        EmisionesCO2m2.Iluminacion = EmisionesGlobales.Iluminacion / area;

        EmisionesCO2m2.ConsumoElectrico = EmisionesGlobales.TotalConsumoElectrico / area;
        EmisionesCO2m2.ConsumoOtros = EmisionesGlobales.TotalConsumoOtros / area;

        // The two totals are copied unscaled into the per-m² object, unlike every other field in
        // it.
        EmisionesCO2m2.TotalConsumoElectrico = EmisionesGlobales.TotalConsumoElectrico;
        EmisionesCO2m2.TotalConsumoOtros = EmisionesGlobales.TotalConsumoOtros;
    }

    private void GenerarEnergiaPrimaria()
    {
        ConsumoGlobal = new Informes.Xml.Consumo();

        // Applies the same service grouping as GenerarEmisiones, keeping the non-renewable part
        // and the total of non-renewable plus renewable.
        if (RenNrenCo2PorServicio.TryGetValue("CAL", out var energia))
        {
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Calefaccion = energia.NRen;
            // For example, nren 80 and ren 20 give a heating total of 100.
            ConsumoGlobal.EnergiaPrimariaTotal.Calefaccion = energia.NRen + energia.Ren;
        }

        if (RenNrenCo2PorServicio.TryGetValue("REF", out energia))
        {
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Refrigeracion = energia.NRen;
            ConsumoGlobal.EnergiaPrimariaTotal.Refrigeracion = energia.NRen + energia.Ren;
        }

        if (RenNrenCo2PorServicio.TryGetValue("ILU", out energia))
        {
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Iluminacion = energia.NRen;
            ConsumoGlobal.EnergiaPrimariaTotal.Iluminacion = energia.NRen + energia.Ren;
        }

        if (RenNrenCo2PorServicio.TryGetValue("ACS", out energia))
        {
            ConsumoGlobal.EnergiaPrimariaNoRenovable.ACS = energia.NRen;
            ConsumoGlobal.EnergiaPrimariaTotal.ACS = energia.NRen + energia.Ren;
        }

        if (RenNrenCo2PorServicio.TryGetValue("HU", out energia))
        {
            // These add to the values the earlier blocks assign, so the assignments for CAL, REF,
            // ILU and ACS must run first.
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Calefaccion += energia.NRen;
            ConsumoGlobal.EnergiaPrimariaTotal.Calefaccion += energia.NRen + energia.Ren;
        }

        if (RenNrenCo2PorServicio.TryGetValue("DHU", out energia))
        {
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Refrigeracion += energia.NRen;
            ConsumoGlobal.EnergiaPrimariaTotal.Refrigeracion += energia.NRen + energia.Ren;
        }

        if (RenNrenCo2PorServicio.TryGetValue("VEN", out energia))
        {
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Calefaccion += energia.NRen / 2;
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Refrigeracion += energia.NRen / 2;

            // Each half of both parts goes to each service; for example, nren 6 and ren 4 add 5 to
            // both the heating and cooling totals.
            ConsumoGlobal.EnergiaPrimariaTotal.Calefaccion += (energia.NRen / 2) + (energia.Ren / 2);
            ConsumoGlobal.EnergiaPrimariaTotal.Refrigeracion += (energia.NRen / 2) + (energia.Ren / 2);
        }

        if (RenNrenCo2PorServicio.TryGetValue("BAC", out energia))
        {
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Calefaccion += energia.NRen / 2;
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Refrigeracion += energia.NRen / 2;

            ConsumoGlobal.EnergiaPrimariaTotal.Calefaccion += (energia.NRen / 2) + (energia.Ren / 2);
            ConsumoGlobal.EnergiaPrimariaTotal.Refrigeracion += (energia.NRen / 2) + (energia.Ren / 2);
        }

        if (RenNrenCo2PorServicio.TryGetValue("NDEF", out energia))
        {
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Calefaccion += energia.NRen / 2;
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Refrigeracion += energia.NRen / 2;

            ConsumoGlobal.EnergiaPrimariaTotal.Calefaccion += (energia.NRen / 2) + (energia.Ren / 2);
            ConsumoGlobal.EnergiaPrimariaTotal.Refrigeracion += (energia.NRen / 2) + (energia.Ren / 2);
        }

        // The global figure sums the four categories, so HU, DHU, VEN, BAC and NDEF are counted
        // through heating and cooling.
        ConsumoGlobal.EnergiaPrimariaNoRenovable.Global = ConsumoGlobal.EnergiaPrimariaNoRenovable.Calefaccion +
                                                          ConsumoGlobal.EnergiaPrimariaNoRenovable.Refrigeracion +
                                                          ConsumoGlobal.EnergiaPrimariaNoRenovable.Iluminacion +
                                                          ConsumoGlobal.EnergiaPrimariaNoRenovable.ACS;

        ConsumoGlobal.EnergiaPrimariaTotal.Global = ConsumoGlobal.EnergiaPrimariaTotal.Calefaccion +
                                                    ConsumoGlobal.EnergiaPrimariaTotal.Refrigeracion +
                                                    ConsumoGlobal.EnergiaPrimariaTotal.Iluminacion +
                                                    ConsumoGlobal.EnergiaPrimariaTotal.ACS;

        // As with emissions, an area of zero gives infinite or NaN per-m² figures.
        var area = Global.Instance.Area;
        Consumom2 = new Informes.Xml.Consumo();
        Consumom2.EnergiaPrimariaNoRenovable.Global = ConsumoGlobal.EnergiaPrimariaNoRenovable.Global / area;
        Consumom2.EnergiaPrimariaNoRenovable.Calefaccion = ConsumoGlobal.EnergiaPrimariaNoRenovable.Calefaccion / area;
        Consumom2.EnergiaPrimariaNoRenovable.Refrigeracion =
            ConsumoGlobal.EnergiaPrimariaNoRenovable.Refrigeracion / area;
        Consumom2.EnergiaPrimariaNoRenovable.ACS = ConsumoGlobal.EnergiaPrimariaNoRenovable.ACS / area;
        Consumom2.EnergiaPrimariaNoRenovable.Iluminacion = ConsumoGlobal.EnergiaPrimariaNoRenovable.Iluminacion / area;

        Consumom2.EnergiaPrimariaTotal.Global = ConsumoGlobal.EnergiaPrimariaTotal.Global / area;
        Consumom2.EnergiaPrimariaTotal.Calefaccion = ConsumoGlobal.EnergiaPrimariaTotal.Calefaccion / area;
        Consumom2.EnergiaPrimariaTotal.Refrigeracion = ConsumoGlobal.EnergiaPrimariaTotal.Refrigeracion / area;
        Consumom2.EnergiaPrimariaTotal.ACS = ConsumoGlobal.EnergiaPrimariaTotal.ACS / area;
        Consumom2.EnergiaPrimariaTotal.Iluminacion = ConsumoGlobal.EnergiaPrimariaTotal.Iluminacion / area;
    }

    /// <summary>
    /// Holds one renewable, non-renewable and CO2 triple; Source and Carrier are filled only for
    /// conversion factors.
    /// </summary>
    public class Energia
    {
        public string? Source { get; set; }
        public string? Carrier { get; set; }
        public double Ren { get; set; }
        public double NRen { get; set; }
        public double CO2 { get; set; }
    }
}
