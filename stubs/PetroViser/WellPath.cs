// Stand-in for PetroViser.Well.Path (PetroViser's well trajectory library, not served here): a well
// path from survey stations by the minimum-curvature method, as Smb2CrsHelper.GetWellPath and the
// Get*Intensity helpers use it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PetroViser.Well.Path
{
	public enum PolyLineCalcMode
	{
		МетодМинимальнойКривизны,
	}

	/// <summary>A survey station: coordinates (filled by Calc), azimuth and zenith in degrees, measured depth.</summary>
	public class PathPoint
	{
		public PathPoint(double x, double y, double z, double azimuth, double zenith, double depth)
		{
			X = x;
			Y = y;
			Z = z;
			Azimuth = azimuth;
			Zenith = zenith;
			Depth = depth;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
		public double Azimuth { get; set; }
		public double Zenith { get; set; }
		public double Depth { get; set; }
	}

	public class PolyLine
	{
		public PolyLineCalcMode CalcMode { get; set; }
		public List<PathPoint> Points { get; } = new List<PathPoint>();

		public void SortByDepth()
		{
			Points.Sort((a, b) => a.Depth.CompareTo(b.Depth));
		}
	}

	/// <summary>The rate of curvature (dogleg severity) at a point, degrees per 10 m.</summary>
	public class PathPointInfo
	{
		public double Rate { get; set; }
	}

	public class WellPath
	{
		private const double RateLength = 10;
		private PathPoint[] _points = new PathPoint[0];

		public List<PolyLine> Sections { get; } = new List<PolyLine>();

		/// <summary>Coordinates of every station from the previous one by the minimum-curvature method.</summary>
		public void Calc()
		{
			_points = Sections.SelectMany(f => f.Points).OrderBy(f => f.Depth).ToArray();
			for (var i = 1; i < _points.Length; i++)
			{
				var a = _points[i - 1];
				var b = _points[i];
				var dl = Dogleg(a, b);
				var rf = dl < 1e-12 ? 1 : 2 / dl * Math.Tan(dl / 2);
				var md = (b.Depth - a.Depth) / 2 * rf;
				b.X = a.X + md * (Math.Sin(Rad(a.Zenith)) * Math.Cos(Rad(a.Azimuth)) + Math.Sin(Rad(b.Zenith)) * Math.Cos(Rad(b.Azimuth)));
				b.Y = a.Y + md * (Math.Sin(Rad(a.Zenith)) * Math.Sin(Rad(a.Azimuth)) + Math.Sin(Rad(b.Zenith)) * Math.Sin(Rad(b.Azimuth)));
				b.Z = a.Z + md * (Math.Cos(Rad(a.Zenith)) + Math.Cos(Rad(b.Zenith)));
			}
		}

		/// <summary>The path parameter of a measured depth: the measured depth itself.</summary>
		public double GetT(double depth)
		{
			return depth;
		}

		/// <summary>The curvature of the interval between the stations around t; null outside the stations.</summary>
		public PathPointInfo GetPointInfo(double t)
		{
			for (var i = 1; i < _points.Length; i++)
			{
				var a = _points[i - 1];
				var b = _points[i];
				if (t < a.Depth || t > b.Depth || b.Depth <= a.Depth)
					continue;
				return new PathPointInfo { Rate = Dogleg(a, b) * 180 / Math.PI / (b.Depth - a.Depth) * RateLength };
			}
			return null;
		}

		private static double Dogleg(PathPoint a, PathPoint b)
		{
			var cos = Math.Cos(Rad(b.Zenith - a.Zenith)) - Math.Sin(Rad(a.Zenith)) * Math.Sin(Rad(b.Zenith)) * (1 - Math.Cos(Rad(b.Azimuth - a.Azimuth)));
			return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
		}

		private static double Rad(double degrees)
		{
			return degrees * Math.PI / 180;
		}
	}
}
