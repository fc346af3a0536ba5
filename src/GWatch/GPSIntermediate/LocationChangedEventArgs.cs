using System;

namespace GWatch.GPSIntermediate
{
	/// <summary>
	/// Location Changed Event Arguments
	/// </summary>
	public class LocationChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Set once in the constructor; the event argument exposes it read-only.
		/// </summary>
		GpsPosition position;
		/// <summary>
		/// Constructor
		/// </summary>
		public LocationChangedEventArgs (GpsPosition position)
		{
			this.position = position;
		}

		/// <summary>
		/// New Position
		/// </summary>
		public GpsPosition Position
		{
			get {return position;}
		}
	}
}
