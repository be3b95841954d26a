namespace SOLRETOR
{
	/// <summary>
	/// Struct that holds boolean values for all 7 resources. Allows for a convenient evaluation
	/// of if enough resources are present for crafting something.
	/// </summary>
	public struct EnoughResourcesCheckResult
	{
		#region Fields

		public bool fuel;
		public bool organics;
		public bool explosives;
		public bool exotics;
		public bool synthetics;
		public bool metals;
		public bool credits;

		#endregion

		#region Constructors

		/// <summary>
		/// Sets all seven flags to the same value, so new EnoughResourcesCheckResult(true) means
		/// everything is sufficient.
		/// </summary>
		public EnoughResourcesCheckResult(bool enough)
		{
			this.fuel = enough;
			this.organics = enough;
			this.explosives = enough;
			this.exotics = enough;
			this.synthetics = enough;
			this.metals = enough;
			this.credits = enough;
		}

		#endregion

		#region Static methods

		/// <summary>
		/// True only when all seven resources are sufficient. A default instance has every flag
		/// false and so converts to false.
		/// </summary>
		public static implicit operator bool(EnoughResourcesCheckResult e)
		{
			return (
				e.fuel && e.organics && e.explosives && e.exotics && e.synthetics && e.metals && e.credits
				);
		}

		#endregion
	}
}
