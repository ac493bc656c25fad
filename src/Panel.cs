/*
 * Holds a minesweeper-style board as a growing list of rows, where each cell records whether it
 * has a mine and whether it is opened. GenerateRows appends rows from a seeded random source. It
 * then plays the new rows forward on a copy, using deductions from the real mine layout, and
 * retries the rows until the copy can be solved. Cell indexing, the neighbour enumerators and
 * OpenCell/FindEasyClue are shared by both the generator and the solving simulation. Serialize and
 * Deserialize pack the score, both seeds and every cell's two flags into bits, then AES-encrypt
 * them and encode the result as Base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Security.Cryptography;

namespace MSU {
	public class Panel {
		/// <summary>
		/// The top TOP_BLIND rows and bottom BOTTOM_BLIND rows are left out when EnumHulls looks
		/// for clue cells.
		/// </summary>
		public const int TOP_BLIND = 1;
		public const int BOTTOM_BLIND = 1;
		public const int BOTTOM_MARGIN = 2;
		public const int INITIAL_MARGIN = BOTTOM_MARGIN;
		/// <summary>
		/// Mines are drawn as if from an urn: each run of 36 consecutive cells holds at most 7
		/// mines, and exactly 7 when no cell is excluded.
		/// </summary>
		private const int MINE_RATE_DEN = 36;
		private const int MINE_RATE_NUM = 7;
		private const double BRUTE_FORCE_MIN_RATE = 0.04;
		/// <summary>
		/// Used as a divisor for the mine-removal threshold in AddRow, and by DumpPanel to print
		/// the last digit of each coordinate.
		/// </summary>
		private const int AFTER_ADD_DELETE_RATE = 10;
		public int SMART_SEARCH_HARD_LIMIT { get; set; } = 500;
		public int SMART_SEARCH_EASY_LIMIT { get; set; } = 500;
		private const int SCROLL_MARGIN = 2;
		/// <summary>
		/// Added to the visible top when AddRow checks how high a chain of residue mines may reach.
		/// </summary>
		private const int RESIDUE_MARGIN = 3;

		/// <summary>
		/// Serialize and Deserialize both take their key and IV from these arrays, so a saved
		/// string only loads where the same bytes are used.
		/// </summary>
		private static byte[] AES_IV = { 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, };
		private static byte[] AES_KEY = { 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, 000, };
		private const char S_1 = '1';
		private const char S_0 = '0';
		/// <summary>
		/// The indexer returns this single shared instance for every out-of-range position.
		/// </summary>
		private static Cell NullCell = new Cell(false, false);

		private List<Cell[]> CellArray = null;
		/// <summary>
		/// The urn counters for mine placement. They carry over across rows and GenerateRows calls,
		/// are not rolled back when an attempt is discarded, and only Clear resets them.
		/// </summary>
		private int MineRandomDen = 0;
		private int MineRandomNum = 0;
		/// <summary>
		/// The master seed only changes through the RandomSeed setter, ProceedRandom or
		/// Deserialize. The current seed advances on each GenerateRows call, so repeated calls give
		/// different rows that can still be reproduced from the master seed.
		/// </summary>
		private int MasterRandomSeed = 0;
		private int CurrentRandomSeed = 0;

		public int Width { get; private set; }
		public int Height { get; private set; }
		public int TrueHeight { get { return CellArray.Count; } }
		public Level PanelLevel { get; private set; }
		public int Score { get; set; } = 0;
		public int RandomSeed { get { return MasterRandomSeed; } set { MasterRandomSeed = CurrentRandomSeed = value; } }
		/// <summary>
		/// Returns false only for the state AddRow builds at the start: score 0, more than three
		/// rows, the first three rows all opened with no mines, and no opened cell in the border
		/// row at index 3.
		/// </summary>
		public bool AnyOpened {
			get {
				if (0 < Score) return true;
				const int skip = 3;
				if (CellArray.Count <= skip) return true;
				if (CellArray.Take(skip).Any(row => row.Any(c => c.Mine || !c.Opened))) return true;
				if (CellArray[skip].Any(c => c.Opened)) return true;
				return false;
			}
		}
		
		public Cell this[Point pos] { get { return this[pos.X, pos.Y]; } set { this[pos.X, pos.Y] = value; } }
		public Cell this[int x, int y] {
			get {
				// Reads outside the board return NullCell, and writes outside it are ignored, so
				// callers can probe neighbours without checking bounds.
				if (!InRange(x, y)) return NullCell;
				return CellArray[y][x];
			}
			set {
				if (InRange(x, y)) CellArray[y][x] = value;
			}
		}

		public Panel(int width, int height, Level level) {
			Clear(width, height);
			this.PanelLevel = level;
			MasterRandomSeed = CurrentRandomSeed = new Random().Next();
		}
		/// <summary>
		/// Copies each cell through new Cell(c), so the shadow panel in AddRow can open cells
		/// without touching this board's rows.
		/// </summary>
		public Panel(Panel source) {
			this.Width = source.Width;
			this.Height = source.Height;
			this.PanelLevel = source.PanelLevel;
			this.Score = source.Score;
			this.MasterRandomSeed = source.MasterRandomSeed;
			this.CurrentRandomSeed = source.CurrentRandomSeed;
			this.CellArray = source.CellArray.Select(r => r.Select(c => new Cell(c)).ToArray()).ToList();
		}

		public void Clear(int width, int height) {
			this.Width = width;
			this.Height = height;
			Clear();
		}
		public void Clear(Level level) {
			PanelLevel = level;
			Clear();
		}
		/// <summary>
		/// Empties the rows and resets the score and mine-rate counters. Both seeds keep their
		/// values.
		/// </summary>
		public void Clear() {
			CellArray = new List<Cell[]>();
			MineRandomNum = MineRandomDen = Score = 0;
		}
		/// <summary>
		/// Copies only the Mine and Opened flags for this panel's own positions. AddRow uses it to
		/// resync its shadow copy after mines are removed from the real board.
		/// </summary>
		public void Recycle(Panel source) {
			foreach (Point pos in EnumPos(0, 0)) {
				this[pos].Mine = source[pos].Mine;
				this[pos].Opened = source[pos].Opened;
			}
		}

		/// <summary>
		/// Packs the data as 31 low bits each of Score, MasterRandomSeed and CurrentRandomSeed
		/// (least significant bit first), then Mine and Opened for every cell row by row. Every row
		/// in CellArray is written, not just the visible ones.
		/// </summary>
		public string Serialize() {
			Queue<bool> bitQueue = new Queue<bool>();
			Action<int> addQueueInt = value => {
				int v = value;
				foreach (var i in Enumerable.Range(0, 31)) {
					bitQueue.Enqueue(v % 2 == 1);
					v /= 2;
				}
			};

			addQueueInt(Score);
			addQueueInt(MasterRandomSeed);
			addQueueInt(CurrentRandomSeed);
			foreach (var row in CellArray) foreach (var cell in row) {
				bitQueue.Enqueue(cell.Mine);
				bitQueue.Enqueue(cell.Opened);
			}

			// Packs eight bits per byte, least significant bit first, and leaves the last byte's
			// unused high bits at zero. For example, 93 header bits plus a 10×13 board (260 bits)
			// make 353 bits, which gives 45 bytes.
			var list = new List<byte>();
			while (bitQueue.Any()) {
				byte b = 0;
				byte d = 1;
				while (bitQueue.Any()) {
					if (bitQueue.Dequeue()) b += d;
					if (d == 128) break;
					d *= 2;
				}
				list.Add(b);
			}

			// PKCS7 pads the plaintext to a whole 16-byte block, so the 45 bytes above become 48
			// bytes of ciphertext before Base64 encoding.
			using (var aes = MakeAes())
			using (ICryptoTransform encryptor = aes.CreateEncryptor()) {
				return Convert.ToBase64String(encryptor.TransformFinalBlock(list.ToArray(), 0, list.Count));
			}
		}
		/// <summary>
		/// Width and Height must already match the saved board, because the row count and row
		/// length are taken from the current panel. Score is set to 0 up front, so every failure
		/// path leaves it cleared.
		/// </summary>
		public bool Deserialize(string serialized) {
			Score = 0;
			if (string.IsNullOrEmpty(serialized)) return false;
			byte[] cipherText;
			try { cipherText = Convert.FromBase64String(serialized); } catch (FormatException) { return false; }
			byte[] plain;
			// A ciphertext that is valid Base64 but fails to decrypt or unpad is rejected too; Mono
			// throws ArgumentException for a length that is not a whole number of blocks.
			try { using (var aes = MakeAes()) using (ICryptoTransform decrypt = aes.CreateDecryptor()) plain = decrypt.TransformFinalBlock(cipherText, 0, cipherText.Length); }
			catch (CryptographicException) { return false; } catch (ArgumentException) { return false; }
			Queue<bool> bitQueue = new Queue<bool>();
			foreach (var b in plain) {
				byte value = b;
				foreach (var i in Enumerable.Range(0, 8)) {
					bitQueue.Enqueue(value % 2 == 1);
					value /= 2;
				}

			}

			// Reads back the 31-bit little-endian integers, and returns 0 if the bits run out.
			Func<int> dequeueInt = () => {
				int v = 0;
				int d = 1;
				foreach (var i in Enumerable.Range(0, 31)) {
					if (!bitQueue.Any()) return 0;
					if (bitQueue.Dequeue()) v += d;
					d *= 2;
				}
				return v;
			};

			this.Score = dequeueInt();
			this.MasterRandomSeed = dequeueInt();
			this.CurrentRandomSeed = dequeueInt();

			// Only the first 1 + Height + 2 rows are restored, and any later saved rows are
			// ignored. If there are too few bits, Score and both seeds have already been
			// overwritten but CellArray is left unchanged.
			int loadLine = 1 + Height + 2;
			if (bitQueue.Count <= Width * 2 * loadLine) return false;
			var list = new List<Cell[]>();
			foreach(var y in Enumerable.Range(0, loadLine)) {
				var row = Enumerable.Range(0, Width).Select(i => new Cell(bitQueue.Dequeue(), bitQueue.Dequeue())).ToArray();
				list.Add(row);
			}
			this.CellArray = list;
			return true;
		}
		/// <summary>
		/// Derives a new master seed from the old one with Random, and restarts the current seed
		/// from it.
		/// </summary>
		public void ProceedRandom() {
			MasterRandomSeed = CurrentRandomSeed = new Random(MasterRandomSeed).Next();
		}
		private AesCryptoServiceProvider MakeAes() {
			return new AesCryptoServiceProvider() {
				Mode = CipherMode.CBC,
				KeySize = 128,
				BlockSize = 128,
				Padding = PaddingMode.PKCS7,
				IV = AES_IV,
				Key = AES_KEY,
			};
		}

		public bool GenerateRows(CancellationToken token) {
			return GenerateRows(1 + Height + 2, token);
		}
		/// <summary>
		/// Returns false when every attempt is rejected. The rows from the last rejected attempt
		/// stay on the board.
		/// </summary>
		public bool GenerateRows(int row, CancellationToken token) {
			System.Random random = new Random(CurrentRandomSeed);
			CurrentRandomSeed = random.Next();
			var targetRow = CellArray.Count + row;
			var startPosition = CellArray.Count;
			var all = DateTime.Now;
			bool result = false;

			// Only a level with Hard set and Easy clear tries hard attempts first. Cancellation is
			// only checked in this loop.
			if (!PanelLevel.Easy && PanelLevel.Hard) {
				foreach (var index in Enumerable.Range(1, SMART_SEARCH_HARD_LIMIT)) {
					if (token.IsCancellationRequested) {
						ConsoleLog.WriteLine(string.Format("▼▼▼ Break Add Hard At {0}", index), 0);
						break;
					}
					if (result = AddRow(forEasy: false, forHard: true)) {
						ConsoleLog.Write(string.Format("Add Hard {0}", index), 1);
						break;
					}
				}
			}
			// If the level has neither Easy nor Hard set, AddRow is called with both flags false,
			// which accepts the first rows it generates.
			if (!result) {
				foreach (var index in Enumerable.Range(1, SMART_SEARCH_EASY_LIMIT)) {
					if (result = AddRow(forEasy: PanelLevel.Easy || PanelLevel.Hard, forHard: false)) {
						ConsoleLog.Write(string.Format("Add Easy {0}", index), 1);
						break;
					}
				}
			}
			if (!result) {
				if (PanelLevel.Easy || PanelLevel.Hard) ConsoleLog.WriteLine("Abandoned", 0);
			}

			ConsoleLog.WriteLine(string.Format(" Generate Row {0}ms", (DateTime.Now - all).TotalMilliseconds), 1);
			#region mineless row
			{
				// Rebuilds the row that was last before this call. OpenCell never floods out of
				// the final row, so with new rows below, that row is closed again and reopened
				// from each opened cell above it that has no adjacent mine. The flood can then
				// spread into the new rows. This is skipped on the first fill, when startPosition
				// is 0.
				var openRowY = startPosition - 1;
				if (1 + Height <= openRowY) {
					foreach (var x in Enumerable.Range(0, Width)) this[x, openRowY].Opened = false;
					foreach (var x in Enumerable.Range(0, Width)
						.Where(x => this[x, openRowY - 1].Opened && !ExistNeighborMines(x, openRowY - 1, null))
						.SelectMany(x => Enumerable.Range(x - 1, 3))
						.Where(xx => 0 <= xx && xx < Width)
						.Distinct().ToList()
					) OpenCell(new Point(x, openRowY));
				}
			}
			#endregion mineless row
			return result;

			// Each attempt first removes the rows the previous attempt added. It may clear mines
			// in this.CellArray, and returns true only if a shadow copy can be solved far enough.
			bool AddRow(bool forEasy, bool forHard) {
				ConsoleLog.ClearBufferIfLogClosed();
				var clearCount = CellArray.Count - startPosition;
				if (0 < clearCount) CellArray.RemoveRange(startPosition, clearCount);
				// An empty board starts with three opened mine-free rows and then a closed border
				// row.
				if (!CellArray.Any()) {
					foreach (var skip in Enumerable.Range(0, 3)) CellArray.Add(CreateRow(false, true));
					var borderRow = CreateRow(false, false);
					var centerX = random.Next(Width);
					borderRow[centerX].Mine = true;
					// Walks outward from centerX, placing a mine every 2 or 3 columns, and always
					// steps exactly 2 from column 2 or Width-3. For example, with Width 10 and
					// centerX 5 going left: mines go at 4, then at 2 or 1, and from 2 the next one
					// lands on 0.
					Action<int> spreadMines = xd => {
						var column = centerX + xd;
						while (0 <= column && column < Width) {
							borderRow[column].Mine = true;
							column += (((column == 2 || column == Width - 3) ? 0 : random.Next(2)) + 2) * xd;
						}
					};
					spreadMines(-1);
					spreadMines(1);
					CellArray.Add(borderRow);
				}
				while (CellArray.Count < targetRow) {
					var addRow = CreateRow(false, false);
					List<int> linePartition = new List<int>();
					int xMargin = 0;
					// For the last two rows of the target, no new mine may fall within 2 columns
					// of a mine in the row above. New mines in the same row must also be at least
					// 3 columns apart.
					if (targetRow - 2 <= CellArray.Count) {
						xMargin = 2;
						Func<int, IEnumerable<int>> innerPartition = x => Enumerable.Range(x - xMargin, xMargin * 2 + 1);
						linePartition.AddRange(Enumerable.Range(0, Width).Where(x => CellArray.Last()[x].Mine).SelectMany(innerPartition).Distinct());
					}
					var lastMinePosition = int.MinValue;
					foreach (var x in Enumerable.Range(0, Width)) {
						if (MineRandomDen <= 0) {
							this.MineRandomDen = MINE_RATE_DEN;
							this.MineRandomNum = MINE_RATE_NUM;
						}
						if (!linePartition.Contains(x) && lastMinePosition + xMargin < x && random.Next(MineRandomDen) < MineRandomNum) {
							addRow[x].Mine = true;
							lastMinePosition = x;
							MineRandomNum--;
						}
						MineRandomDen--;
					}
					CellArray.Add(addRow);
				}
				// A level with neither flag skips solvability checks entirely.
				if (!forEasy && !forHard) return true;

				// For example, Width 10 and Height 12 give 10*12*7/(36*10) = 2 in integer
				// division. If more than 2 mines have to be removed, the attempt is rejected.
				var threshold = Width * Height * MINE_RATE_NUM / (MINE_RATE_DEN * AFTER_ADD_DELETE_RATE);
				var count = 0;
				var invalid = false;
				Panel shadowPanel = new Panel(this);
				// For example, a width of 10 and 15 rows give (int)6.0 = 6 brute-force openings
				// that a hard attempt must use up.
				var bruteRemain = (int)(Width * row * BRUTE_FORCE_MIN_RATE);
				// Each round marks mines that can be deduced, opens safe cells one flood at a
				// time, and on hard attempts opens a brute-force fixed point. It only moves on
				// when no further progress is possible.
				while (true) {
					shadowPanel.OpenAllEasyClue(false);

					if (shadowPanel.OpenFirstEasyBlank().Any()) continue;
					if (forHard) {
						var p = new BruteForceGroup(shadowPanel, true).GetFirstFixedPoint(true, true);
						if (p != null) {
							shadowPanel[p.Value].Opened = true;
							bruteRemain--;
							continue;
						}
					}

					// If the bottom row has no three adjacent opened cells, the rows cannot be
					// continued from below, so the attempt fails.
					var bottomY = shadowPanel.TrueHeight - 1;
					if (!Enumerable.Range(0, shadowPanel.Width - 2).Any(x => shadowPanel[x, bottomY].Opened && shadowPanel[x + 1, bottomY].Opened && shadowPanel[x + 2, bottomY].Opened)) {
						return false;
					}
					invalid = shadowPanel.EnumPos(0, 2).Any(p => !shadowPanel[p].Opened);

					int taken = 0;
					// Mines in the new rows (excluding the last two) that border an opened cell
					// but are still closed in the shadow copy are removed from the real board.
					// Then the shadow copy is resynced and the solve is retried.
					foreach (var mine in shadowPanel.EnumPos(startPosition, 2).Where(p => !shadowPanel[p].Opened && shadowPanel[p].Mine && shadowPanel.EnumNeighborPosBB(p).Any(pp => shadowPanel[pp].Opened))) {
						this[mine].Mine = false;
						taken++;
					}
					count += taken;

					if (!invalid || threshold < count || taken == 0) break;
					shadowPanel.Recycle(this);
				}
				var isFreeze = invalid || threshold < count;
				// A hard-only attempt also fails if it needed fewer brute-force steps than
				// bruteRemain required.
				if (isFreeze || (!forEasy && forHard && 0 < bruteRemain)) return false;

				// Rejects boards where 8-connected mines chain upward from the seed row too far.
				// topY works out to TrueHeight - Height + 3, so with TrueHeight 17 and Height 12,
				// a chain reaching row 8 or higher fails.
				var residueMinesOut = DetectResidueMines();
				var residueMinesY = GetHeighestResidue(residueMinesOut);
				var topY = TrueHeight - 2 - (Height - 2) + RESIDUE_MARGIN;
				if (residueMinesY <= topY) return false;
				return true;
			}
		}
		/// <summary>
		/// Sets Opened on every cell found, including mines, which the simulation treats as flags.
		/// </summary>
		public List<Point> OpenAllEasyClue(bool forBlank, IEnumerable<Point> borders = null) {
			var list = FindEasyClue(forBlank, borders).ToList();
			list.ForEach(p => this[p].Opened = true);
			return list;
		}
		/// <summary>
		/// Flood-opens only the first safe cell above the bottom BOTTOM_MARGIN rows, and returns
		/// every cell it opened.
		/// </summary>
		public List<Point> OpenFirstEasyBlank() {
			var list = FindEasyClue(true, null).Where(p => p.Y < TrueHeight - BOTTOM_MARGIN).Take(1).ToList();
			if (!list.Any()) return new List<Point>();
			return OpenCell(list.First());
		}
		/// <summary>
		/// Deduces from the real layout, not from the shown numbers. If a clue has no closed mine
		/// around it, its closed blanks are safe. If it has no closed blank, its closed mines are
		/// certain. A cell found from several clues is added once.
		/// </summary>
		public IEnumerable<Point> FindEasyClue(bool forBlank, IEnumerable<Point> borders = null) {
			var hulls = (borders ?? this.EnumHulls()).ToList();
			var easyList = new List<Point>();
			foreach (var b in hulls) {
				var np = this.EnumNeighborPos(b, null).ToList();
				var neighborMines = np.Where(p => !this[p].Opened && this[p].Mine).ToList();
				var neighborBlanks = np.Where(p => !this[p].Opened && !this[p].Mine).ToList();
				if (forBlank) {
					var existOpen = np.Any(p => this[p].Opened);
					if (!neighborMines.Any() && existOpen && neighborBlanks.Any()) {
						easyList.AddRange(neighborBlanks.Except(easyList));
					}
				} else {
					if (!neighborBlanks.Any() && neighborMines.Any()) {
						easyList.AddRange(neighborMines.Except(easyList));
					}
				}
			}
			return easyList;
		}

		/// <summary>
		/// Drops rows from the top. List.RemoveRange throws if rows is more than TrueHeight.
		/// </summary>
		public void RemoveTop(int rows) {
			this.CellArray.RemoveRange(0, rows);
		}

		/// <summary>
		/// Recursively opens cells in the 3×3 block while the count is zero, and never spreads out
		/// from the final row. Cells that are already open stop the recursion, and the return value
		/// lists each newly opened cell once.
		/// </summary>
		public List<Point> OpenCell(Point pos) {
			var result = new List<Point>();
			if (this[pos].Opened) return result;
			this[pos].Opened = true;
			result.Add(pos);
			if (CountNeighborMines(pos) == 0 && pos.Y < TrueHeight - 1) result.AddRange(this.EnumNeighborPos(pos).SelectMany(p => this.OpenCell(p)));
			return result;
		}
		public int CountNeighborMines(Point pos, Predicate<Point> rangePlus = null) { return CountNeighborMines(pos.X, pos.Y, rangePlus); }
		/// <summary>
		/// EnumNeighborPos includes the centre cell, so these counts cover the full 3×3 block.
		/// </summary>
		public int CountNeighborMines(int x, int y, Predicate<Point> rangePlus = null) { return this.EnumNeighborPos(x, y, rangePlus).Count(p => this[p].Mine); }
		public bool ExistNeighborMines(Point pos, Predicate<Point> rangePlus = null) { return ExistNeighborMines(pos.X, pos.Y, rangePlus); }
		public bool ExistNeighborMines(int x, int y, Predicate<Point> rangePlus = null) { return this.EnumNeighborPos(x, y, rangePlus).Any(p => this[p].Mine); }
		public bool ExistNeighborOpens(Point pos, Predicate<Point> rangePlus = null) { return ExistNeighborOpens(pos.X, pos.Y, rangePlus); }
		public bool ExistNeighborOpens(int x, int y, Predicate<Point> rangePlus = null) { return this.EnumNeighborPos(x, y, rangePlus).Any(p => this[p].Opened); }

		/// <summary>
		/// Tests the cell one row below each grid point, and returns the upper point, not the cell
		/// that was tested.
		/// </summary>
		public List<Point> EnumOpendNeighborCells() {
			return Enumerable.Range(0, Width * Height)
				.Select(xy => new Point(xy % Width, xy / Width))
				.Where(pt => !this[pt.X, pt.Y + 1].Opened && ExistNeighborOpens(pt.X, pt.Y + 1))
			.ToList();
		}
		/// <summary>
		/// Seeds from the mines in row TrueHeight-3 and spreads through adjacent mines in the rows
		/// above. It repeats full upward passes until no mine is added. A pass stops early at the
		/// first row with no residue.
		/// </summary>
		public bool[,] DetectResidueMines() {
			var residueMines = new bool[Width, TrueHeight];
			var seedRow = TrueHeight - BOTTOM_MARGIN - 1;
			foreach (var pos in this.EnumPos(0, 0)) residueMines[pos.X, pos.Y] = pos.Y == seedRow && this[pos].Mine;
			bool append;
			do {
				append = false;
				bool next = true;
				foreach (var y in Enumerable.Range(0, seedRow + 1).Reverse()) {
					next = false;
					foreach (var x in Enumerable.Range(0, Width).Where(x => residueMines[x, y])) {
						next = true;
						foreach (var pos in EnumNeighborPos(x, y, p => p.Y < seedRow)) {
							if (this[pos].Mine && !residueMines[pos.X, pos.Y]) {
								residueMines[pos.X, pos.Y] = true;
								append = true;
							}
						}
					}
					if (!next) break;
				}
			} while (append);

			return residueMines;
		}
		/// <summary>
		/// Returns the topmost row that holds residue. If none is found, it returns TrueHeight -
		/// BOTTOM_MARGIN.
		/// </summary>
		public int GetHeighestResidue(bool[,] residueMines) {
			foreach(var y in Enumerable.Range(0, TrueHeight - BOTTOM_MARGIN)) {
				if (Enumerable.Range(0,Width).Any(x=> residueMines[x,y])) return y;
			}
			return TrueHeight - BOTTOM_MARGIN;
		}
		/// <summary>
		/// Returns opened non-mine cells that touch a closed cell, leaving out the top and bottom
		/// blind rows.
		/// </summary>
		public IEnumerable<Point> EnumHulls() {
			return this.EnumPos(TOP_BLIND, BOTTOM_BLIND).Where(p => !this[p].Mine && this[p].Opened && EnumNeighborPos(p).Any(pp => !this[pp].Opened)).ToList();
		}
		/// <summary>
		/// Math.Max keeps the row count at zero or above when skipY + trimY is more than
		/// TrueHeight.
		/// </summary>
		public IEnumerable<Point> EnumPos(int skipY, int trimY = 0) {
			return Enumerable.Range(skipY, Math.Max(0, this.TrueHeight - skipY - trimY)).SelectMany(y => Enumerable.Range(0, Width).Select(x => new Point(x, y)));
		}
		/// <summary>
		/// Leaves out neighbours in the final row.
		/// </summary>
		public IEnumerable<Point> EnumNeighborPosBB(Point pos) {
			return this.EnumNeighborPos(pos.X, pos.Y, p => p.Y < this.TrueHeight - BOTTOM_BLIND);
		}
		public IEnumerable<Point> EnumNeighborPos(Point pos, Predicate<Point> rangePlus = null) {
			return this.EnumNeighborPos(pos.X, pos.Y, rangePlus);
		}
		/// <summary>
		/// Yields the 3×3 block centred on (x, y), including the centre, clipped to the board and
		/// then filtered by rangePlus.
		/// </summary>
		public IEnumerable<Point> EnumNeighborPos(int x, int y, Predicate<Point> rangePlus = null) {
			return Enumerable.Range(y - 1, 3).SelectMany(yd => Enumerable.Range(x - 1, 3).Select(xd => new Point(xd, yd))).Where(p => InRange(p) && (rangePlus == null || rangePlus(p)));
		}
		private Cell[] CreateRow(bool mine, bool opened) {
			return Enumerable.Range(0, Width).Select(x => new Cell(mine, opened)).ToArray();
		}
		public bool InRange(Point pos) { return InRange(pos.X, pos.Y); }
		public bool InRange(int x, int y) { return CellArray != null && 0 <= x && x < Width && 0 <= y && y < TrueHeight; }

		/// <summary>
		/// Prints M for a mine and . for a blank. Cells are wrapped in [] when closed, &lt;&gt;
		/// when just opened, and spaces when opened. Both axes are labelled with the last digit of
		/// the coordinate.
		/// </summary>
		public List<string> DumpPanel(List<Point> justOpenedList = null) {
			var result = new List<string>();
			var header = "    " + string.Join(" ", Enumerable.Range(0, Width).Select(x => string.Format(" {0} ", x % AFTER_ADD_DELETE_RATE)));
			result.Add(header);
			foreach (var y in Enumerable.Range(0, TrueHeight)) {
				var body = string.Join(" ", Enumerable.Range(0, Width).Select(x => {
					var cell = this[x, y];
					bool justOpened = justOpenedList != null && justOpenedList.Contains(new Point(x, y));
					var letter = cell.Mine ? "M" : ".";
					if (justOpened) return "<" + letter + ">";
					if(cell.Opened) return " " + letter + " ";
					return "[" + letter + "]";
				}));
				string labelY = string.Format(" {0} ", y % AFTER_ADD_DELETE_RATE);
				result.Add(" " + labelY + body + labelY);
			}
			result.Add(header);
			result.Add(string.Empty);
			return result;
		}

		/// <summary>
		/// Builds an inclusive bounding box. For example, points (2,3) and (4,7) give Rectangle(2,
		/// 3, 3, 5).
		/// </summary>
		public static Rectangle GetRange(IEnumerable<Point> cells) {
			if (!cells.Any()) return Rectangle.Empty;
			var minX = cells.Min(c => c.X);
			var maxX = cells.Max(c => c.X);
			var minY = cells.Min(c => c.Y);
			var maxY = cells.Max(c => c.Y);
			return new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
		}
	}
}
