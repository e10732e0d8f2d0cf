/*
 * Computes the greatest common divisor with recursive Euclid on absolute values, and the least
 * common multiple by dividing before multiplying. The LCM is 0 when either argument is zero.
 */
using System;

namespace melvania.sc.ScanLib
{

	public class GCD
	{
		public static int Gcd(int a, int b)
		{
			if(a < 0) a = -a;
			if(b < 0) b = -b;
			// Negating int.MinValue stays negative, and this check catches that case.
			if(a < 0 || b < 0)
				throw new Exception("Bad argument in GCD.Gcd()");
			return _Gcd(a, b);
		}

		private static int _Gcd(int a, int b){
			if(b == 0) return a;
			else return _Gcd(b, a % b);
		}

		public static int Lcm(int a, int b)
		{
			if(a == 0 || b == 0)
				return 0;
			// Dividing first keeps the intermediate small: Lcm(4, 6) = 4 / 2 * 6 = 12.
			return a/Gcd(a, b) * b;
		}

	}
}
