namespace CoreFoundation
{
	/// <summary>
	/// Result to decide(<see cref="Whether"/> is the judgment is successful).
	/// </summary>
	/// <remarks> 
	/// If a building user re-use of <see cref="Whether"/> <see cref="Whether.Mode"/> and the value
	/// of the <see cref="Whether"/> will be synthesized in the constructor of the incoming mode.
	/// </remarks>
	public class Whether
	{
		/// <summary>
		/// Represents a set of basic state of the decision.
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// Logic and. 
			/// <code>
			///	a = x and y;
			///	if x == true and y == true then a == true
			///	if x == false and y == false then a == false
			///	if x == true and y == false then a == false
			///	if x == false and y == true then a == false
			///	</code>
			/// </summary>
			And = 0x00,
			/// <summary>
			/// Logic or.
			/// <code>
			///	a = x or y;
			///	if x == true and y == true then a == true
			///	if x == false and y == false then a == false
			///	if x == true and y == false then a == true
			///	if x == false and y == true then a == true
			///	</code>
			/// </summary>
			Or = 0x01,
			/// <summary>
			/// Directly replaced.
			/// <code>
			///	a = x = y
			///	regardless of x is true or false, a,x,y is equal
			///	</code>
			/// </summary>
			Override = 0x02,
		}

		/// <summary>
		/// Decision flag.
		/// <code>
		///	`true` if is successful;
		///	otherwise `false`.
		///	</code>
		/// </summary>
		public bool Value { get; private set; }

		/// <summary>
		/// Default construstor.
		/// </summary>
		public Whether(bool val)
		{
			mode = Mode.Override;
			this.Value = val;
		}

		/// <summary>
		/// Custom constructor can specify synthetic mode and value.
		/// </summary>
		public Whether(Mode mode, bool val)
		{
			this.mode = mode;
			this.Value = val;
		}

		/// <summary>
		/// When an operation fails need to be called.
		/// </summary>
		public void Failed()
		{
			switch (mode)
			{
				case Mode.And:
					Value = false;
					break;
				case Mode.Or:
					// Or ignores failures: a failure never lowers a value already true, and a
					// false value stays false.
					Value = Value;
					break;
				default:
					Value = false;
					break;
			}
		}

		/// <summary>
		/// When an operation succeeds need to be called.
		/// </summary>
		public void Succeed()
		{
			// Or starts from the current value, so one success makes it true for good.
			bool succeeded = true;
			switch (mode)
			{
				case Mode.And:
					// And ignores successes: one earlier failure keeps the value false whatever
					// follows.
					Value = Value;
					break;
				case Mode.Or:
					Value = Value | succeeded;
					break;
				default:
					// Override, the default mode, takes the latest outcome as the value.
					Value = true;
					break;
			}
		}
		private Mode mode = Mode.Override;
	}
}
