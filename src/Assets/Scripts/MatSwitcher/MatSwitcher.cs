using System;

namespace Assets.Scripts.MatSwitcher {
	/// <summary>
	/// The material switcher's atlas is not part of this program: only its closing event is known here.
	/// </summary>
	public static class MatSwitcher {
#pragma warning disable 67
		public static event Action EventAtlasClosed;
#pragma warning restore 67
	}
}
