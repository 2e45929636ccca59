namespace OBRAVAN.Models
{
    /// <summary>
    /// Outcome of an EnergyPlus run: whether it failed, which run and its error file.
    /// </summary>
    public class SimulatorErrorResponse
    {
        public bool Error { get; set; }
        public string ErrorSimulation { get; set; }
        public string ErrorFile { get; set; }
    }
}
