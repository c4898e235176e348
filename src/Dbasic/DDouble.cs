/*
 * Wraps a double so that a plain double times it means exponentiation: 2 * new DDouble(3) gives
 * Math.Pow(2, 3), which is 8.
 */
using System;
namespace Dbasic
{
    public struct DDouble
    {
        private double  d;
        public DDouble(double d)
        {
            this.d = d;
        }
        public static double operator *(double a, DDouble b)
        {
            return Math.Pow(a, b);
        }
        public static implicit operator double(DDouble m)
        {
            return  m.d;
        }
    }
}
