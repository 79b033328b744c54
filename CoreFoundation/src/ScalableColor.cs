using UnityEngine;
using System;

namespace CoreFoundation
{
	/// <summary>
	/// Scalable color.
	/// </summary>
	[Serializable]
	public class ScalableColor : IScalableValue<Color>, IValue<Color>, IValue
	{
		/// <summary>
		/// Color source type.
		/// </summary>
		public enum SourceType
		{
			/// <summary>
			/// Constant.
			/// </summary>
			Constant = 0,
			/// <summary>
			/// Gradient.
			/// </summary>
			Gradient,
			/// <summary>
			/// Random in between with two color in gradient.
			/// </summary>
			RandomInGradient,
			/// <summary>
			/// Random in between with two gradient.
			/// </summary>
			RandomBetweenTwoGradients,
		}

		/// <summary>
		/// The scalable color type.
		/// </summary>
		[SerializeField]
		public SourceType type = SourceType.Constant;
		/// <summary>
		/// The out-of-range loop mode.
		/// </summary>
		[SerializeField]
		public LoopMode mode = LoopMode.Clamp;

		/// <summary>
		/// The constant color value.
		/// </summary>
		/// <remarks>
		/// If set this value, <see cref="type"/> would be <see cref="SourceType.Constant"/>.
		/// </remarks>
		public Color Value
		{
			get
			{
				// Value itself only randomises for RandomInGradient; GetValue has no branch for it
				// and so reaches this getter too.
				if (type == SourceType.RandomInGradient)
				{
					float t = UnityEngine.Random.Range(0.0f, 1.0f);
					// A null gradient1 with this type throws here.
					return gradient1.Evaluate(t);
				}

				return value;
			}
			set
			{
				this.value = value;
				// Assigning a colour always switches the source back to Constant, discarding any
				// gradient mode.
				type = SourceType.Constant;
			}
		}

		[SerializeField] private Color value = Color.white;
		[SerializeField] private Gradient gradient1 = null;
		[SerializeField] private Gradient gradient2 = null;

		object IValue.Value
		{
			get
			{
				return Value;
			}
			set
			{
				Value = (Color)(value);
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ScalableColor()
		{
		}

		/// <summary>
		/// Constructor with a constant color.
		/// </summary>
		/// <param name="color">Constant color.</param>
		public ScalableColor(Color color)
		{
			value = color;
			type = SourceType.Constant;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source">Source to copy.</param>
		public ScalableColor(ScalableColor source)
		{
			value = source.value;
			type = source.type;
			mode = source.mode;
			gradient1 = source.gradient1;
			gradient2 = source.gradient2;
		}

		/// <summary>
		/// Calc the color value.
		/// </summary>
		/// <param name="percentage">t in [0, 1].</param>
		/// <returns>The color.</returns>
		public Color GetValue(float percentage)
		{
			if (type == SourceType.Gradient)
			{
				return GetGradientColor(gradient1, percentage);
			}
			else if (type == SourceType.RandomBetweenTwoGradients)
			{
				// Both gradients are sampled at the same point, then a random blend between the
				// two colours is returned.
				Color color1 = GetGradientColor(gradient1, percentage);
				Color color2 = GetGradientColor(gradient2, percentage);
				return GetRandomColor(color1, color2);
			}

			return Value;
		}

		/// <summary>
		/// A random color in gradient in [0, 1].
		/// </summary>
		/// <param name="gradient">Gradient color.</param>
		/// <returns>The color.</returns>
		private Color GetRandomColor(Gradient gradient)
		{
			float t = UnityEngine.Random.Range(0, 1.0f);
			return gradient.Evaluate(t);
		}

		/// <summary>
		/// The interpolate between the color1 and color2.
		/// </summary>
		/// <param name="color1">Color1.</param>
		/// <param name="color2">Color2.</param>
		/// <returns>Result.</returns>
		private Color GetRandomColor(Color color1, Color color2)
		{
			float t = UnityEngine.Random.Range(0, 1.0f);
			return Color.Lerp(color1, color2, t);
		}

		/// <summary>
		/// Get the color in ([0,1]).
		/// </summary>
		/// <param name="gradient">Gradient.</param>
		/// <param name="t">in [0, 1] for next handling.</param>
		/// <returns>The color.</returns>
		private Color GetGradientColor(Gradient gradient, float t)
		{
			Color color = gradient.Evaluate(t);
			// Only values above 1 are remapped; values below 0 go straight to Evaluate, which
			// clamps them.
			if (t > 1.0f)
			{
				if (mode == LoopMode.Clamp)
				{
					color = gradient.Evaluate(1.0f);
				}
				else if (mode == LoopMode.Loop)
				{
					// For example, t = 2.3 samples the gradient at 0.3.
					color = gradient.Evaluate(t % 1.0f);
				}
				else if (mode == LoopMode.PingPong)
				{

					// For t = 2.3, ceil = 3 is odd so t becomes 0.3 (rising); for t = 1.3, ceil = 2 is
					// even so t becomes 0.7 (falling).
					var ceil = Mathf.CeilToInt(t);
					var floor = Mathf.FloorToInt(t);

					if (ceil % 2 == 0)
					{
						t = (ceil - t);
					}
					else
					{
						t = t - floor;
					}

					color = gradient.Evaluate(t);
				}
			}

			return color;
		}
	}
}
