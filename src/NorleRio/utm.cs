/*
 * Converts between latitude/longitude in degrees and projected metre coordinates. FromLatLong
 * projects onto a UTM grid on an ellipsoid with equatorial radius 6378137 m. It picks the zone
 * from the longitude plus the Norway and Svalbard exceptions and the band letter through
 * UTMLetterDesignator, and returns a zone string such as "32V" that ToLatLong reads back.
 * ToLatLong inverts the projection with a series solution, taking the zone number and hemisphere
 * from that string. MetersToLatLon is separate: it inverts a spherical Mercator scaled by
 * OriginShift. All methods are static and share no state.
 */
namespace NorleRio
{
    using System;
    using System.Linq;

    public class utm
    {
        private const int EarthRadius = 6378137;
        /// <summary>
        /// Metres that map to 180 degrees in MetersToLatLon: X equal to this gives longitude 180,
        /// and Y equal to it gives latitude of about 85.05.
        /// </summary>
        private const double OriginShift = 20037508.342789244;

        /// <summary>
        /// Outputs northing before easting, the reverse of ToLatLong's utmX/utmY order, so callers
        /// must swap them when passing the results back.
        /// </summary>
        public static void FromLatLong(double Lat, double Long, out double UTMNorthing, out double UTMEasting, out string Zone)
        {
            double deg2rad = Math.PI / 180.0;
            double equatorialRadius = 6378137.0;
            double eccSquared = 0.00669438;
            double scaleFactor = 0.9996;
            // Wraps longitude by whole turns. For example, 190 gives 370 - 360 = 10, then 10 - 180
            // = -170. An input of 180 wraps to -180, which lands in zone 1.
            Long = (Long + 180.0) - (((int) ((Long + 180.0) / 360.0)) * 360);
            Long -= 180.0;
            double phi = Lat * deg2rad;
            double longRad = Long * deg2rad;
            // Zones are six degrees wide, counted from 180W; -170 gives 10/6 + 1 = 2.67, which
            // truncates to zone 2.
            int zoneNumber = ((int) (((Long + 180.0) / 6.0) + 1.0));
            // Standard UTM exception: zone 32 is widened over band V so that longitudes 3 to 12
            // leave zone 31.
            if ((((Lat >= 56.0) && (Lat < 64.0)) && (Long >= 3.0)) && (Long < 12.0))
            {
                zoneNumber = 32;
            }
            // In band X, zones 32, 34 and 36 are not used; their longitudes are folded into the
            // odd zones 31, 33, 35 and 37.
            if ((Lat >= 72.0) && (Lat < 84.0))
            {
                if ((Long >= 0.0) && (Long < 9.0))
                {
                    zoneNumber = 31;
                }
                else if ((Long >= 9.0) && (Long < 21.0))
                {
                    zoneNumber = 33;
                }
                else if ((Long >= 21.0) && (Long < 33.0))
                {
                    zoneNumber = 35;
                }
                else if ((Long >= 33.0) && (Long < 42.0))
                {
                    zoneNumber = 37;
                }
            }
            // Central meridian of the zone, first in degrees and then in radians; zone 32 gives
            // 31*6 - 180 + 3 = 9.
            double longOrigin = (((zoneNumber - 1) * 6) - 180) + 3;
            longOrigin *= deg2rad;
            Zone = zoneNumber.ToString() + UTMLetterDesignator(Lat).ToString();
            // Second eccentricity squared, prime-vertical radius of curvature at phi, tan squared,
            // and the longitude offset from the central meridian scaled by cos(phi), which the
            // series below expand in powers of.
            double eccPrimeSquared = eccSquared / (1.0 - eccSquared);
            double curvature = equatorialRadius / Math.Sqrt(1.0 - ((eccSquared * Math.Sin(phi)) * Math.Sin(phi)));
            double tanSquared = Math.Tan(phi) * Math.Tan(phi);
            double cosTerm = eccPrimeSquared * Math.Cos(phi) * Math.Cos(phi);
            double aTerm = Math.Cos(phi) * (longRad - longOrigin);
            // Meridian arc length from the equator to phi, as a series in eccentricity squared
            // with sin(2phi), sin(4phi) and sin(6phi) terms.
            double meridianArc = equatorialRadius * ((1.0 - (eccSquared / 4.0) - ((3.0 * eccSquared * eccSquared) / 64.0) - ((5.0 * eccSquared * eccSquared * eccSquared) / 256.0)) * phi
                - (((3.0 * eccSquared) / 8.0) + ((3.0 * eccSquared * eccSquared) / 32.0) + ((45.0 * eccSquared * eccSquared * eccSquared) / 1024.0)) * Math.Sin(2.0 * phi)
                + (((15.0 * eccSquared * eccSquared) / 256.0) + ((45.0 * eccSquared * eccSquared * eccSquared) / 1024.0)) * Math.Sin(4.0 * phi)
                - ((35.0 * eccSquared * eccSquared * eccSquared) / 3072.0) * Math.Sin(6.0 * phi));
            // Odd powers of aTerm up to the fifth, scaled by 0.9996 and shifted by 500000 m so the
            // central meridian sits at easting 500000.
            UTMEasting = (double) ((scaleFactor * curvature) * (aTerm + ((1.0 - tanSquared + cosTerm) * aTerm * aTerm * aTerm) / 6.0 + ((5.0 - (18.0 * tanSquared) + (tanSquared * tanSquared) + (72.0 * cosTerm) - (58.0 * eccPrimeSquared)) * aTerm * aTerm * aTerm * aTerm * aTerm) / 120.0) + 500000.0);
            // Adds the even powers of aTerm up to the sixth to the meridian arc; at the equator
            // the arc is zero.
            UTMNorthing = (double) (scaleFactor * (meridianArc + (curvature * Math.Tan(phi)) * ((aTerm * aTerm) / 2.0 + ((5.0 - tanSquared + (9.0 * cosTerm) + (4.0 * cosTerm * cosTerm)) * aTerm * aTerm * aTerm * aTerm) / 24.0 + ((61.0 - (58.0 * tanSquared) + (tanSquared * tanSquared) + (600.0 * cosTerm) - (330.0 * eccPrimeSquared)) * aTerm * aTerm * aTerm * aTerm * aTerm * aTerm) / 720.0)));
            // Southern latitudes get a 10000000 m offset so northings stay positive; ToLatLong
            // removes it for bands below 'N'.
            if (Lat < 0.0)
            {
                UTMNorthing += 10000000.0;
            }
        }

