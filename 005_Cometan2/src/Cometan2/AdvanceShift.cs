using System;

namespace Cometan2 {
	/// <summary>From Position on, comments are shifted by Shift (1/100 s).</summary>
	public class AdvanceShift {
		public TimeSpan Position { get; set; }
		public int Shift { get; set; }
	}

	/// <summary>A named position in the movie.</summary>
	public class BookMark {
		public TimeSpan Position { get; set; }
		public string name { get; set; }
	}
}
