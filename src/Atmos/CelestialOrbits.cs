/*
 * Computes a direction toward the sun from a date, a fraction of the day, latitude and longitude,
 * and returns simple rotation or position vectors for the sun light and moon from a time value.
 * Sun.GetPositions converts orbital elements to equatorial coordinates, then uses an hour angle to
 * get a horizon-relative direction. It writes that direction into the shared static positions
 * field and also sets altitude and orbitNormal. When SimulationMode is Simple it skips all of this
 * and returns positions as last written. GetRotation and Moon.GetPosition also keep their last
 * result in static fields.
 */
using System;
using UnityEngine;

namespace Atmos
{
public class CelestialOrbits : UnityEngine.Object
{
	public static Simulation SimulationMode;
	
	public enum Simulation
	{
		Accurate,
		Simple
	}
	
	public class Sun
	{
		public enum Phase {
			Night,
			AstronomicalTwilight,
			NauticalTwilight,
			CivilTwilight,
			Sunrise,
			Daylight,
			Sunset
		}

		public static Vector3 orbitNormal;

		public static float altitude;
		public static Vector3 rotation;

		public static Vector3 GetRotation (float t, float longitude)
		{
			// Keeps the light's current x Euler angle and places t in the y component.
			rotation = new Vector3(DirectionalLightController.Sun.transform.localEulerAngles.x, t, 0);
			
			return rotation;
		}

		public static Positions GetPositions(DateTime dt, float t, float latitude, float longitude)
		{
			if (SimulationMode != Simulation.Simple)
			{
				// Day count from a fixed epoch using integer arithmetic: (Month + 9) / 12 is 1
				// only for months 3 to 12, and 275 * Month / 9 truncates, so Month 3 gives 91. The
				// next line adds only whole hours, so minutes and seconds are dropped.
				float d = 367 * dt.Year - 7 * (dt.Year + (dt.Month + 9) / 12) / 4 + 275 * dt.Month / 9 +
				          dt.Day - 730530;
				d += dt.Hour / 24.0f;
				float oblecl = 23.4393f - 3.563E-7f * d;
				float rad = 0.0174532925f;
				float oblecl_rad = rad * oblecl;
				float cosOblecl = Mathf.Cos(oblecl_rad);
				float sinOblecl = Mathf.Sin(oblecl_rad);
				float w, e, M;
				// Sun Positioning
				w = 282.9404f + 4.70935E-5f * d; // Longitude of perihelion ~282.9404 + 4.70935E-5 * d  ( Sun: 282.9404 + 4.70935E-5 * d )
				e = 0.016709f - 1.151E-09f * d; // Eccentricity ~0.016709 - 1.151E-09 * d    ( Sun: 0.016709 - 1.151E-09 * d )
				M = 356.047f + 0.98560023f * d; //Mean anomaly ~356.047 + 0.9856002585 * d   ( Sun: 356.0470 + 0.9856002585 * d )
				float m_rad = rad * M; // Mean anomaly in radians
				float sinM = Mathf.Sin(m_rad);
				float cosM = Mathf.Cos(m_rad);
				// A first-order solution of Kepler's equation in radians, close enough because e
				// is about 0.0167.
				float E = m_rad + e * sinM * (1.0f + e * cosM); // Eccentric anomaly
				float sinE = Mathf.Sin(E);
				float cosE = Mathf.Cos(E);
				float xv = cosE - e;
				float yv = Mathf.Sqrt(1.0f - e * e) * sinE;
				float v = (Mathf.Rad2Deg * Mathf.Atan2(yv, xv));
				float r = Mathf.Sqrt(xv * xv + yv * yv);
				float w_rad = rad * (v + w); // The Sun's true longitude (lon)
				float sinW = Mathf.Sin(w_rad);
				float cosW = Mathf.Cos(w_rad);
				float a1 = r * cosW;
				float b1 = r * sinW;
				//Sun's ecliptic rectangular coordinates
				float xs = a1;
				float ys = b1 * cosOblecl;
				float zs = b1 * sinOblecl;
				// Sun's rectangular coordinates to RA and Dec
				float xasc, yasc;
				xasc = xs;
				yasc = ys;
				float RA;
				RA = Mathf.Atan2(yasc, xasc);
				float Dec = Mathf.Atan2(zs, Mathf.Sqrt(xasc * xasc + yasc * yasc));
				float decSin = Mathf.Sin(Dec);
				float decCos = Mathf.Cos(Dec);
				// GST = Hour angle, or LST
				float angle = v + w + 180.0f;
				float UT = 15.0f * ( t * 24.0f ); 
				float GST = angle + UT;
				// Local Time
				float lt_rad = rad * (GST + longitude) - RA;
				float lt_sin = Mathf.Sin(lt_rad);
				float lt_cos = Mathf.Cos(lt_rad);
				// Calculate the X, Y and Z coords
				float rho = lt_cos * decCos;
				float ru = decSin;
				float rg = ( lt_sin * decCos );
				float phi = rad * latitude;
				float phi_sin = Mathf.Sin(phi);
				float phi_cos = Mathf.Cos(phi);
				// Rotates the hour-angle/declination vector by latitude into the horizon frame.
				// Example: latitude 0, hour angle 0 and declination 0 give rho 1 and ru 0, so rz =
				// 1, elevation is 90 degrees, and sunPosition ends as (0, 6000, 0).
				float rx = ( rho * phi_sin ) - ( ru * phi_cos );
				float rz = rho * phi_cos + ru * phi_sin;
				// Azimuth from North
				float Azimuth = Mathf.Atan2(rg, rx) + rad * 180;
				// Elevation above horizon
				float Elevation = Mathf.Asin(rz);
				float zenith = 90.0f * rad - Elevation;
				// Set the vector with altitude and azimuth
				positions.sunPosition.x = Mathf.Sin(zenith) *  Mathf.Sin(Azimuth);
				positions.sunPosition.y = Mathf.Cos(zenith);
				positions.sunPosition.z = Mathf.Sin(zenith) * Mathf.Cos(Azimuth);

				// Latitude is stored in degrees in z, while altitude holds the elevation in
				// radians.
				orbitNormal = new Vector3(0,0,latitude);
				altitude = Elevation;

				positions.sunPosition *= 6000;
			}

			// In Simple mode this returns whatever the last Accurate call stored, or zero vectors
			// if none has run.
			return positions;
		}
	}

	public class Moon
	{
		public enum Phase
		{
			NewMoon,
			WaxingCrescent,
			FirstQuarter,
			WaxingGibbous,
			FullMoon,
			WaningGibbous,
			LastQuarter,
			WaningCrescent
		}

		private static float angle;
		private static Vector3 position;

		public static Vector3 GetPosition (float t)
		{
			// t = 0.25 gives angle 180 and the vector (180, 0.25, 0).
			angle = t * 360.0f + 90;
			position = new Vector3(angle, t, 0);
			return position;
		}
	}

	public static Positions positions;
	public struct Positions
	{
		public Vector3 sunPosition;
		public Vector3 moonPosition;
	}
}
}