        /// <summary>
        /// Longitude is linear in X. Latitude undoes the Mercator stretch with 2*atan(exp(y)) -
        /// pi/2, where 57.2957... is 180/pi.
        /// </summary>
        public static void MetersToLatLon(double X, double Y, out double lat, out double lon)
        {
            lon = (X / OriginShift) * 180.0;
            lat = (Y / OriginShift) * 180.0;
            lat = 57.29577951308232 * ((2.0 * Math.Atan(Math.Exp((lat * 3.141592653589793) / 180.0))) - 1.5707963267948966);
        }

        private static char UTMLetterDesignator(double Lat)
        {
            char letter;
            if (((84.0 >= Lat) && ((Lat >= 72.0))))
            {
                letter = 'X';
            }
            else if (((72.0 > Lat) && ((Lat >= 64.0))))
            {
                letter = 'W';
            }
            else if (((64.0 > Lat) && ((Lat >= 56.0))))
            {
                letter = 'V';
            }
            else if (((56.0 > Lat) && ((Lat >= 48.0))))
            {
                letter = 'U';
            }
            else if (((48.0 > Lat) && ((Lat >= 40.0))))
            {
                letter = 'T';
            }
            else if (((40.0 > Lat) && ((Lat >= 32.0))))
            {
                letter = 'S';
            }
            else if (((32.0 > Lat) && ((Lat >= 24.0))))
            {
                letter = 'R';
            }
            else if (((24.0 > Lat) && ((Lat >= 16.0))))
            {
                letter = 'Q';
            }
            else if (((16.0 > Lat) && ((Lat >= 8.0))))
            {
                letter = 'P';
            }
            else if (((8.0 > Lat) && ((Lat >= 0.0))))
            {
                letter = 'N';
            }
            else if (((0.0 > Lat) && ((Lat >= -8.0))))
            {
                letter = 'M';
            }
            else if (((-8.0 > Lat) && ((Lat >= -16.0))))
            {
                letter = 'L';
            }
            else if (((-16.0 > Lat) && ((Lat >= -24.0))))
            {
                letter = 'K';
            }
            else if (((-24.0 > Lat) && ((Lat >= -32.0))))
            {
                letter = 'J';
            }
            else if (((-32.0 > Lat) && ((Lat >= -40.0))))
            {
                letter = 'H';
            }
            else if (((-40.0 > Lat) && ((Lat >= -48.0))))
            {
                letter = 'G';
            }
            else if (((-48.0 > Lat) && ((Lat >= -56.0))))
            {
                letter = 'F';
            }
            else if (((-56.0 > Lat) && ((Lat >= -64.0))))
            {
                letter = 'E';
            }
            else if (((-64.0 > Lat) && ((Lat >= -72.0))))
            {
                letter = 'D';
            }
            else if (((-72.0 > Lat) && ((Lat >= -80.0))))
            {
                letter = 'C';
            }
            else
            {
                letter = 'Z';
            }
            return letter;
        }

