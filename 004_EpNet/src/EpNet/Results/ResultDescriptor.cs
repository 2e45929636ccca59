using System;

namespace EpNet.Results
{
    /// <summary>
    /// Defines every properties of a result object
    /// </summary>
    public partial class ResultDescriptor
    {
        private int _id;
        private string _environment;
        private string _reportType;
        private string _component;
        private string _units;
        private Frequencies _frequency;
        private double _timeStep;
        private DateTime _startTime;
        internal EsoReader sourceReader;

        /// <summary>
        /// Id
        /// </summary>
        public int Id { get => _id; set => _id = value; }

        /// <summary>
        /// Environment
        /// </summary>
        public string Environment { get => _environment; set => _environment = value; }

        /// <summary>
        /// Name of the report
        /// </summary>
        public string ReportType { get => _reportType; set => _reportType = value; }

        /// <summary>
        /// Component
        /// </summary>
        public string Component { get => _component; set => _component = value; }

        /// <summary>
        /// Units corresponding to the value
        /// </summary>
        public string Units { get => _units; set => _units = value; }

        /// <summary>
        /// Frequency of the result
        /// </summary>
        public Frequencies Frequency { get => _frequency; set => _frequency = value; }

        /// <summary>
        /// TimeStep of the result
        /// </summary>
        public double TimeStep { get => _timeStep; set => _timeStep = value; }

        /// <summary>
        /// Start time of the result
        /// </summary>
        public DateTime StartTime { get => _startTime; set => _startTime = value; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reportType"></param>
        /// <param name="component"></param>
        /// <param name="units"></param>
        /// <param name="reader"></param>
        public ResultDescriptor(string reportType, string component, string units, EsoReader reader = null)
        {
            // The Id is read from EsoReader.Id whenever a descriptor is built, so Clone gives the
            // copy that current value rather than this object's own Id.
            this.Id = EsoReader.Id;
            this.ReportType = reportType;
            this.Component = component;
            this.Units = units;
            this.sourceReader = reader;
        }

        /// <summary>
        /// Create a clone of the current object
        /// </summary>
        /// <param name="reportType"></param>
        /// <param name="component"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        public ResultDescriptor Clone(string reportType = "", string component = "", string units = "")
        {
            // Only an empty string means "keep the current value"; a null argument is passed on as
            // null, so a field cannot be cleared by passing "" to Clone.
            if (string.Equals(reportType, "", StringComparison.OrdinalIgnoreCase))
            {
                reportType = this.ReportType;
            }
            if (string.Equals(component, "", StringComparison.OrdinalIgnoreCase))
            {
                component = this.Component;
            }
            if (string.Equals(units, "", StringComparison.OrdinalIgnoreCase))
            {
                units = this.Units;
            }

            // StartTime, TimeStep, Environment and Frequency are copied across, and the clone
            // shares the same reader reference as this object.
            return new ResultDescriptor(reportType: reportType, component: component, units: units,reader: this.sourceReader) {
                StartTime = this.StartTime, TimeStep = this.TimeStep, Environment = this.Environment, Frequency = this.Frequency
            };
        }

        /// <summary>
        /// Output the dictionary in a specific format
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string format = string.Empty;
            string itemCount = string.Empty;
            // itemCount is the number of values each record has at this frequency; a frequency
            // with no case here leaves format and itemCount empty, giving lines such as "7,,Name
            // [J] !".
            switch (this.Frequency)
            {
                case Frequencies.Monthly:
                    format = "Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]";
                    itemCount = "9";
                    break;
                case Frequencies.Daily:
                    format = "Daily [Value,Min,Hour,Minute,Max,Hour,Minute]";
                    itemCount = "7";
                    break;
                case Frequencies.Hourly:
                    format = "Hourly";
                    itemCount = "1";
                    break;
                case Frequencies.Timestep:
                    format = "TimeStep";
                    itemCount = "1";
                    break;
                case Frequencies.RunPeriod:
                    format = "RunPeriod [Value,Min,Month,Day,Hour,Minute,Max,Month,Day,Hour,Minute]";
                    itemCount = "11";
                    break;
            }

            // When Component equals ReportType, ignoring case, the component field is left out of
            // the line. For example, Id 7, Hourly, report "Electricity:Facility" and units "J"
            // give "7,1,Electricity:Facility [J] !Hourly".
            if (string.Equals(this.Component, this.ReportType, StringComparison.OrdinalIgnoreCase))
            {
                // Layout is Id, item count, report name, units in brackets, then the frequency
                // text after "!".
                return string.Format("{0},{1},{2} [{3}] !{4}", new object[] { this.Id,itemCount, this.ReportType, this.Units, format });

            }
            else
            {
                return string.Format("{0},{1},{2},{3} [{4}] !{5}", new object[] { this.Id,itemCount, this.Component, this.ReportType, this.Units, format });
            }
        }
    }
}
