using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;

using IPDect.CommonLibrary;
using IPDect.DrawingObjectsLibrary;

namespace LocationBuilder
{
	/// <summary>
	/// The map: draws the area with its buildings (location view), or one building (building view),
	/// on the selected floor with its lines and DAPs, scaled to the panel. A click selects what lies
	/// under the mouse, a drag moves a DAP or a building (FormMain takes the drop), and in line-draw
	/// mode a drag adds a line to the floor shown. Map coordinates are map units from the origin of
	/// the area, or of the building in building view.
	/// </summary>
	public class MapPanel : Panel
	{
		public enum ViewState
		{
			LocationView,
			BuildingView
		}

		/// <summary>
		/// Pixels: the DAP mark, the space around the map and the reach of a click on a line.
		/// </summary>
		private const int DapSize = 8;
		private const int MapMargin = 10;
		private const int LineTolerance = 3;

		private Area area;
		private ViewState state = ViewState.LocationView;
		private Building selectedBuilding;
		private Dap selectedDap;
		private int selectedFloor;
		private Line selectedLine;

		private Color dapColor;
		private Color gridColor;
		private Color lineColor;
		private Color outlineColor;
		private Color selectColor;
		private Color textColor;
		private float lineWeight;
		private float outlineWeight;
		private float selectWeight;
		private int gridSize;
		private bool gridVisible;
		private bool snapToGrid;
		private bool showDapsInBuilding = true;
		private bool showLinesInBuilding = true;
		private bool lineDrawMode;
		/// <summary>
		/// The DAP label: "RPN", "MAC", "Info" or "All".
		/// </summary>
		private string dapLabel = "RPN";

		/// <summary>
		/// Where the last paint put the map: its rectangle, the screen point of map point (0, 0)
		/// and the pixels per map unit.
		/// </summary>
		private RectangleF mapRectangle;
		private PointF zeroPoint;
		private float scale;
		/// <summary>
		/// The DAPs, lines and buildings of the last paint, for hit tests.
		/// </summary>
		private ArrayList shown = new ArrayList();

		private Point mouseDownPoint;
		private bool drawingLine;
		private PointF lineStart;
		private Point lineEnd;

		public event EventHandler SelectionChanged;
		public event EventHandler ViewStateChanged;

		public MapPanel()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
		}

		#region Properties
		public Area Area
		{
			get { return area; }
			set { area = value; Invalidate(); }
		}

		public ViewState State
		{
			get { return state; }
			set
			{
				if (value != state)
					SetView(value);
			}
		}

		public Building SelectedBuilding
		{
			get { return selectedBuilding; }
			set { selectedBuilding = value; Invalidate(); }
		}

		public Dap SelectedDap
		{
			get { return selectedDap; }
			set { selectedDap = value; Invalidate(); }
		}

		/// <summary>
		/// The floor number shown. Another floor drops the DAP and line selected.
		/// </summary>
		public int SelectedFloor
		{
			get { return selectedFloor; }
			set
			{
				if (value != selectedFloor)
				{
					selectedDap = null;
					selectedLine = null;
				}
				selectedFloor = value;
				Invalidate();
			}
		}

		public Line SelectedLine
		{
			get { return selectedLine; }
			set { selectedLine = value; Invalidate(); }
		}

		/// <summary>
		/// The DAP or line selected, else the building (selected, or shown in building view), else
		/// the area.
		/// </summary>
		[Browsable(false)]
		public object Selection
		{
			get
			{
				if (selectedDap != null)
					return selectedDap;
				if (selectedLine != null)
					return selectedLine;
				if (selectedBuilding != null)
					return selectedBuilding;
				return area;
			}
		}

		public Color DapColor
		{
			get { return dapColor; }
			set { dapColor = value; Invalidate(); }
		}

		public Color GridColor
		{
			get { return gridColor; }
			set { gridColor = value; Invalidate(); }
		}

		/// <summary>
		/// Colour and weight of the lines drawn in line-draw mode.
		/// </summary>
		public Color LineColor
		{
			get { return lineColor; }
			set { lineColor = value; }
		}

		public float LineWeight
		{
			get { return lineWeight; }
			set { lineWeight = value; }
		}

