/*
 * Converts colours between RGB and hue, saturation, brightness: the Color constructor derives hue
 * from which channel is largest, and ToColor rebuilds the channels from the hue's sixth of the
 * circle.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness, each 0..1 (hue 0 red, 1/6 yellow, 1/3 green,
/// 1/2 cyan, 2/3 blue, 5/6 magenta), with the alpha carried through unchanged.
/// </summary>
public struct HSBColor {
	public float h;
	public float s;
	public float b;
	public float a;
	
	public HSBColor(float h, float s, float b) {
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = 1f;
	}
	
	public HSBColor(Color col) {
		float max = Mathf.Max(col.r, Mathf.Max(col.g, col.b));
		float d = max - Mathf.Min(col.r, Mathf.Min(col.g, col.b));
		h = 0f;
		// A grey has d 0 and keeps hue 0.
		if (d > 0f) {
			if (max == col.r) {
				h = (col.g - col.b) / d;
			} else if (max == col.g) {
				h = 2f + (col.b - col.r) / d;
			} else {
				h = 4f + (col.r - col.g) / d;
			}
			// Magenta (1,0,1) takes the red branch first: (0-1)/1 = -1, /6 = -1/6, wrapped to 5/6.
			h = h / 6f;
			if (h < 0f) {
				h += 1f;
			}
		}
		s = max > 0f ? d / max : 0f;
		b = max;
		a = col.a;
	}
	
	public static Color ToColor(HSBColor c) {
		float v = Mathf.Clamp(c.b, 0f, 1f), s = Mathf.Clamp(c.s, 0f, 1f);
		// Only the fractional hue counts, so 1.25 acts as 0.25, giving sector 1 with f 0.5.
		float hh = (c.h - Mathf.Floor(c.h)) * 6f;
		int sector = Mathf.FloorToInt(hh);
		float f = hh - sector;
		float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
		switch (sector) {
			case 0: return new Color(v, t, p, c.a);
			case 1: return new Color(q, v, p, c.a);
			case 2: return new Color(p, v, t, c.a);
			case 3: return new Color(p, q, v, c.a);
			case 4: return new Color(t, p, v, c.a);
			default: return new Color(v, p, q, c.a);
		}
	}
}