        /// <summary>
        /// Expects digits followed by one band letter, with utmX as easting and utmY as northing in
        /// metres, and returns degrees. An empty zone throws from Last, and non-numeric digits
        /// throw from int.Parse.
        /// </summary>
        public static void ToLatLong(double utmX, double utmY, string utmZone, out double latitude, out double longitude)
        {
            // Band letters from N upward lie north of the equator; any lowercase letter also
            // compares above 'N'.
            bool isNorthHemisphere = utmZone.Last() >= 'N';

            // Fixed offsets in degrees, added to the final latitude and longitude.
            var diflat = -0.0006628696687111111;
            var diflon = -0.0003868060578;

            // Drops the band letter, so "32V" gives zone 32.
            var zone = int.Parse(utmZone.Remove(utmZone.Length - 1));
            var c_sa = 6378137.000000;
            var c_sb = 6356752.314245;
            // Second eccentricity from the two semi-axes, and the polar radius of curvature a
            // squared over b.
            var e2 = System.Math.Pow((System.Math.Pow(c_sa, 2) - System.Math.Pow(c_sb, 2)), 0.5) / c_sb;
            var e2cuadrada = System.Math.Pow(e2, 2);
            var c = System.Math.Pow(c_sa, 2) / c_sb;
            // Removes the false easting and, for southern bands, the false northing that
            // FromLatLong adds.
            var x = utmX - 500000;
            var y = isNorthHemisphere ? utmY : utmY - 10000000;

            // Central meridian in degrees; zone 32 gives 32*6 - 183 = 9, matching FromLatLong's
            // longOrigin.
            var s = ((zone * 6.0) - 183.0);
            // First latitude estimate in radians, treating northing as arc length on a sphere of
            // the equatorial radius scaled by 0.9996.
            var lat =
                y / (c_sa * 0.9996);
            // Scaled radius of curvature at the estimate; a is the easting in units of it.
            var v = (c / System.Math.Pow(1 + (e2cuadrada * System.Math.Pow(System.Math.Cos(lat), 2)), 0.5)) * 0.9996;
            var a = x / v;
            // Series terms for the meridian arc at the estimate; Bm is the scaled arc there, and b
            // is the remaining northing in units of v.
            var a1 = System.Math.Sin(2 * lat);
            var a2 = a1 * System.Math.Pow((System.Math.Cos(lat)), 2);
            var j2 = lat + (a1 / 2.0);
            var j4 = ((3 * j2) + a2) / 4;
            var j6 = ((5 * j4) + System.Math.Pow(a2 * System.Math.Cos(lat), 2)) / 3;
            var alfa = (0.75) * e2cuadrada;
            var beta = (1.6666666666666667) * System.Math.Pow(alfa, 2);
            var gama = (1.2962962962962963) * System.Math.Pow(alfa, 3);
            var Bm = 0.9996 * c * (lat - alfa * j2 + beta * j4 - gama * j6);
            var b = (y - Bm) / v;
            var Epsi = ((e2cuadrada * System.Math.Pow(a, 2)) / 2) * System.Math.Pow((System.Math.Cos(lat)), 2);
            var Eps = a * (1 - (Epsi / 3));
            var nab = (b * (1 - Epsi)) + lat;
            // Hyperbolic sine of Eps. From it, delt is the longitude offset in radians from the
            // central meridian and tao an intermediate latitude.
            var senoheps = (System.Math.Exp(Eps) - System.Math.Exp(-Eps)) / 2;
            var delt = System.Math.Atan(senoheps / (System.Math.Cos(nab)));
            var tao = System.Math.Atan(System.Math.Cos(delt) * System.Math.Tan(nab));

            // Converts the offset to degrees and adds the central meridian s.
            longitude = ((delt * (180.0 / System.Math.PI)) + s) + diflon;
            // Corrects the estimate by (tao - lat) with an ellipsoid factor, then converts the
            // result to degrees.
            latitude = ((lat + ((1 + e2cuadrada * System.Math.Pow(System.Math.Cos(lat), 2) - 1.5 * e2cuadrada * System.Math.Sin(lat) * System.Math.Cos(lat) * (tao - lat)) * (tao - lat))) * (180 / System.Math.PI)) + diflat;
        }
    }
}
