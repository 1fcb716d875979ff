/*
 * Extension helpers for Unity vectors and quaternions. They map 3D positions to 2D ground-plane
 * coordinates (x and z) and back, convert between a 2D local frame and global space, and project
 * and rotate 2D vectors. They also clamp, sanitize or check components. The methods share no state
 * and can be called in any order.
 */
using UnityEngine;

public static class VectorUtils {

	public static Vector2 xz(this Vector3 vec){
		return new Vector2(vec.x, vec.z);
	}
	
	public static Vector3 to3D(this Vector2 vec, float height = 0){
		return new Vector3(vec.x, height, vec.y);
	}
	
	/// <summary>
	/// Axes are normalized here but not in ToGlobalCoordinates. The two invert each other only for
	/// unit axes: with xAxis (2,0), yAxis (0,1) and origin zero, (4,3) maps to (4,3), which maps
	/// back to (8,3).
	/// </summary>
	public static Vector2 ToLocalCoordinates(this Vector2 vec, Vector2 xAxis, Vector2 yAxis, Vector2 origin){
		Vector2 o = vec - origin;
		return new Vector2(Vector2.Dot(xAxis.normalized, o), Vector2.Dot(yAxis.normalized, o));
	}
	
	public static Vector2 ToGlobalCoordinates(this Vector2 vec, Vector2 xAxis, Vector2 yAxis, Vector2 origin){
		return vec.x * xAxis + vec.y * yAxis + origin;
	}
	
	/// <summary>
	/// Other is used as given, so the split is a true projection only when it has unit length; e.g.
	/// vec (3,4), other (1,0) gives parallel (3,0) and perpendicular (0,4).
	/// </summary>
	public static void GetParallelAndPerpendicular(this Vector2 vec, Vector2 other, out Vector2 parallel, out Vector2 perpendicular){
		parallel = Vector2.Dot(other, vec) * other;
		perpendicular = vec - parallel;
	}
	
	/// <summary>
	/// Angle is in degrees and turns counter-clockwise; the two vectors are the rows of the
	/// rotation matrix. At 90 degrees, (1,0) becomes (0,1).
	/// </summary>
	public static Vector2 Rotate(this Vector2 vec, float angle){
		angle *= Mathf.Deg2Rad;
		float x = Mathf.Cos(angle);
		float y = Mathf.Sin(angle);
		Vector2 rotation1 = new Vector2(x, -y);
		Vector2 rotation2 = new Vector2(y, x);
		return new Vector2(Vector2.Dot(rotation1, vec), Vector2.Dot(rotation2, vec));
	}
	
	public static Vector3 ClampAxis(this Vector3 target, float min = -1f, float max = 1f){
		target.x = Mathf.Clamp(target.x, min, max);
		target.y = Mathf.Clamp(target.y, min, max);
		target.z = Mathf.Clamp(target.z, min, max);

		return target;
	}
	
	/// <summary>
	/// Both NaN and infinite components are replaced, each one independently.
	/// </summary>
	public static Vector3 ClampNaN(this Vector3 target, float replacementValue = 0f){
		if(float.IsNaN(target.x) || float.IsInfinity(target.x))
			target.x = replacementValue;
		if(float.IsNaN(target.y) || float.IsInfinity(target.y))
			target.y = replacementValue;
		if(float.IsNaN(target.z) || float.IsInfinity(target.z))
			target.z = replacementValue;

		return target;
	}
	
	public static Quaternion ClampNaN(this Quaternion target, float replacementValue = 0f){
		if(float.IsNaN(target.x) || float.IsInfinity(target.x))
			target.x = replacementValue;
		if(float.IsNaN(target.y) || float.IsInfinity(target.y))
			target.y = replacementValue;
		if(float.IsNaN(target.z) || float.IsInfinity(target.z))
			target.z = replacementValue;
		if(float.IsNaN(target.w) || float.IsInfinity(target.w))
			target.w = replacementValue;

		return target;
	}

	
	/// <summary>
	/// Infinite components also count as NaN here.
	/// </summary>
	public static bool isNaN(this Quaternion target){
		if(float.IsNaN(target.x) || float.IsInfinity(target.x))
			return true;
		if(float.IsNaN(target.y) || float.IsInfinity(target.y))
			return true;
		if(float.IsNaN(target.z) || float.IsInfinity(target.z))
			return true;
		if(float.IsNaN(target.w) || float.IsInfinity(target.w))
			return true;
		
		return false;
	}

	public static bool isNaN(this Vector3 target){
		if(float.IsNaN(target.x) || float.IsInfinity(target.x))
			return true;
		if(float.IsNaN(target.y) || float.IsInfinity(target.y))
			return true;
		if(float.IsNaN(target.z) || float.IsInfinity(target.z))
			return true;

		return false;
	}
	
	/// <summary>
	/// Bounds are inclusive. A NaN component passes, since every comparison with NaN is false.
	/// </summary>
	public static bool isClamped(this Vector3 target, float min = -1f, float max = 1f){
		if(target.x > max || target.x < min)
			return false;
		if(target.y > max || target.y < min)
			return false;
		if(target.z > max || target.z < min)
			return false;
		
		return true;
	}


}
