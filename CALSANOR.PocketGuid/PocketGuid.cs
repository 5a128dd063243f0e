using System;

namespace CALSANOR.PocketGuid
{
	/// <summary>
	/// Unique ids for new rows.
	/// </summary>
	public class PocketGuid
	{
		/// <summary>
		/// Each call returns a new Guid from the framework; nothing is cached or reused.
		/// </summary>
		public static Guid NewGuid()
		{
			return Guid.NewGuid();
		}
	}
}
