/*
 * Holds slew rates, velocities and four history lists used to smooth input with a weighted moving
 * average bounded by Definitions.Instance.DampeningFactor.
 */
using System.Collections.Generic;

namespace BellaRia
{
	public class SlewDataset
	{
		public List<int> dampenForward = new List<int>();
		public List<int> dampenSideways = new List<int>();
		public List<int> dampenVertical = new List<int>();
		public List<double> dampenVerticalMove = new List<double>();
	
		public int bankrate;
		public int pitchrate;
		public int altrate;
		public int headingrate;

		public int forwardrate;
		public int sidewaysrate;

		public double bankvelocity;
		public double pitchvelocity;
		public double altvelocity;
		public double headingvelocity;

		public double forwardvelocity;
		public double sidewaysvelocity;

		/// <summary>
		/// Averages the history with the new value counted accuracyFactor times, then appends the
		/// value. Example: history 10 and 20, value 40 and factor 2 give (30 + 80) / 4 = 27 after
		/// integer division. Once the count exceeds DampeningFactor, one oldest entry is dropped
		/// per call.
		/// </summary>
		public int AverageValue(List<int> collection, int value, int accuracyFactor)
		{
			int size = collection.Count;
			if (size > Definitions.Instance.DampeningFactor)
			{
				collection.RemoveAt(0);
				size = Definitions.Instance.DampeningFactor;
			}

			int sum = 0;
			for (int i = 0; i < size; i++)
			{
				sum += collection[i];
			}

			sum += accuracyFactor * value;

			collection.Add(value);
			return sum / (accuracyFactor + size);
		}

		/// <summary>
		/// Restarts the history from one value so the next average is not pulled toward older
		/// readings.
		/// </summary>
		public void ClearAverage(List<int> collection, int value)
		{
			collection.Clear();
			collection.Add(value);
		}

		/// <summary>
		/// Same weighting as the integer overload, but without truncation: the example above gives
		/// 27.5.
		/// </summary>
		public double AverageValue(List<double> collection, double value, int accuracyFactor)
		{
			int size = collection.Count;
			if (size > Definitions.Instance.DampeningFactor)
			{
				collection.RemoveAt(0);
				size = Definitions.Instance.DampeningFactor;
			}

			double sum = 0;
			for (int i = 0; i < size; i++)
			{
				sum += collection[i];
			}

			sum += accuracyFactor * value;

			collection.Add(value);
			return sum / (accuracyFactor + size);
		}
	}
}
