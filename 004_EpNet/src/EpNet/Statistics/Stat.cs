using System;
using System.Collections.Generic;
using System.Linq;

namespace EpNet.Statistics
{
    /// <summary>
    /// Goodness-of-fit measures between predicted and observed series. Elements are paired by
    /// position, and equal counts are required.
    /// </summary>
    public static class Stat
    {
        /// <summary>
        /// Calcula el Mean Absolute Error entre valores observados que aquellos que predice un determinado modelo.
        /// </summary>
        /// <param name="predicted">Valores predichos por le modelo</param>
        /// <param name="observed">Observaciones</param>
        /// <returns>Mean Absolute Error. Debe ser Media Aritmética de la diferencia de los valores. </returns>
        public static double MAE(IEnumerable<double> predicted, IEnumerable<double> observed)
        {
            // Validación de entrada
            if (predicted == null || observed == null)
                throw new ArgumentNullException("Both predicted and observed collections must not be null.");

            var observedList = observed.ToList();
            var predictedList = predicted.ToList();

            if (predictedList.Count != observedList.Count)
                throw new ArgumentException("Predicted and observed collections must have the same number of elements.");

            // Cálculo del sumatorio de la suma de las diferencias
            double sumDiffs = 0;
            int N = predictedList.Count;
            // With empty inputs N is 0, so 0/0 returns NaN rather than throwing.
            for (int i = 0; i < N; i++)
            {
                sumDiffs += Math.Abs(predictedList[i] - observedList[i]);
            }

            // Cálculo directo de Mean Absolute Error
            return sumDiffs / N;
        }

        /// <summary>
        /// Calcula el Root Mean Squared Error ponderado por el promedio de los datos observados.
        /// </summary>
        /// <param name="predicted">Valores predichos por le modelo</param>
        /// <param name="observed">Observaciones</param>
        /// <returns>Coeficient of Variation of RMSE. Resultado normalziado y expresado en porcentaje. </returns>
        public static double CVRMSE(IEnumerable<double> predicted, IEnumerable<double> observed)
        {
            // Validación de entrada
            if (predicted == null || observed == null)
                throw new ArgumentNullException("Neither predicted nor observed can be null.");

            var predictedList = predicted.ToList();
            var observedList = observed.ToList();

            if (predictedList.Count != observedList.Count)
                throw new ArgumentException("Predicted and observed must contain the same number of elements.");

            // Rejecting all-zero data only partly guards the division: observations whose values
            // cancel to a zero mean still give Infinity or NaN.
            if (observedList.Count == 0 || observedList.All(a => a == 0))
                throw new ArgumentException("Observed values must not be empty or contain only zeros.");

            // Calcular mean of the observed values
            double meanObserved = observedList.Average();

            // Calcular el CVRMSE conforme el modelo especificado
            double cvrmse = Math.Sqrt(observedList.Zip(predictedList, (w, x) => Math.Pow(w - x, 2)).Average()) / meanObserved * 100;

            // Expresar el resultado en porcentaje
            return cvrmse;
        }

        /// <summary>
        /// Calcula el Normalized Mean Biased Error ponderado por el promedio de los datos observados.
        /// </summary>
        /// <param name="predicted">Valores predichos por el modelo</param>
        /// <param name="observed">Observaciones</param>
        /// <returns>Normalized Mean Biased Error. Resultado normalizado y expresado en porcentaje.</returns>
        public static double NMBE(IEnumerable<double> predicted, IEnumerable<double> observed)
        {
            // Validación de entrada
            if (predicted == null || observed == null)
                throw new ArgumentNullException("Neither predicted nor observed can be null.");

            var predictedList = predicted.ToList();
            var observedList = observed.ToList();

            if (predictedList.Count != observedList.Count)
                throw new ArgumentException("Predicted and observed must contain the same number of elements.");

            // Calcular mean of the observed values
            double meanObserved = observedList.Average();
            // Average throws InvalidOperationException on an empty list before this check is
            // reached.
            if (meanObserved == 0)
                throw new ArgumentException("Mean of observed values cannot be zero for normalization.");

            // Calcular el NMBE conforme al modelo especificado
            double nmbe = observedList.Zip(predictedList, (obs, pred) => pred - obs).Sum() / meanObserved * 100 / observedList.Count;

            // Expresar el resultado en porcentaje
            return nmbe;
        }

