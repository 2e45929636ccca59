/*
 * Holds one series of double values together with a ResultDescriptor, and provides arithmetic,
 * date lookup, frequency aggregation, filtering and unit conversion over that series. Operators
 * such as +, -, * and / always build a new ResultSet with a cloned descriptor and a new list,
 * while the *InPlace methods change DataSet directly and return the same instance for chaining.
 * Dates are never stored per value: GetDate, GetIndex and ComputeEndTime derive them from the
 * descriptor's StartTime, Frequency and TimeStep, so those fields must describe DataSet correctly.
 * ToFrequency and ToFrequencyAuto route to private aggregators that sum or average groups of
 * values into a coarser series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpNet;
using EpNet.Statistics;

namespace EpNet.Results
{
	public partial class ResultSet : IEnumerable<double>
	{
		/// <summary>
		/// Component, ReportType, Frequency and Units read and write straight through this object,
		/// so they throw NullReferenceException while it is null, as it is after the parameterless
		/// constructor.
		/// </summary>
		public ResultDescriptor ResultDescriptor { get; set; }

		/// <summary>
		/// Values in time order; position i belongs to the period that GetDate(i) starts.
		/// </summary>
		public List<double> DataSet { get; set; } = new List<double>();

		/// <summary>
		/// Copies every value of results, scaled by factor, into this set's own list; a null source
		/// leaves an empty DataSet and a null ResultDescriptor.
		/// </summary>
		public ResultSet(ResultSet results, double factor = 1)
		{
			if (results == null)
				return;

			// With the default factor of 1 the values are copied without a multiplication.
			if (factor != 1)
			{
				foreach (double x in results)
					Add(factor * x);
			}
			else
			{
				foreach (double x in results)
					Add(x);
			}

			ResultDescriptor = results.ResultDescriptor.Clone("", "", "");
		}

		public ResultSet() { }

		public ResultSet(ResultDescriptor r) { ResultDescriptor = r; }

		/// <summary>
		/// Goes through the copy constructor, so the clone has its own list and a descriptor made
		/// by ResultDescriptor.Clone("", "", "").
		/// </summary>
		public ResultSet Clone()
		{
			return new ResultSet(this);
		}

		#region Comparaisons

		/// <summary>
		/// Strict element-wise test: true only when both sets are non-empty, have equal Count and
		/// every r1[i] is above r2[i]; for example [1,3] against [2,2] is false both ways.
		/// </summary>
		public static bool operator >(ResultSet r1, ResultSet r2) //'r1' is greater than 'r2'
		{
			if (r1 == null || !r1.Any()) return false;
			if (r2 == null || !r2.Any()) return false;

			if (r1.Count == r2.Count)
			{
				bool great = true;
				for (int i = 0; i < r1.Count; i++)
				{
					if (r1[i] <= r2[i])
						great = false;
				}
				return great;
			}

			return false;
		}

		/// <summary>
		/// Not the negation of &gt;: null, empty or different-length operands give false, and so do
		/// mixed orders such as [1,3] against [2,2].
		/// </summary>
		public static bool operator <(ResultSet r1, ResultSet r2) //'r1' is less than 'r2'
		{
			if (r1 == null || !r1.Any()) return false;
			if (r2 == null || !r2.Any()) return false;

			if (r1.Count == r2.Count)
			{
				bool less = true;
				for (int i = 0; i < r1.Count; i++)
				{
					if (r1[i] >= r2[i])
						less = false;
				}
				return less;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Two sets are equal when their descriptors share an Id and their values match exactly,
		/// position by position; Units, Component and the other descriptor fields are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			var other = (ResultSet)obj;
			if (ResultDescriptor.Id != other.ResultDescriptor.Id) return false;
			if (Count == other.Count)
			{
				for (var i = 0; i < Count; i++)
				{
					if (this[i] != other[i])
						return false;
				}
			}

			// Reached with equal counts only when the loop found no differing value, so this gives
			// true there and false for any count mismatch.
			return Count == other.Count;
		}

		public override int GetHashCode()
		{
			// Wrapping arithmetic lets the 17/23 hash combination overflow without an exception.
			unchecked
			{
				var hash = 17;
				hash = hash * 23 + ResultDescriptor?.Id.GetHashCode() ?? 0;
				hash = hash * 23 + (DataSet?.GetHashCode() ?? 0);
				return hash;
			}
		}

		/// <summary>
		/// The reference check first makes two nulls equal, and the null test keeps Equals from
		/// being called with a null operand.
		/// </summary>
		public static bool operator ==(ResultSet r1, ResultSet r2) // Equals
		{
			if (ReferenceEquals(r1, r2))
			{
				return true;
			}

			if (r1 is null || r2 is null)
			{
				return false;
			}

			return r1.Equals(r2);
		}

		public static bool operator !=(ResultSet r1, ResultSet r2)
		{
			return !(r1 == r2);
		}

		/// <summary>
		/// A null or empty operand gives a clone of the other one, and null when both are empty;
		/// otherwise values are added position by position under r1's cloned descriptor.
		/// </summary>
		public static ResultSet operator +(ResultSet r1, ResultSet r2)
		{
			if (r1 == null || !r1.Any())
			{
				if (r2 != null && r2.Any())
				{
					return r2.Clone();
				}
				return null;
			}

			if (r2 == null || !r2.Any())
			{
				if (r1 != null && r1.Any())
				{
					return r1.Clone();
				}
				return null;
			}

			int count = r1.Count;
			if (count == r2.Count)
			{
				var r = new ResultSet(r1.ResultDescriptor.Clone("", "", ""));
				for (int i = 0; i < count; i++)
				{
					r.Add(r1[i] + r2[i]);
				}
				return r;
			}
			// Non-empty sets of different length cannot be paired, so the operator throws rather
			// than truncating.
			throw new ArgumentException("Results must be the same length to be summed.");
		}
		/// <summary>
		/// Modifies this ResultSet by adding another ResultSet's values to it in-place.
		/// </summary>
		public ResultSet AddInPlace(ResultSet other)
		{
			if (other == null)
				return this;

			// Unlike the + operator, a length mismatch here raises InvalidOperationException, and
			// a null other leaves the set unchanged.
			if (Count != other.Count)
				throw new InvalidOperationException("Results must be the same length to be summed.");

			for (var i = 0; i < Count; i++)
			{
				DataSet[i] += other.DataSet[i];
			}

			return this;
		}

		/// <summary>
		/// Shifts a clone, so r1 is untouched; for example [1,2] + 0.5 gives [1.5,2.5].
		/// </summary>
		public static ResultSet operator +(ResultSet r1, double value)
		{
			if (r1 == null)
			{
				return null;
			}

			var r = r1.Clone();
			for (var i = 0; i < r.Count; i++)
			{
				r.DataSet[i] += value;
			}
			return r;
		}

		/// <summary>
		/// Changes this set's values directly and returns this for chaining.
		/// </summary>
		public ResultSet AddInPlace(double value)
		{
			for (var i = 0; i < Count; i++)
			{
				DataSet[i] += value;
			}

			return this;
		}

		/// <summary>
		/// Works on a clone of r1, so the operand keeps its values.
		/// </summary>
		public static ResultSet operator -(ResultSet r1, double value)
		{
			if (r1 == null)
			{
				return null;
			}

			var r = r1.Clone();
			for (var i = 0; i < r.Count; i++)
			{
				r.DataSet[i] -= value;
			}
			return r;
		}

		/// <summary>
		/// Changes this set's values directly and returns this for chaining.
		/// </summary>
		public ResultSet SubtractInPlace(double value)
		{
			for (var i = 0; i < Count; i++)
			{
				DataSet[i] -= value;
			}

			return this;
		}

		/// <summary>
		/// Builds a new set from r1's cloned descriptor and scaled values; r1 is not modified.
		/// </summary>
		public static ResultSet operator *(ResultSet r1, double value)
		{
			if (r1 == null)
			{
				return null;
			}

			var r = new ResultSet(r1.ResultDescriptor.Clone("", "", ""));
			foreach (var x in r1)
				r.Add(x * value);
			return r;
		}

		/// <summary>
		/// Changes this set's values directly and returns this for chaining.
		/// </summary>
		public ResultSet ScaleInPlace(double multiplier)
		{
			for (var i = 0; i < Count; i++)
			{
				DataSet[i] *= multiplier;
			}

			return this;
		}

		/// <summary>
		/// A zero divisor does not throw: IEEE doubles give positive or negative infinity, or NaN
		/// for 0/0.
		/// </summary>
		public static ResultSet operator /(ResultSet r1, double value)
		{
			if (r1 == null)
			{
				return null;
			}

			var r = new ResultSet(r1.ResultDescriptor.Clone("", "", ""));
			foreach (var x in r1)
				r.Add(x / value);
			return r;
		}

		/// <summary>
		/// Changes this set's values directly; the same zero-divisor rule applies as for the /
		/// operator.
		/// </summary>
		public ResultSet DivideInPlace(double divisor)
		{
			for (var i = 0; i < Count; i++)
			{
				DataSet[i] /= divisor;
			}

			return this;
		}

		/// <summary>
		/// Negates each value into a new set under r1's cloned descriptor.
		/// </summary>
		public static ResultSet operator -(ResultSet r1)
		{
			if (r1 == null)
			{
				return null;
			}

			var r = new ResultSet(r1.ResultDescriptor.Clone("", "", ""));
			foreach (var x in r1)
				r.Add(-x);
			return r;
		}

		/// <summary>
		/// Changes this set's values directly and returns this for chaining.
		/// </summary>
		public ResultSet NegateInPlace()
		{
			for (var i = 0; i < Count; i++)
			{
				DataSet[i] = -DataSet[i];
			}

			return this;
		}

		/// <summary>
		/// An empty or null r1 yields the negation of r2, so 0 - r2 holds; an empty r2 yields a
		/// clone of r1; both empty yields null.
		/// </summary>
		public static ResultSet operator -(ResultSet r1, ResultSet r2)
		{
			if (r1 == null || !r1.Any())
			{
				if (r2 != null && r2.Any())
				{
					return -r2;
				}
				else
				{
					return null;
				}
			}

			if (r2 == null || !r2.Any())
			{
				if (r1 != null && r1.Any())
				{
					return r1.Clone();
				}
				return null;
			}
			
			if (r1.Count == r2.Count)
			{
				var r = new ResultSet(r1.ResultDescriptor.Clone("", "", ""));
				for (int i = 0; i < r1.Count; i++)
				{
					r.Add(r1[i] - r2[i]);
				}
				return r;
			}
			throw new ArgumentException("Results must be the same length to be substracted.");
		}

		/// <summary>
		/// Same rules as AddInPlace: null other is a no-op and a length mismatch throws
		/// InvalidOperationException.
		/// </summary>
		public ResultSet SubtractInPlace(ResultSet other)
		{
			if (other == null)
				return this;

			if (Count != other.Count)
				throw new InvalidOperationException("Results must be the same length to be summed.");

			for (var i = 0; i < Count; i++)
			{
				DataSet[i] -= other.DataSet[i];
			}

			return this;
		}

		/// <summary>
		/// Folds the arguments left to right with the + operator and ignores this instance; with
		/// one argument, results[0] itself is returned, not a copy, and an empty array throws
		/// IndexOutOfRangeException.
		/// </summary>
		public ResultSet Sum(params ResultSet[] results)
		{
			var res = results[0];
			for (int i = 1; i < results.Length; i++)
				res += results[i];
			return res;
		}

		/// <summary>
		/// Performs term by term multiplicatino between two ResultSets.
		/// </summary>
		/// <param name="r1"></param>
		/// <param name="r2"></param>
		/// <returns></returns>
		public static ResultSet operator *(ResultSet r1, ResultSet r2)
		{
			// When one side is empty or null, a copy of the other side is returned unchanged
			// rather than a product, so [2,3] * empty gives [2,3].
			if (r1 == null || !r1.Any())
			{
				if (r2 != null && r2.Any())
				{
					return new ResultSet(r2);
				}
				return null;
			}
			
			if (r2 == null || !r2.Any())
			{
				if (r1 != null && r1.Any())
				{
					return new ResultSet(r1);
				}
				return null;
			}

			if (r1.Count == r2.Count)
			{
				var r = new ResultSet(r1.ResultDescriptor.Clone("", "", ""));
				for (int i = 0; i < r1.Count; i++)
				{
					r.Add(r1[i] * r2[i]);
				}
				return r;
			}
			throw new ArgumentException("Results must be the same length to be multiplied.");
		}

		/// <summary>
		/// Performs term by term division between two ResultSets
		/// </summary>
		/// <param name="r1"></param>
		/// <param name="r2"></param>
		/// <returns></returns>
		public static ResultSet operator /(ResultSet r1, ResultSet r2)
		{
			// As with *, an empty or null operand makes the result a copy of the other side, even
			// when that side is the divisor.
			if (r1 == null || !r1.Any())
			{
				if (r2 != null && r2.Any())
				{
					return new ResultSet(r2);
				}
				return null;
			}			
			if (r2 == null || !r2.Any())
			{
				if (r1 != null && r1.Any())
				{
					return new ResultSet(r1);
				}
				return null;
			}

			if (r1.Count == r2.Count)
			{
				var r = new ResultSet(r1.ResultDescriptor.Clone("", "", ""));
				for (int i = 0; i < r1.Count; i++)
				{
					// A zero divisor element gives 0 instead of infinity; for example [4,6] /
					// [2,0] gives [2,0].
					if (r2[i] == 0)
						r.Add(0);
					else
						r.Add(r1[i] / r2[i]);
				}
				return r;
			}
			throw new ArgumentException("Results must be the same length to be divided.");
		}

		/// <summary>
		/// Both text comparisons are ordinal and ignore case.
		/// </summary>
		public bool Match(string component, string reportType)
		{
			return string.Equals(Component, component, StringComparison.OrdinalIgnoreCase) && string.Equals(ReportType, reportType, StringComparison.OrdinalIgnoreCase);
		}

		public bool Match(string component, string reportType, Frequencies frequency)
		{
			return string.Equals(Component, component, StringComparison.OrdinalIgnoreCase) && string.Equals(ReportType, reportType, StringComparison.OrdinalIgnoreCase) && frequency == Frequency;
		}

		public bool MatchReport(string reportType)
		{
			return string.Equals(ReportType, reportType, StringComparison.OrdinalIgnoreCase);
		}

		public bool MatchComponent(string component)
		{
			return string.Equals(Component, component, StringComparison.OrdinalIgnoreCase);
		}

		#region Getters & Setters

		public double this[int index]
		{
			get { return DataSet[index]; }
			set { DataSet[index] = value; }
		}

		/// <summary>
		/// Maps the time to a position through GetIndex; when GetIndex returns -1 the List indexer
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public double this[DateTime time]
		{
			get { return this[GetIndex(time)]; }
			set { this[GetIndex(time)] = value; }
		}

		public string ReportType
		{
			get { return ResultDescriptor.ReportType; }
			set { ResultDescriptor.ReportType = value; }
		}

		public string Component
		{
			get { return ResultDescriptor.Component; }
			set { ResultDescriptor.Component = value; }
		}
		public Frequencies Frequency
		{
			get { return ResultDescriptor.Frequency; }
			set { ResultDescriptor.Frequency = value; }
		}
		public string Units
		{
			get { return ResultDescriptor.Units; }
			set { ResultDescriptor.Units = value; }
		}

		public void Add(double value)
		{
			DataSet.Add(value);
		}

		public int Count => DataSet.Count;

		/// <summary>
		/// Builds the full list at once, pairing each value with GetDate of its position; GetDate
		/// walks from StartTime on each call.
		/// </summary>
		public IEnumerable<TimeSeriesData> TimeSeries()
		{
			var i = 0;
			var timeSeriesDatas = new List<TimeSeriesData>();
			foreach (var x in this)
			{
				timeSeriesDatas.Add(new TimeSeriesData(GetDate(i), x));
				i++;
			}
			return timeSeriesDatas;
		}
		/// <summary>
		/// Value pair for TimeSeries; the internal constructor limits creation to this assembly.
		/// </summary>
		public class TimeSeriesData
		{
			private DateTime time;
			private double value;
			public DateTime Time { get { return time; } set { time = value; } }
			public double Value { get { return value; } set { this.value = value; } }

			internal TimeSeriesData(DateTime time, double value)
			{
				Time = time;
				Value = value;
			}
		}

		/// <summary>
		/// Returns the first position i whose period end, StartTime plus i+1 steps, is at or after
		/// dateTime. Example with StartTime 00:00 and TimeStep 60: 00:30 and 01:00 both give 0 and
		/// 01:30 gives 1. Any time before the first period end gives 0, a time past the last period
		/// end gives -1, and Hourly steps by TimeStep minutes, not by a fixed 60.
		/// </summary>
		public int GetIndex(DateTime dateTime)
		{
			var currentDate = ResultDescriptor.StartTime;
			int dsCount = Count;

			switch (Frequency)
			{
				case Frequencies.Timestep:
				case Frequencies.Hourly:
					var offset = ResultDescriptor.TimeStep;

					for (int i = 0; i < dsCount; i++)
					{
						currentDate = currentDate.AddMinutes(offset);
						if (currentDate >= dateTime)
							return i;
					}
					break;
				case Frequencies.Daily:
					for (int i = 0; i < dsCount; i++)
					{
						currentDate = currentDate.AddDays(1);
						if (currentDate >= dateTime)
							return i;
					}
					break;
				case Frequencies.Monthly:
					for (int i = 0; i < dsCount; i++)
					{
						currentDate = currentDate.AddMonths(1);
						if (currentDate >= dateTime)
							return i;
					}
					break;
				// Frequencies with no matching case, RunPeriod among them, map every time to
				// position 0.
				default:
					return 0;
			}

			return -1;
		}

		/// <summary>
		/// Walks index steps forward from StartTime, so GetDate(0) is StartTime; RunPeriod and
		/// frequencies with no case return StartTime for every index.
		/// </summary>
		public DateTime GetDate(int index)
		{
			var currentDate = ResultDescriptor.StartTime;

			switch (Frequency)
			{
				case Frequencies.Timestep:
				case Frequencies.Hourly:
					var offset = ResultDescriptor.TimeStep;

					for (var i = 0; i < index; i++)
					{
						currentDate = currentDate.AddMinutes(offset);
					}
					break;
				case Frequencies.Daily:
					for (var i = 0; i < index; i++)
					{
						currentDate = currentDate.AddDays(1);
					}
					break;
				case Frequencies.Monthly:
					for (var i = 0; i < index; i++)
					{
						currentDate = currentDate.AddMonths(1);
					}
					break;
				case Frequencies.RunPeriod:
					break;
			}

			return currentDate;
		}

		/// <summary>
		/// An empty set gives double.MinValue as a sentinel instead of throwing.
		/// </summary>
		public double GetMaxValue()
		{
			if (Count == 0)
				return double.MinValue;

			return DataSet.Max();
		}

		/// <summary>
		/// An empty set gives double.MaxValue as a sentinel instead of throwing.
		/// </summary>
		public double GetMinValue()
		{
			if (Count == 0)
				return double.MaxValue;

			return DataSet.Min();
		}

		/// <summary>
		/// Gives the first position holding the maximum; on an empty set LINQ Max throws
		/// InvalidOperationException.
		/// </summary>
		public int GetMaxIndex()
		{
			return this.ToList().IndexOf(this.Max());
		}

		public int GetMinIndex()
		{
			return this.ToList().IndexOf(this.Min());
		}

		/// <summary>
		/// The empty check stops GetMaxIndex from throwing and returns a zero-tick DateTime
		/// instead.
		/// </summary>
		public DateTime GetMaxDate()
		{
			if (Count == 0)
				return new DateTime(0);

			return GetDate(GetMaxIndex());
		}

		public DateTime GetMinDate()
		{
			if (Count == 0)
				return new DateTime(0);

			return GetDate(GetMinIndex());
		}

		public void SetValue(double value)
		{
			for (var i = 0; i < Count; i++)
				this[i] = value;
		}

		public IEnumerator<double> GetEnumerator()
		{
			return DataSet.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return DataSet.GetEnumerator();
		}

		/// <summary>
		/// Adds Count steps to StartTime, giving the end of the last period; for example 365 daily
		/// values from 1 January of a 365-day year end on 1 January of the next year. Hourly adds
		/// whole hours here, not TimeStep minutes, and RunPeriod returns StartTime.
		/// </summary>
		internal DateTime ComputeEndTime()
		{
			var date = ResultDescriptor.StartTime;
			switch (Frequency)
			{
				case Frequencies.Daily:
					date = date.AddDays(DataSet.Count);
					break;
				case Frequencies.Monthly:
					date = date.AddMonths(DataSet.Count);
					break;
				case Frequencies.Hourly:
					date = date.AddHours(DataSet.Count);
					break;
				case Frequencies.Timestep:
					date = date.AddMinutes(ResultDescriptor.TimeStep * DataSet.Count);
					break;
			}
			return date;
		}

		/// <summary>The end time of the set, as ComputeEndTime gives it.</summary>
		public DateTime GetDateTimeIndex() => ComputeEndTime();

		public bool EqualsComponentReport(ResultSet other)
		{
			return string.Equals(Component, other.Component, StringComparison.OrdinalIgnoreCase) && string.Equals(ReportType, other.ReportType, StringComparison.OrdinalIgnoreCase);
		}

		public bool EqualsDescriptor(ResultSet other)
		{
			return string.Equals(Component, other.Component, StringComparison.OrdinalIgnoreCase) && string.Equals(ReportType, other.ReportType, StringComparison.OrdinalIgnoreCase) && string.Equals(Units, other.Units, StringComparison.OrdinalIgnoreCase) && Frequency == other.Frequency;
		}

		/// <summary>
		/// Sums all of the values from a ResultSet
		/// </summary>
		/// <returns></returns>
		public double Total()
		{
			// An empty set totals 0 rather than relying on Sum over no items.
			return this == null || !this.Any() ? 0 : DataSet.Sum();
		}

		/// <summary>
		/// Equivalent to Result.Total()
		/// </summary>
		public double DataSetTotal => Total();

		/// <summary>
		/// This property simplifies access to results that only have one value.
		/// Instead of having to access the value from the DataSet list, you can just
		/// call the Single property.
		/// </summary>
		public double Single => DataSet.Count == 1 ? DataSet[0] : 0;

		#endregion

		#region Unit Conversions

		/// <summary>
		/// Converts a ResultSet to a higher frequency
		/// </summary>
		/// <param name="finalFrequency"></param>
		/// <returns></returns>
		public ResultSet ToFrequencyAuto(Frequencies finalFrequency)
		{
			// Values whose Units are exactly one of these strings are summed when aggregated; any
			// other units, compared case-sensitively, are averaged.
			var averagable = new List<string> { "J", "kg", "m3", "hr" };

			if (this == null) return null;

			var current = Frequency;

			// Only coarser targets are accepted, based on the numeric order of Frequencies; an
			// equal or finer target returns null.
			if (finalFrequency <= current) return null;

			bool average = !averagable.Contains(Units);

			switch (finalFrequency)
			{
				case Frequencies.Hourly:
					return ToHourly(average);
				case Frequencies.Daily:
					return ToDaily(average);
				case Frequencies.Monthly:
					return ToMonthly(average);
				case Frequencies.RunPeriod:
					return ToRunPeriod(average);
				default:
					return this;
			}
		}

		/// <summary>
		/// Converts a ResultSet to a higher frequency
		/// </summary>
		/// <param name="finalFrequency"></param>
		/// <param name="average"></param>
		/// <returns></returns>
		public ResultSet ToFrequency(Frequencies finalFrequency, bool average = false, bool dst = false)
		{
			// Takes the sum or average choice from the caller; dst reaches only the daily and
			// monthly paths.
			if (this == null) return null;

			var current = Frequency;

			if (finalFrequency <= current) return null;

			switch (finalFrequency)
			{
				case Frequencies.Hourly:
					return ToHourly(average);
				case Frequencies.Daily:
					return ToDaily(average, dst);
				case Frequencies.Monthly:
					return ToMonthly(average, dst);
				case Frequencies.RunPeriod:
					return ToRunPeriod(average);
				default:
					return this;
			}
		}

		/// <summary>
		/// Groups every 60 / TimeStep consecutive values into one hourly value; for example
		/// TimeStep 15 gives groups of 4. The new descriptor has Hourly frequency and TimeStep 60.
		/// </summary>
		private ResultSet ToHourly(bool average = false)
		{
			if (this == null) return null;

			//Descriptor
			var tsPerHour = 60.0 / ResultDescriptor.TimeStep;
			var newDescription = ResultDescriptor.Clone("", "", "");
			newDescription.Frequency = Frequencies.Hourly;
			newDescription.TimeStep = 60;
			//New Set
			var newSet = new ResultSet(newDescription);
			for (var i = 0; i < Count;)
			{
				var x = 0.0;
				// Count must be a whole multiple of the group size, or the inner loop reads past
				// the end and the List indexer throws.
				for (var j = 0; j < tsPerHour; j++)
				{
					x += this[i];
					i++;
				};
				newSet.Add(average ? x / tsPerHour : x);
			}
			return newSet;
		}
		/// <summary>
		/// Groups every 1440 / TimeStep values into one daily value, with TimeStep 60 giving groups
		/// of 24, and the same multiple-of-group-size precondition as ToHourly.
		/// </summary>
		private ResultSet ToDaily(bool average = false, bool dst = false)
		{
			if (this == null) return null;

			//Descriptor
			var tsPerDay = 24.0 * 60.0 / ResultDescriptor.TimeStep;
			var newDescription = ResultDescriptor.Clone("", "", "");
			newDescription.Frequency = Frequencies.Daily;
			//New Set
			var newSet = new ResultSet(newDescription);

			//Detect dst mode
			// The shift is made on a copy, so this set keeps its own data.
			var data = dst ? new List<double>(DataSet) : DataSet;
			if (dst)
			{
				var tsPerHour = 60.0 / ResultDescriptor.TimeStep;
				// DST start and end, as hours since 1 January of their year, are turned into value
				// positions; with TimeStep 15 the hour 1634 becomes position 6536.
				var dstStart = (int)tsPerHour * (int)ToHour(ResultDescriptor.sourceReader.DSTStart);
				var dstEnd = (int)tsPerHour * (int)ToHour(ResultDescriptor.sourceReader.DSTEnd);
				AddDST(data, dstStart, (int)tsPerHour, dstEnd);
			}

			for (var i = 0; i < data.Count;)
			{
				var x = 0.0;
				for (var j = 0; j < tsPerDay; j++)
				{
					x += data[i];
					i++;
				};
				newSet.Add(average ? x / tsPerDay : x);
			}
			return newSet;
		}

		/// <summary>
		/// Hours from midnight on 1 January of the same year; for example 10 March 02:00 of a
		/// 365-day year gives 68 days times 24 plus 2, which is 1634. A null time gives 0.
		/// </summary>
		private double ToHour(DateTime? dt)
		{
			if (dt == null) return 0;

			var year = new DateTime(dt.Value.Year, 1, 1);

			return (dt.Value - year).TotalHours;
		}

		/// <summary>
		/// Duplicates the hour before dstStart at dstStart and removes one hour at dstEnd, so the
		/// middle of the series moves one hour later. Example with tsPerHour 1, [a,b,c,d,e],
		/// dstStart 2 and dstEnd 4: inserting gives [a,b,b,c,d,e], then position 5 is removed,
		/// giving [a,b,b,c,d].
		/// </summary>
		private void AddDST(List<double> ds, int dstStart, int tsPerHour, int dstEnd)
		{

			// The lower bound keeps GetRange from starting before 0, and the upper bound keeps
			// InsertRange within the list.
			if (dstStart >= tsPerHour && dstStart <= ds.Count)
			{
				var insert = ds.GetRange(dstStart - tsPerHour, tsPerHour);
				ds.InsertRange(dstStart, insert);
			}

			// The insertion moved every later value one hour to the right, so the end position
			// moves with it.
			if (dstEnd >= dstStart)
				dstEnd += tsPerHour;

			if (dstEnd >= 0 && dstEnd + tsPerHour <= ds.Count)
				ds.RemoveRange(dstEnd, tsPerHour);
		}

		/// <summary>
		/// Sums or averages daily values by calendar month, walking one day per value from
		/// StartTime.
		/// </summary>
		private ResultSet ToMonthly(bool average = false, bool dst = false)
		{
			if (this == null) return null;
			// Sub-daily series are first reduced to daily values, with any DST shift, and the
			// daily set is then grouped.
			if (Frequency < Frequencies.Daily) return ToDaily(average, dst).ToMonthly(average);

			long daysInMonth = 0;
			var newDescription = ResultDescriptor.Clone("", "", "");
			newDescription.Frequency = Frequencies.Monthly;
			//New Set
			var newSet = new ResultSet(newDescription);
			var current = 0.0;
			var currentDate = ResultDescriptor.StartTime;
			var currentMonth = ResultDescriptor.StartTime.Month;
			// On a month change the finished month is flushed and the current value starts the new
			// one with a day count of 1; for example from 30 January, values 1 and 2 form January
			// and values 3 and 4 form February.
			for (var i = 0; i < Count; i++)
			{
				if (currentDate.Month == currentMonth)
				{
					current += this[i];
					currentDate = currentDate.AddDays(1);
					daysInMonth++;
					continue;
				}
				newSet.Add(average ? current / daysInMonth : current);
				current = this[i];
				currentMonth = currentDate.Month;
				currentDate = currentDate.AddDays(1);
				daysInMonth = 1;
			}
			// Flushes the last month; on an empty set an average gives NaN from 0/0 and a sum
			// gives 0.
			newSet.Add(average ? current / daysInMonth : current);
			return newSet;
		}

		/// <summary>
		/// Reduces the whole series to a single value, either a total or a mean.
		/// </summary>
		private ResultSet ToRunPeriod(bool average = false)
		{
			if (this == null) return null;

			var newDescription = ResultDescriptor.Clone("", "", "");
			newDescription.Frequency = Frequencies.RunPeriod;
			//New Set
			var newSet = new ResultSet(newDescription);
			var total = 0.0;
			var dayCount = 0.0;
			if (Frequency == Frequencies.Monthly && average)
			{
				var month = ResultDescriptor.StartTime.Month;
				var sum = 0.0;
				foreach (var x in this)
				{
					// Averaging monthly values weights each month by its length in a fixed 365-day
					// year, with the month wrapping from 12 to 1. For example January 3.0 and
					// February 4.0 give (93 + 112) / 59, about 3.47.
					var days = DateTime.DaysInMonth(2002, month);
					month++;
					if (month == 13)
						month = 1;
					total += x * days;
					sum += days;
				}
				newSet.Add(total / sum);
			}
			else
			{

				foreach (var x in this)
				{
					total += x;
					dayCount++;
				}
				// Any other frequency, or monthly without averaging, gives a plain sum or mean
				// over the values; the mean of an empty set is NaN.
				newSet.Add(average ? total / dayCount : total);
			}
			return newSet;
		}

		#endregion

		#region Fluent Interface Methods

		/// <summary>
		/// Sets the report type for the ResultSet.
		/// </summary>
		/// <param name="reportType"></param>
		/// <returns>Same ResultSet</returns>
		public ResultSet SetReportType(string reportType)
		{
			if (this == null) return null;
			// A null or empty name changes nothing. Component is compared with the old ReportType
			// before ReportType is replaced, so a set whose component equals its report type keeps
			// the two equal.
			if (string.IsNullOrEmpty(reportType)) return this;

			//Rule One: Set Component If Report equals Component
			if (string.Equals(Component, ReportType, StringComparison.OrdinalIgnoreCase))
				Component = reportType;

			ReportType = reportType;
			return this;
		}

		/// <summary>
		/// Sets the component for the ResultSet.
		/// </summary>
		/// <param name="component"></param>
		/// <returns>Same ResultSet</returns>
		public ResultSet SetComponent(string component)
		{
			// Mirror of SetReportType: when Component and ReportType are equal, ignoring case,
			// both take the new name, and a null or empty name is ignored.
			if (this == null) return null;
			if (string.IsNullOrEmpty(component)) return this;

			//Rule One: Set Report If Component equals Report
			if (string.Equals(Component, ReportType, StringComparison.OrdinalIgnoreCase))
				ReportType = component;

			Component = component;
			return this;
		}

		/// <summary>
		/// Sets the units description for the ResultSet without transforming the data.
		/// </summary>
		/// <param name="units"></param>
		/// <returns>Same ResultSet</returns>
		public ResultSet SetUnits(string units)
		{
			// Changes only the label; the values stay as they are.
			if (this == null) return null;
			Units = units;
			return this;
		}
		
		/// <summary>
		/// Checks if the ResultSet component contains any of the given strings (in Enumerable)
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		public bool ContainsComponent(IEnumerable<string> values)
		{
			if (this == null) return false;

			// The first value for which Component.ContainsIgnoreCase is true ends the search with
			// true; an empty values sequence gives false.
			foreach (var value in values.Where(value => Component.ContainsIgnoreCase(value)))
				return true;
			return false;
		}

		/// <summary>
		/// Checks if the ResultSet report contains any of the given strings (in IEnumerable)
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		public bool ContainsReport(IEnumerable<string> values)
		{
			if (this == null) return false;

			foreach (var value in values.Where(value => ReportType.ContainsIgnoreCase(value)))
				return true;
			return false;
		}

		/// <summary>
		/// Checks if the ResultSet is null
		/// </summary>
		/// <returns></returns>
		public bool IsNull()
		{
			return this == null;
		}

		/// <summary>
		/// Checks if the ResultSet is not null.
		/// </summary>
		/// <returns></returns>
		public bool IsNotNull()
		{
			return !IsNull();
		}

		/// <summary>
		/// Converts Joules (J) to kilowatt-hour (kWh).
		/// </summary>
		/// <returns>A new ResultSet</returns>
		public ResultSet ToKWh()
		{
			// Any units other than kWh are treated as joules and divided by 3,600,000, since 1 kWh
			// is 3.6 MJ; for example 7,200,000 gives 2. A set already in kWh returns a clone.
			if (string.Equals(Units, "kWh", StringComparison.OrdinalIgnoreCase))
				return Clone();

			var results = this / 3_600_000;
			results.Units = "kWh";
			return results;
		}

		/// <summary>
		/// Converts Joules (J) to kilowatt-hour (kWh) and modifies this ResultSet in-place.
		/// </summary>
		/// <returns>Modified ResultSet</returns>
		public ResultSet ToKWhInPlace()
		{
			if (string.Equals(Units, "kWh", StringComparison.OrdinalIgnoreCase))
				return this;

			// DivideInPlace returns this, so the units label is set on the changed set itself.
			var results = DivideInPlace(3_600_000);
			results.Units = "kWh";
			return results;
		}

		/// <summary>
		/// Removes all of the negative results from a ResultSet.
		/// </summary>
		/// <returns></returns>
		public ResultSet Positive()
		{
			// Works on a copy and keeps Count, setting each negative value to 0; for example
			// [-1,2] gives [0,2].
			var res = new ResultSet(this);
			for (var i = 0; i < res.Count; i++)
			{
				if (res[i] < 0)
					res[i] = 0;
			}
			return res;
		}

		/// <summary>
		/// Removes all of the positive results from a ResultSet.
		/// </summary>
		/// <returns></returns>
		public ResultSet Negative()
		{
			// Works on a copy and keeps Count, setting each positive value to 0.
			var res = new ResultSet(this);
			for (var i = 0; i < res.Count; i++)
			{
				if (res[i] > 0)
					res[i] = 0;
			}
			return res;
		}

		/// <summary>
		/// Excludes results that are greater or equal to a given value.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public ResultSet GreaterOrEqual(double value)
		{
			// Values at or above the threshold become 0 in a copy; for example threshold 5 turns
			// [3,5,7] into [3,0,0].
			var res = new ResultSet(this);
			for (var i = 0; i < res.Count; i++)
			{
				if (res[i] >= value)
					res[i] = 0;
			}
			return res;
		}

		/// <summary>
		/// Excludes results that are lower or equal to a given value.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public ResultSet LowerOrEqual(double value)
		{
			// Values at or below the threshold become 0 in a copy, with Count unchanged.
			var res = new ResultSet(this);
			for (var i = 0; i < res.Count; i++)
			{
				if (res[i] <= value)
					res[i] = 0;
			}
			return res;
		}

		/// <summary>
		/// Filters data from a Result with a filter, changing false filtered values to 0.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		public ResultSet FilterData(Func<double, bool> filter, double valueFalse = 0)
		{
			// Keeps values the filter accepts and writes valueFalse over the rest, in a copy.
			var res = new ResultSet(this);
			for (var i = 0; i < res.Count; i++)
			{
				if (!filter(res[i]))
					res[i] = valueFalse;
			}
			return res;
		}

		/// <summary>
		/// Filters data from a Result with a filter, replacing true and false values. 
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="trueValue"></param>
		/// <param name="falseValue"></param>
		/// <returns></returns>
		public ResultSet FilterData(Func<double, bool> filter, double trueValue, double falseValue)
		{
			// Produces a mask instead of filtered data: every value becomes trueValue or
			// falseValue depending on the filter.
			var res = new ResultSet(this);
			for (var i = 0; i < res.Count; i++)
			{
				if (!filter(res[i]))
					res[i] = falseValue;
				else
					res[i] = trueValue;
			}
			return res;
		}

		/// <summary>
		/// Filters data from a Result with a filter, changing false filtered values to 0.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		public ResultSet FillData(Func<double, bool> filter)
		{
			// Same result as FilterData with its default valueFalse of 0.
			var res = new ResultSet(this);
			for (var i = 0; i < res.Count; i++)
			{
				if (!filter(res[i]))
					res[i] = 0;
			}
			return res;
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Enables LINQ Provider access to stored simulation results.
		/// </summary>
		public void Store()
		{
			// Passes this instance to the descriptor's sourceReader, so ResultDescriptor and its
			// sourceReader must both be set.
			ResultDescriptor.sourceReader.Add(this);
		}

		public void Store(string resultGroup)
		{
			ResultDescriptor.sourceReader.Add(this, resultGroup);
		}

		#endregion

		#region Statistics

		public double MAE(IEnumerable<double> observed)
		{
			// Each statistic passes this set as the first argument and observed as the second, so
			// the order of the two matters for any metric that is not symmetric.
			return Stat.MAE(this, observed);
		}

		public double CVRMSE(IEnumerable<double> observed)
		{
			return Stat.CVRMSE(this, observed);
		}

		public double NMBE(IEnumerable<double> observed)
		{
			return Stat.NMBE(this, observed);
		}

		public double MBE(IEnumerable<double> observed)
		{
			return Stat.MBE(this, observed);
		}

		public double R2(IEnumerable<double> observed)
		{
			return Stat.R2(this, observed);
		}

		public double NMAE(IEnumerable<double> observed)
		{
			return Stat.NMAE(this, observed);
		}

		#endregion
	}
}
