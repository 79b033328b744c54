using UnityEngine;

namespace CoreFoundation
{
	/// <summary>
	/// Scalable float.
	/// </summary>
	[System.Serializable]
	public class ScalableFloat : IScalableValue<float>, IValue<float>, IValue
	{
		/// <summary>
		/// Float source type.
		/// </summary>
		public enum SourceType
		{
			/// <summary>
			/// Constant.
			/// </summary>
			Constant = 0,
			/// <summary>
			/// On the basis of animation curve and max, min.
			/// </summary>
			Curve,
			/// <summary>
			/// Random in between with min and max.
			/// </summary>
			RandomBetweenTwoValues,
			/// <summary>
			/// Random in between with two animation curves and two max, min.
			/// </summary>
			RandomBetweenTwoCurves,
		}

		/// <summary>
		/// The scalable float type.
		/// </summary>
		[SerializeField]
		public SourceType type = SourceType.Constant;

		/// <summary>
		/// The constant value.
		/// </summary>
		/// <remarks>
		/// If set, <see cref="type"/> would be <see cref="SourceType.Constant"/>.
		/// </remarks>
		public float Value
		{
			get
			{
				if (type == SourceType.RandomBetweenTwoValues)
				{
					// Random.Range with floats includes both ends and returns a new value on every
					// read.
					return UnityEngine.Random.Range(min, max);
				}

				return value;
			}
			set
			{
				this.value = value;
				type = SourceType.Constant;
			}
		}

		/// <summary>
		/// The min value.
		/// </summary>
		/// <remarks>
		/// Max and min usually has the following uses:
		/// 1. Animation curve min and max value,
		/// 2. Random <see cref="SourceType.RandomBetweenTwoValues"/> start (min) and end (max) value.
		/// </remarks>
		public float Min
		{
			get
			{
				return min;
			}
			set
			{
				min = value;
			}
		}

		/// <summary>
		/// The max value.
		/// </summary>
		public float Max
		{
			get
			{
				return max;
			}
			set
			{
				max = value;
			}
		}
		[SerializeField] private AnimationCurve curve1 = null;
		[SerializeField] private AnimationCurve curve2 = null;
		[SerializeField] private float value = 0.0f;
		[SerializeField] private float min = 0.0f;
		[SerializeField] private float max = 1.0f;

		object IValue.Value
		{
			get
			{
				return Value;
			}
			set
			{
				Value = (float)value;
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ScalableFloat()
		{
		}

		/// <summary>
		/// Constructor with a constant value.
		/// </summary>
		/// <param name="value">Constant value.</param>
		public ScalableFloat(float value)
		{
			// The type is left at its field default of Constant.
			this.value = value;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source">Source to copy.</param>
		public ScalableFloat(ScalableFloat source)
		{
			value = source.value;
			type = source.type;
			curve1 = source.curve1;
			curve2 = source.curve2;
			min = source.min;
			max = source.max;
		}

		/// <summary>
		/// Calc the float value.
		/// </summary>
		/// <param name="time">t in [0, 1]</param>
		/// <returns>The float value.</returns>
		public float GetValue(float time)
		{
			if (type == SourceType.Curve)
			{
				if (curve1 == null)
				{
					return 0.0f;
				}

				// The curve output scales the range; for min 2, max 10 and a curve value of 0.5
				// the result is 6.
				return min + (max - min) * curve1.Evaluate(time);
			}
			else if (type == SourceType.RandomBetweenTwoCurves)
			{
				if (curve1 == null || curve2 == null)
				{
					// A missing curve gives 0 rather than min, unlike a constant of zero scaled
					// into the range.
					return 0.0f;
				}
				float minValue = curve1.Evaluate(time);
				float maxValue = curve2.Evaluate(time);
				// The random pick between the two curve outputs is itself then scaled by min and
				// max.
				float picked = UnityEngine.Random.Range(minValue, maxValue);
				return min + (max - min) * picked;
			}

			// return constant value.
			return Value;
		}
	}
}
