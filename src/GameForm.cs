/*
 * Runs an endless, upward-scrolling minesweeper game in a WinForms window. The player selects
 * unopened cells next to opened ones, by mouse drag or by keyboard cursor and Space, and the
 * selection is then opened. Opening a mine starts a growing blast animation. After a safe open, if
 * every visible row has no safe unopened cell left, the remaining mines are counted into the score
 * one timer tick at a time. Those rows are then scrolled off while new rows are generated on a
 * background task. A BruteForceGroup solver is rebuilt off the UI thread after each settled board;
 * it supplies clues, auto play and the strictness checks. Every animation runs on its own one-shot
 * WinForms timer, and OperationDisabled blocks input until the chain of timers finishes. The
 * settled game is saved to application settings and wiped on death, give-up or restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MSU
{
	/// <summary>
	/// One form holds the whole game loop. Every Refresh repaints the complete board through
	/// GameForm_Paint, while cursor and selection changes redraw a single cell through DrawCell on
	/// a temporary Graphics.
	/// </summary>
	public class GameForm : Form
	{
		/// <summary>
		/// Grid and border colour used while the last GenerateRows call returned true.
		/// </summary>
		private Color GRID_COLOR = Color.AliceBlue;

		/// <summary>
		/// Replaces GRID_COLOR in GetGridColor once LoopOvered is set, that is, after GenerateRows
		/// has returned false.
		/// </summary>
		private Color GRID_COLOR_LOOP_OVER = Color.Blue;
		/// <summary>
		/// Border of the keyboard cursor cell, drawn only while no pattern blink and no auto play
		/// is running.
		/// </summary>
		private Color GRID_COLOR_CURSOR = Color.Navy;
		/// <summary>
		/// Border of the selected cells that fell inside an ambiguous group during the
		/// possible-pattern blink.
		/// </summary>
		private Color GRID_COLOR_TRIGGER = Color.Magenta;

		/// <summary>
		/// Background behind an opened mine; it is the same RGB that RevalidateStatus.CellBackColor
		/// returns for phase None.
		/// </summary>
		private Color CELL_BACK_COLOR_DEFAULT = Color.FromArgb(201, 214, 233);
		/// <summary>
		/// Background of every cell in PossiblePatternDict while a pattern frame is shown.
		/// </summary>
		private Color CELL_BACK_COLOR_POSSIBLE = Color.FromArgb(240, 230, 140);

		private Color SCORE_COLOR = Color.Yellow;

		/// <summary>
		/// Compared with the lowercased command-line arguments at load and with the typed key
		/// buffer in IsDeveloperKeys; a full match switches developer mode on.
		/// </summary>
		private const String DEVELOPER_MODE_KEY = "apteryxaustralis";

		private const int CELL_WIDTH = 32;
		private const int CELL_HEIGHT = 32;
		private const int GRID_WIDTH = 1;
		/// <summary>
		/// Pixel pitch of one column: a 32 px cell plus a 1 px grid line, so 33 px. An 8-column
		/// panel gets a client width of 33 * 8 + 1 = 265 px.
		/// </summary>
		private const int COL_WIDTH = CELL_WIDTH + GRID_WIDTH;
		private const int ROW_HEIGHT = CELL_HEIGHT + GRID_WIDTH;
		/// <summary>
		/// Extra half-row strip added under the last visible row when the client height is sized in
		/// InitializeGame.
		/// </summary>
		private const int BOTTOM_CELL_HEIGHT = CELL_HEIGHT / 2;

		/// <summary>
		/// Rows kept above the highest residue row when deciding how far to scroll. Also the
		/// minimum band height of the start-up grid sweep.
		/// </summary>
		private const int SCROLL_MARGIN = 2;
		/// <summary>
		/// Pixels inside each cell's left and top edge that the mouse hit test ignores. With
		/// GRID_WIDTH 1, only x mod 33 from 2 to 31 counts as inside a cell.
		/// </summary>
		private const int DRAGG_MARGIN = 1;

		/// <summary>
		/// Collects lowercased key names for as long as they form a prefix of the developer key;
		/// reset on a full match or on the first mismatch.
		/// </summary>
		private String DeveloperKeyBuffer = String.Empty;

		/// <summary>
		/// Delay before the first digging tick; later ticks take their interval from ScoreRepeater.
		/// </summary>
		private const int DIGGING_MS_0 = 500;
		private const int SCROLL_MS = 40;
		private const int FLUSH_MS = 30;
		private const int CURSOR_MS = 5000;
		/// <summary>
		/// Each candidate pattern is shown this many times during the cycling phase of the pattern
		/// blink.
		/// </summary>
		private const int POSSIBLE_PATTERN_BLINK_COUNT = 2;
		private const int POSSIBLE_PATTERN_BLINK_MS = 300;
		/// <summary>
		/// Length of the final phase, which alternates the chosen pattern with a blank frame; odd
		/// counter values show it and even ones blank it.
		/// </summary>
		private const int FIX_PATTERN_BLINK_COUNT = 12;
		private const int FIX_PATTERN_BLINK_MS = 150;
		private const int AUTO_PLAY_MS = 1000;

		/// <summary>
		/// Column counts offered in the size menu. A sync key stores an index into this array, so
		/// reordering it changes what existing keys mean.
		/// </summary>
		private int[] WIDTH_OPTIONS = new int[] { 8, 9, 10, 12, 15 };
		/// <summary>
		/// Maps each size submenu item to its column count; it is filled in GameForm_Load.
		/// </summary>
		private Dictionary<ToolStripMenuItem, int> SizeMenuDict;

		/// <summary>
		/// One RGB value per neighbour-mine count from 0 to 8, matched by index with
		/// FigureRectangles; the alpha is added when the brushes are built.
		/// </summary>
		private int[] FIGURE_COLORS = new int[] { 0xC9E6D9, 0x4050BE, 0x1B6600, 0xAC0507, 0x000380, 0x7A0100, 0x067C7F, 0xA70603, 0x000000 };
		private List<SolidBrush> FigureBrushes;
		/// <summary>
		/// For each neighbour count, the rectangles that draw its digit, in cell-relative pixels.
		/// </summary>
		private List<List<Rectangle>> FigureRectangles;

		private bool DeveloperMode = false;

		/// <summary>
		/// Cells highlighted through the public MarkCells and painted only in developer mode. The
		/// next open attempt clears them.
		/// </summary>
		private List<Point> MarkerPosList = new List<Point>();

		/// <summary>
		/// Mines to reveal during the digging animation, bottom row first and shuffled within each
		/// row; DiggingTimer walks it with DiggingIndex.
		/// </summary>
		private List<Point> DiggingMines = new List<Point>();

		/// <summary>
		/// True only after a game seeded by advancing the random sequence; issuing a key sets it
		/// back to false.
		/// </summary>
		private bool SyncKeyIssuable = false;

		/// <summary>
		/// Rows covered by the start-up sweep: the visible height plus the blank top row.
		/// </summary>
		private int FlushHeight = 0;
		/// <summary>
		/// Countdown of sweep ticks, starting at twice FlushHeight. While it is positive, DrawCell
		/// draws no borders and Paint draws the sweep lines.
		/// </summary>
		private int FlushRow = 0;

		/// <summary>
		/// Caption currently overlaid, either text from CaptionForm or a dropped image;
		/// CaptionTimer sets it back to null.
		/// </summary>
		private CaptionInfo Caption = null;
		/// <summary>
		/// Dropped PNG paths waiting to be shown, one per form activation in developer mode.
		/// </summary>
		private Queue<String> CaptionImagePathQueue = null;

		/// <summary>
		/// Set only when the left button went down on an openable cell. MouseMove extends the
		/// selection only while it is set.
		/// </summary>
		private bool MouseDragged = false;
		private bool GameOver = false;

		/// <summary>
		/// Cell coordinates used with this panel start the visible rows at Y = 1; row 0 is the
		/// blank top row and DrawCell never paints it.
		/// </summary>
		private Panel GamePanel = null;	// 新しいGamePanel.Widthを設定する時はInitializeGameの前にClear()とClearPanel()の呼び出しが必要
		/// <summary>
		/// Copy of the panel taken right after generation or after a scroll. Auto Open and
		/// Revalidate restart from it.
		/// </summary>
		private Panel JustGeneratedPanel = null;
		/// <summary>
		/// Shared by the row-generating task and the timers. FlushTimer or DiggingTimer cancels it
		/// when its animation is over while generation is still running, which bounds generation
		/// time by the animation.
		/// </summary>
		private CancellationTokenSource GenerateRowCancelToken = null;
		private int DiggingIndex = 0;
		/// <summary>
		/// ScrollNum / ScrollDen is the fraction of the scroll already shown. ScrollDen is twice
		/// the scrolled row count, so each row takes two scroll ticks.
		/// </summary>
		private int ScrollNum = 0;
		private int ScrollDen = 0;

		/// <summary>
		/// Background curves drawn under the cells. They are seeded from the panel's random seed
		/// and saved next to the panel data.
		/// </summary>
		private LayerSet GameLayers = null;
		/// <summary>
		/// Pixels of scrolling not yet shown; Paint shifts everything by ROW_HEIGHT * ScrollRow -
		/// ScrollRemain.
		/// </summary>
		private int ScrollRemain = 0;
		/// <summary>
		/// Number of top rows being scrolled off; it is zero when no scroll is under way.
		/// </summary>
		private int ScrollRow = 0;

		/// <summary>
		/// Blocks mouse and keyboard input during the sweep, blast and digging-and-scroll
		/// animations. It also hides the selection fill and stops ShowCursor from drawing.
		/// </summary>
		private bool OperationDisabled = false;
		/// <summary>
		/// True while the first GenerateRows call runs on the worker. Paint skips the cells, and
		/// FlushTimer cancels generation instead of finishing.
		/// </summary>
		private bool InitialGenerating = false;
		private bool RowsGenerating = false;
		private bool DisplayScore = false;
		/// <summary>
		/// Blast area in cell coordinates; it grows by one cell on each side per BlowUpTimer tick.
		/// Unopened mines inside it are drawn burning.
		/// </summary>
		private Rectangle BlowUpRect = Rectangle.Empty;
		/// <summary>
		/// Inverse of the last GenerateRows result; it only switches the grid colour.
		/// </summary>
		private bool LoopOvered = false;

		// キー入力
		private Point CursorPos;
		/// <summary>
		/// Whether the keyboard cursor is shown. CursorTimer hides it CURSOR_MS after the last
		/// ShowCursor(true).
		/// </summary>
		private bool CursorVisiblity = false;
		/// <summary>
		/// Held state of Space, updated at the top of KeyDown and KeyUp before any early return, so
		/// it stays right while input is disabled.
		/// </summary>
		private bool SpaceKeyPushed = false;
		/// <summary>
		/// Whether the current open came from the keyboard, so the cursor is shown again once the
		/// following animations end.
		/// </summary>
		private bool ByKeyboard = false;

		/// <summary>
		/// Cells selected for opening, kept across drags so several groups can be opened together.
		/// </summary>
		private OpeningCellsClass OpeningCells = new OpeningCellsClass();
		/// <summary>
		/// Passed into each new BruteForceGroup and replaced by the list it returns; cleared
		/// whenever rows are generated.
		/// </summary>
		private List<Point> GamePreOpenedList = new List<Point>();
			
		// 手助け
		private List<Point> ClueList = new List<Point>();
		/// <summary>
		/// Solver for the current board, rebuilt on a worker by BruteForce. It is null until the
		/// first rebuild ends, which is why the strictness checks test it.
		/// </summary>
		private BruteForceGroup GameBruteForceGroup = null;
		/// <summary>
		/// Non-null only while the possible-pattern blink runs; IsReadyToOpen refuses input during
		/// that time. Each cell of the ambiguous group maps to its mine flag in every candidate
		/// pattern, reordered and followed by one extra false.
		/// </summary>
		private Dictionary<Point, bool[]> PossiblePatternDict = null;
		private int PatternBlinkCounter = 0;
		/// <summary>
		/// Selected cells that lie in the ambiguous group; they are drawn last with the trigger
		/// border and become the blast origin.
		/// </summary>
		private List<Point> PossibleTriggerList = new List<Point>();
		/// <summary>
		/// Set during the solver rebuild; IsReadyToOpen refuses opening while it is true.
		/// </summary>
		private bool BruteForcing = false;
		/// <summary>
		/// Whether ClueList is drawn; any open attempt clears it.
		/// </summary>
		private bool ClueVisibility = false;

		/// <summary>
		/// Tracks the step-by-step replay started from the Revalidate menu or Backspace, and
		/// supplies its clue and background colours.
		/// </summary>
		private class RevalidateStatus
		{
			public static int None = 0;
			public static int Easy = 1;
			public static int Hard = 2;
			/// <summary>
			/// While not None, KeyDown and MouseDown ignore input, and KeyUp only steps (Space) or
			/// restarts (Back) the replay.
			/// </summary>
			public int Phase { get; set; } = None;
			/// <summary>
			/// Starts true and only Disable changes it, to false. InitializeGame calls Disable, so
			/// the lighter phase colours are the ones normally used.
			/// </summary>
			public bool Clue { get; private set; } = true;
			/// <summary>
			/// Lime when no phase is active, magenta for Easy and red for Hard; the local function
			/// overwrites the default only when the phase matches.
			/// </summary>
			public Color ClueColor
			{ get
				{
					Color clueColor = Color.Lime;
					void selectColor(int phase, Color phaseColor) { if (Phase == phase) clueColor = phaseColor; }
					selectColor(Easy, Color.Magenta);
					selectColor(Hard, Color.Red);
					return clueColor;
				}
			}
			/// <summary>
			/// Background for opened safe cells and for the sweep. Phase None gives the normal cell
			/// colour, while Easy and Hard tint it pink or red, stronger while Clue is true.
			/// </summary>
			public Color CellBackColor
			{ get
				{
					Color cellBackColor = Color.FromArgb(201, 214, 233);
					void selectColor(int phase, Color clueColor, Color phaseColor) { if (Phase == phase) cellBackColor = Clue ? clueColor : phaseColor; }
					selectColor(Easy, Color.FromArgb(255, 192, 255), Color.FromArgb(255, 224, 255));
					selectColor(Hard, Color.FromArgb(255, 192, 192), Color.FromArgb(255, 224, 224));
					return cellBackColor;
				}
			}
			public void Disable() { Phase = None; Clue = false; }
		}
		RevalidateStatus Revalidate = new RevalidateStatus();

		private bool GiveUped = false;

		private Bitmap MineBitmap = null;
		private Bitmap FireMineBitmap = null;
		private SoundPlayer StartPlayer = null;
		private SoundPlayer SelectPlayer = null;
		private SoundPlayer CancelPlayer = null;
		private SoundPlayer OpenPlayer = null;
		private SoundPlayer Open1Player = null;
		private SoundPlayer ScrollPlayer = null;
		private SoundPlayer Pattern1Player = null;
		private SoundPlayer Pattern2Player = null;
		/// <summary>
		/// Source of a player for a repeated blast sound and of the interval that paces BlowUpTimer
		/// to match it.
		/// </summary>
		private SoundRepeater BombRepeater = null;
		/// <summary>
		/// Same for the digging count: Repeat is asked for one repetition per mine in DiggingMines.
		/// </summary>
		private SoundRepeater ScoreRepeater = null;
		/// <summary>
		/// Sounds waiting to be played. It is null whenever no drain task is running; PlaySound
		/// uses that to decide whether to start one.
		/// </summary>
		private Queue<SoundPlayer> SoundQueue = null;
		/// <summary>
		/// Guards SoundQueue between the UI thread that enqueues and the worker that drains.
		/// </summary>
		private readonly object SoundLock = new object();

		private LogForm GameLogForm = null;

		/// <summary>
		/// All opens every clue found in a round, Series opens the largest orthogonally connected
		/// clue group, and Single opens one random clue.
		/// </summary>
		private enum AutoPlayModes { None, All, Series, Single }
		private AutoPlayModes AutoPlayMode = AutoPlayModes.None;

		/// <summary>
		/// Its Uproot flag allows several selection groups and refuses opens that skip a known safe
		/// cell. Its NoSloppy flag punishes guesses into ambiguous cells.
		/// </summary>
		private Strictness GameStrictness = null;

		/// <summary>
		/// Owns the menu and timers so that Dispose releases them.
		/// </summary>
		private IContainer components = null;
		/// <summary>
		/// Context menu for every command. It is disabled during auto play and revalidation so that
		/// game state is not changed underneath them.
		/// </summary>
		private ContextMenuStrip MenuMain;
		private ToolStripMenuItem MenuItemRestart;
		private ToolStripSeparator MenuSeparatorDev4;
		private ToolStripMenuItem MenuItemClue;
		private ToolStripMenuItem MenuItemOpenLog;
		private System.Windows.Forms.Timer FlushTimer;
		private ToolStripMenuItem MenuItemImmortal;
		private ToolStripMenuItem MenuItemSave;
		private ToolStripMenuItem MenuItemLoad;
		private ToolStripMenuItem MenuItemRevalidate;
		private ToolStripSeparator MenuSeparatorDev3;
		private System.Windows.Forms.Timer ScrollTimer;
		private System.Windows.Forms.Timer BlowUpTimer;
		private ToolStripMenuItem MenuItemContinue;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem MenuItemInformation;
		private ToolStripSeparator MenuSeparatorDev1;
		private ToolStripSeparator MenuSeparatorDev2;
		private System.Windows.Forms.Timer CursorTimer;
		private ToolStripMenuItem MenuItemGiveUp;
		private System.Windows.Forms.Timer PossiblePatternTimer;
		private System.Windows.Forms.Timer DiggingTimer;
		private ToolStripMenuItem MenuItemAutoOpen;
		private System.Windows.Forms.Timer AutoPlayTimer;
		private ToolStripMenuItem MenuItemAutoPlay;
		private ToolStripMenuItem MenuItemAutoPlayAll;
		private ToolStripMenuItem MenuItemAutoPlaySeries;
		private ToolStripMenuItem MenuItemAutoPlaySingle;
		private ToolStripMenuItem MenuItemShowCaption;
		private System.Windows.Forms.Timer CaptionTimer;
		private ToolStripMenuItem MenuItemYouTube;
		private ToolStripMenuItem MenuItemSilent;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem MenuItemGenerate1000;
		private ToolStripMenuItem MenuItemSize;
		private ToolStripMenuItem MenuItemLevel;
		private ToolStripMenuItem MenuItemEasy;
		private ToolStripMenuItem MenuItemHard;
		private ToolStripMenuItem MenuItemNoAdjustment;
		private ToolStripMenuItem MenuItemSyncKey;
		private ToolStripMenuItem MenuItemIssueSyncKey;
		private ToolStripMenuItem MenuItemReceiveSyncKey;
		private ToolStripMenuItem MenuItemReplay;
		private ToolStripMenuItem MenuItemStrictness;
		private ToolStripMenuItem MenuItemStrictnessExcuse;
		private ToolStripMenuItem MenuItemStrictnessStandard;
		private ToolStripMenuItem MenuItemStrictnessUltimate;

		/// <summary>
		/// Only builds controls and wires handlers; the game itself starts in GameForm_Load.
		/// </summary>
		public GameForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Restores width, level, strictness and the silent flag from settings and builds the size
		/// submenu. It then reads developer options from the command line, prepares bitmaps, sounds
		/// and digit shapes, and starts the game. GamePanel is created inside the size-menu loop,
		/// so it exists before InitializeGame runs.
		/// </summary>
		private void GameForm_Load(object sender, EventArgs e)
		{
			// A stored width that is not offered falls back to the first option; for example 11
			// becomes 8 columns and GetPanelHeight(8) = 14 rows.
			int regColumns = (WIDTH_OPTIONS.Contains(Properties.Settings.Default.PanelWidth)) ? Properties.Settings.Default.PanelWidth : WIDTH_OPTIONS.First();
			MenuItemSize.DropDownItems.Clear();
			Level level = new Level { IntValue = Properties.Settings.Default.Level };
			// Each item becomes a key and its column count the value. The lambda also creates
			// GamePanel for the checked width, so this is more than a lookup build.
			SizeMenuDict = WIDTH_OPTIONS.ToDictionary(c => {
				int r = GetPanelHeight(c);
				var item = new ToolStripMenuItem(String.Format("{0} x {1}", c, r), null, MenuItemSize_Click) { Checked = (c == regColumns) };
				if (c == regColumns)
				{
					GamePanel = new Panel(c, r, level);
					SetSizeMenuText(c, r);
				}
				MenuItemSize.DropDownItems.Add(item);
				return item;
			});

			// Matches whole arguments case-insensitively. Argument 0 is the executable path, so in
			// practice only real options match.
			bool containCommandOpt(string opt) { return Environment.GetCommandLineArgs().Select(c => c.ToLower()).Contains(opt); }
			SoundPlayer makePlayer(System.IO.Stream stream, string tag) { return new SoundPlayer(stream) { Tag = tag }; }

			SetLevelMenu(level);
			GameStrictness = new Strictness { IntValue = Properties.Settings.Default.Strictness };
			SetStrictnessMenu();
			MenuItemSilent.Checked = Properties.Settings.Default.Silent;

			DeveloperMode = containCommandOpt(DEVELOPER_MODE_KEY);
			ChangeMenuMode(DeveloperMode);
			// The log window opens at start-up only when developer mode and the log option are
			// both given.
			if (DeveloperMode)
				if (containCommandOpt("log"))
					OpenLogForm();

			// Every timer tick calls Refresh, so double buffering with all painting in WM_PAINT
			// avoids flicker.
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			// Both mine images are scaled once to cell size, and DrawCell draws them unscaled.
			MineBitmap = ZoomBitmap(Properties.Resources.mine64, CELL_WIDTH, CELL_HEIGHT);
			FireMineBitmap = ZoomBitmap(Properties.Resources.fire_mine64, CELL_WIDTH, CELL_HEIGHT);

			StartPlayer = makePlayer(Properties.Resources.start, "Start");
			SelectPlayer = makePlayer(Properties.Resources.select, "Select");
			CancelPlayer = makePlayer(Properties.Resources.cancel, "Cancel");
			OpenPlayer = makePlayer(Properties.Resources.open, "Open");
			Open1Player = makePlayer(Properties.Resources.open1, "Open1");
			ScrollPlayer = makePlayer(Properties.Resources.scroll, "Scroll");
			Pattern1Player = makePlayer(Properties.Resources.pattern1, "Pattern1");
			Pattern2Player = makePlayer(Properties.Resources.pattern2, "Pattern2");
			BombRepeater = new SoundRepeater(Properties.Resources.bomb);
			ScoreRepeater = new SoundRepeater(Properties.Resources.score);

			// Must run before InitializeGame, because painting reads FigureRectangles and
			// FigureBrushes.
			CreageFigureRectangles();

			InitializeGame();
		}

		/// <summary>
		/// The chained assignment gives every developer item the same visibility and also sets
		/// Immortal's Checked state, so entering developer mode turns Immortal on. AllowDrop gates
		/// the caption image drop.
		/// </summary>
		private void ChangeMenuMode(bool developerMode)
		{
			MenuSeparatorDev1.Visible = MenuSeparatorDev2.Visible
				= MenuItemReplay.Visible = MenuItemAutoPlay.Visible = MenuItemAutoOpen.Visible = MenuItemRevalidate.Visible
				= MenuItemContinue.Visible = MenuItemGenerate1000.Visible = MenuSeparatorDev3.Visible
				= MenuItemShowCaption.Visible = MenuItemOpenLog.Visible = MenuItemSave.Visible = MenuItemLoad.Visible = MenuSeparatorDev4.Visible = MenuItemClue.Visible
				= MenuItemImmortal.Visible = MenuItemImmortal.Checked = developerMode;
			AllowDrop = developerMode;
		}

		/// <summary>
		/// Pads the source into a canvas twice its size filled with its top-left pixel colour,
		/// resamples that to twice the target size, and crops the middle. The padding gives the
		/// interpolation matching colour beyond the edges. A 64 px source sits at 32..96 in a 128
		/// px canvas, lands at 16..48 after scaling to 64, and the 32 px crop at 16 is exactly the
		/// source at half size.
		/// </summary>
		private Bitmap ZoomBitmap(Bitmap sourceBitmap, int width, int height)
		{
			Brush brush = new SolidBrush(sourceBitmap.GetPixel(0, 0));
			Bitmap tempBitmap = new Bitmap(sourceBitmap.Width * 2, sourceBitmap.Height * 2);
			Graphics tempGraphic = Graphics.FromImage(tempBitmap);
			tempGraphic.FillRectangle(brush, 0, 0, tempBitmap.Width, tempBitmap.Height);
			tempGraphic.DrawImage(sourceBitmap, sourceBitmap.Width / 2, sourceBitmap.Height / 2, sourceBitmap.Width, sourceBitmap.Height);

			Bitmap resizeBitmap = new Bitmap(width * 2, height * 2);
			Graphics resizeGraphic = Graphics.FromImage(resizeBitmap);
			resizeGraphic.SmoothingMode = SmoothingMode.HighQuality;
			resizeGraphic.InterpolationMode = InterpolationMode.High;
			resizeGraphic.DrawImage(tempBitmap, 0, 0, width * 2, height * 2);

			Bitmap outBitmap = new Bitmap(width, height);
			Graphics outGraphic = Graphics.FromImage(outBitmap);
			outGraphic.DrawImage(resizeBitmap, new Rectangle(0, 0, width, height), new Rectangle(width / 2, height / 2, width, height), GraphicsUnit.Pixel);
			return outBitmap;
		}

		/// <summary>
		/// Builds seven-segment style digits from 4 px bars. The digit box is 13 px wide and 21 px
		/// tall (4 * 3 + 4 + 5). It is centred in the 32 px cell at (9, 5): (32 - 13) / 2 = 9 and
		/// (32 - 21) / 2 = 5 in integer division.
		/// </summary>
		private void CreageFigureRectangles()
		{
			int lineWidthX = 4;
			int lineWidthY = 4;
			int yCenter = lineWidthY;
			int yCenterBottomMargin = lineWidthY + 1;
			int xCenter = 5;
			int height = lineWidthY * 3 + yCenter + yCenterBottomMargin;
			int width = lineWidthX * 2 + xCenter;

			// X of the single bar of digit 1: (13 - 4) / 2 + 1 = 5, a little right of the box
			// centre.
			int widthCenterColumn = (width - lineWidthY) / 2 + 1;
			int marginLeft = (CELL_WIDTH - lineWidthX * 2 - xCenter) / 2;
			int marginTop = (CELL_HEIGHT - lineWidthY * 3 - yCenter - yCenterBottomMargin) / 2;
			Rectangle vRect(int x, int y, int length) { return new Rectangle(marginLeft + x, marginTop + y, lineWidthX, length); }
			Rectangle hRect(int x, int y, int length) { return new Rectangle(marginLeft + x, marginTop + y, length, lineWidthY); }
			// Whole-height left and right bars, upper and lower halves of each side, and the top,
			// middle and bottom bars; the middle bar sits at y = 8 and the bottom bar at y = 17.
			var rectC = vRect(0, 0, height);
			var rectR = vRect(width - lineWidthX, 0, height);
			var rectCT = vRect(0, 0, lineWidthY * 2 + yCenter);
			var rectCB = vRect(0, lineWidthY + yCenter, lineWidthY * 2 + yCenterBottomMargin);
			var rectRT = vRect(width - lineWidthX, 0, lineWidthY * 2 + yCenter);
			var rectRB = vRect(width - lineWidthX, lineWidthY + yCenter, lineWidthY * 2 + yCenterBottomMargin);
			var rectT = hRect(0, 0, width);
			var rectM = hRect(0, lineWidthY + yCenter, width);
			var rectB = hRect(0, height - lineWidthY, width);

			// Index is the neighbour-mine count. Zero draws nothing, and DrawCell indexes only
			// when the count is below the list length of 9.
			FigureRectangles = new List<List<Rectangle>>
			{
				new List<Rectangle>(),
				new List<Rectangle> { vRect(widthCenterColumn, 0, height) },
				new List<Rectangle> { rectT, rectM, rectB, rectRT, rectCB },
				new List<Rectangle> { rectT, rectM, rectB, rectR },
				new List<Rectangle> { rectM, rectCT, rectR },
				new List<Rectangle> { rectT, rectM, rectB, rectCT, rectRB },
				new List<Rectangle> { rectT, rectM, rectB, rectC, rectRB },
				new List<Rectangle> { rectT, rectR },
				new List<Rectangle> { rectT, rectM, rectB, rectC, rectR },
			};

			// The colour table holds plain RGB values, so full opacity is ORed in before each
			// brush is made.
			FigureBrushes = FIGURE_COLORS.Select(c => new SolidBrush(Color.FromArgb(unchecked((int)0xff000000) | c))).ToList();

		}

		/// <summary>
		/// Resizes the window to the panel and resets per-game state. It then either restores the
		/// saved game or builds a new one: the seed is set or advanced, the start-up sweep runs
		/// while rows are generated on a worker, and the solver is rebuilt last. Because it is
		/// async void, callers go on at the first await with OperationDisabled already set on the
		/// generating path.
		/// </summary>
		private async void InitializeGame(int randomSeed = -1)
		{
			// For 8 columns and 14 rows the client becomes 265 x (33 * 14 + 1 + 16) = 265 x 479
			// px.
			int width = COL_WIDTH * GamePanel.Width + GRID_WIDTH;
			int height = ROW_HEIGHT * GamePanel.Height + GRID_WIDTH + BOTTOM_CELL_HEIGHT;
			ClientSize = new Size(width, height);

			GamePanel.Clear();
			JustGeneratedPanel = null;
			GameOver = false;
			GiveUped = false;
			DisplayScore = false;
			BlowUpRect = Rectangle.Empty;
			RowsGenerating = false;
			// The cursor starts in the middle column of the first visible row; row 0 is the blank
			// top row.
			CursorPos = new Point(GamePanel.Width / 2, 1);
			OpeningCells.Clear();
			ClueList.Clear();
			MarkerPosList.Clear();
			CursorVisiblity = false;
			Revalidate.Disable();
			SyncKeyIssuable = false;

			// An explicit seed skips loading entirely because of the short-circuit. Without one, a
			// successful load restores the saved game and skips generation, sweep and score reset.
			if (0 <= randomSeed || !LoadPanel())
			{
				if (0 <= randomSeed)
					GamePanel.RandomSeed = randomSeed;
				else
				{
					String randomLogPath = String.Empty;
					if (DeveloperMode)
					{
						// In developer mode each advance of the random sequence appends old and
						// new seed to a log beside the executable. A star marks a new seed that
						// already followed an arrow earlier in that log.
						randomLogPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "RandomLog.txt");
						System.IO.File.AppendAllText(randomLogPath, String.Format("{0} -> ", GamePanel.RandomSeed));
					}
					GamePanel.ProceedRandom();
					if (randomLogPath.Any())
					{
						String star = System.IO.File.ReadAllText(randomLogPath).Contains(String.Format("-> {0} ", GamePanel.RandomSeed)) ? "*" : String.Empty;
						System.IO.File.AppendAllText(randomLogPath, String.Format("{0} {1}\r\n", GamePanel.RandomSeed, star));
					}
					// Only games seeded by advancing the random sequence may issue a sync key;
					// replayed or received seeds leave it false.
					SyncKeyIssuable = true;
				}
				GameLayers = new LayerSet(width, height, GamePanel.RandomSeed);

				PlaySound(StartPlayer);

				// FlushTimer clears this once the sweep is over and generation has finished.
				OperationDisabled = true;
				FlushHeight = GamePanel.Height + 1; // 空行1個の高さ分を足す
				// The sweep takes at least 2 * FlushHeight ticks. Eight columns give FlushHeight
				// 15 and FlushRow 30, so at least 30 ticks of 30 ms.
				FlushRow = FlushHeight * 2;
				FlushTimer.Interval = FLUSH_MS;
				FlushTimer.Start();

				// ランダム初期採掘
				GenerateRowCancelToken = new CancellationTokenSource();
				// InitialGenerating is written on the worker and read by FlushTimer and Paint on
				// the UI thread; the cancellation token lets the sweep cut generation short.
				await Task.Run(() => {
					InitialGenerating = true;
					LoopOvered = !GamePanel.GenerateRows(GenerateRowCancelToken.Token);
					InitialGenerating = false;
				});
				// Runs after generation: the score restarts at zero and a copy of the fresh board
				// is kept for Auto Open and Revalidate.
				GamePreOpenedList.Clear();
				GamePanel.Score = 0;
				JustGeneratedPanel = new Panel(GamePanel);
			}

			DisplayTitleScore();
			ClueVisibility = false;
			ConsoleLog.WriteSplitter();

			// 手助け用作業
			await Task.Run(() => { BruteForce(); });
			ConsoleLog.WriteSplitter();
		}

		/// <summary>
		/// Succeeds only when both the panel data and the layer data restore; any failure makes
		/// InitializeGame start a new game.
		/// </summary>
		private bool LoadPanel()
		{
			if (!GamePanel.Deserialize(Properties.Settings.Default.GameData))
				return false;
			GameLayers = new LayerSet(Properties.Settings.Default.LayerData);
			return GameLayers.Available;
		}

		/// <summary>
		/// Stores the panel and its background layers together; called whenever a board settles so
		/// that a restart resumes it.
		/// </summary>
		private void SavePanel()
		{
			Properties.Settings.Default.GameData = GamePanel.Serialize();
			Properties.Settings.Default.LayerData = GameLayers.Serialize();
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Wipes the stored game, so a blown-up, abandoned or reconfigured game is not restored at
		/// the next launch.
		/// </summary>
		private void ClearPanel()
		{
			Properties.Settings.Default.GameData = String.Empty;
			Properties.Settings.Default.LayerData = String.Empty;
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Space on an unopened cell under the visible cursor starts a selection group. That
		/// happens only when nothing is selected yet, unless Uproot allows extra groups.
		/// </summary>
		private void GameForm_KeyDown(object sender, KeyEventArgs keyArgs)
		{
			// Updated before the early return so that Space is tracked even while input is
			// blocked.
			SpaceKeyPushed |= keyArgs.KeyCode == Keys.Space;

			if (OperationDisabled || Revalidate.Phase != RevalidateStatus.None)
				return;

			if (keyArgs.KeyCode == Keys.Space)
				if (!MouseDragged && CursorVisiblity && !GamePanel[CursorPos].Opened)
					if (!OpeningCells.Any || GameStrictness.Uproot)
					{
						OpeningCells.AddGroup(CursorPos);
						PlaySound(SelectPlayer);
						using (var graphics = CreateGraphics()) DrawCell(graphics, CursorPos);
					}
		}

		/// <summary>
		/// Handles keys in this order: developer key sequence, Escape to stop auto play,
		/// revalidation steps, Space release to open the selection, and finally arrow movement of
		/// the cursor.
		/// </summary>
		private void GameForm_KeyUp(object sender, KeyEventArgs keyArgs)
		{
			SpaceKeyPushed &= keyArgs.KeyCode != Keys.Space;

			// Any key that continues the developer key prefix is consumed here and never reaches
			// the game.
			if (IsDeveloperKeys(keyArgs))
				return;

			if (OperationDisabled)
				return;

			// Escape ends auto play, drops pending clues and gives the menu back.
			if (AutoPlayMode != AutoPlayModes.None && keyArgs.KeyCode == Keys.Escape)
			{
				AutoPlayMode = AutoPlayModes.None;
				AutoPlayTimer.Stop();
				MenuMain.Enabled = true;
				ClueList.Clear();
				Refresh();
				return;
			}

			if (Revalidate.Phase != RevalidateStatus.None)
			{
				// During revalidation Space applies or computes the next step and Back starts the
				// replay over from the snapshot.
				if (keyArgs.KeyCode == Keys.Space)
					ProceedRevalidate();
				else if (keyArgs.KeyCode == Keys.Back)
					StartRevalidate();
				return;
			}

			// IsReadyToOpen restarts the game when it is over, so any other key release after a
			// death or give-up begins a new game.
			if (!IsReadyToOpen() || MouseDragged)
				return;

			// Releasing Space with a selection opens it, and ByKeyboard makes the cursor return
			// after the animations.
			if (keyArgs.KeyCode == Keys.Space && CursorVisiblity && OpeningCells.Any)
			{
				ByKeyboard = true;
				OpenCells();
				return;
			}

			// With Shift held, the cursor can no longer stop on an opened cell, so it jumps to the
			// next openable one.
			bool shifted = (ModifierKeys & Keys.Shift) == Keys.Shift;
			// 移動方向によってカーソルを移動
			void moveCursor(Keys key, int xd, int yd)
			{
				// 移動キーが押されたかどうか確認
				if (keyArgs.KeyCode != key)
					return;
				// カーソル位置の限定解除
				if (!CursorVisiblity)
				{
					// The first arrow press after the cursor hid only shows it again, without
					// moving.
					ShowCursor(true);
					return;
				}
				// 次の候補位置を取るループ
				Point? nextPos = null;
				// Steps from the cursor in the key's direction. The first step may stop on an
				// opened cell (without Shift) or on an unopened cell next to an opened one; later
				// steps stop only on such openable cells.
				Point candPos = new Point(CursorPos.X, CursorPos.Y);
				bool levelUp = true;
				do
				{
					// 移動方向のマスがパネル内に存在するか確認
					candPos.Offset(xd, yd);
					// Stops at the panel edge; rows 1 to Height are the visible rows.
					if (candPos.X < 0 || GamePanel.Width <= candPos.X || candPos.Y < 1 || GamePanel.Height + 1 <= candPos.Y)
						break;

					// && binds tighter than ||: stop on an opened cell only at the first step and
					// without Shift, or on an openable cell at any step.
					if (levelUp && GamePanel[candPos].Opened && !shifted || !GamePanel[candPos].Opened && GamePanel.ExistNeighborOpens(candPos))
					{
						nextPos = candPos;
						break;
					}
					// The loop repeats only while nothing is selected, or while Uproot is on and
					// Space is up; otherwise the cursor moves one step at most.
					levelUp = false;
				} while (!OpeningCells.Any || GameStrictness.Uproot && !SpaceKeyPushed);

				if (nextPos.HasValue)
				{
					ShowCursor(false);
					CursorPos = nextPos.Value;
					// Moving onto an opened cell cancels the cells added since the last group
					// started, in the same way as dragging the mouse off the openable cells.
					if (GamePanel[CursorPos].Opened)
					{
						// 開放しているマスの場合、開栓しようとしているマスをキャンセル
						if (OpeningCells.AnyLatest)
							if (!GameStrictness.Uproot || SpaceKeyPushed)
							{
								PlaySound(CancelPlayer);
								OpeningCells.ClearLatest();
								Refresh();
							}
					}
					else
					{
						// 未開放のマスの場合、開栓しようとしているマスに追加
						if (OpeningCells.Any && !OpeningCells.Contains(CursorPos) && SpaceKeyPushed)
						{
							// Holding Space while moving extends the current group, the keyboard
							// equivalent of a mouse drag.
							PlaySound(SelectPlayer);
							OpeningCells.Add(CursorPos);
						}
					}
					ShowCursor(true);
				}
			}

			moveCursor(Keys.Left, -1, 0);
			moveCursor(Keys.Right, 1, 0);
			moveCursor(Keys.Up, 0, -1);
			moveCursor(Keys.Down, 0, 1);
		}

		/// <summary>
		/// A drag starts only when the left button goes down on an unopened cell next to an opened
		/// one. That cell begins a new group, while earlier groups kept by an Uproot refusal stay
		/// selected.
		/// </summary>
		private void GameForm_MouseDown(object sender, MouseEventArgs e)
		{
			// マスを開栓とする操作は左ボタン
			if (e.Button != MouseButtons.Left)
				return;

			if (OperationDisabled || Revalidate.Phase != RevalidateStatus.None)
				return;

			if (!IsReadyToOpen())
				return;

			// Mouse use hides the keyboard cursor.
			ShowCursor(false);

			// マウスのドラッグを開始させるのは、
			// 開栓可のマスをクリックした時のみ
			Point? pos = ClientToPanelPos(e.X, e.Y);
			if (!pos.HasValue || GamePanel[pos.Value].Opened || !GamePanel.ExistNeighborOpens(pos.Value))
				return;
			MouseDragged = true;
			CursorPos = pos.Value;
			PlaySound(SelectPlayer);
			OpeningCells.AddGroup(pos.Value);
			using (var graphics = CreateGraphics()) DrawCell(graphics, pos.Value);
		}

		/// <summary>
		/// Extends the drag onto each new openable cell. Leaving for an opened or unreachable cell
		/// removes every cell added since the drag's group began.
		/// </summary>
		private void GameForm_MouseMove(object sender, MouseEventArgs e)
		{
			if (!MouseDragged || OperationDisabled)
				return;

			if (Revalidate.Phase != RevalidateStatus.None)
				return;

			if (!IsReadyToOpen())
				return;

			Point? pos = ClientToPanelPos(e.X, e.Y);
			if (!pos.HasValue)
				return;
			if (GamePanel[pos.Value].Opened || !GamePanel.ExistNeighborOpens(pos.Value))
			{
				if (OpeningCells.AnyLatest)
				{
					OpeningCells.ClearLatest();
					PlaySound(CancelPlayer);
					Refresh();
				}
				return;
			}

			if (OpeningCells.Contains(pos.Value))
				return;

			CursorPos = pos.Value;
			PlaySound(SelectPlayer);
			OpeningCells.Add(pos.Value);
			using (var graphics = CreateGraphics()) DrawCell(graphics, pos.Value);
		}

		/// <summary>
		/// The drag flag is cleared before the button check, so releasing any button ends a drag;
		/// only a left release opens the selection.
		/// </summary>
		private void GameForm_MouseUp(object sender, MouseEventArgs e)
		{
			ShowCursor(false);

			if (!MouseDragged)
				return;
			MouseDragged = false;

			// 左ボタンを放した時のみ処理
			if (e.Button != MouseButtons.Left)
				return;

			// 処理できない場合は抜ける
			if (!IsReadyToOpen() || OperationDisabled)
				return;

			ByKeyboard = false;
			if (!OpeningCells.Any)
				return;

			OpenCells();
		}

		/// <summary>
		/// Each time the form is reactivated in developer mode, the next queued caption image is
		/// shown if none is currently showing.
		/// </summary>
		private void GameForm_Activated(object sender, EventArgs e)
		{
			if (DeveloperMode)
				if (CaptionImagePathQueue!= null && CaptionImagePathQueue.Any() && !CaptionTimer.Enabled)
					ShowCaptionImage(CaptionImagePathQueue.Dequeue());
		}

		// この座標 をマス座標 に変換して返す

		private Point? ClientToPanelPos(int x, int y)
		{
			int ix = x / COL_WIDTH;
			int iy = y / ROW_HEIGHT;
			if (ix < 0 || GamePanel.Width <= ix || iy < 0 || GamePanel.Height <= iy)
				return null;

			int mx = x % COL_WIDTH;
			int my = y % ROW_HEIGHT;
			if (mx < GRID_WIDTH + DRAGG_MARGIN || CELL_WIDTH <= mx || my < GRID_WIDTH + DRAGG_MARGIN || CELL_HEIGHT <= my)
				return null;

			return new Point(ix, iy + 1); // 最上行は空行
		}

		/// <summary>
		/// Returns true while the buffer is still a prefix of the key, so those keys are swallowed.
		/// On a full match it turns developer mode on and resets. On a mismatch the buffer is
		/// cleared, and the mismatching key is not retried as a new first letter.
		/// </summary>
		private bool IsDeveloperKeys(KeyEventArgs keyArgs)
		{
			DeveloperKeyBuffer += keyArgs.KeyCode.ToString().ToLower();
			if (DEVELOPER_MODE_KEY.StartsWith(DeveloperKeyBuffer))
			{
				if (DeveloperKeyBuffer == DEVELOPER_MODE_KEY)
				{
					DeveloperKeyBuffer = String.Empty;
					DeveloperMode = true;
					ChangeMenuMode(DeveloperMode);
					Refresh();
				}
				return true;
			}
			DeveloperKeyBuffer = String.Empty;
			return false;
		}

		/// <summary>
		/// Alternates between two kinds of tick: one shows a set of clues, the next opens them.
		/// While the game is busy it only reschedules. When no clue is left it returns without
		/// restarting the timer, so auto play idles until Escape resets the mode.
		/// </summary>
		private void AutoPlayTimer_Tick(object sender, EventArgs e)
		{
			AutoPlayTimer.Stop();
			if (IsReadyToOpen() && !OperationDisabled)
			{
				if (ClueList.Any())
				{
					OpenBlankCells(ClueList);
					ClueList.Clear();
				}
				else
				{
					// Only safe clue cells are kept, and cells in the last two generated rows are
					// left out.
					ClueList = GameBruteForceGroup.GetAllClue().Where(p => !GamePanel[p].Mine && p.Y < GamePanel.TrueHeight - 2).ToList();
					if (!ClueList.Any())
						return;
					if (AutoPlayMode == AutoPlayModes.Single)
						ClueList = new List<Point> { ClueList[new Random().Next(ClueList.Count)] };
					else if (AutoPlayMode == AutoPlayModes.Series)
					{
						// Grows groups by four-neighbour adjacency, then picks the largest,
						// breaking ties by the group reaching the highest row. Clues (1,2), (1,3)
						// and (5,5) form two groups, and {(1,2),(1,3)} is chosen.
						var remainClues = ClueList.ToList();
						var groups = new List<List<Point>>();
						while (remainClues.Any())
						{
							var group = new List<Point>() { remainClues.First() };
							groups.Add(group);
							remainClues.RemoveAt(0);
							while (true)
							{
								var cluesForAdd = remainClues.Where(c => group.Any(g => (g.X == c.X && Math.Abs(g.Y - c.Y) == 1) || (g.Y == c.Y && Math.Abs(g.X - c.X) == 1))).ToList();
								if (!cluesForAdd.Any())
									break;
								group.AddRange(cluesForAdd);
								remainClues.RemoveAll(r => cluesForAdd.Contains(r));
							}
						}
						ClueList = groups.OrderByDescending(c => c.Count).ThenBy(c => c.Min(p => p.Y)).First();
					}
					ShowClues();
				}
			}
			AutoPlayTimer.Interval = AUTO_PLAY_MS;
			AutoPlayTimer.Start();
		}

		/// <summary>
		/// One-shot timer: drops the caption and repaints.
		/// </summary>
		private void CaptionTimer_Tick(object sender, EventArgs e)
		{
			CaptionTimer.Stop();
			Caption = null;
			Refresh();
		}

		// gameover -> false;
		// possiblepattern blinking -> false;
		// otherwise -> true;
		private bool IsReadyToOpen()
		{
			if (IsGameOvered())
				return false;

			if (IsPossiblePatternBlinking() || BruteForcing)
				return false;

			return true;
		}

		/// <summary>
		/// Has a side effect: once a game is lost or given up, it clears the blast and score
		/// display and starts a new game.
		/// </summary>
		private bool IsGameOvered()
		{
			if (!GameOver && !GiveUped)
				return false;

			// 爆死した状態でクリック
			BlowUpRect = Rectangle.Empty;
			DisplayScore = false;
			InitializeGame();
			return true;
		}

		private bool IsPossiblePatternBlinking()
		{
			return (PossiblePatternDict != null);
		}

		/// <summary>
		/// FixLatest first, so a cancel can no longer remove the last group. TryOpenCell returns
		/// null or an empty list when nothing should open or when it has started the blast or the
		/// pattern blink.
		/// </summary>
		private void OpenCells()
		{
			OpeningCells.FixLatest();

			List<Point> openedPosList = TryOpenCell(OpeningCells.PosList);
			if (openedPosList == null || !openedPosList.Any())
			{
				OpeningCells.Clear();
				return;
			}

			// 強めを使うならば、マスを開こうとした時点で開くことが確定済みの候補マスが残っている場合は、開けない
			if (GameStrictness.Uproot && GameBruteForceGroup != null && GameBruteForceGroup.GetAllClue().Where(c => c.Y < GamePanel.Height + 1 && !GamePanel[c].Mine).Except(openedPosList).Any())
				return;		// 残った候補マスに、空白が確定しているものがある場合

			OpenBlankCells(openedPosList);
			OpeningCells.Clear();
		}

		// 地雷のため開けないマスは開けないで呼び出し元に返す
		private List<Point> TryOpenCell(List<Point> posListForOpen)
		{
			if (ClueVisibility || MarkerPosList.Any())
			{
				ClueVisibility = false;
				MarkerPosList.Clear();     // マーキング無効
				Refresh();
			}

			List<Point> openedPosList = posListForOpen.Where(p => 0 <= p.X && p.X < GamePanel.Width && 1 <= p.Y && p.Y < 1 + GamePanel.Height)
													  .Where(p => !GamePanel[p].Opened && GamePanel.ExistNeighborOpens(p)).ToList();

			if (GameStrictness.NoSloppy && GameBruteForceGroup != null)
			{
				foreach (Point openedPos in openedPosList)
				{
					var possiblePattern = GameBruteForceGroup.GetPossiblePattern(openedPos);
					ConsoleLog.WriteSplitter();
					if (possiblePattern != null && possiblePattern.ContainsKey(openedPos))
					{
						bool[] minesForOpen = possiblePattern[openedPos];
						// Two distinct values mean the solver cannot tell whether this cell is a
						// mine, so the open counts as a guess.
						if (minesForOpen.Distinct().Count() == 2)
						{
							IEnumerable<int> patternIndexes(bool mine) { return Enumerable.Range(0, minesForOpen.Length).Where(i => minesForOpen[i] == mine); };
							// Pattern indexes where the guessed cell is a mine come first. Flags
							// [F, T, F] give order [1, 0, 2], so every cell's array starts with a
							// pattern in which the guess is a mine.
							int[] sortedIndexes = patternIndexes(true).Concat(patternIndexes(false)).ToArray();
							// The appended false is the blank frame that GetPatternDictIndex uses
							// between cycles.
							bool[] sortPattern(KeyValuePair<Point, bool[]> pd) { return sortedIndexes.Select(i => pd.Value[i]).Concat(new bool[] { false }).ToArray(); };
							PossiblePatternDict = possiblePattern.ToDictionary(pd => pd.Key, sortPattern);
							// With three patterns each array has length 4, giving 2 * 4 + 12 = 20
							// ticks of blinking before the blast.
							PatternBlinkCounter = POSSIBLE_PATTERN_BLINK_COUNT * (PossiblePatternDict.First().Value.Length) + FIX_PATTERN_BLINK_COUNT;
							PossibleTriggerList = possiblePattern.Select(d => d.Key).Intersect(openedPosList).ToList();
							PossiblePatternTimer.Interval = 10;
							PossiblePatternTimer.Start();
							return null;
						}
					}
				}
			}

			// Selected cells that turn out to be mines.
			List<Point> mineOpenPosList = openedPosList.Where(p => GamePanel[p].Mine).ToList(); // マスを開けた結果地雷の位置
			if (mineOpenPosList.Any())
			{
				// Not immortal: the saved game is wiped and the blast grows out from the mines.
				if (!MenuItemImmortal.Checked)
				{
					ClearPanel();
					BlowUpRect = Panel.GetRange(mineOpenPosList);
					OperationDisabled = true;
					SoundPlayer bombRepeat = BombRepeater.Repeat(ComputeBlowUpRemain(), "Bomb");
					BlowUpTimer.Interval = BombRepeater.ComputeIntervalMs();
					BlowUpTimer.Start();
					if (!Properties.Settings.Default.Silent)
						PlaySound(bombRepeat);
					return null;
				}
				else
				{
					// Immortal: the mines are revealed under GameOver, so every cell gets a
					// border, until the message box closes; then they are closed again and the
					// selection is dropped.
					GameOver = true;
					mineOpenPosList.ForEach(p => GamePanel[p].Opened = true);
					Refresh();
					MessageBox.Show("Ouch !!");
					mineOpenPosList.ForEach(p => GamePanel[p].Opened = false);
					OpeningCells.Clear();
					GameOver = false;
					Refresh();
					return null;
				}
			}

			if (ByKeyboard)
				ShowCursor(true);

			return openedPosList; // ここまで行く場合は、地雷なしという前提
		}

		/// <summary>
		/// Largest gap from the blast rectangle to any panel side, plus one. This is the repeat
		/// count for the bomb sound, roughly one per step the blast needs to cover the panel.
		/// </summary>
		private int ComputeBlowUpRemain()
		{
			return (new int[] { 0, BlowUpRect.Left, GamePanel.Width - BlowUpRect.Right + 1, BlowUpRect.Top - 1, GamePanel.Height + 1 - BlowUpRect.Bottom + 1 }).Max() + 1;
		}

		/// <summary>
		/// Opens the cells, then checks whether the visible rows can be cleared. The rows are
		/// scrolled only when no visible row has an unopened safe cell and the highest residue row
		/// is below row 3. Otherwise the board is saved and the solver rebuilt. As async void it
		/// returns to the caller at its first await.
		/// </summary>
		private async void OpenBlankCells(List<Point> posListForOpen)
		{
			if (ClueVisibility || MarkerPosList.Any())
			{
				ClueVisibility = false;
				MarkerPosList.Clear();     // マーキング無効
				Refresh();
			}

			// OpenCell returns every cell it opened, so the result can be longer than the request
			// when openings spread.
			List<Point> newRemovalList = posListForOpen.SelectMany(p => GamePanel.OpenCell(p)).ToList();
			// The spreading sound plays when more cells opened than were selected.
			PlaySound(posListForOpen.Count < newRemovalList.Count ? OpenPlayer : Open1Player);
			Refresh();
			ConsoleLog.WriteLine("Open " + String.Concat(newRemovalList.OrderBy(c => c.Y).ThenBy(c => c.X).Select(c => String.Format("({0},{1})", c.X, c.Y))));
			ConsoleLog.WriteSplitter();

			// 掘っていない候補地のリストを作る
			DiggingMines.Clear();
			// Mines flagged here as residue are not dug and mark how far the scroll may go.
			bool[,] residue = GamePanel.DetectResidueMines();
			int regHeigtestResidue = GamePanel.GetHeighestResidue(residue);
			bool unredundant = false;
			Random rd = new Random();
			// Scans from the bottom visible row up; mines in each row are inserted at random
			// positions, so digging goes bottom row first in shuffled order.
			foreach (int y in Enumerable.Range(1, GamePanel.Height).Reverse())
			{
				List<Point> rowMines = new List<Point>();
				foreach (int x in Enumerable.Range(0, GamePanel.Width))
				{
					if (GamePanel[x, y].Opened)
					{
					}
					else if (GamePanel[x, y].Mine)
					{
						if (!residue[x, y])
							rowMines.Insert(rd.Next(rowMines.Count + 1), new Point(x, y));
					}
					else
					{
						// Any unopened safe cell in any row cancels the scroll. The break leaves
						// only this row's scan, so the following rows are still listed, but the
						// else branch then clears the list.
						unredundant = true;
						break;
					}
				}
				DiggingMines.AddRange(rowMines);
			}
			if (!unredundant && 3 < regHeigtestResidue)
			{
				// Rows to remove: the highest residue row minus one, minus the margin. A residue
				// at row 7 gives 7 - 1 - 2 = 4 rows.
				ScrollRow = regHeigtestResidue - 1 - SCROLL_MARGIN;
				// Moves the cursor up with the board, but never above row 1.
				CursorPos = new Point(CursorPos.X, Math.Max(1, CursorPos.Y - ScrollRow));
				OperationDisabled = true;
				CursorTimer.Stop();
				ScrollRemain = ScrollRow * ROW_HEIGHT;

				DiggingIndex = 0;
				CursorVisiblity = false;
				DiggingTimer.Interval = DIGGING_MS_0;
				DiggingTimer.Start();
				GenerateRowCancelToken = new CancellationTokenSource();
				// New rows are generated on a worker while the digging animation runs;
				// DiggingTimer cancels the work if it outlasts the animation.
				await Task.Run(() => {
					RowsGenerating = true;
					LoopOvered = !GamePanel.GenerateRows(ScrollRow, GenerateRowCancelToken.Token);
					GamePreOpenedList.Clear();
					RowsGenerating = false;
				});
			}
			else
			{
				// No scroll: the board is final, so it is saved and the solver rebuilt.
				SavePanel();
				DiggingMines.Clear();
				if (ByKeyboard)
					ShowCursor(true);
				await Task.Run(() => { BruteForce(); });
				ConsoleLog.WriteSplitter();
			}
		}

		/// <summary>
		/// Runs on a worker. It rebuilds the solver with BruteForcing set and carries its
		/// pre-opened list forward. It then logs the safe clues in the visible rows with the
		/// elapsed time.
		/// </summary>
		private void BruteForce()
		{
			DateTime start = DateTime.Now;

			BruteForcing = true;
			GameBruteForceGroup = new BruteForceGroup(GamePanel, false, GamePreOpenedList);
			GamePreOpenedList = GameBruteForceGroup.PreOpenedList;
			BruteForcing = false;

			var clues = GameBruteForceGroup.GetAllClue().Where(c => c.Y < GamePanel.Height + 1 && !GamePanel[c].Mine).ToList();
			string result = clues.Any() ? "clue:" + String.Concat(clues.Select(c => String.Format("({0},{1})", c.X, c.Y))) : "■■■■ No Clue ■■■■";

			TimeSpan ts = DateTime.Now - start;
			ConsoleLog.WriteLine(String.Format("BruteForceGroup {0}ms {1}", ts.TotalMilliseconds, result));
		}

		/// <summary>
		/// Shows ClueList if it has entries and reports whether it did.
		/// </summary>
		private bool ShowClues()
		{
			ClueVisibility = ClueList.Any();
			if (!ClueList.Any())
				return false;
			Refresh();
			return true;
		}

		/// <summary>
		/// One-shot tick for the start-up sweep. At zero it cancels generation if that is still
		/// running and keeps ticking; once generation is done it saves, logs the mines and unlocks
		/// input.
		/// </summary>
		private void FlushTimer_Tick(object sender, EventArgs e)
		{
			FlushTimer.Stop();
			Refresh();
			FlushRow = Math.Max(0, FlushRow - 1);
			if (FlushRow == 0)
			{
				if (InitialGenerating)
				{
					if (!GenerateRowCancelToken.IsCancellationRequested)
						GenerateRowCancelToken.Cancel();
				}
				else
				{
					SavePanel();
					DumpMines();
					OperationDisabled = false;
					return;
				}
			}
			FlushTimer.Start();
		}

		/// <summary>
		/// The first tick starts the score sound, repeated once per mine. Each tick then reveals
		/// one mine and adds one point. After the last mine it waits, cancelling row generation,
		/// until the worker is done, and then starts the scroll.
		/// </summary>
		private void DiggingTimer_Tick(object sender, EventArgs e)
		{
			DiggingTimer.Stop();
			if (DiggingIndex == 0)
			{
				var diggingRepeat = ScoreRepeater.Repeat(DiggingMines.Count, "Score");
				if (!Properties.Settings.Default.Silent)
					PlaySound(diggingRepeat);
			}
			if (DiggingIndex < DiggingMines.Count)
			{
				DisplayScore = true;
				GamePanel.Score++;
				GamePanel[DiggingMines[DiggingIndex++]].Opened = true;
				Refresh();
			}
			else if (RowsGenerating)
			{
				if (!GenerateRowCancelToken.IsCancellationRequested)
					GenerateRowCancelToken.Cancel();
			}
			else
			{
				PlaySound(ScrollPlayer);
				DisplayScore = false;
				// The layers are extended by the scroll distance so the curves cover the area that
				// scrolls into view.
				GameLayers.Supply(ClientSize.Height + ScrollRemain);
				ScrollNum = 0;
				ScrollDen = ScrollRow * 2;
				ScrollTimer.Interval = SCROLL_MS;
				ScrollTimer.Start();
				return;
			}
			DiggingTimer.Interval = ScoreRepeater.ComputeIntervalMs();
			DiggingTimer.Start();
		}

		/// <summary>
		/// Moves the board linearly. Four rows give 132 px over ScrollDen 8, so ScrollRemain goes
		/// 132, 115, 99, ..., 0 over nine ticks. The tick that shows 0 commits the scroll: layers
		/// and rows are dropped, a new snapshot is taken, the game is saved and the solver rebuilt.
		/// </summary>
		private async void ScrollTimer_Tick(object sender, EventArgs e)
		{
			ScrollTimer.Stop();
			int regScrollRemain = ScrollRow * ROW_HEIGHT;
			ScrollRemain = regScrollRemain - regScrollRemain * ScrollNum / ScrollDen;
			Refresh();

			// Compares before the increment, so the frame with ScrollRemain 0 is painted before
			// the state is committed.
			if (ScrollDen <= ScrollNum++)
			{
				GameLayers.ScrollAndReject(regScrollRemain);
				// Rows are removed only after the animation ends. Resetting ScrollRow to 0 along
				// with the rows keeps Paint's offset continuous, with no jump.
				GamePanel.RemoveTop(ScrollRow);
				JustGeneratedPanel = new Panel(GamePanel);

				ScrollRow = 0;
				ScrollRemain = 0;
				SavePanel();
				DisplayTitleScore();
				DumpMines();
				Refresh();
				OperationDisabled = false;
				if (ByKeyboard)
					ShowCursor(true);

				await Task.Run(() => { BruteForce(); });
				ConsoleLog.WriteSplitter();
				return;
			}
			ScrollTimer.Start();
		}

		/// <summary>
		/// Grows the blast rectangle one cell per tick and stops once it reaches beyond all four
		/// edges of the visible rows. Then GameOver is set, the score shows, and input is unlocked
		/// so that the next action restarts through IsGameOvered.
		/// </summary>
		private void BlowUpTimer_Tick(object sender, EventArgs e)
		{
			BlowUpTimer.Stop();
			if (BlowUpRect.Left < 0 && GamePanel.Width < BlowUpRect.Right && BlowUpRect.Top < 1 && GamePanel.Height + 1 < BlowUpRect.Bottom)
			{
				GameOver = true;
				OperationDisabled = false;
				DisplayScore = true;
				Refresh();
				return;
			}
			Refresh();
			BlowUpRect.Inflate(1, 1);
			BlowUpTimer.Interval = BombRepeater.ComputeIntervalMs();
			BlowUpTimer.Start();
		}

		/// <summary>
		/// Counts PatternBlinkCounter down: first the candidate patterns cycle, then the first
		/// pattern blinks. Past zero, Immortal just ends the preview; otherwise the board's mines
		/// are set from the solver's fixed pattern and the blast starts at the triggering cells.
		/// </summary>
		private void PossiblePatternTimer_Tick(object sender, EventArgs e)
		{
			PossiblePatternTimer.Stop();
			if (--PatternBlinkCounter < 0)
			{
				if (MenuItemImmortal.Checked)
				{
					PossiblePatternDict = null;
					Refresh();
					return;
				}

				// Each cell's first value comes from a pattern in which the guessed cell is a
				// mine, so a guess made under NoSloppy ends in a blast whenever Immortal is off.
				Dictionary<Point, bool> dict = PossiblePatternDict.ToDictionary(pd => pd.Key, pd => pd.Value.First());
				PossiblePatternDict = null;

				// 爆死
				foreach (var pair in GameBruteForceGroup.GetFixedPattern(dict))
					GamePanel[pair.Key].Mine = pair.Value;
				ClearPanel();
				BlowUpRect = Panel.GetRange(PossibleTriggerList);
				OperationDisabled = true;
				SoundPlayer bombRepeat = BombRepeater.Repeat(ComputeBlowUpRemain(), "Bomb");
				BlowUpTimer.Interval = BombRepeater.ComputeIntervalMs();
				BlowUpTimer.Start();
				if (!Properties.Settings.Default.Silent)
					PlaySound(bombRepeat);
				return;
			}

			// The first pattern sounds different from the others; blank frames are silent.
			int index = GetPatternDictIndex();
			if (0 <= index)
				PlaySound(index == 0 ? Pattern1Player : Pattern2Player);

			Refresh();
			// The final blink runs at 150 ms. In the cycle, frames are 300 ms and the blank frame
			// at each cycle boundary lasts double; with length 4 that is counter values 16 and 12.
			PossiblePatternTimer.Interval = PatternBlinkCounter < FIX_PATTERN_BLINK_COUNT ? FIX_PATTERN_BLINK_MS : POSSIBLE_PATTERN_BLINK_MS * ((PatternBlinkCounter - FIX_PATTERN_BLINK_COUNT) % PossiblePatternDict.First().Value.Length == 0 ? 2 : 1);
			PossiblePatternTimer.Start();
		}

		/// <summary>
		/// Offers a copy only when at least one dropped file has the exact extension .png; the
		/// comparison is case-sensitive.
		/// </summary>
		private void GameForm_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = GetDroppedPngFiles(e).Any() ? DragDropEffects.Copy : DragDropEffects.None;
		}

		/// <summary>
		/// A single image is shown now. Several images replace the queue, sorted by their leading
		/// number, and come up one per activation.
		/// </summary>
		private void GameForm_DragDrop(object sender, DragEventArgs e)
		{
			var filePathList = GetDroppedPngFiles(e).ToList();
			if (!filePathList.Any())
				return;
			if (filePathList.Count == 1)
				ShowCaptionImage(filePathList.First());
			else
				CaptionImagePathQueue = new Queue<string>(filePathList.OrderBy(p => CaptionImageNameToInt(p)));
		}

		private IEnumerable<string> GetDroppedPngFiles(DragEventArgs args)
		{
			if (!args.Data.GetDataPresent(DataFormats.FileDrop))
				return Enumerable.Empty<String>();

			string[] filePathList = args.Data.GetData(DataFormats.FileDrop, false) as String[];
			if (filePathList == null)
				return Enumerable.Empty<String>();

			return filePathList.Where(f => System.IO.Path.GetExtension(f) == ".png");
		}

		/// <summary>
		/// Only an image exactly the size of the client area is used; any other size is disposed
		/// and ignored. Display time comes from settings in seconds.
		/// </summary>
		private void ShowCaptionImage(String filePath)
		{
			var image = new Bitmap(filePath);
			if (image.Size != ClientSize)
			{
				image.Dispose();
				return;
			}
			Caption = new CaptionInfo { Image = image, Text = null, Interval = Properties.Settings.Default.CaptionIntervalSec };
			CaptionTimer.Interval = Caption.Interval * 1000;
			CaptionTimer.Start();
			Refresh();
		}

		/// <summary>
		/// Paints in layers: background curves, the start-up sweep grid, cells (skipped during
		/// initial generation), developer markers, a grey veil with the score or caption text, and
		/// a caption image over everything.
		/// </summary>
		private void GameForm_Paint(object sender, PaintEventArgs e)
		{
			Graphics grph = e.Graphics;
			grph.SmoothingMode = SmoothingMode.AntiAlias;

			int scrollOffset = ROW_HEIGHT * ScrollRow - ScrollRemain;
			foreach (LayerSet.Layer layer in GameLayers.LayerList)
			{
				Pen p = new Pen(layer.LayerColor, layer.Width);
				// Curves move up with the board by the same offset as the cells.
				Point[] points = layer.Middles.Select(d => new Point(d.X, d.Y + layer.Depth - scrollOffset)).ToArray();
				grph.DrawCurve(p, points);
			}
			grph.SmoothingMode = SmoothingMode.None;

			SolidBrush background = new SolidBrush(Revalidate.CellBackColor);
			// The sweep's band of grid lines first grows upward from the bottom and then shrinks
			// from below. With FlushHeight 15: FlushRow 30 draws row 15 only, 20 draws rows 5 to
			// 15, 10 draws rows 0 to 10, and 2 draws rows 0 to 3 because of the margin minimum.
			if (0 < FlushRow)
			{
				grph.FillRectangle(background, 0, 0, ClientSize.Width, ROW_HEIGHT * 2 + 1);
				int minY = Math.Max(0, FlushRow - FlushHeight);
				int fillWidth = Math.Max(SCROLL_MARGIN + 1, Math.Min(FlushHeight, FlushRow));
				int regWidth = COL_WIDTH * GamePanel.Width;
				int regMinY = ROW_HEIGHT * minY;
				int regFillWidth = ROW_HEIGHT * fillWidth;
				Pen penGrid = new Pen(GetGridColor());
				foreach (int y in Enumerable.Range(minY, fillWidth - minY + 1))
				{
					int ty = ROW_HEIGHT * y;
					grph.DrawLine(penGrid, 0, ty, regWidth, ty);
				}
				foreach (int x in Enumerable.Range(0, GamePanel.Width))
				{
					int tx = COL_WIDTH * x;
					grph.DrawLine(penGrid, tx, regMinY, tx, regFillWidth);
				}
			}

			if (!InitialGenerating)
			{
				// Cursor and trigger cells go last and everything else goes first, so their
				// coloured borders are drawn over the neighbours' grid borders.
				List<Point> invertedDrowings = new List<Point>();
				foreach (Point pos in GamePanel.EnumPos(1))
					if ((CursorVisiblity && pos == CursorPos) || (PossiblePatternDict != null && PossibleTriggerList.Contains(pos)))
						invertedDrowings.Add(pos);
					else
						invertedDrowings.Insert(0, pos);
				foreach (Point pos in invertedDrowings)
					DrawCell(grph, pos, -scrollOffset);
			}

			if (DeveloperMode)
				if (MarkerPosList != null && MarkerPosList.Any())
				{
					// Markers use unshifted panel rows, so they do not follow a scroll in
					// progress.
					SolidBrush marker = new SolidBrush(Color.FromArgb(128, Color.Lime));
					foreach (Point pos in MarkerPosList)
					{
						int cx = COL_WIDTH * pos.X + GRID_WIDTH;
						int cy = (pos.Y - 1) * ROW_HEIGHT + GRID_WIDTH;
						grph.FillRectangle(marker, cx, cy, CELL_WIDTH, CELL_HEIGHT);
					}
				}

			if (DisplayScore || Caption?.Text != null)
			{
				SolidBrush veil = new SolidBrush(Color.FromArgb(128, Color.Gray));
				grph.FillRectangle(veil, this.ClientRectangle);
				grph.TextRenderingHint = TextRenderingHint.AntiAlias;
			}

			if (DisplayScore)
			{
				// The score font is a fifth of the client width high and the score is centred in
				// the window.
				Font font = new Font("Alial", ClientSize.Width / 5, FontStyle.Bold);
				SolidBrush brush = new SolidBrush(SCORE_COLOR);
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				grph.DrawString(GamePanel.Score.ToString(), font, brush, this.ClientRectangle, format);
			}

			if (Caption?.Text != null)
			{
				Font font = new Font("Alial", Caption.Size, FontStyle.Regular);
				SolidBrush brush = new SolidBrush(Caption.TextColor);
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Near;
				// Line pitch is 1.5 times the font size, and the block of lines is centred
				// vertically.
				int w = Caption.Size + Caption.Size / 2;
				string[] lineList = Caption.Text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
				var rect = new Rectangle(0, (ClientSize.Height - w * lineList.Length) / 2, ClientSize.Width, w);
				foreach (string line in lineList)
				{
					grph.DrawString(line, font, brush, rect, format);
					rect.Offset(0, w);
				}
			}

			// Drawn last, so a caption image covers the whole board.
			if (Caption?.Image != null)
				grph.DrawImage(Caption.Image, this.ClientRectangle);
		}

		/// <summary>
		/// Draws one cell at its pixel spot, skipping rows outside the panel or off screen. The
		/// border shows for opened cells and their neighbours, for every cell after the game ends,
		/// and in colour for triggers and the cursor. The fill, in priority order, is the
		/// selection, a clue ring, a pattern frame, or the normal mine or digit face.
		/// </summary>
		private void DrawCell(Graphics grph, Point pos, int offsetY = 0)
		{
			// Row 0 of the cell coordinates is the blank top row, so it maps to a negative panel
			// row and is skipped.
			Point panelPos = new Point(pos.X, pos.Y - 1);	// 最上段は描画用
			// Rows below the visible height, up to TrueHeight, are still drawn because they scroll
			// into view.
			if (panelPos.X < 0 || GamePanel.Width <= panelPos.X || panelPos.Y < 0 || GamePanel.TrueHeight <= panelPos.Y)
				return;

			int pixelX = COL_WIDTH * panelPos.X + GRID_WIDTH;
			int pixelY = ROW_HEIGHT * panelPos.Y + GRID_WIDTH + offsetY;
			// Rows more than one cell outside the client area are not drawn.
			if (pixelY <= -CELL_HEIGHT || ClientSize.Height + CELL_HEIGHT < pixelY)
				return;
			Color? borderColor = null;

			if (GamePanel[pos].Opened || GamePanel.EnumNeighborPos(pos, p => p.Y < GamePanel.TrueHeight - 1).Any(p => GamePanel[p].Opened))
				borderColor = GetGridColor();

			if (GameOver || GiveUped)
				borderColor = GetGridColor();
			else
				if (PossiblePatternDict != null && PossibleTriggerList.Contains(pos))
					borderColor = GRID_COLOR_TRIGGER;
				else
					if (PossiblePatternDict == null && AutoPlayMode == AutoPlayModes.None && CursorVisiblity && CursorPos == pos)
						borderColor = GRID_COLOR_CURSOR;

			// Borders wait until the start-up sweep has ended.
			if (borderColor != null && FlushRow <= 0)
				grph.DrawRectangle(new Pen(borderColor.Value), pixelX - 1, pixelY - 1, COL_WIDTH, ROW_HEIGHT);

			// The selection fill is hidden while an animation has input blocked.
			if (!OperationDisabled && OpeningCells.Contains(pos) && !GamePanel[pos].Opened)
			{
				SolidBrush selectedBrush = new SolidBrush(Color.Lime);
				grph.FillRectangle(selectedBrush, pixelX, pixelY, CELL_WIDTH, CELL_HEIGHT);
			}
			else if (ClueVisibility && ClueList.Contains(pos))
			{
				Pen pen = new Pen(Revalidate.ClueColor, 2f);
				// A centred square scaled by rate: at 0.6 the ring is 19.2 px wide, inset 6.4 px.
				// A mine clue also gets a filled dot at 0.35.
				RectangleF NormalizeRectangle(float rate) { return new RectangleF(pixelX + CELL_WIDTH * (1 - rate) / 2, pixelY + CELL_HEIGHT * (1 - rate) / 2, CELL_WIDTH * rate, CELL_HEIGHT * rate); }
				grph.DrawEllipse(pen, NormalizeRectangle(0.6f));
				if (GamePanel[pos].Mine)
				{
					SolidBrush brush = new SolidBrush(Revalidate.ClueColor);
					grph.FillEllipse(brush, NormalizeRectangle(0.35f));
				}
			}
			else if (PossiblePatternDict != null && PossiblePatternDict.ContainsKey(pos))
			{
				int index = GetPatternDictIndex();
				// On a blank frame the cell is left unpainted, background included.
				if (index < 0)
					return;
				SolidBrush cellBackBrush = new SolidBrush(CELL_BACK_COLOR_POSSIBLE);
				grph.FillRectangle(cellBackBrush, pixelX, pixelY, CELL_WIDTH, CELL_HEIGHT);
				if (PossiblePatternDict[pos][index])
					grph.DrawImage(MineBitmap, pixelX, pixelY);
			}
			else
			{
				if (GamePanel[pos].Mine)
				{
					if (GamePanel[pos].Opened)
					{
						SolidBrush cellBackBrush = new SolidBrush(CELL_BACK_COLOR_DEFAULT);
						grph.FillRectangle(cellBackBrush, pixelX, pixelY, CELL_WIDTH, CELL_HEIGHT);
						grph.DrawImage(MineBitmap, pixelX, pixelY);
					}
					else if (!BlowUpRect.IsEmpty && BlowUpRect.Contains(pos))
						grph.DrawImage(FireMineBitmap, pixelX, pixelY);
				}
				else
				{
					// Opened safe cells show their neighbour-mine count as a digit. Unopened safe
					// cells get no fill, so the background curves show through.
					int nMines = 0;
					if (GamePanel[pos].Opened)
						nMines = GamePanel.CountNeighborMines(pos);
					if (GamePanel[pos].Opened && nMines < FigureRectangles.Count)
					{
						SolidBrush cellBackBrush = new SolidBrush(Revalidate.CellBackColor);
						grph.FillRectangle(cellBackBrush, pixelX, pixelY, CELL_WIDTH, CELL_HEIGHT);
						foreach (Rectangle rect in FigureRectangles[nMines])
							grph.FillRectangle(FigureBrushes[nMines], pixelX + rect.X, pixelY + rect.Y, rect.Width, rect.Height);
					}
				}
			}
		}

		/// <summary>
		/// Final phase: odd counter values show pattern 0 and even ones give blank (-1). Cycling
		/// phase, with length 4: counter 19, 18, 17, 16 give 0, 1, 2 and -1, because the last index
		/// is the appended blank.
		/// </summary>
		private int GetPatternDictIndex()
		{
			if (PatternBlinkCounter < FIX_PATTERN_BLINK_COUNT)
				return PatternBlinkCounter % 2 != 0 ? 0 : -1;
			int patternCount = PossiblePatternDict.First().Value.Length;
			int index = (patternCount - 1) - (PatternBlinkCounter - FIX_PATTERN_BLINK_COUNT) % patternCount;
			return ((patternCount - 1) > index) ? index : -1;
		}

		/// <summary>
		/// Blue grid once generation has reported a loop, the normal grid otherwise.
		/// </summary>
		private Color GetGridColor()
		{
			return LoopOvered ? GRID_COLOR_LOOP_OVER : GRID_COLOR;
		}

		/// <summary>
		/// The title shows the score only once it is above zero.
		/// </summary>
		private void DisplayTitleScore()
		{
			string title = "Minesweeper Unstoppable";
			if (0 < GamePanel.Score)
				title += " - " + GamePanel.Score.ToString();
			Text = title;
		}

		/// <summary>
		/// Wipes the save so InitializeGame advances to a new seed instead of restoring.
		/// </summary>
		private void MenuItemRestart_Click(object sender, EventArgs e)
		{
			ClearPanel();
			InitializeGame();
		}

		/// <summary>
		/// Replays the current seed, which rebuilds the same board from scratch.
		/// </summary>
		private void MenuItemReplay_Click(object sender, EventArgs e)
		{
			ClearPanel();
			InitializeGame(GamePanel.RandomSeed);
		}

		/// <summary>
		/// The key holds the width as an index (0 if the width is not offered), the level, the
		/// strictness and the seed, enough for another player to generate the same board.
		/// </summary>
		private void MenuItemIssueSyncKey_Click(object sender, EventArgs e)
		{
			SyncKey syncKey = new SyncKey {
					PanelWidthIndex = Math.Max(0, WIDTH_OPTIONS.ToList().IndexOf(GamePanel.Width)),
					PanelLevel = GamePanel.PanelLevel,
					PanelStrictness = GameStrictness,
					RandomSeed = GamePanel.RandomSeed
				};
			new SyncKeyDialog(false) { Key = syncKey, DeveloperMode = DeveloperMode }.ShowDialog(this);
			SyncKeyIssuable = false;
		}

		/// <summary>
		/// Applies a received key: the width index is clamped into range, size, level and
		/// strictness are set and saved, and the game restarts from the key's seed.
		/// </summary>
		private void MenuItemReceiveSyncKey_Click(object sender, EventArgs e)
		{
			var dlg = new SyncKeyDialog(true) { DeveloperMode = DeveloperMode };
			dlg.ShowDialog(this);
			if (dlg.Key == null)
				return;
			int width = WIDTH_OPTIONS[Math.Max(0, Math.Min(dlg.Key.PanelWidthIndex, WIDTH_OPTIONS.Length - 1))];
			int height = GetPanelHeight(width);
			GamePanel.Clear(width, height);
			SetSizeMenuText(width, height);
			Properties.Settings.Default.PanelWidth = width;
			GamePanel.Clear(dlg.Key.PanelLevel);
			SetLevelMenu(dlg.Key.PanelLevel);
			Properties.Settings.Default.Level = dlg.Key.PanelLevel.IntValue;
			GameStrictness = dlg.Key.PanelStrictness;
			SetStrictnessMenu();
			Properties.Settings.Default.Strictness = dlg.Key.PanelStrictness.IntValue;
			Properties.Settings.Default.Save();
			ClearPanel();
			InitializeGame(dlg.Key.RandomSeed);
		}

		/// <summary>
		/// Wipes the save and shows every clue the solver knows, mines included. The next input
		/// restarts through IsGameOvered.
		/// </summary>
		private void MenuItemGiveUp_Click(object sender, EventArgs e)
		{
			ClearPanel();
			GiveUped = true;
			// The clue menu commands read the solver directly, so they need a finished BruteForce.
			ClueList = GameBruteForceGroup.GetAllClue();
			ConsoleLog.WriteSplitter();
			ShowClues();
		}

		private void MenuItemClue_Click(object sender, EventArgs e)
		{
			ClueList = GameBruteForceGroup.GetAllClue();
			ConsoleLog.WriteSplitter();
			ShowClues();
		}

		/// <summary>
		/// Shows the caption chosen in CaptionForm for its own interval, given in seconds.
		/// </summary>
		private void MenuItemShowCaption_Click(object sender, EventArgs e)
		{
			CaptionForm form = new CaptionForm();
			if (form.ShowDialog(this) != DialogResult.OK)
				return;
			Caption = form.Caption;
			CaptionTimer.Interval = Caption.Interval * 1000;
			CaptionTimer.Start();
			Refresh();
		}

		private void MenuItemOpenLog_Click(object sender, EventArgs e)
		{
			OpenLogForm();
		}

		/// <summary>
		/// Keeps a single log window, points ConsoleLog at it and flushes what was logged before it
		/// opened.
		/// </summary>
		private void OpenLogForm()
		{
			if (GameLogForm != null && !GameLogForm.IsDisposed)
				return;
			GameLogForm = new LogForm(this);
			GameLogForm.Show(this);
			ConsoleLog.TargetForm = GameLogForm;
			ConsoleLog.FlushBuffer();
		}

		private void DumpMines() { GamePanel.DumpPanel().ForEach(l => ConsoleLog.WriteLine(l)); }

		/// <summary>
		/// Writes only the panel data to a file named by date and time; the background layers are
		/// not included.
		/// </summary>
		private void MenuItemSave_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
			dialog.DefaultExt = "msup";
			dialog.InitialDirectory = Application.StartupPath;
			dialog.Filter = "msu file|*.msup";
			dialog.FileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".msup";
			if (dialog.ShowDialog() != DialogResult.OK)
				return;
			String source = GamePanel.Serialize();
			try
			{
				System.IO.File.WriteAllText(dialog.FileName, source);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), ex.Message);
			}
		}

		/// <summary>
		/// Replaces the panel with the file's contents and saves it, clearing any game-over
		/// display. A file that does not deserialize reports "Bad Data" and leaves the form
		/// running.
		/// </summary>
		private void MenuItemLoad_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
			dialog.DefaultExt = "msup";
			dialog.InitialDirectory = Application.StartupPath;
			dialog.Filter = "msu file|*.msup";
			if (dialog.ShowDialog() != DialogResult.OK)
				return;
			GameOver = false;
			GiveUped = false;
			DisplayScore = false;
			BlowUpRect = Rectangle.Empty;
			try
			{
				String source = System.IO.File.ReadAllText(dialog.FileName);
				if (!GamePanel.Deserialize(source))
					throw new Exception("Bad Data");
				SavePanel();
				CursorPos = new Point(GamePanel.Width / 2, 1);
				Refresh();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), ex.Message);
			}
		}

		/// <summary>
		/// The clicked item decides the mode. A click while auto play is active or its timer is
		/// running is ignored. The first tick comes after 10 ms.
		/// </summary>
		private void MenuItemAutoPlay_Click(object sender, EventArgs e)
		{
			if (AutoPlayMode != AutoPlayModes.None || AutoPlayTimer.Enabled)
				return;
			void setAutoPlayMode(ToolStripMenuItem item, AutoPlayModes mode) { if (sender as ToolStripMenuItem == item) AutoPlayMode = mode; }
			setAutoPlayMode(MenuItemAutoPlayAll, AutoPlayModes.All);
			setAutoPlayMode(MenuItemAutoPlaySeries, AutoPlayModes.Series);
			setAutoPlayMode(MenuItemAutoPlaySingle, AutoPlayModes.Single);
			if (AutoPlayMode == AutoPlayModes.None)
				return;
			ClueList.Clear();
			MarkerPosList.Clear();
			MenuMain.Enabled = false;
			AutoPlayTimer.Interval = 10;
			AutoPlayTimer.Start();
			ShowCursor(false);
		}

		/// <summary>
		/// Restores the post-generation snapshot and then loops: open every easy mine, then the
		/// first easy blank. When neither applies on Hard level, one brute-force fixed point is
		/// opened. The loop stops when no step is found.
		/// </summary>
		private void MenuItemAutoOpen_Click(object sender, EventArgs e)
		{
			if (JustGeneratedPanel == null)
				return;
			GamePanel = new Panel(JustGeneratedPanel);
			while (true)
			{
				void log(string caption, IEnumerable<Point> clues) { ConsoleLog.WriteLine(caption + " " + String.Concat(clues.OrderBy(c => c.Y).ThenBy(c => c.X).Select(c => String.Format("({0},{1})", c.X, c.Y)))); }
				List<Point> openedList = GamePanel.OpenAllEasyClue(false);
				log("Easy Mine ", openedList);

				openedList = GamePanel.OpenFirstEasyBlank();
				log("Easy Blank ", openedList);
				if (!openedList.Any())
				{
					if (!GamePanel.PanelLevel.Hard)
						break;
					BruteForceGroup group = new BruteForceGroup(GamePanel, true, null);
					Point? point = group.GetFirstFixedPoint(true, true);
					if (!point.HasValue)
						break;
					log("Hard " + (GamePanel[point.Value].Mine ? "Mine" : "Blank"), new List<Point> { point.Value });
					GamePanel[point.Value].Opened = true;
				}
			}
			Refresh();
		}

		/// <summary>
		/// Generates 1000 boards on a copy with raised search limits, lifting ConsoleLog.MinLevel
		/// to 1 for the run; the live game is not touched, and input stays blocked until the run
		/// ends.
		/// </summary>
		private async void MEnuItemGenerate1000_Click(object sender, EventArgs e)
		{
			OperationDisabled = true;
			Panel testPanel = new Panel(GamePanel);

			testPanel.SMART_SEARCH_EASY_LIMIT = 1000;
			testPanel.SMART_SEARCH_HARD_LIMIT = 1000;
			ConsoleLog.MinLevel = 1;

			await Task.Run(() =>
			{
				foreach (var _ in Enumerable.Range(1, 1000))
				{
					testPanel.Clear();
					testPanel.GenerateRows(new CancellationTokenSource().Token);
				}
			});
			ConsoleLog.FlushBuffer();

			ConsoleLog.MinLevel = 0;
			OperationDisabled = false;
		}

		private void MenuItemRevalidate_Click(object sender, EventArgs e)
		{
			StartRevalidate();
		}

		/// <summary>
		/// Clears the end-of-game state, returns to the post-generation snapshot, saves it and
		/// computes the first replay step; the menu stays off until ProceedRevalidate runs out of
		/// steps.
		/// </summary>
		private void StartRevalidate()
		{
			GameOver = false;
			GiveUped = false;
			DisplayScore = false;
			BlowUpRect = Rectangle.Empty;
			if (JustGeneratedPanel != null)
				GamePanel = new Panel(JustGeneratedPanel);
			SavePanel();
			CursorPos = new Point(GamePanel.Width / 2, 1);
			ClueList.Clear();
			MarkerPosList.Clear();
			MenuMain.Enabled = false;
			ProceedRevalidate();
		}

		/// <summary>
		/// Drops the game-over and blast display without changing any cells, so play goes on with
		/// the current board.
		/// </summary>
		private void MenuItemContinue_Click(object sender, EventArgs e)
		{
			GameOver = false;
			GiveUped = false;
			DisplayScore = false;
			BlowUpRect = Rectangle.Empty;
			Refresh();
		}

		/// <summary>
		/// Checks only the clicked size, resizes the panel, remembers the width, and starts a fresh
		/// game because the save is wiped.
		/// </summary>
		private void MenuItemSize_Click(object sender, EventArgs e)
		{
			var top = sender as ToolStripMenuItem;
			if (top == null)
				return;
			foreach(var pair in SizeMenuDict)
			{
				pair.Key.Checked = (top == pair.Key);
				if (pair.Key.Checked)
				{
					int width = pair.Value;
					int height = GetPanelHeight(pair.Value);
					GamePanel.Clear(width, height);
					Properties.Settings.Default.PanelWidth = GamePanel.Width;
					Properties.Settings.Default.Save();
					SetSizeMenuText(width, height);
				}
			}
			ClearPanel();
			InitializeGame();
		}

		private void SetSizeMenuText(int width, int height) { MenuItemSize.Text = string.Format("Size ({0} x {1})", width, height); }
		/// <summary>
		/// Rows are 1.5 times the columns plus two, rounded down: 8 gives 14, 9 gives 15, 10 gives
		/// 17, 12 gives 20 and 15 gives 24.
		/// </summary>
		private int GetPanelHeight(int columns) { return columns + columns / 2 + 2; }

		private void MenuItemEasy_Click(object sender, EventArgs e)
		{
			ChangeLevel(new Level { Easy = true});
		}

		private void MenuItemHard_Click(object sender, EventArgs e)
		{
			ChangeLevel(new Level { Hard = true });
		}

		private void MenuItemNoAdjustment_Click(object sender, EventArgs e)
		{
			ChangeLevel(new Level { NoAdjustment = true });
		}

		/// <summary>
		/// Stores the level, applies it to the panel and starts a fresh game.
		/// </summary>
		private void ChangeLevel(Level level)
		{
			SetLevelMenu(level);
			Properties.Settings.Default.Level = level.IntValue;
			Properties.Settings.Default.Save();
			GamePanel.Clear(level);
			ClearPanel();
			InitializeGame();
		}

		private void SetLevelMenu(Level level)
		{
			MenuItemEasy.Checked = level.Easy;
			MenuItemHard.Checked = level.Hard;
			MenuItemNoAdjustment.Checked = level.NoAdjustment;
            MenuItemLevel.Text = "Level (" + level.Text + ")";
		}

		private void MenuItemStrictnessExcuse_Click(object sender, EventArgs e)
		{
			ChangeStrictness(new Strictness { Excuse = true });
		}

		private void MenuItemStrictnessStandard_Click(object sender, EventArgs e)
		{
			ChangeStrictness(new Strictness { Standard = true });
		}

		private void MenuItemStrictnessUltimate_Click(object sender, EventArgs e)
		{
			ChangeStrictness(new Strictness { Ultimate = true });
		}

		/// <summary>
		/// Stores the strictness and starts a fresh game, so the rules never change during a game.
		/// </summary>
		private void ChangeStrictness(Strictness strictness)
		{
			GameStrictness = strictness;
			SetStrictnessMenu();
			Properties.Settings.Default.Strictness = GameStrictness.IntValue;
			Properties.Settings.Default.Save();
			GamePanel.Clear();
			ClearPanel();
			InitializeGame();
		}

		private void SetStrictnessMenu()
		{
			MenuItemStrictnessExcuse.Checked = GameStrictness.Excuse;
			MenuItemStrictnessStandard.Checked = GameStrictness.Standard;
			MenuItemStrictnessUltimate.Checked = GameStrictness.Ultimate;
			MenuItemStrictness.Text = "Strictness (" + GameStrictness.Text + ")";
		}

		private void MenuItemSilent_CheckedChanged(object sender, EventArgs e)
		{
			Properties.Settings.Default.Silent = MenuItemSilent.Checked;
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// A missing panel counts as opened. Issue is enabled only on an untouched, randomly seeded
		/// start, and Replay only after play has begun; developer mode enables both. Give Up is
		/// available while the game is still running.
		/// </summary>
		private void MenuMain_Opening(object sender, CancelEventArgs e)
		{
			bool hasOpenedMine = GamePanel?.AnyOpened ?? true;
			bool notGiveUped = !GiveUped;
			bool unsyncStart = !hasOpenedMine && notGiveUped;
			MenuItemIssueSyncKey.Enabled = unsyncStart && SyncKeyIssuable || DeveloperMode;
			MenuItemReplay.Enabled = !unsyncStart || DeveloperMode;
			MenuItemGiveUp.Enabled = notGiveUped && !GameOver;
		}

		/// <summary>
		/// Each call does one half of a step. If clues are shown, they are opened (when a phase is
		/// active) and cleared. Otherwise the next step is computed on a copy: easy mines, then the
		/// first easy blank, then on Hard a brute-force fixed point. When nothing is found, the
		/// phase stays None and the menu returns.
		/// </summary>
		private void ProceedRevalidate()
		{
			if (ClueList.Any())
			{
				if (Revalidate.Phase != RevalidateStatus.None)
					ClueList.ForEach(c => GamePanel[c].Opened = true);
				ClueList.Clear();
				Refresh();
				return;
			}
			ClueList = new List<Point>();
			Panel clonedPanel = new Panel(GamePanel);
			Revalidate.Phase = RevalidateStatus.None;
			ClueList.AddRange(clonedPanel.OpenAllEasyClue(false));
			if (!ClueList.Any())
				ClueList.AddRange(clonedPanel.OpenFirstEasyBlank());
			if (ClueList.Any())
				Revalidate.Phase = RevalidateStatus.Easy;
			if (GamePanel.PanelLevel.Hard && !ClueList.Any())
			{
				BruteForceGroup group = new BruteForceGroup(clonedPanel, true, null);
				Point? point = group.GetFirstFixedPoint(true, true);
				if (point.HasValue)
				{
					ClueList.Add(point.Value);
					Revalidate.Phase = RevalidateStatus.Hard;
				}
			}
			if (ClueList.Any())
				ShowClues();
			else
				MenuMain.Enabled = true;
			Refresh();
		}

		/// <summary>
		/// Opens the URL stored in settings through the shell.
		/// </summary>
		private void MenuItemYouTube_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start(Properties.Settings.Default.YouTubeUrl);
		}

		private void MenuItemInformation_Click(object sender, EventArgs e)
		{
			var infoForm = new InfoForm();
			infoForm.ShowDialog(this);
		}

		private void CursorTimer_Tick(object sender, EventArgs e)
		{
			CursorTimer.Stop();
			ShowCursor(false);
		}

		/// <summary>
		/// Redraws the cursor cell at once through a temporary Graphics, not a repaint. Showing the
		/// cursor restarts the hide timer, so it disappears CURSOR_MS after the last move.
		/// </summary>
		private void ShowCursor(bool visibility)
		{
			CursorVisiblity = visibility;
			if (!GameOver && !GiveUped && !OperationDisabled)
				using (var graphics = CreateGraphics()) DrawCell(graphics, CursorPos);
			if (visibility)
			{
				CursorTimer.Interval = CURSOR_MS;
				CursorTimer.Stop();
				CursorTimer.Start();
			}
		}

		/// <summary>
		/// Replaces the developer markers and repaints; any open attempt clears them again.
		/// </summary>
		public void MarkCells(IEnumerable<Point> cellPositions)
		{
			MarkerPosList = cellPositions.ToList();
			Refresh();
		}

		/// <summary>
		/// Sounds are dropped while Silent is set; the blast and digging sounds also check Silent
		/// before they get here.
		/// </summary>
		private void PlaySound(SoundPlayer player)
		{
			if (Properties.Settings.Default.Silent)
				return;
			lock (SoundLock) if (SoundQueue != null) {
				SoundQueue.Enqueue(player);
			} else {
				SoundQueue = new Queue<SoundPlayer>();
				SoundQueue.Enqueue(player);
				// One background task drains the queue with PlaySync, so sounds play in order
				// without overlapping. The queue is set to null when it empties, and the next call
				// starts a new task. The lock keeps a sound from being queued between the task's last
				// check and that reset.
				Task.Run(() => { while (true) { SoundPlayer next; lock (SoundLock) { if (!SoundQueue.Any()) { SoundQueue = null; return; } next = SoundQueue.Dequeue(); } next.PlaySync(); } });
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the context menu and timers and wires every handler. The 500 ms
		/// PossiblePatternTimer interval is replaced in TryOpenCell before the timer starts.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.MenuMain = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.MenuItemSize = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemLevel = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemEasy = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemHard = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemNoAdjustment = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemStrictness = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemStrictnessExcuse = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemStrictnessStandard = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemStrictnessUltimate = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemSilent = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuItemRestart = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemSyncKey = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemIssueSyncKey = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemReceiveSyncKey = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemGiveUp = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuItemYouTube = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemInformation = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuSeparatorDev1 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuSeparatorDev2 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuItemReplay = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemAutoPlay = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemAutoPlayAll = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemAutoPlaySeries = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemAutoPlaySingle = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemAutoOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemRevalidate = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemContinue = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemGenerate1000 = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuSeparatorDev3 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuItemShowCaption = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemOpenLog = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemSave = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemLoad = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuSeparatorDev4 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuItemClue = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemImmortal = new System.Windows.Forms.ToolStripMenuItem();
			this.FlushTimer = new System.Windows.Forms.Timer(this.components);
			this.ScrollTimer = new System.Windows.Forms.Timer(this.components);
			this.BlowUpTimer = new System.Windows.Forms.Timer(this.components);
			this.CursorTimer = new System.Windows.Forms.Timer(this.components);
			this.PossiblePatternTimer = new System.Windows.Forms.Timer(this.components);
			this.DiggingTimer = new System.Windows.Forms.Timer(this.components);
			this.AutoPlayTimer = new System.Windows.Forms.Timer(this.components);
			this.CaptionTimer = new System.Windows.Forms.Timer(this.components);
			this.MenuMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// MenuMain
			// 
			this.MenuMain.Font = new System.Drawing.Font("Meiryo", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.MenuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.MenuItemSize,
			this.MenuItemLevel,
			this.MenuItemStrictness,
			this.MenuItemSilent,
			this.toolStripSeparator4,
			this.MenuItemRestart,
			this.MenuItemSyncKey,
			this.MenuItemGiveUp,
			this.toolStripSeparator3,
			this.MenuItemYouTube,
			this.MenuItemInformation,
			this.MenuSeparatorDev1,
			this.MenuSeparatorDev2,
			this.MenuItemReplay,
			this.MenuItemAutoPlay,
			this.MenuItemAutoOpen,
			this.MenuItemRevalidate,
			this.MenuItemContinue,
			this.MenuItemGenerate1000,
			this.MenuSeparatorDev3,
			this.MenuItemShowCaption,
			this.MenuItemOpenLog,
			this.MenuItemSave,
			this.MenuItemLoad,
			this.MenuSeparatorDev4,
			this.MenuItemClue,
			this.MenuItemImmortal});
			this.MenuMain.Name = "menuMain";
			this.MenuMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.MenuMain.ShowCheckMargin = true;
			this.MenuMain.ShowImageMargin = false;
			this.MenuMain.Size = new System.Drawing.Size(190, 628);
			this.MenuMain.Opening += new System.ComponentModel.CancelEventHandler(this.MenuMain_Opening);
			// 
			// MenuItemSize
			// 
			this.MenuItemSize.Name = "MenuItemSize";
			this.MenuItemSize.Size = new System.Drawing.Size(189, 28);
			this.MenuItemSize.Text = "Size";
			// 
			// MenuItemLevel
			// 
			this.MenuItemLevel.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.MenuItemEasy,
			this.MenuItemHard,
			this.MenuItemNoAdjustment});
			this.MenuItemLevel.Name = "MenuItemLevel";
			this.MenuItemLevel.Size = new System.Drawing.Size(189, 28);
			this.MenuItemLevel.Text = "Level";
			// 
			// MenuItemEasy
			// 
			this.MenuItemEasy.Name = "MenuItemEasy";
			this.MenuItemEasy.Size = new System.Drawing.Size(189, 28);
			this.MenuItemEasy.Text = "Easy";
			this.MenuItemEasy.Click += new System.EventHandler(this.MenuItemEasy_Click);
			// 
			// MenuItemHard
			// 
			this.MenuItemHard.Name = "MenuItemHard";
			this.MenuItemHard.Size = new System.Drawing.Size(189, 28);
			this.MenuItemHard.Text = "Hard";
			this.MenuItemHard.Click += new System.EventHandler(this.MenuItemHard_Click);
			// 
			// MenuItemNoAdjustment
			// 
			this.MenuItemNoAdjustment.Name = "MenuItemNoAdjustment";
			this.MenuItemNoAdjustment.Size = new System.Drawing.Size(189, 28);
			this.MenuItemNoAdjustment.Text = "No Adjustment";
			this.MenuItemNoAdjustment.Click += new System.EventHandler(this.MenuItemNoAdjustment_Click);
			// 
			// MenuItemStrictness
			// 
			this.MenuItemStrictness.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.MenuItemStrictnessExcuse,
			this.MenuItemStrictnessStandard,
			this.MenuItemStrictnessUltimate});
			this.MenuItemStrictness.Name = "MenuItemStrictness";
			this.MenuItemStrictness.Size = new System.Drawing.Size(189, 28);
			this.MenuItemStrictness.Text = "Strictness";
			// 
			// MenuItemStrictnessExcuse
			// 
			this.MenuItemStrictnessExcuse.Name = "MenuItemStrictnessExcuse";
			this.MenuItemStrictnessExcuse.Size = new System.Drawing.Size(147, 28);
			this.MenuItemStrictnessExcuse.Text = "Excuse";
			this.MenuItemStrictnessExcuse.Click += new System.EventHandler(this.MenuItemStrictnessExcuse_Click);
			// 
			// MenuItemStrictnessStandard
			// 
			this.MenuItemStrictnessStandard.Name = "MenuItemStrictnessStandard";
			this.MenuItemStrictnessStandard.Size = new System.Drawing.Size(147, 28);
			this.MenuItemStrictnessStandard.Text = "Standard";
			this.MenuItemStrictnessStandard.Click += new System.EventHandler(this.MenuItemStrictnessStandard_Click);
			// 
			// MenuItemStrictnessUltimate
			// 
			this.MenuItemStrictnessUltimate.Name = "MenuItemStrictnessUltimate";
			this.MenuItemStrictnessUltimate.Size = new System.Drawing.Size(147, 28);
			this.MenuItemStrictnessUltimate.Text = "Ultimate";
			this.MenuItemStrictnessUltimate.Click += new System.EventHandler(this.MenuItemStrictnessUltimate_Click);
			// 
			// MenuItemSilent
			// 
			this.MenuItemSilent.CheckOnClick = true;
			this.MenuItemSilent.Name = "MenuItemSilent";
			this.MenuItemSilent.Size = new System.Drawing.Size(189, 28);
			this.MenuItemSilent.Text = "Silent";
			this.MenuItemSilent.CheckedChanged += new System.EventHandler(this.MenuItemSilent_CheckedChanged);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(186, 6);
			// 
			// MenuItemRestart
			// 
			this.MenuItemRestart.Name = "MenuItemRestart";
			this.MenuItemRestart.Size = new System.Drawing.Size(189, 28);
			this.MenuItemRestart.Text = "Start";
			this.MenuItemRestart.Click += new System.EventHandler(this.MenuItemRestart_Click);
			// 
			// MenuItemSyncKey
			// 
			this.MenuItemSyncKey.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.MenuItemIssueSyncKey,
			this.MenuItemReceiveSyncKey});
			this.MenuItemSyncKey.Name = "MenuItemSyncKey";
			this.MenuItemSyncKey.Size = new System.Drawing.Size(189, 28);
			this.MenuItemSyncKey.Text = "Sync Key";
			// 
			// MenuItemIssueSyncKey
			// 
			this.MenuItemIssueSyncKey.Name = "MenuItemIssueSyncKey";
			this.MenuItemIssueSyncKey.Size = new System.Drawing.Size(137, 28);
			this.MenuItemIssueSyncKey.Text = "Issue";
			this.MenuItemIssueSyncKey.Click += new System.EventHandler(this.MenuItemIssueSyncKey_Click);
			// 
			// MenuItemReceiveSyncKey
			// 
			this.MenuItemReceiveSyncKey.Name = "MenuItemReceiveSyncKey";
			this.MenuItemReceiveSyncKey.Size = new System.Drawing.Size(137, 28);
			this.MenuItemReceiveSyncKey.Text = "Receive";
			this.MenuItemReceiveSyncKey.Click += new System.EventHandler(this.MenuItemReceiveSyncKey_Click);
			// 
			// MenuItemGiveUp
			// 
			this.MenuItemGiveUp.Name = "MenuItemGiveUp";
			this.MenuItemGiveUp.Size = new System.Drawing.Size(189, 28);
			this.MenuItemGiveUp.Text = "Give Up";
			this.MenuItemGiveUp.Click += new System.EventHandler(this.MenuItemGiveUp_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(186, 6);
			// 
			// MenuItemYouTube
			// 
			this.MenuItemYouTube.Name = "MenuItemYouTube";
			this.MenuItemYouTube.Size = new System.Drawing.Size(189, 28);
			this.MenuItemYouTube.Text = "YouTube";
			this.MenuItemYouTube.Click += new System.EventHandler(this.MenuItemYouTube_Click);
			// 
			// MenuItemInformation
			// 
			this.MenuItemInformation.Name = "MenuItemInformation";
			this.MenuItemInformation.Size = new System.Drawing.Size(189, 28);
			this.MenuItemInformation.Text = "Information";
			this.MenuItemInformation.Click += new System.EventHandler(this.MenuItemInformation_Click);
			// 
			// MenuSeparatorDev1
			// 
			this.MenuSeparatorDev1.Name = "MenuSeparatorDev1";
			this.MenuSeparatorDev1.Size = new System.Drawing.Size(186, 6);
			// 
			// MenuSeparatorDev2
			// 
			this.MenuSeparatorDev2.Name = "MenuSeparatorDev2";
			this.MenuSeparatorDev2.Size = new System.Drawing.Size(186, 6);
			// 
			// MenuItemReplay
			// 
			this.MenuItemReplay.Name = "MenuItemReplay";
			this.MenuItemReplay.Size = new System.Drawing.Size(189, 28);
			this.MenuItemReplay.Text = "Replay";
			this.MenuItemReplay.Click += new System.EventHandler(this.MenuItemReplay_Click);
			// 
			// MenuItemAutoPlay
			// 
			this.MenuItemAutoPlay.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.MenuItemAutoPlayAll,
			this.MenuItemAutoPlaySeries,
			this.MenuItemAutoPlaySingle});
			this.MenuItemAutoPlay.Name = "MenuItemAutoPlay";
			this.MenuItemAutoPlay.Size = new System.Drawing.Size(189, 28);
			this.MenuItemAutoPlay.Text = "AutoPlay";
			// 
			// MenuItemAutoPlayAll
			// 
			this.MenuItemAutoPlayAll.Name = "MenuItemAutoPlayAll";
			this.MenuItemAutoPlayAll.Size = new System.Drawing.Size(125, 28);
			this.MenuItemAutoPlayAll.Text = "All";
			this.MenuItemAutoPlayAll.Click += new System.EventHandler(this.MenuItemAutoPlay_Click);
			// 
			// MenuItemAutoPlaySeries
			// 
			this.MenuItemAutoPlaySeries.Name = "MenuItemAutoPlaySeries";
			this.MenuItemAutoPlaySeries.Size = new System.Drawing.Size(125, 28);
			this.MenuItemAutoPlaySeries.Text = "Series";
			this.MenuItemAutoPlaySeries.Click += new System.EventHandler(this.MenuItemAutoPlay_Click);
			// 
			// MenuItemAutoPlaySingle
			// 
			this.MenuItemAutoPlaySingle.Name = "MenuItemAutoPlaySingle";
			this.MenuItemAutoPlaySingle.Size = new System.Drawing.Size(125, 28);
			this.MenuItemAutoPlaySingle.Text = "Single";
			this.MenuItemAutoPlaySingle.Click += new System.EventHandler(this.MenuItemAutoPlay_Click);
			// 
			// MenuItemAutoOpen
			// 
			this.MenuItemAutoOpen.Name = "MenuItemAutoOpen";
			this.MenuItemAutoOpen.Size = new System.Drawing.Size(189, 28);
			this.MenuItemAutoOpen.Text = "Auto Open";
			this.MenuItemAutoOpen.Click += new System.EventHandler(this.MenuItemAutoOpen_Click);
			// 
			// MenuItemRevalidate
			// 
			this.MenuItemRevalidate.Name = "MenuItemRevalidate";
			this.MenuItemRevalidate.Size = new System.Drawing.Size(189, 28);
			this.MenuItemRevalidate.Text = "Revalidate";
			this.MenuItemRevalidate.Click += new System.EventHandler(this.MenuItemRevalidate_Click);
			// 
			// MenuItemContinue
			// 
			this.MenuItemContinue.Name = "MenuItemContinue";
			this.MenuItemContinue.Size = new System.Drawing.Size(189, 28);
			this.MenuItemContinue.Text = "Continue";
			this.MenuItemContinue.Click += new System.EventHandler(this.MenuItemContinue_Click);
			// 
			// MenuItemGenerate1000
			// 
			this.MenuItemGenerate1000.Name = "MenuItemGenerate1000";
			this.MenuItemGenerate1000.Size = new System.Drawing.Size(189, 28);
			this.MenuItemGenerate1000.Text = "Generate 1000";
			this.MenuItemGenerate1000.Click += new System.EventHandler(this.MEnuItemGenerate1000_Click);
			// 
			// MenuSeparatorDev3
			// 
			this.MenuSeparatorDev3.Name = "MenuSeparatorDev3";
			this.MenuSeparatorDev3.Size = new System.Drawing.Size(186, 6);
			// 
			// MenuItemShowCaption
			// 
			this.MenuItemShowCaption.Name = "MenuItemShowCaption";
			this.MenuItemShowCaption.Size = new System.Drawing.Size(189, 28);
			this.MenuItemShowCaption.Text = "Show Caption";
			this.MenuItemShowCaption.Click += new System.EventHandler(this.MenuItemShowCaption_Click);
			// 
			// MenuItemOpenLog
			// 
			this.MenuItemOpenLog.Name = "MenuItemOpenLog";
			this.MenuItemOpenLog.Size = new System.Drawing.Size(189, 28);
			this.MenuItemOpenLog.Text = "Open Log";
			this.MenuItemOpenLog.Click += new System.EventHandler(this.MenuItemOpenLog_Click);
			// 
			// MenuItemSave
			// 
			this.MenuItemSave.Name = "MenuItemSave";
			this.MenuItemSave.Size = new System.Drawing.Size(189, 28);
			this.MenuItemSave.Text = "Save Pattern";
			this.MenuItemSave.Click += new System.EventHandler(this.MenuItemSave_Click);
			// 
			// MenuItemLoad
			// 
			this.MenuItemLoad.Name = "MenuItemLoad";
			this.MenuItemLoad.Size = new System.Drawing.Size(189, 28);
			this.MenuItemLoad.Text = "Load Pattern";
			this.MenuItemLoad.Click += new System.EventHandler(this.MenuItemLoad_Click);
			// 
			// MenuSeparatorDev4
			// 
			this.MenuSeparatorDev4.Name = "MenuSeparatorDev4";
			this.MenuSeparatorDev4.Size = new System.Drawing.Size(186, 6);
			// 
			// MenuItemClue
			// 
			this.MenuItemClue.Name = "MenuItemClue";
			this.MenuItemClue.Size = new System.Drawing.Size(189, 28);
			this.MenuItemClue.Text = "Clue";
			this.MenuItemClue.Click += new System.EventHandler(this.MenuItemClue_Click);
			// 
			// MenuItemImmortal
			// 
			this.MenuItemImmortal.CheckOnClick = true;
			this.MenuItemImmortal.Name = "MenuItemImmortal";
			this.MenuItemImmortal.Size = new System.Drawing.Size(189, 28);
			this.MenuItemImmortal.Text = "Immortal";
			// 
			// FlushTimer
			// 
			this.FlushTimer.Tick += new System.EventHandler(this.FlushTimer_Tick);
			// 
			// ScrollTimer
			// 
			this.ScrollTimer.Tick += new System.EventHandler(this.ScrollTimer_Tick);
			// 
			// BlowUpTimer
			// 
			this.BlowUpTimer.Tick += new System.EventHandler(this.BlowUpTimer_Tick);
			// 
			// CursorTimer
			// 
			this.CursorTimer.Tick += new System.EventHandler(this.CursorTimer_Tick);
			// 
			// PossiblePatternTimer
			// 
			this.PossiblePatternTimer.Interval = 500;
			this.PossiblePatternTimer.Tick += new System.EventHandler(this.PossiblePatternTimer_Tick);
			// 
			// DiggingTimer
			// 
			this.DiggingTimer.Tick += new System.EventHandler(this.DiggingTimer_Tick);
			// 
			// AutoPlayTimer
			// 
			this.AutoPlayTimer.Tick += new System.EventHandler(this.AutoPlayTimer_Tick);
			// 
			// CaptionTimer
			// 
			this.CaptionTimer.Tick += new System.EventHandler(this.CaptionTimer_Tick);
			// 
			// GameForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 263);
			this.ContextMenuStrip = this.MenuMain;
			this.ForeColor = System.Drawing.Color.Black;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GameForm";
			this.ShowIcon = false;
			this.Text = "Minesweeper Unstoppable";
			this.Activated += new System.EventHandler(this.GameForm_Activated);
			this.Load += new System.EventHandler(this.GameForm_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.GameForm_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.GameForm_DragEnter);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.GameForm_Paint);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GameForm_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.GameForm_KeyUp);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GameForm_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GameForm_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.GameForm_MouseUp);
			this.MenuMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Reads the digits at the start of the file name, so "12_a.png" gives 12. A name without
		/// leading digits, or digits too large for an int, gives 0.
		/// </summary>
		internal static int CaptionImageNameToInt(String filePath)
		{
			string fileName = System.IO.Path.GetFileName(filePath);
			string digits = new String(fileName.TakeWhile(c => Char.IsDigit(c)).ToArray());
			int number;
			return digits.Any() && Int32.TryParse(digits, out number) ? number : 0;
		}

		/// <summary>
		/// PosList holds every selected cell in order; LatestList holds those added since the
		/// current group began, which is the part a cancel removes.
		/// </summary>
		private class OpeningCellsClass
		{
			public List<Point> PosList { get; private set; }
			private List<Point> LatestList;
			public bool Any { get { return PosList.Any(); } }
			public bool AnyLatest { get { return LatestList.Any(); } }

			public OpeningCellsClass()
			{
				PosList = new List<Point>();
				LatestList = new List<Point>();
			}

			public void Clear()
			{
				PosList.Clear();
				LatestList.Clear();
			}

			public void ClearLatest()
			{
				// Removes only the current group, leaving earlier groups selected.
				PosList.RemoveAll(pos => LatestList.Contains(pos));
				LatestList.Clear();
			}

			/// <summary>
			/// Ends the current group so that a later cancel can no longer remove it.
			/// </summary>
			public void FixLatest() { LatestList.Clear(); }

			/// <summary>
			/// opnlist に新しいグループを追加する。
			/// これによって、ドラッグ中ならば、直前のグループを確定し
			/// 新規のグループからドラッグを再開する。
			/// </summary>
			public void AddGroup(Point pos)
			{
				// If pos is already selected, nothing is added, but the previous group still stops
				// being cancellable.
				LatestList.Clear();
				Add(pos);
			}

			/// <summary>
			/// PosList に pos を追加する
			/// </summary>
			public void Add(Point pos)
			{
				// Duplicates are ignored, so a cell appears at most once in each list.
				if (PosList.Contains(pos))
					return;
				PosList.Add(pos);
				LatestList.Add(pos);
			}

			public bool Contains(Point pos) { return PosList.Contains(pos); }
		}
	}
}
