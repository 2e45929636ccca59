/*
 * Pairs a named consumption result set and demand result set with a fuel, Electricity unless one
 * is given. Rendimiento recomputes the efficiency on each read as demand divided by consumption,
 * using the ResultSet division operator.
 */
using EpNet.Results;

namespace OBRAVAN.Reporting.Resultados.Components
{
    public class Consumption
    {
        public string Name { get; set; }
        public string Fuel { get; set; } = "Electricity";
        public ResultSet Consumo { get; set; }
        public ResultSet Demanda { get; set; }

        public Consumption(string name, ResultSet consumo, ResultSet demanda)
        {
            Consumo = consumo;
            Demanda = demanda;
            Name = name;
        }

        public Consumption(string name, ResultSet consumo, ResultSet demanda, string fuel)
        {
            Consumo = consumo;
            Demanda = demanda;
            Fuel = fuel;
            Name = name;
        }

        public ResultSet Rendimiento
        {
            get { return Demanda / Consumo; }
        }
    }
}
