// Stand-in for the ActiveX article grid (AxPBGrid6, made by aximp from PBGrid6.ocx) and its cell object (PBGrid6).
// It wraps a WinForms ListView in Details view: 1-based rows and columns, fixed article columns, per-cell text,
// bold and back colour, sorting on column click, and the grid's key, mouse (in twips), double-click and
// selection events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace AxPBGrid6
{
	/// <summary>Mouse button released; x and y are in twips from the grid's top-left corner.</summary>
	public class __PBGrid_MouseUpEvent
	{
		/// <summary>1 = left, 2 = right, 4 = middle.</summary>
		public short button;
		/// <summary>1 = Shift, 2 = Ctrl, 4 = Alt.</summary>
		public short shift;
		/// <summary>Horizontal position in twips.</summary>
		public float x;
		/// <summary>Vertical position in twips.</summary>
		public float y;

		/// <summary>Creates the event data.</summary>
		public __PBGrid_MouseUpEvent(short button, short shift, float x, float y)
		{
			this.button = button;
			this.shift = shift;
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>Mouse button pressed; x and y are in twips.</summary>
	public class __PBGrid_MouseDownEvent
	{
		/// <summary>1 = left, 2 = right, 4 = middle.</summary>
		public short button;
		/// <summary>1 = Shift, 2 = Ctrl, 4 = Alt.</summary>
		public short shift;
		/// <summary>Horizontal position in twips.</summary>
		public float x;
		/// <summary>Vertical position in twips.</summary>
		public float y;

		/// <summary>Creates the event data.</summary>
		public __PBGrid_MouseDownEvent(short button, short shift, float x, float y)
		{
			this.button = button;
			this.shift = shift;
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>Mouse moved over the grid; x and y are in twips.</summary>
	public class __PBGrid_MouseMoveEvent
	{
		/// <summary>Buttons held: 1 = left, 2 = right, 4 = middle.</summary>
		public short button;
		/// <summary>1 = Shift, 2 = Ctrl, 4 = Alt.</summary>
		public short shift;
		/// <summary>Horizontal position in twips.</summary>
		public float x;
		/// <summary>Vertical position in twips.</summary>
		public float y;

		/// <summary>Creates the event data.</summary>
		public __PBGrid_MouseMoveEvent(short button, short shift, float x, float y)
		{
			this.button = button;
			this.shift = shift;
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>Raised after MouseDownEvent has been handled.</summary>
	public class __PBGrid_AfterMouseDownEvent
	{
	}

	/// <summary>A key was pressed in the grid.</summary>
	public class __PBGrid_KeyDownEvent
	{
		/// <summary>The key code (13 = Return).</summary>
		public short keyCode;
		/// <summary>1 = Shift, 2 = Ctrl, 4 = Alt.</summary>
		public short shift;

		/// <summary>Creates the event data.</summary>
		public __PBGrid_KeyDownEvent(short keyCode, short shift)
		{
			this.keyCode = keyCode;
			this.shift = shift;
		}
	}

	/// <summary>A row was selected.</summary>
	public class __PBGrid_SelectionChangeEvent
	{
		/// <summary>The selected row (1-based).</summary>
		public int lRow;

		/// <summary>Creates the event data.</summary>
		public __PBGrid_SelectionChangeEvent(int lRow)
		{
			this.lRow = lRow;
		}
	}

	/// <summary>A column header was clicked.</summary>
	public class __PBGrid_ColumnClickEvent
	{
		/// <summary>The clicked column (1-based).</summary>
		public int lCol;

		/// <summary>Creates the event data.</summary>
		public __PBGrid_ColumnClickEvent(int lCol)
		{
			this.lCol = lCol;
		}
	}

	/// <summary>A row was double-clicked.</summary>
	public class __PBGrid_DblClickEvent
	{
	}

	/// <summary>A column resize started (never raised by this stand-in).</summary>
	public class __PBGrid_ColumnWidthStartChangeEvent
	{
	}

	/// <summary>A column is being resized (never raised by this stand-in).</summary>
	public class __PBGrid_ColumnWidthChangingEvent
	{
	}

	/// <summary>A column was resized (never raised by this stand-in).</summary>
	public class __PBGrid_ColumnWidthChangedEvent
	{
	}

	public delegate void __PBGrid_MouseUpEventHandler(object sender, __PBGrid_MouseUpEvent e);
	public delegate void __PBGrid_MouseDownEventHandler(object sender, __PBGrid_MouseDownEvent e);
	public delegate void __PBGrid_MouseMoveEventHandler(object sender, __PBGrid_MouseMoveEvent e);
	public delegate void __PBGrid_AfterMouseDownEventHandler(object sender, __PBGrid_AfterMouseDownEvent e);
	public delegate void __PBGrid_KeyDownEventHandler(object sender, __PBGrid_KeyDownEvent e);
	public delegate void __PBGrid_SelectionChangeEventHandler(object sender, __PBGrid_SelectionChangeEvent e);
	public delegate void __PBGrid_ColumnClickEventHandler(object sender, __PBGrid_ColumnClickEvent e);
	public delegate void __PBGrid_DblClickEventHandler(object sender, __PBGrid_DblClickEvent e);
	public delegate void __PBGrid_ColumnWidthStartChangeEventHandler(object sender, __PBGrid_ColumnWidthStartChangeEvent e);
	public delegate void __PBGrid_ColumnWidthChangingEventHandler(object sender, __PBGrid_ColumnWidthChangingEvent e);
	public delegate void __PBGrid_ColumnWidthChangedEventHandler(object sender, __PBGrid_ColumnWidthChangedEvent e);

	/// <summary>
	/// The article grid. Rows and columns are 1-based; SelectedRow 0 means no selection. The columns are fixed
	/// (see PB_Setup) and exist from construction on.
	/// </summary>
	public class AxPBGrid : UserControl, ISupportInitialize
	{
		private static readonly string[] ColumnKeys = {"COL_KEY", "COL_BLOGKEY", "COL_SIGNIFICANCE", "COL_PUBLISH", "COL_TITLE", "COL_AUTHOR", "COL_CREATEDATE", "COL_PUBLISHDATE", "COL_MODIFYDATE", "COL_CATEGORY", "COL_BODY"};
		private static readonly string[] ColumnTitles = {"", "", "!", "Status", "Title", "Author", "Created", "Published", "Modified", "Category", "Preview"};
		private static readonly int[] ColumnWidths = {0, 0, 24, 70, 220, 110, 130, 130, 130, 90, 220};

		private ListView list;
		private bool redraw = true;
		private bool quiet = false;
		private int lastSelectedRow = 0;
		private int sortColumn = 0;
		private bool sortAscending = true;
		private bool handleSorting = false;

		/// <summary>Raised on a key press.</summary>
		public event __PBGrid_KeyDownEventHandler KeyDownEvent;
		/// <summary>Raised on a mouse button press (twips).</summary>
		public event __PBGrid_MouseDownEventHandler MouseDownEvent;
		/// <summary>Raised on a mouse button release (twips).</summary>
		public event __PBGrid_MouseUpEventHandler MouseUpEvent;
		/// <summary>Raised when the mouse moves (twips).</summary>
		public event __PBGrid_MouseMoveEventHandler MouseMoveEvent;
		/// <summary>Raised after MouseDownEvent.</summary>
		public event __PBGrid_AfterMouseDownEventHandler AfterMouseDown;
		/// <summary>Raised when a row becomes selected, by the user or through SelectedRow.</summary>
		public event __PBGrid_SelectionChangeEventHandler SelectionChange;
		/// <summary>Raised when a column header is clicked.</summary>
		public event __PBGrid_ColumnClickEventHandler ColumnClick;
		/// <summary>Raised on a double click.</summary>
		public event __PBGrid_DblClickEventHandler DblClick;
		/// <summary>Never raised by this stand-in.</summary>
		public event __PBGrid_ColumnWidthStartChangeEventHandler ColumnWidthStartChange;
		/// <summary>Never raised by this stand-in.</summary>
		public event __PBGrid_ColumnWidthChangingEventHandler ColumnWidthChanging;
		/// <summary>Never raised by this stand-in.</summary>
		public event __PBGrid_ColumnWidthChangedEventHandler ColumnWidthChanged;
		/// <summary>Never raised by this stand-in.</summary>
		public event EventHandler ColumnOrderChanged;

		/// <summary>Creates the grid with its columns and no rows.</summary>
		public AxPBGrid()
		{
			list = new ListView();
			list.View = View.Details;
			list.FullRowSelect = true;
			list.MultiSelect = false;
			list.HideSelection = false;
			list.HeaderStyle = ColumnHeaderStyle.Clickable;
			list.Dock = DockStyle.Fill;
			list.SelectedIndexChanged += new EventHandler(List_SelectedIndexChanged);
			list.ColumnClick += new ColumnClickEventHandler(List_ColumnClick);
			list.KeyDown += new KeyEventHandler(List_KeyDown);
			list.MouseDown += new MouseEventHandler(List_MouseDown);
			list.MouseUp += new MouseEventHandler(List_MouseUp);
			list.MouseMove += new MouseEventHandler(List_MouseMove);
			list.DoubleClick += new EventHandler(List_DoubleClick);
			Controls.Add(list);
			CreateColumns();
		}

		/// <summary>Saved ActiveX state from the resources; accepted and ignored.</summary>
		public AxHost.State OcxState { get; set; }

		/// <summary>The form or control that hosts the grid.</summary>
		public ContainerControl ContainingControl { get; set; }

		/// <summary>Part of ISupportInitialize; does nothing.</summary>
		public void BeginInit()
		{
		}

		/// <summary>Part of ISupportInitialize; does nothing.</summary>
		public void EndInit()
		{
		}

		/// <summary>A flag the owner sets while it rebuilds the rows; the grid only stores it.</summary>
		public bool PB_Resetting { get; set; }

		/// <summary>When true, a column header click sorts the rows by that column (a second click reverses).</summary>
		public bool PB_HandleSorting
		{
			set { handleSorting = value; }
		}

		/// <summary>The number of rows.</summary>
		public int Rows
		{
			get { return list.Items.Count; }
		}

		/// <summary>The number of columns.</summary>
		public int Columns
		{
			get { return list.Columns.Count; }
		}

		/// <summary>False suspends painting until it is set true again.</summary>
		public bool Redraw
		{
			get { return redraw; }
			set
			{
				if(value == redraw)
					return;
				redraw = value;
				if(value)
					list.EndUpdate();
				else
					list.BeginUpdate();
			}
		}

		/// <summary>
		/// The selected row, 0 for none. Setting a row selects it, scrolls it into view and raises SelectionChange
		/// with it; setting 0 clears the selection without an event.
		/// </summary>
		public int SelectedRow
		{
			get { return list.SelectedIndices.Count > 0 ? list.SelectedIndices[0] + 1 : 0; }
			set
			{
				if(value < 0 || value > Rows)
					throw new ArgumentOutOfRangeException("value", "No row " + value + ".");
				quiet = true;
				try
				{
					list.SelectedItems.Clear();
					if(value > 0)
					{
						ListViewItem item = list.Items[value - 1];
						item.Selected = true;
						item.Focused = true;
						item.EnsureVisible();
					}
				}
				finally
				{
					quiet = false;
				}
				lastSelectedRow = value;
				if(value > 0)
					OnSelectionChange(value);
			}
		}

		/// <summary>Defines the fixed article columns (the two key columns have zero width); the arguments are ignored.</summary>
		public void PB_Setup(short style, string appKey, string blogId)
		{
			if(list.Columns.Count == 0)
				CreateColumns();
		}

		private void CreateColumns()
		{
			for(int i = 0; i < ColumnKeys.Length; i++)
			{
				ColumnHeader column = new ColumnHeader();
				column.Name = ColumnKeys[i];
				column.Text = ColumnTitles[i];
				column.Width = ColumnWidths[i];
				list.Columns.Add(column);
			}
		}

		/// <summary>The 1-based index of the column with a key, 0 when there is none.</summary>
		public int get_ColumnIndex(string key)
		{
			for(int i = 0; i < list.Columns.Count; i++)
			{
				if(list.Columns[i].Name == key)
					return i + 1;
			}
			return 0;
		}

		/// <summary>The key of a 1-based column.</summary>
		public string get_ColumnKey(int col)
		{
			return list.Columns[col - 1].Name;
		}

		/// <summary>Shows an hourglass for 11, the normal pointer otherwise.</summary>
		public void PB_SetMousePointer(short pointer)
		{
			Cursor cursor = pointer == 11 ? Cursors.WaitCursor : Cursors.Default;
			Cursor = cursor;
			list.Cursor = cursor;
		}

		/// <summary>Removes all rows (the columns are fixed and stay); the flag is ignored.</summary>
		public void Clear(bool all)
		{
			quiet = true;
			try
			{
				list.Items.Clear();
			}
			finally
			{
				quiet = false;
			}
			lastSelectedRow = 0;
		}

		/// <summary>
		/// Adds an empty row with a key: before row rowBefore (1-based), or at the end when rowBefore is not a row
		/// (e.g. -1). The other arguments are ignored.
		/// </summary>
		public void AddRow(int rowBefore, string key, bool visible, int height, bool group, int itemData)
		{
			ListViewItem item = new ListViewItem("");
			item.UseItemStyleForSubItems = false;
			item.Name = key == null ? "" : key;
			for(int i = 1; i < list.Columns.Count; i++)
				item.SubItems.Add("");
			PBGrid6.cGridCell[] cells = new PBGrid6.cGridCell[list.Columns.Count];
			for(int i = 0; i < cells.Length; i++)
				cells[i] = new PBGrid6.cGridCell(item.SubItems[i], this);
			item.Tag = cells;
			quiet = true;
			try
			{
				if(rowBefore >= 1 && rowBefore <= Rows)
					list.Items.Insert(rowBefore - 1, item);
				else
					list.Items.Add(item);
			}
			finally
			{
				quiet = false;
			}
		}

		/// <summary>Removes a row; a number that is not a row (such as 0) is ignored.</summary>
		public void RemoveRow(int row)
		{
			if(row < 1 || row > Rows)
				return;
			quiet = true;
			try
			{
				list.Items.RemoveAt(row - 1);
			}
			finally
			{
				quiet = false;
			}
			lastSelectedRow = SelectedRow;
		}

		/// <summary>The cell at a 1-based row and column; throws when there is no such cell.</summary>
		public PBGrid6.cGridCell get_Cell(int row, int col)
		{
			if(row < 1 || row > Rows || col < 1 || col > Columns)
				throw new ArgumentOutOfRangeException("row", "No cell " + row + "," + col + ".");
			return ((PBGrid6.cGridCell[])list.Items[row - 1].Tag)[col - 1];
		}

		/// <summary>Writes a header cell: its text, in bold when bold is true. The font name is ignored.</summary>
		public void PB_SetArticleHdrColumn(int row, int col, string text, string fontName, bool bold)
		{
			PBGrid6.cGridCell cell = get_Cell(row, col);
			cell.Text = text == null ? "" : text;
			cell.Font.Bold = bold;
		}

		/// <summary>Writes the significance cell: the number, or "" for 0.</summary>
		public void PB_SetArticleSigColumn(int row, int col, int significance)
		{
			get_Cell(row, col).Text = significance == 0 ? "" : significance.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>Writes the publish cell: "Deleted", "" when never published, else "Modified" or "Published".</summary>
		public void PB_SetArticlePubColumn(int row, int col, string publishDate, bool modified, bool deleted)
		{
			string text;
			if(deleted)
				text = "Deleted";
			else if(publishDate == null || publishDate == "")
				text = "";
			else if(modified)
				text = "Modified";
			else
				text = "Published";
			get_Cell(row, col).Text = text;
		}

		/// <summary>Writes the body preview cell: the text in a colour (Win32 BGR) when show is true, "" otherwise.</summary>
		public void PB_SetArticleBdyColumn(int row, int col, string text, bool show, string fontName, bool bold, bool italic, int win32Color)
		{
			PBGrid6.cGridCell cell = get_Cell(row, col);
			cell.Text = show && text != null ? text.Replace("\r", " ").Replace("\n", " ") : "";
			cell.SetStyle(bold, italic, ColorTranslator.FromWin32(win32Color));
		}

		/// <summary>Sorts the rows by the column last clicked (when PB_HandleSorting is on); keeps the order otherwise.</summary>
		public void PB_ReSort()
		{
			if(sortColumn < 1 || sortColumn > Columns || Rows < 2)
				return;
			ListViewItem selected = list.SelectedItems.Count > 0 ? list.SelectedItems[0] : null;
			List<ListViewItem> items = new List<ListViewItem>();
			foreach(ListViewItem item in list.Items)
				items.Add(item);
			int col = sortColumn - 1;
			SortKey[] keys = new SortKey[items.Count];
			for(int i = 0; i < keys.Length; i++)
				keys[i] = new SortKey(items[i].SubItems[col].Text, i);
			bool allDates = true;
			bool allNumbers = true;
			foreach(SortKey key in keys)
			{
				allDates = allDates && (key.Text == "" || key.IsDate);
				allNumbers = allNumbers && (key.Text == "" || key.IsNumber);
			}
			// Equal rows keep their present order (the original index breaks ties).
			Array.Sort(keys, delegate(SortKey a, SortKey b)
			{
				int result;
				if(allDates)
					result = a.Date.CompareTo(b.Date);
				else if(allNumbers)
					result = a.Number.CompareTo(b.Number);
				else
					result = string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase);
				if(!sortAscending)
					result = -result;
				return result != 0 ? result : a.Index.CompareTo(b.Index);
			});
			ListViewItem[] sorted = new ListViewItem[keys.Length];
			for(int i = 0; i < keys.Length; i++)
				sorted[i] = items[keys[i].Index];
			bool wasRedrawing = redraw;
			Redraw = false;
			quiet = true;
			try
			{
				list.Items.Clear();
				list.Items.AddRange(sorted);
				if(selected != null)
				{
					selected.Selected = true;
					selected.Focused = true;
				}
			}
			finally
			{
				quiet = false;
			}
			Redraw = wasRedrawing;
			lastSelectedRow = SelectedRow;
		}

		private Dictionary<FontStyle, Font> fonts = new Dictionary<FontStyle, Font>();
		private Font fontsBase = null;

		/// <summary>The grid's font in a style, made once per style.</summary>
		internal Font StyledFont(FontStyle style)
		{
			if(fontsBase != list.Font)
			{
				fonts.Clear();
				fontsBase = list.Font;
			}
			if(style == FontStyle.Regular)
				return list.Font;
			Font font;
			if(!fonts.TryGetValue(style, out font))
			{
				font = new Font(list.Font, style);
				fonts[style] = font;
			}
			return font;
		}

		/// <summary>The grid's normal cell back colour.</summary>
		internal Color CellBackColor
		{
			get { return list.BackColor; }
		}

		/// <summary>A cell text read once as a date and a number for sorting; empty cells sort first.</summary>
		private class SortKey
		{
			public string Text;
			public int Index;
			public bool IsDate;
			public bool IsNumber;
			public DateTime Date = DateTime.MinValue;
			public double Number = double.MinValue;

			public SortKey(string text, int index)
			{
				Text = text;
				Index = index;
				IsDate = text != "" && DateTime.TryParse(text, out Date);
				if(!IsDate)
					Date = DateTime.MinValue;
				IsNumber = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out Number);
				if(!IsNumber)
					Number = double.MinValue;
			}
		}

		/// <summary>
		/// Finds the row under a point given in pixels. Both c and r receive that row (0 when there is none):
		/// the caller reads c as the row.
		/// </summary>
		public void CellFromPoint(int x, int y, ref int c, ref int r)
		{
			Point p = list.PointToClient(PointToScreen(new Point(x, y)));
			ListViewItem item = list.GetItemAt(p.X, p.Y);
			int row = item == null ? 0 : item.Index + 1;
			c = row;
			r = row;
		}

		private void OnSelectionChange(int row)
		{
			if(SelectionChange != null)
				SelectionChange(this, new __PBGrid_SelectionChangeEvent(row));
		}

		private void List_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(quiet)
				return;
			int row = SelectedRow;
			if(row == lastSelectedRow)
				return;
			lastSelectedRow = row;
			if(row > 0)
				OnSelectionChange(row);
		}

		private void List_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if(handleSorting)
			{
				if(sortColumn == e.Column + 1)
				{
					sortAscending = !sortAscending;
				}
				else
				{
					sortColumn = e.Column + 1;
					sortAscending = true;
				}
				PB_ReSort();
			}
			if(ColumnClick != null)
				ColumnClick(this, new __PBGrid_ColumnClickEvent(e.Column + 1));
		}

		private static short ShiftState()
		{
			Keys keys = Control.ModifierKeys;
			short shift = 0;
			if((keys & Keys.Shift) != 0)
				shift |= 1;
			if((keys & Keys.Control) != 0)
				shift |= 2;
			if((keys & Keys.Alt) != 0)
				shift |= 4;
			return shift;
		}

		private static short ButtonCode(MouseButtons buttons)
		{
			short code = 0;
			if((buttons & MouseButtons.Left) != 0)
				code |= 1;
			if((buttons & MouseButtons.Right) != 0)
				code |= 2;
			if((buttons & MouseButtons.Middle) != 0)
				code |= 4;
			return code;
		}

		/// <summary>A point of the list in twips (15 per pixel) from the grid's top-left corner.</summary>
		private PointF Twips(MouseEventArgs e)
		{
			Point p = PointToClient(list.PointToScreen(e.Location));
			return new PointF(p.X * 15f, p.Y * 15f);
		}

		private void List_KeyDown(object sender, KeyEventArgs e)
		{
			if(KeyDownEvent != null)
				KeyDownEvent(this, new __PBGrid_KeyDownEvent((short)e.KeyCode, ShiftState()));
		}

		private void List_MouseDown(object sender, MouseEventArgs e)
		{
			PointF p = Twips(e);
			if(MouseDownEvent != null)
				MouseDownEvent(this, new __PBGrid_MouseDownEvent(ButtonCode(e.Button), ShiftState(), p.X, p.Y));
			if(AfterMouseDown != null)
				AfterMouseDown(this, new __PBGrid_AfterMouseDownEvent());
		}

		private void List_MouseUp(object sender, MouseEventArgs e)
		{
			PointF p = Twips(e);
			if(MouseUpEvent != null)
				MouseUpEvent(this, new __PBGrid_MouseUpEvent(ButtonCode(e.Button), ShiftState(), p.X, p.Y));
		}

		private void List_MouseMove(object sender, MouseEventArgs e)
		{
			PointF p = Twips(e);
			if(MouseMoveEvent != null)
				MouseMoveEvent(this, new __PBGrid_MouseMoveEvent(ButtonCode(e.Button), ShiftState(), p.X, p.Y));
		}

		private void List_DoubleClick(object sender, EventArgs e)
		{
			if(DblClick != null)
				DblClick(this, new __PBGrid_DblClickEvent());
		}
	}
}

namespace PBGrid6
{
	/// <summary>A font whose Bold can be changed; changing it restyles the cell it belongs to.</summary>
	public class StdFont
	{
		private cGridCell cell;
		private bool bold;

		internal StdFont(cGridCell cell)
		{
			this.cell = cell;
		}

		/// <summary>Whether the cell's text is bold.</summary>
		public bool Bold
		{
			get { return bold; }
			set
			{
				if(value == bold)
					return;
				bold = value;
				cell.ApplyFont();
			}
		}

		internal bool Italic;
	}

	/// <summary>One cell of the grid; its text, bold state and colours show in the grid at once.</summary>
	public class cGridCell
	{
		private System.Windows.Forms.ListViewItem.ListViewSubItem subItem;
		private AxPBGrid6.AxPBGrid grid;
		private object text = "";
		private StdFont font;

		internal cGridCell(System.Windows.Forms.ListViewItem.ListViewSubItem subItem, AxPBGrid6.AxPBGrid grid)
		{
			this.subItem = subItem;
			this.grid = grid;
			font = new StdFont(this);
		}

		/// <summary>The cell's value (the grid's callers store strings); it is shown as text.</summary>
		public object Text
		{
			get { return text; }
			set
			{
				text = value;
				subItem.Text = value == null ? "" : value.ToString();
			}
		}

		/// <summary>The cell's font; set Font.Bold to make the text bold.</summary>
		public StdFont Font
		{
			get { return font; }
		}

		/// <summary>The back colour as an OLE (Win32 BGR) colour value.</summary>
		public uint BackColor
		{
			set { subItem.BackColor = System.Drawing.ColorTranslator.FromOle((int)value); }
		}

		/// <summary>Gives the cell the grid's normal back colour again.</summary>
		public void DefaultBackColor()
		{
			subItem.BackColor = grid.CellBackColor;
		}

		internal void SetStyle(bool bold, bool italic, System.Drawing.Color foreColor)
		{
			if(font.Italic != italic)
			{
				font.Italic = italic;
				ApplyFont();
			}
			font.Bold = bold;
			subItem.ForeColor = foreColor;
		}

		internal void ApplyFont()
		{
			System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
			if(font.Bold)
				style |= System.Drawing.FontStyle.Bold;
			if(font.Italic)
				style |= System.Drawing.FontStyle.Italic;
			subItem.Font = grid.StyledFont(style);
		}
	}
}
