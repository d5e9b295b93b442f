/*
 * Closed-range test: both ends count; NaN gives false.
 */
namespace Assets.Navigation.Scripts {
	public static class FloatHelper {
		public static bool IsBetweenInclusive(float value, float min, float max) {
			return value >= min && value <= max;
		}
	}
}
