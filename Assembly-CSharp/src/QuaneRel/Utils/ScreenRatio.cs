/*
 * Maps the current screen to the closest entry of two fixed resolution tables, one giving device
 * aliases and one giving size labels. Both lookups first put the screen in landscape form, with
 * the longer side as width. GetNearest then keeps only the entries whose aspect ratio matches
 * almost exactly and picks the one whose width is closest. If no ratio matches, it searches the
 * whole table instead. Results are cached in static fields and returned as the matched entry,
 * whose ToString gives its alias.
 */
using System;
using System.Linq;
using UnityEngine;

namespace QuaneRel.Utils
{
	public struct ScreenRatio
	{
		private const float TOLERANCE = 0.000001f;

		#region fields

		static readonly ScreenRatio[] AvailableRatios = new[]
		                                                {
			                                                new ScreenRatio(960,  640,  "iphone4"),
			                                                new ScreenRatio(1000, 640,  "iphone4s"),
			                                                new ScreenRatio(1024, 768,  "ipad"),
			                                                new ScreenRatio(1136, 640,  "iphone5"),
			                                                new ScreenRatio(1334, 750,  "iphone6"),
			                                                new ScreenRatio(1920, 1080, "iphone6s"),
			                                                new ScreenRatio(2048, 1536, "ipad_retina"),
			                                                new ScreenRatio(2208, 1242, "iphone6p"),
			                                                new ScreenRatio(2732, 2048, "ipad_pro"),
		                                                };

		static readonly ScreenRatio[] AvailableSize = new[]
		                                              {
			                                              new ScreenRatio(480,  320,  "480_320"),
			                                              new ScreenRatio(960,  640,  "960_640"),
			                                              new ScreenRatio(1024, 768,  "1024_768"),
			                                              new ScreenRatio(1136, 640,  "1136_640"),
			                                              new ScreenRatio(1280, 768,  "128_768"),
			                                              new ScreenRatio(1280, 800,  "1280_800"),
			                                              new ScreenRatio(1334, 750,  "1334_750"),
			                                              new ScreenRatio(1800, 1200, "1800_1200"),
			                                              new ScreenRatio(1920, 1080, "1920_1080"),
			                                              new ScreenRatio(2048, 1536, "2048_1536"),
			                                              new ScreenRatio(2208, 1242, "2208_1242"),
			                                              new ScreenRatio(2732, 2048, "2732_2048"),
		                                              };
		/// <summary>
		/// These hold the cached results for Current and CurrentSize; each starts as the default
		/// struct, with zero size and a null alias.
		/// </summary>
		static ScreenRatio _currentRatio;
		static ScreenRatio _currentSize;
		readonly int _width;
		readonly int _height;
		readonly float _ratio;
		readonly string _alias;

		#endregion

		#region constructors
		private ScreenRatio(int width, int height, string alias)
		{
			if (string.IsNullOrEmpty(alias))
			{
				throw new ArgumentNullException("alias");
			}

			_alias = alias;
			_width = width;
			_height = height;
			// Float division, so that 1136 by 640 gives 1.775 rather than 1.
			_ratio = (float)width / height;
		}
		#endregion

		public static ScreenRatio Current
		{
			get
			{
				// Orientation does not matter: a 1080 by 1920 portrait screen becomes width 1920,
				// height 1080.
				var width  = Math.Max(Screen.width, Screen.height);
				var height = Math.Min(Screen.width, Screen.height);

				// The cache hits only when the screen exactly matches the size of the previously
				// chosen entry; any other screen reruns GetNearest on every read.
				if (!_currentRatio.HasSame(width, height))
				{
					_currentRatio = GetNearest(width, height, AvailableRatios);
				}
				return _currentRatio;
			}
		}

		public static ScreenRatio CurrentSize
		{
			get
			{
				int width = Math.Max(Screen.width, Screen.height);
				int height = Math.Min(Screen.width, Screen.height);

				if (!_currentSize.HasSame(width, height))
				{
					_currentSize = GetNearest(width, height, AvailableSize);
				}
				return _currentSize;
			}
		}

		public bool HasSame(int width, int height)
		{
			return _width == width && _height == height;
		}

		public override string ToString()
		{
			return _alias;
		}

		/// <summary>
		/// Yields the stored width-to-height ratio, which is at least 1 for every table entry.
		/// </summary>
		public static explicit operator float(ScreenRatio value)
		{
			return value._ratio;
		}

		static ScreenRatio GetNearest(int width, int height, ScreenRatio[] availiableRatios)
		{
			var currentRatio = (float)width / height;
			// Ratios must match within TOLERANCE, which in practice means the same float: for 1280
			// by 720, only 1920 by 1080 is kept from AvailableRatios, since 1334 by 750 is off by
			// about 0.0009.
			var similarRatios = availiableRatios.Where(x => Math.Abs(x._ratio - currentRatio) < TOLERANCE).ToArray();

			if (similarRatios.Length == 0) // Если не нашлось ни одного подходящего, используем все доступные
			{
				// Example: 2436 by 1125 matches no ratio, so the whole table is searched, and 2208
				// (width off by 228) beats 2732 (off by 296).
				similarRatios = availiableRatios;
			}

			var result = _currentRatio;
			var minWidth = int.MaxValue;

			foreach (var ratio in similarRatios)
			{
				var widthDif = Math.Abs(ratio._width - width);

				// Only a strictly smaller difference replaces the result, so on a tie the earlier
				// table entry wins.
				if (minWidth <= widthDif)
				{
					continue;
				}

				minWidth = widthDif;
				result = ratio;
			}
			return result;
		}

		/// <summary>
		/// Formats the raw screen size as the longer side, an underscore, then the shorter side, so
		/// either orientation of a 1920 by 1080 screen gives 1920_1080.
		/// </summary>
		public static string ScreenSize()
		{
			return String.Format("{0}_{1}", Math.Max(Screen.width, Screen.height), Math.Min(Screen.width, Screen.height));
		}
	}
}
