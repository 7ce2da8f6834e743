/*
 * Holds a color in CIE L*a*b* with a D65 reference white and converts to and from Unity Color
 * through linear RGB and XYZ. This lets interpolation and distance work in a perceptual space
 * instead of raw RGB. Alpha is not kept: colors rebuilt by ToColor always have alpha 1. Equality
 * compares the three floats exactly.
 */
using System;
using UnityEngine;
[System.Serializable]
public struct LABColor {
	private float L;
	private float A;
	private float B;
    public LABColor(float l, float a, float b){
        this.l = l;
        this.a = a;
        this.b = b;
    }
    public LABColor(Color col){
        LABColor c = FromColor(col);
        this.l = c.l;
        this.a = c.a;
        this.b = c.b;
    }

	public float l {get{return L;} set{L = value;}}  
	public float a {get{return A;} set{A = value;}}
	public float b {get{return B;} set{B = value;}}

	//Returns lab linearly interpolated between a and b
	public static LABColor Lerp(LABColor a, LABColor b, float t){
		return new LABColor(Mathf.Lerp(a.l, b.l, t), Mathf.Lerp(a.a, b.a, t), Mathf.Lerp(a.b, b.b, t));
	}
	
	public static Color Lerp(Color a, Color b, float t){
		// Blends in Lab and then converts back, so the midpoint differs from an RGB blend and any
		// input alpha is lost.
		return LABColor.Lerp(LABColor.FromColor(a), LABColor.FromColor(b), t).ToColor();
	}

	public static float Distance(LABColor a, LABColor b){
		// Euclidean distance between two Lab colors. For example, (50,0,0) and (53,4,0) are 5
		// apart.
		return (Mathf.Sqrt(Mathf.Pow(a.l-b.l, 2f) + Mathf.Pow(a.a-b.a, 2f) + Mathf.Pow(a.b-b.b, 2f)));
	}
	
	public static LABColor FromColor(Color c){
		//reference white D65
		float xn = 0.9505f;
		float yn = 1f;
		float zn = 1.089f;
		
		//convert rgb to xyz
		float rg = c.r;
		float gg = c.g;
		float bg = c.b;
		
		//convert from srgb to rgb
		rg = rg > 0.04045f ? Mathf.Pow((rg + 0.055f)/1.055f, 2.4f) : rg / 12.92f;
		gg = gg > 0.04045f ? Mathf.Pow((gg + 0.055f)/1.055f, 2.4f) : gg / 12.92f;
		bg = bg > 0.04045f ? Mathf.Pow((bg + 0.055f)/1.055f, 2.4f) : bg / 12.92f;
		
		// http://en.wikipedia.org/wiki/SRGB
		float x = rg*0.4124f + gg*0.3576f + bg*0.1805f;
		float y = rg*0.2126f + gg*0.7152f + bg*0.0722f;
		float z = rg*0.0193f + gg*0.1192f + bg*0.9505f;
		
		//clamp xyz values
		x = x > 0.9505f ? 0.9505f : x < 0f ? 0f : x;
		y = y > 1f ? 1f : y < 0f ? 0f : y;
		z = z > 1.089f ? 1.089f : z < 0f ? 0f : z;
		
		
		LABColor outColor = new LABColor(0f,0f,0f);
		//normalize by reference white
		x = x/xn;
		y = y/yn;
		z = z/zn;
		
		// Takes the cube root above 0.008856 and uses a linear segment below it. For example, y =
		// 0 gives 16/116, so L = 0, and pure white gives y = 1, so L = 100.
		x = x > 0.008856f ? Mathf.Pow(x,1f/3f) : (7.787f*x) + (16f/116f);
		y = y > 0.008856f ? Mathf.Pow(y,1f/3f) : (7.787f*y) + (16f/116f);
		z = z > 0.008856f ? Mathf.Pow(z,1f/3f) : (7.787f*z) + (16f/116f);
		
		outColor.l = (116f*y) - 16f;
		outColor.a = 500f*(x-y);
		outColor.b = 200f*(y-z);
		
		return outColor;
	}

	public static Color ToColor(LABColor lab){
		float var_y = ( lab.l + 16f ) / 116f;
		float var_x = lab.a / 500f + var_y;
		float var_z = var_y - lab.b / 200f;
		
		//reference white D65
		float xn = 0.9505f;
		float yn = 1f;
		float zn = 1.089f;
		float t = 0.20689656f; //6/29
		
		// Inverts the cube root: cubes above 6/29 and uses the linear segment, with slope 3·t²,
		// below it.
		float x = var_x > t ?  xn * (var_x * var_x * var_x) : ( var_x - 16f/116f ) * 3f * (t*t) * xn;
		float y = var_y > t ?  yn * (var_y * var_y * var_y) : ( var_y - 16f/116f ) * 3f * (t*t) * yn;
		float z = var_z > t ?  zn * (var_z * var_z * var_z) : ( var_z - 16f/116f ) * 3f * (t*t) * zn;
		
		//convert from xyz to rgb			
		float r = x *  3.241f - y * 1.5374f  - z * 0.4986f;
		float g = -x * 0.9692f + y * 1.876f  + z * 0.0416f;
		float b = x *  0.0556f - y * 0.204f  + z * 1.057f;
		
		// 0.41666666 is 1/2.4, which re-applies the sRGB curve.
		r = r <= 0.0031308f ?  12.92f * r : 1.055f * Mathf.Pow(r , 0.41666666f ) - 0.055f;
		g = g <= 0.0031308f ?  12.92f * g : 1.055f * Mathf.Pow(g , 0.41666666f ) - 0.055f;
		b = b <= 0.0031308f ?  12.92f * b : 1.055f * Mathf.Pow(b , 0.41666666f ) - 0.055f;
		
		// Clamp colors
		r = r < 0f ? 0f : r;
		g = g < 0f ? 0f : g;
		b = b < 0f ? 0f : b;
		
		return new Color(r, g, b);
	}

	public Color ToColor(){
		return ToColor(this);
	}
	
	public override string ToString(){
		return "L:" + l + " A:" + a + " B:" + b;
	}
	//Comparison
	public override bool Equals(object obj) {
		if(obj == null || this.GetType() != obj.GetType()) {
			return false;
		} 
		return this == (LABColor)obj;		
	}
	//Hashing
	public override int GetHashCode() {
		// XOR of the component hashes gives equal hashes for values that == treats as equal.
		return (this.l.GetHashCode() ^ this.a.GetHashCode()	^ this.b.GetHashCode());	        
	}
	
	//Operator overloading
	public static bool operator == (LABColor item1, LABColor item2) {
		// Exact float comparison, so colors produced by conversion or Lerp seldom compare equal.
		return (item1.l == item2.l && item1.a == item2.a && item1.b == item2.b);
	}

	public static bool operator != (LABColor item1, LABColor item2) {
		return (item1.l != item2.l || item1.a != item2.a ||	item1.b != item2.b);
	}
}
