/*
 * Builds and keeps a vertical stack of colored bands spanning a panel, where each band's depth,
 * width, wavy middle line and color come from the previous band plus a seeded Random, and writes
 * the whole stack to a space-separated string and back. Supply adds bands until the last band's
 * top edge lies below a requested depth, then stores a fresh seed so the next call continues the
 * sequence. ScrollAndReject moves every band up and drops those wholly above zero. Each new Layer
 * reads the tuning properties from its parent at construction, so those must be set before Supply
 * adds the layers they should affect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace MSU
{
	public class LayerSet
	{
		private const char SECTION_SPLITTER = ' ';
		public List<Layer> LayerList { get; private set; }
		private int PanelWidth;
		private int RandomSeed;
		public bool Available { get; private set; }
		public int LayerMiddlePointNum { get; set; } = 2;
		public int LayerWidthBase { get; set; } = 70;
		public int LayerWidthOption { get; set; } = 30;
		public int LayerDiffRadius { get; set; } = 15; // Must be less than half of LayerWidthBase
		public int LayerDiffDegMax { get; set; } = 90;
		public int LayerRedBase { get; set; } = 160;
		public int LayerRedOption { get; set; } = 64;
		public int LayerBlueBase { get; set; } = 96;
		public int LayerGreenBase { get; set; } = 96;
		public int LayerGreenBlueOption { get; set; } = 64;

		public LayerSet(int panelWidth, int depth, int randomSeed)
		{
			PanelWidth = panelWidth;
			RandomSeed = randomSeed;
			LayerList = new List<Layer>();
			// Supply uses the seed given here and then replaces RandomSeed with the next seed.
			Supply(depth);
			Available = true;
		}

		/// <summary>
		/// Expects panel width, seed, then one serialized Layer per section, so at least one layer
		/// is required. On any early return, Available stays false and LayerList is left
		/// unassigned.
		/// </summary>
		public LayerSet(string serialized)
		{
			Available = false;
			var args = serialized.Split(SECTION_SPLITTER);
			if(args.Length < 3) return;
			if(!int.TryParse(args[0], out var _PanelWidth)) return;
			PanelWidth = _PanelWidth;
			if(!int.TryParse(args[1], out var _RandomSeed)) return;
			RandomSeed = _RandomSeed;
			LayerList = args.Skip(2).Select(s => new Layer(s)).ToList();
			Available = 0 < PanelWidth && 0 <= RandomSeed
				&& LayerList.All(l => l.Available);
		}

		public string Serialize()
		{
			return string.Join(SECTION_SPLITTER.ToString(),
				new[] { PanelWidth.ToString(), RandomSeed.ToString() }.Concat(
				LayerList.Select(l => l.Serialize())));
		}

		/// <summary>
		/// Expand LayerSet to depth+
		/// </summary>
		public void Supply(int depth)
		{
			// Rebuilding Random from the stored seed makes the added layers reproducible from a
			// serialized set.
			var random = new System.Random(RandomSeed);
			while(true)
			{
				var lastlayer = LayerList.LastOrDefault();
				if(lastlayer != null)
				{
					int ldmind = lastlayer.Middles.Min(dl => dl.Y);
					// The last layer's top edge is Depth plus its smallest middle Y minus half its
					// width. With Depth 100, Width 80 and min Y -15 the edge is 45, so depth 50
					// adds another layer and depth 40 stops.
					if(depth < lastlayer.Depth + ldmind - lastlayer.Width / 2) break;
				}
				LayerList.Add(new Layer(this, random));
			}
			// Storing a new seed keeps the next Supply call from repeating the same random values.
			RandomSeed = random.Next();
		}

		/// <summary>
		/// Scroll LayerSet with scrollDepth
		/// And reject LayerSet out of frame
		/// </summary>
		public void ScrollAndReject(int scrollDepth)
		{
			// The depth is reduced inside the predicate, so every layer is shifted, including the
			// ones kept. A layer is removed once its bottom edge, Depth plus largest middle Y plus
			// half width, is at or above zero.
			LayerList.RemoveAll(layer => (layer.Depth -= scrollDepth) + layer.Middles.Max(p => p.Y) + layer.Width / 2 <= 0);
		}


		public class Layer
		{
			private const char SECTION_SPLITTER = ':';
			private const char POINT_SPLITTER = '_';
			private const char INTEGER_SPLITTER = ',';
			public int Depth { get; set; }
			public int Width { get; private set; }
			public Color LayerColor { get; private set; }
			public List<int> MiddleAngles { get; private set; }
			public List<Point> Middles { get; private set; }
			public bool Available { get; private set; }

			public Layer(LayerSet parent, System.Random random)
			{
				Layer lastlayer = parent.LayerList.LastOrDefault();
				//  Calculating origin params
				Width = parent.LayerWidthBase + random.Next(parent.LayerWidthOption);
				// The new layer overlaps the previous one. With last Depth 0, widths 80 and 90 and
				// radius 15, Depth is 0 + 85 - 22 = 63.
				Depth = lastlayer == null ? 0 : lastlayer.Depth + (lastlayer.Width + Width) / 2 - parent.LayerDiffRadius * 3 / 2;
				MiddleAngles = lastlayer == null
					? Enumerable.Repeat(0, parent.LayerMiddlePointNum).ToList()
					: lastlayer.MiddleAngles.Select(a => (a + random.Next(parent.LayerDiffDegMax)) % 360).ToList();
				Middles = MiddleAngles
					.Select((angle, idx) =>
				{
					var angler = angle * System.Math.PI / 180;
					return new Point(
						(int)(System.Math.Cos(angler) * parent.LayerDiffRadius) + parent.PanelWidth * (idx + 1) / (MiddleAngles.Count + 1),
						(int)(System.Math.Sin(angler) * parent.LayerDiffRadius));
				}).ToList();
				// The end points sit one layer width beyond each panel edge at Y 0, so the band
				// runs past both sides.
				Middles.Insert(0, new Point(-Width, 0));
				Middles.Add(new Point(parent.PanelWidth + Width, 0));
				//  Calculating color
				var greenblueDiff = random.Next(parent.LayerGreenBlueOption) - parent.LayerGreenBlueOption / 2;
				var layerR = random.Next(parent.LayerRedOption) + parent.LayerRedBase;
				var layerG = parent.LayerGreenBase + greenblueDiff;
				var layerB = parent.LayerBlueBase - greenblueDiff;
				LayerColor = Color.FromArgb(layerR, layerG, layerB);
				//  Finishing
				Available = true;
			}

			/// <summary>
			/// Reads five colon-separated sections: depth, positive width, R,G,B each 0 to 255,
			/// angles each 0 to 359, and underscore-separated x,y points. Any bad value returns
			/// early with Available false.
			/// </summary>
			public Layer(string serialized)
			{
				Available = false;
				var args = serialized.Split(SECTION_SPLITTER);
				if(args.Length != 5) return;
				if(!int.TryParse(args[0], out var _Depth)) return;
				if(!int.TryParse(args[1], out var _Width) || _Width <= 0) return;
				var rgbargs = args[2].Split(INTEGER_SPLITTER);
				if(rgbargs.Length != 3) return;
				// int.MinValue marks a bad entry. This works because valid values are never
				// negative.
				var rgbargi = rgbargs.Select(v => int.TryParse(v, out var _vi) && 0<=_vi && _vi<256 ? _vi : int.MinValue).ToArray();
				if(rgbargi.Any(vi => vi == int.MinValue)) return;
				var _MiddleAngles = args[3].Split(INTEGER_SPLITTER)
					.Select(ma => int.TryParse(ma, out var _mi) && 0 <= _mi && _mi < 360 ? _mi : int.MinValue).ToList();
				if(_MiddleAngles.Any(mi => mi == int.MinValue)) return;
				var middlargs = args[4].Split(POINT_SPLITTER).Select(mp =>
				{
					// A coordinate written as int.MinValue is treated as invalid here.
					var xyargs = mp.Split(INTEGER_SPLITTER).Select(xy => int.TryParse(xy, out var _xyi) ? _xyi : int.MinValue).ToArray();
					return xyargs.Length == 2
						? xyargs.Any(xyi => xyi == int.MinValue)
							? (Point?)null
							: new Point(xyargs[0], xyargs[1])
						: (Point?)null;
				}).ToList();
				if(middlargs.Any(mp => !mp.HasValue)) return;

				Depth = _Depth;
				Width = _Width;
				LayerColor = Color.FromArgb(rgbargi[0], rgbargi[1], rgbargi[2]);
				MiddleAngles = _MiddleAngles;
				// Every entry is known to have a value, so OfType only unwraps the nullable
				// points.
				Middles = middlargs.OfType<Point>().ToList();
				Available = true;
			}

			/// <summary>
			/// Writes the same layout that the string constructor reads, with the end points
			/// included in Middles.
			/// </summary>
			public string Serialize()
			{
				string intSplitter = INTEGER_SPLITTER.ToString();
				var serializedColor = string.Join(intSplitter, new[] { LayerColor.R, LayerColor.G, LayerColor.B });
				var serializedMiddlesAngle = string.Join(intSplitter, MiddleAngles);
				var serializedMiddles = string.Join(
					POINT_SPLITTER.ToString(),
					Middles.Select(mp => string.Join(intSplitter, new[] { mp.X, mp.Y})));
				return string.Join(SECTION_SPLITTER.ToString(),
					new[] { Depth.ToString(), Width.ToString(), serializedColor, serializedMiddlesAngle, serializedMiddles });
			}
		}
	}
}
