using System;

namespace NorleRio
{
    // A structure to store a TIFF rational number (numerator and denominator) as
    //   two signed LONG (4-byte) integers
    public class Rational
    {
        public int _num;
        public int _denom;
        public Byte[] bytes;
        public Rational(int _Num, int _Denom)
        {
            _num = _Num;
            _denom = _Denom;
            // Numerator goes in bytes 0 to 3 and denominator in bytes 4 to 7, in the machine's
            // byte order as BitConverter uses it.
            bytes = new Byte[8];
            System.BitConverter.GetBytes(_num).CopyTo(bytes, 0);
            System.BitConverter.GetBytes(_denom).CopyTo(bytes, 4);
        }

        /// <summary>
        /// Needs at least 8 bytes. The bytes field is not set by this constructor.
        /// </summary>
        public Rational(Byte[] _bytes)
        {
            Byte[] num = new Byte[4];
            Byte[] denom = new Byte[4];

            Array.Copy(_bytes, 0, num, 0, 4);
            Array.Copy(_bytes, 4, denom, 0, 4);

            _num = BitConverter.ToInt32(num, 0);
            _denom = BitConverter.ToInt32(denom, 0);
        }
        public double ToDouble()
        {
            // Rounded to 5 decimals, so 1/3 gives 0.33333. A zero denominator gives infinity or
            // NaN, not an exception.
            return Math.Round((Convert.ToDouble(this._num) / Convert.ToDouble(this._denom)), 5);
        }
    }

    // A structure to store a GPS coordinate as three rational numbers, indicating
    //   degrees, minutes and seconds respectively (in that order)
    public class GPSRational
    {
        public Rational _degrees;
        public Rational _minutes;
        public Rational _seconds;
        public Byte[] bytes;

        private double angleInDegrees;
        public GPSRational(double angleInDeg)
        {
            // Angle in decimal degrees i.e. 127.53253 - sign indicates which region of the world
            // Unsigned GPS coordinate values are valid, with sign meaning the following
            //  Latitude:  Positive == North, Negative == South
            //  Longitude: Positive == East, Negative == West
            double normalizedAngleDeg;
            // The sign is dropped here, so the hemisphere has to be kept by the caller.
            normalizedAngleDeg = Math.Abs(angleInDeg);

            int deg = (int)normalizedAngleDeg;
            double fractional = normalizedAngleDeg - deg;
            // Example for 127.53253: deg 127, fractional 0.53253, minutes = (int)31.95 = 31.
            int minutes = (int)(fractional * 60);
            // Rounds to whole seconds: (0.53253 - 31/60) * 3600 = 57.1, plus 0.5 gives 57. A
            // result of 60 is carried into minutes, and 60 minutes into degrees.
            int seconds = (int)(((fractional - (minutes / 60.0)) * 3600) + 0.5);
            if (seconds == 60) { seconds = 0; minutes++; }
            if (minutes == 60) { minutes = 0; deg++; }
            int denom = 1;

            _degrees = new Rational(deg, denom);
            _minutes = new Rational(minutes, denom);
            _seconds = new Rational(seconds, denom);

            // Recomputed from the rounded parts, so this can differ from the input by up to half a
            // second.
            angleInDegrees = _degrees.ToDouble() + (_minutes.ToDouble()/60.0) + _seconds.ToDouble()/3600.0;

            // Three 8-byte rationals in the order degrees, minutes, seconds, each with a
            // denominator of 1.
            bytes = new Byte[24];

            BitConverter.GetBytes(deg).CopyTo(bytes, 0);
            BitConverter.GetBytes(denom).CopyTo(bytes, 4);
            BitConverter.GetBytes(minutes).CopyTo(bytes, 8);
            BitConverter.GetBytes(denom).CopyTo(bytes, 12);
            BitConverter.GetBytes(seconds).CopyTo(bytes, 16);
            BitConverter.GetBytes(denom).CopyTo(bytes, 20);
        }

        /// <summary>
        /// The input must be exactly 24 bytes. Shorter input fails in Array.Copy, and longer input
        /// fails in CopyTo.
        /// </summary>
        public GPSRational(Byte[] _bytes)
        {
            Byte[] deg = new Byte[8];
            Byte[] min = new Byte[8];
            Byte[] sec = new Byte[8];

            Array.Copy(_bytes, 0, deg, 0, 8);
            Array.Copy(_bytes, 8, min, 0, 8);
            Array.Copy(_bytes, 16, sec, 0, 8);

            _degrees = new Rational(deg);
            _minutes = new Rational(min);
            _seconds = new Rational(sec);

            angleInDegrees = _degrees.ToDouble() + _minutes.ToDouble()/60.0 + _seconds.ToDouble()/3600.0;
            bytes = new Byte[24];
            _bytes.CopyTo(bytes, 0);
        }
    }

}