		public Color OutlineColor
		{
			get { return outlineColor; }
			set { outlineColor = value; Invalidate(); }
		}

		public float OutlineWeight
		{
			get { return outlineWeight; }
			set { outlineWeight = value; Invalidate(); }
		}

		public Color SelectColor
		{
			get { return selectColor; }
			set { selectColor = value; Invalidate(); }
		}

		public float SelectWeight
		{
			get { return selectWeight; }
			set { selectWeight = value; Invalidate(); }
		}

		public Color TextColor
		{
			get { return textColor; }
			set { textColor = value; Invalidate(); }
		}

		public int GridSize
		{
			get { return gridSize; }
			set { gridSize = value; Invalidate(); }
		}

		public bool GridVisible
		{
			get { return gridVisible; }
			set { gridVisible = value; Invalidate(); }
		}

		/// <summary>
		/// Lines drawn with the mouse end on the nearest grid point.
		/// </summary>
		public bool SnapToGrid
		{
			get { return snapToGrid; }
			set { snapToGrid = value; }
		}

		/// <summary>
		/// Whether location view shows the DAPs and the lines inside the buildings.
		/// </summary>
		public bool ShowDapsInBuilding
		{
			get { return showDapsInBuilding; }
			set { showDapsInBuilding = value; Invalidate(); }
		}

		public bool ShowLinesInBuilding
		{
			get { return showLinesInBuilding; }
			set { showLinesInBuilding = value; Invalidate(); }
		}

		public bool LineDrawMode
		{
			get { return lineDrawMode; }
			set
			{
				lineDrawMode = value;
				drawingLine = false;
				Cursor = value ? Cursors.Cross : Cursors.Default;
				Invalidate();
			}
		}

		/// <summary>
		/// The DAP label shows one of RPN, MAC, Info or all three: setting one on drops the others.
		/// </summary>
		public bool DapShowAll
		{
			get { return dapLabel == "All"; }
			set { SetDapLabel("All", value); }
		}

		public bool DapShowInfo
		{
			get { return dapLabel == "Info"; }
			set { SetDapLabel("Info", value); }
		}

		public bool DapShowMac
		{
			get { return dapLabel == "MAC"; }
			set { SetDapLabel("MAC", value); }
		}

		public bool DapShowRpn
		{
			get { return dapLabel == "RPN"; }
			set { SetDapLabel("RPN", value); }
		}
		#endregion

		#region Public methods
		public void Clear()
		{
			Diag.TraceProgramFlow();
			selectedBuilding = null;
			selectedDap = null;
			selectedLine = null;
			selectedFloor = 0;
			LineDrawMode = false;
			State = ViewState.LocationView;
			Invalidate();
		}

		/// <summary>
		/// Map coordinates of the point where the mouse was last pressed (where the context menu
		/// opened).
		/// </summary>
		public PointF CursorCoordinates()
		{
			return CursorCoordinates(mouseDownPoint);
		}

		/// <summary>
		/// Map coordinates of a point of the panel, PointF.Empty outside the map.
		/// </summary>
		public PointF CursorCoordinates(PointF clientPoint)
		{
			if (scale <= 0 || !mapRectangle.Contains(clientPoint))
				return PointF.Empty;
			return new PointF((clientPoint.X - zeroPoint.X) / scale, (clientPoint.Y - zeroPoint.Y) / scale);
		}

		/// <summary>
		/// Prints the view on the given floor, with a title, within the page margins.
		/// </summary>
		public void Print(PrintPageEventArgs e, int floorNumber)
		{
			Diag.TraceProgramFlow();
			RectangleF bounds = e.MarginBounds;
			string title = General.Format("{0} - floor {1}",
				state == ViewState.BuildingView && selectedBuilding != null ? selectedBuilding.Name : area.AreaName, floorNumber);

			e.Graphics.DrawString(title, Font, Brushes.Black, bounds.Location);
			bounds.Y += 2 * Font.Height;
			bounds.Height -= 2 * Font.Height;
			Draw(e.Graphics, bounds, floorNumber, false);
		}

