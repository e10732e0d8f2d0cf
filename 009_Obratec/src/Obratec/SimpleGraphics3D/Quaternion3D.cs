/*
 * Builds rotation quaternions between two directions; all members are static.
 */
using System;
using Microsoft.DirectX;

namespace Obratec.SimpleGraphics3D
{
	public class Quaternion3D
	{
		public Quaternion3D()
		{
		}
        
		public static Quaternion RotateQuternion(Vector3 fromVector, Vector3 toVector)
		{
			fromVector.Normalize();
			toVector.Normalize();

            // For unit vectors, (cross, dot) is a unit quaternion that rotates by twice the angle
            // between them.
            Vector3 cVec = Vector3.Cross(fromVector,toVector);
            return new Quaternion(cVec.X,cVec.Y,cVec.Z,Vector3.Dot(fromVector,toVector));
		}

		public static Quaternion RotateArcball(Vector3 fromVector, Vector3 toVector)
		{
            Vector3 vFrom = Vector3.Normalize(fromVector);
            Vector3 vTo = Vector3.Normalize(toVector);
			Vector3 vWork = Vector3.Add(vFrom,vTo);
			vWork = Vector3.Normalize(vWork);
			// Rotating to the halfway vector yields the full turn: from X to Y the halfway is
			// (1,1,0)/√2, giving (0, 0, 0.707, 0.707), 90 degrees about Z.
			return RotateQuternion(vFrom, vWork);
		}
    }
}
