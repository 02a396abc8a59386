/*
 * Stores the three float values sX, sY and k passed to the constructor.
 */
namespace TelnoRia {
	class ViewState {
		internal float sX, sY, k;
		internal ViewState(float sx, float sy, float kk) { sX = sx; sY = sy; k = kk; }
	}
}