		/// <summary>
		/// Shows the given view and tells ViewStateChanged, also when the view stays (another
		/// building).
		/// </summary>
		public void SetView(ViewState view)
		{
			Diag.TraceProgramFlow();
			state = view;
			selectedDap = null;
			selectedLine = null;
			Invalidate();
			if (ViewStateChanged != null)
				ViewStateChanged(this, EventArgs.Empty);
		}
		#endregion

		#region Drawing
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			shown.Clear();
			scale = 0;
			if (area != null)
				Draw(e.Graphics, ClientRectangle, selectedFloor, true);

			if (drawingLine)
			{
				using (Pen pen = new Pen(lineColor, lineWeight))
				{
					pen.DashStyle = DashStyle.Dash;
					e.Graphics.DrawLine(pen, ToScreen(lineStart, zeroPoint, scale), lineEnd);
				}
			}
		}

		/// <summary>
		/// The map of the view: the selected building in building view, else the area.
		/// </summary>
		private Map ShownMap
		{
			get { return state == ViewState.BuildingView && selectedBuilding != null ? (Map)selectedBuilding : area; }
		}

		private FloorCollection ShownFloors
		{
			get { return ShownMap == area ? area.Floors : selectedBuilding.Floors; }
		}

		/// <summary>
		/// Draws the view on floorNumber scaled into bounds. On screen it also keeps where the map
		/// went and what was drawn, for the mouse.
		/// </summary>
		private void Draw(Graphics g, RectangleF bounds, int floorNumber, bool screen)
		{
			Map map = ShownMap;
			SizeF size = MapSize(map);

			if (size.Width <= 0 || size.Height <= 0)
				return;
			float s = Math.Min((bounds.Width - 2 * MapMargin) / size.Width, (bounds.Height - 2 * MapMargin) / size.Height);
			if (s <= 0)
				return;
			RectangleF rect = new RectangleF(bounds.X + MapMargin, bounds.Y + MapMargin, size.Width * s, size.Height * s);
			PointF zero = new PointF(rect.X + map.OriginF.X * s, rect.Y + map.OriginF.Y * s);
			if (screen)
			{
				mapRectangle = rect;
				zeroPoint = zero;
				scale = s;
			}
			g.SmoothingMode = SmoothingMode.AntiAlias;

			FloorCollection floors = ShownFloors;
			DrawMap(g, map, rect, floors[floorNumber], zero, s);
			if (gridVisible && gridSize > 0)
				DrawGrid(g, rect, zero, gridSize * s);
			DrawOutline(g, rect, map.LineColor, map.LineWeight);
			DrawContents(g, floors[floorNumber], zero, s, true, true, screen);

			if (map == area)
			{
				using (Brush textBrush = new SolidBrush(textColor))
				foreach (Building building in area.Buildings)
				{
					RectangleF buildingRect = new RectangleF(zero.X + building.X * s, zero.Y + building.Y * s,
						building.Width * s, building.Height * s);
					PointF buildingZero = new PointF(zero.X + (building.X + building.OriginF.X) * s,
						zero.Y + (building.Y + building.OriginF.Y) * s);

					DrawMap(g, building, buildingRect, building.Floors[floorNumber], buildingZero, s);
					if (building == selectedBuilding)
						DrawOutline(g, buildingRect, selectColor, selectWeight);
					else
						DrawOutline(g, buildingRect, building.LineColor, building.LineWeight);
					g.DrawString(building.Name, Font, textBrush, buildingRect.Location);
					DrawContents(g, building.Floors[floorNumber], buildingZero, s, showLinesInBuilding, showDapsInBuilding, screen);
					if (screen)
					{
						building.ScreenRectangle = buildingRect;
						shown.Add(building);
					}
				}
			}
		}

		/// <summary>
		/// Fills the map and the floor shown on it, then lays their plan images over the fills. A
		/// floor lies at its X and Y from the origin of its map; a transparent map or floor is not
		/// filled.
		/// </summary>
		private static void DrawMap(Graphics g, Map map, RectangleF rect, Floor floor, PointF zero, float s)
		{
			RectangleF floorRect = floor == null ? RectangleF.Empty :
				new RectangleF(zero.X + floor.X * s, zero.Y + floor.Y * s, floor.Width * s, floor.Height * s);

			Fill(g, map, rect);
			if (!floorRect.IsEmpty)
				Fill(g, floor, floorRect);
			if (map.ImageObject != null)
				g.DrawImage(map.ImageObject, rect);
			if (!floorRect.IsEmpty && floor.ImageObject != null)
				g.DrawImage(floor.ImageObject, floorRect);
		}

		private static void Fill(Graphics g, Map map, RectangleF rect)
		{
			if (!map.Transparant && !map.FillColor.IsEmpty)
			{
				using (Brush brush = new SolidBrush(map.FillColor))
				{
					g.FillRectangle(brush, rect);
				}
			}
		}

		private void DrawGrid(Graphics g, RectangleF rect, PointF zero, float step)
		{
			using (Pen pen = new Pen(gridColor))
			{
				for (float x = zero.X - (float)Math.Floor((zero.X - rect.Left) / step) * step; x <= rect.Right; x += step)
					g.DrawLine(pen, x, rect.Top, x, rect.Bottom);
				for (float y = zero.Y - (float)Math.Floor((zero.Y - rect.Top) / step) * step; y <= rect.Bottom; y += step)
					g.DrawLine(pen, rect.Left, y, rect.Right, y);
			}
		}

		private static void DrawOutline(Graphics g, RectangleF rect, Color color, float weight)
		{
			using (Pen pen = new Pen(color, weight))
			{
				g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
			}
		}

		private void DrawContents(Graphics g, Floor floor, PointF zero, float s, bool lines, bool daps, bool screen)
		{
			if (floor == null)
				return;
			if (lines)
			{
				foreach (Line line in floor.Lines)
				{
					PointF a = ToScreen(line.A, zero, s);
					PointF b = ToScreen(line.B, zero, s);
					bool selected = line == selectedLine;

					using (Pen pen = new Pen(selected ? selectColor : line.Color, selected ? selectWeight : line.Weight))
					{
						g.DrawLine(pen, a, b);
					}
					if (screen)
					{
						line.ScreenLine = new Line(a, b, line.Color, line.Weight);
						shown.Add(line);
					}
				}
			}
			if (daps)
			{
				using (Brush dapBrush = new SolidBrush(dapColor))
				using (Brush textBrush = new SolidBrush(textColor))
				foreach (Dap dap in floor.Daps)
				{
					PointF p = ToScreen(dap.Coordinates, zero, s);
					RectangleF mark = new RectangleF(p.X - DapSize / 2, p.Y - DapSize / 2, DapSize, DapSize);

					g.FillEllipse(dapBrush, mark);
					if (dap == selectedDap)
						DrawOutline(g, RectangleF.Inflate(mark, 2, 2), selectColor, selectWeight);
					g.DrawString(DapLabel(dap), Font, textBrush, mark.Right + 2, mark.Top);
					if (screen)
					{
						dap.ScreenRectangle = RectangleF.Inflate(mark, 2, 2);
						shown.Add(dap);
					}
				}
			}
		}

		private string DapLabel(Dap dap)
		{
			switch (dapLabel)
			{
				case "MAC":
					return dap.Mac;
				case "Info":
					return dap.Info;
				case "All":
					return dap.ToStringShort() + "\n" + dap.Mac + "\n" + dap.Info;
				default:
					return dap.ToStringShort();
			}
		}

		/// <summary>
		/// The map's size; for a map without one (an RPN layout) the size its DAPs span.
		/// </summary>
		private SizeF MapSize(Map map)
		{
			SizeF size = map.SizeF;

			if (size.Width <= 0 || size.Height <= 0)
			{
				if (map != area)
				{
					size = DapSpan(size, ((Building)map).Floors, PointF.Empty);
				}
				else
				{
					size = DapSpan(size, area.Floors, PointF.Empty);
					foreach (Building building in area.Buildings)
						size = DapSpan(size, building.Floors, new PointF(building.X + building.OriginF.X, building.Y + building.OriginF.Y));
				}
			}
			return size;
		}

		private static SizeF DapSpan(SizeF size, FloorCollection floors, PointF offset)
		{
			foreach (Floor floor in floors)
			{
				foreach (Dap dap in floor.Daps)
				{
					size.Width = Math.Max(size.Width, (offset.X + dap.X) * 1.1F);
					size.Height = Math.Max(size.Height, (offset.Y + dap.Y) * 1.1F);
				}
			}
			return size;
		}

		private static PointF ToScreen(PointF point, PointF zero, float s)
		{
			return new PointF(zero.X + point.X * s, zero.Y + point.Y * s);
		}
		#endregion

		#region Mouse
		/// <summary>
		/// Selects the DAP, else the line, under the mouse; in location view also the building under
		/// it. In line-draw mode the left button starts a line instead.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Diag.TraceProgramFlow();
			base.OnMouseDown(e);
			Focus();
			mouseDownPoint = e.Location;
			if (area == null)
				return;

			if (lineDrawMode && e.Button == MouseButtons.Left)
			{
				PointF start = CursorCoordinates(e.Location);
				drawingLine = !start.IsEmpty;
				lineStart = Snap(start);
				lineEnd = e.Location;
				return;
			}

			selectedDap = null;
			selectedLine = null;
			if (state == ViewState.LocationView)
				selectedBuilding = null;
			foreach (object item in shown)
			{
				if (item is Dap && ((Dap)item).ScreenRectangle.Contains(e.Location))
					selectedDap = (Dap)item;
				else if (item is Line && selectedLine == null && ((Line)item).Contains(e.X, e.Y, LineTolerance))
					selectedLine = (Line)item;
				else if (item is Building && ((Building)item).ScreenRectangle.Contains(e.Location))
					selectedBuilding = (Building)item;
			}
			if (selectedDap != null)
				selectedLine = null;
			Invalidate();

			if (SelectionChanged != null)
				SelectionChanged(SelectedObject(), EventArgs.Empty);
		}

		/// <summary>
		/// Drags the DAP, or in location view the building, selected; in line-draw mode follows the
		/// line being drawn.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (lineDrawMode)
			{
				if (drawingLine)
				{
					lineEnd = e.Location;
					Invalidate();
				}
				return;
			}
			if (e.Button != MouseButtons.Left || (Math.Abs(e.X - mouseDownPoint.X) <= SystemInformation.DragSize.Width / 2 &&
				Math.Abs(e.Y - mouseDownPoint.Y) <= SystemInformation.DragSize.Height / 2))
				return;

			if (selectedDap != null)
			{
				selectedDap.Dragged = true;
				DoDragDrop(selectedDap, DragDropEffects.All);
			}
			else if (selectedBuilding != null && state == ViewState.LocationView && selectedLine == null)
			{
				selectedBuilding.Dragged = true;
				DoDragDrop(selectedBuilding, DragDropEffects.All);
			}
		}

		/// <summary>
		/// Ends a line in line-draw mode: a line of some length on the map goes to the floor shown.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!drawingLine)
				return;

			PointF end = CursorCoordinates(e.Location);
			Map map = ShownMap;
			Floor floor = ShownFloors[selectedFloor];
			Line line = new Line(lineStart, Snap(end), lineColor, lineWeight);

			if (!end.IsEmpty && floor != null && line.Length > 0 && map.IsLineOnMap(line))
				floor.Lines.Add(line);
			drawingLine = false;
			Invalidate();
		}

		/// <summary>
		/// The object a click selected for SelectionChanged: null stands for the area. An empty
		/// click in building view gives the floor shown, or the building on its ground floor.
		/// </summary>
		private object SelectedObject()
		{
			if (selectedDap != null)
				return selectedDap;
			if (selectedLine != null)
				return selectedLine;
			if (state == ViewState.BuildingView && selectedBuilding != null && selectedFloor != 0 &&
				selectedBuilding.Floors[selectedFloor] != null)
				return selectedBuilding.Floors[selectedFloor];
			return selectedBuilding;
		}

		private PointF Snap(PointF point)
		{
			if (!snapToGrid || gridSize <= 0)
				return point;
			return new PointF((float)Math.Round(point.X / gridSize) * gridSize, (float)Math.Round(point.Y / gridSize) * gridSize);
		}
		#endregion

		private void SetDapLabel(string label, bool value)
		{
			if (value)
				dapLabel = label;
			Invalidate();
		}
	}
}
