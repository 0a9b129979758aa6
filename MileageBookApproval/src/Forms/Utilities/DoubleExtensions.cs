/*
 * Converts degrees to radians by multiplying by pi over 180, so 180.0 gives pi.
 */
using System;
namespace MileageBook.Approval.Forms.Utilities
{
    public static class DoubleExtensions
    {
        public static double ToRadians(this double value)
        {
            return value * Math.PI / 180;
        }

    }
}
