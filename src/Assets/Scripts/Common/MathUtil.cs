// The game's maths helpers: ray against a horizontal plane, signed 2D angles and 2D velocity from a heading.
using UnityEngine;

public static class MathUtil
{
	// Hits the horizontal plane through planePoint; false when the ray is parallel to it or points away.
	public static bool RayCastPlane(Ray ray, Vector3 planePoint, out RaycastHit hit)
	{
		hit = new RaycastHit();
		float denominator = ray.direction.y;
		if (Mathf.Abs(denominator) < 1e-6f)
			return false;
		float distance = (planePoint.y - ray.origin.y) / denominator;
		if (distance < 0f)
			return false;
		hit.point = ray.origin + ray.direction * distance;
		hit.normal = Vector3.up;
		hit.distance = distance;
		return true;
	}

	// Degrees to turn from one direction to the other, counter-clockwise positive.
	public static float SignedAngle2D(Vector2 from, Vector2 to)
	{
		return Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * Mathf.Rad2Deg;
	}

	// Velocity of the given speed along a heading in degrees (0 = +x, counter-clockwise).
	public static void Velocity2D(float speed, float headingDegrees, out Vector2 velocity)
	{
		float radians = headingDegrees * Mathf.Deg2Rad;
		velocity = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)) * speed;
	}
}