        /// <summary>
        /// Calcula el sesgo medio existente entre los valores observador y los predichos por el modelo.
        /// </summary>
        /// <param name="predicted">Valores predichos por el modelo</param>
        /// <param name="observed">Observaciones</param>
        /// <returns>Mean Biased Error.</returns>
        public static double MBE(IEnumerable<double> predicted, IEnumerable<double> observed)
        {
            // Validación de entrada
            if (predicted == null || observed == null)
                throw new ArgumentNullException("Neither predicted nor observed can be null.");

            var predictedList = predicted.ToList();
            var observedList = observed.ToList();

            if (predictedList.Count != observedList.Count)
                throw new ArgumentException("Predicted and observed must contain the same number of elements.");

            // Calcular el MBE conforme al modelo especificado
            double mbe = observedList.Zip(predictedList, (obs, pred) => pred - obs).Sum() / observedList.Count;

            return mbe;
        }

        /// <summary>
        /// Calcula el coeficiente de correlación (R^2) entre los valores observados y los valores predichos por el modelo.
        /// </summary>
        /// <param name="predicted">Valores predichos por el modelo</param>
        /// <param name="observed">Valores observados</param>
        /// <returns>R-squared value.</returns>
        public static double R2(IEnumerable<double> predicted, IEnumerable<double> observed)
        {
            // Validación de entrada
            if (predicted == null || observed == null)
                throw new ArgumentNullException("Neither predicted nor observed can be null.");

            var predictedList = predicted.ToList();
            var observedList = observed.ToList();

            if (predictedList.Count != observedList.Count)
                throw new ArgumentException("Predicted and observed must contain the same number of elements.");

            // Cálculo de la media de los valores observados.
            double meanObserved = observedList.Average();

            // Cálculo del total de la suma de cuadrados.
            double totalSumOfSquares = observedList.Sum(x => Math.Pow(x - meanObserved, 2));

            // Cálculo de la suma de cuadrados de los residuos.
            double sumOfSquaresOfResiduals = observedList.Zip(predictedList, (obs, pred) => Math.Pow(obs - pred, 2)).Sum();

            // Calculo del R^2.
            if (totalSumOfSquares == 0)
                throw new ArgumentException("Total variance of observed data is zero, making R-squared undefined.");
            // Can be negative when predictions fit worse than the observed mean.
            double rSquared = 1 - (sumOfSquaresOfResiduals / totalSumOfSquares);

            return rSquared;
        }

        /// <summary>
        /// Calcula el Normalized Mean Absolute Error (NMAE) ponderado por el promedio de los datos observados.
        /// </summary>
        /// <param name="predicted">Valores predichos por el modelo</param>
        /// <param name="observed">Observaciones</param>
        /// <returns>Normalized Mean Absolute Error. Resultado normalizado y expresado en porcentaje.</returns>
        public static double NMAE(IEnumerable<double> predicted, IEnumerable<double> observed)
        {
            // Validación de entrada
            if (predicted == null || observed == null)
                throw new ArgumentNullException("Neither predicted nor observed can be null.");

            var predictedList = predicted.ToList();
            var observedList = observed.ToList();

            if (predictedList.Count != observedList.Count)
                throw new ArgumentException("Predicted and observed must contain the same number of elements.");

            // Calcular el Mean Absolute Error
            double mae = observedList.Zip(predictedList, (obs, pred) => Math.Abs(obs - pred)).Average();

            // Calcular mean of the observed values
            double meanObserved = observedList.Average();

            // Calcular el NMAE
            double nmae = (mae / meanObserved) * 100;

            // Expresar el resultado en porcentaje
            return nmae;
        }

    }
}
