/*
 * Converts a daily hot-water demand given at 60 °C into the demand at another supply temperature.
 * The click handler parses the two text boxes, CalculaDemandaAOtraTemp scales the demand month by
 * month with the monthly temperatures from OBRAVAN.Global, weights each month by its days and
 * averages over the year, and the text block shows the figure with two decimals.
 */
using MahApps.Metro.Controls;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace WelvaRo.Services
{
    /// <summary>
    /// Interaction logic for AcsCalculator.xaml
    /// </summary>
    public partial class AcsCalculator : MetroWindow
    {
        public AcsCalculator()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Both inputs are parsed with the current culture's decimal separator; if either fails,
        /// only a message box appears and the previous result text stays.
        /// </summary>
        private void Calcular_Click(object sender, RoutedEventArgs e)
        {
            if (double.TryParse(
                TempInput.Text,
                NumberStyles.Float,
                CultureInfo.CurrentCulture,
                out double tempImpulsion) &&
            double.TryParse(
                ConsumoInput.Text, NumberStyles.Float,
                CultureInfo.CurrentCulture,
                out double consumo))
            {
                var result = CalculaDemandaAOtraTemp(consumo, tempImpulsion);
                ResultadoText.Text = $"Consumo de agua a {tempImpulsion}°C: {result:F2} litros/día";
            }
            else
            {
                MessageBox.Show("Introduce valores numéricos válidos.");
            }
        }
        /// <summary>
        /// For each month with temperature T the demand becomes demandaA60 × (60 − T) /
        /// (tempImpulsion − T); the sum weighted by days is divided by 365 to give an average per
        /// day.
        /// </summary>
        private double CalculaDemandaAOtraTemp(double demandaA60, double tempImpulsion)
        {
            double[] temperaturasMensuales = OBRAVAN.Global.Instance.GetTemperaturasACS();

            double demandaAnual = 0;
            int[] diasPorMes = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            // The loop follows the length of the temperature array, so that array may hold at most
            // 12 entries to stay inside diasPorMes.
            for (int i = 0; i < temperaturasMensuales.Length; i++)
            {
                // Example: demandaA60 = 100, T = 10, tempImpulsion = 45 gives 100 × 50 / 35 ≈
                // 142.86, added 31 times for January. A supply temperature equal to T makes the
                // divisor zero and the term infinite or NaN.
                demandaAnual = demandaAnual + diasPorMes[i] * (demandaA60 * (60 - temperaturasMensuales[i]) / (tempImpulsion - temperaturasMensuales[i]));
            }

            double resultado2 = CalculaDemandaAOtraTempPorMeses(demandaA60, tempImpulsion);



            return demandaAnual / 365;
        }
        /// <summary>
        /// Same conversion done with arrays: the demand is split over the months by days / 365,
        /// each share is converted, and the shares are summed; Convierte always reads 12
        /// temperatures.
        /// </summary>
        double CalculaDemandaAOtraTempPorMeses(double demandaA60, double tempImpulsion)
        {
            // ---------- Helpers ----------
            double[] Convierte(double[] demandaMes, double[] temps, double tOrigen, double tDestino)
            {
                double[] result = new double[12];
                for (int m = 0; m < 12; m++)
                {
                    result[m] = demandaMes[m] * (tOrigen - temps[m]) / (tDestino - temps[m]);
                }
                return result;
            }

            double Suma(double[] v) => v.Sum();

            // ---------- Temperaturas mensuales ----------
            double[] temperaturasMensuales =
                OBRAVAN.Global.Instance.GetTemperaturasACS();

            // Días por mes (año no bisiesto)
            int[] diasPorMes = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

            // Reparto mensual de la demanda anual

            double[] DistribuyeMes(double anual)
            {
                double[] d = new double[12];
                for (int m = 0; m < 12; m++)
                {
                    // The shares add back up to the input because the days total 365; for example,
                    // January gets 31 / 365 of it.
                    d[m] = anual * diasPorMes[m] / 365.0;
                }
                return d;
            }

            // ---------- Cálculo principal ----------
            double[] demandaMes = DistribuyeMes(demandaA60);

            double[] demandaOtraTemp =
                Convierte(demandaMes, temperaturasMensuales, 60, tempImpulsion);

            return Suma(demandaOtraTemp);

        }
    }
}
