namespace MSU {
	/// <summary>
	/// One square of the panel: whether it hides a mine and whether it has been opened.
	/// </summary>
	public class Cell {
		public bool Mine { get; set; }
		public bool Opened { get; set; }

		public Cell(bool mine, bool opened) {
			Mine = mine;
			Opened = opened;
		}
		public Cell(Cell source) : this(source.Mine, source.Opened) {
		}
	}
}
