using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DapSyncTree;
using LegacyDAP;

namespace DapSyncAnalyzer
{
    /// <summary>
    /// Draws the location plan of a building: in the building view every floor with DAPs, the top
    /// floor first, one above the other; in the floor view the selected floor alone. Each floor
    /// shows its lines, its DAPs (cluster masters green, the selected DAP red) and a grey line
    /// from each DAP to its local master on the same floor. A click selects the floor and the DAP
    /// under the mouse.
    /// </summary>
    public class PanelDSA : Panel
    {
        /// <summary>What the panel shows</summary>
        public enum ViewState
        {
            /// <summary>All floors</summary>
            BuildingView,
            /// <summary>The selected floor</summary>
            FloorView
        }

        private const int DapSize = 8;
        private const int Gap = 12;
        private DapSyncTree.Building building;
        private RectangleF bounds;
        private List<Dap> drawnDaps = new List<Dap>();
        private DapSyncTree.Floor[] floors = new DapSyncTree.Floor[0];
        private Dap selectedDAP;
        private DapSyncTree.Floor selectedFloor;
        private ViewState state = ViewState.BuildingView;
        private Rectangle[] tiles = new Rectangle[0];

        /// <summary>Raised when State changes</summary>
        public event EventHandler ViewStateChanged;
        /// <summary>Raised when a click selects a DAP</summary>
        public event EventHandler SelectedDAPChanged;
        /// <summary>Raised when SelectedFloor changes</summary>
        public event EventHandler SelectedFloorChanged;

        /// <summary>
        /// Create default instance of PanelDSA
        /// </summary>
        public PanelDSA()
        {
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        /// <summary>
        /// The highlighted DAP. A DAP without a place in the plan clears the selection, and its
        /// floor becomes the selected floor.
        /// </summary>
        public Dap SelectedDAP
        {
            get { return selectedDAP; }
            set
            {
                selectedDAP = (value != null && value.LocationInit) ? value : null;
                if (selectedDAP != null)
                {
                    SelectedFloor = FloorOf(selectedDAP.Floor);
                }
                Invalidate();
            }
        }

        /// <summary>
        /// The floor shown in the floor view
        /// </summary>
        public DapSyncTree.Floor SelectedFloor
        {
            get { return selectedFloor; }
            set
            {
                if (selectedFloor != value)
                {
                    selectedFloor = value;
                    Invalidate();
                    if (SelectedFloorChanged != null)
                    {
                        SelectedFloorChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Building view or floor view
        /// </summary>
        public ViewState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    Invalidate();
                    if (ViewStateChanged != null)
                    {
                        ViewStateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the building's placed DAPs and returns its floors, indexed by floor number plus
        /// the number of cellars; floors without DAPs are null.
        /// </summary>
        public DapSyncTree.Floor[] Initialize(DapSyncTree.Building building)
        {
            this.building = building;
            floors = new DapSyncTree.Floor[building.Cellars + building.NbrOfFloors];
            bounds = new RectangleF(0, 0, building.Width, building.Height);
            foreach (Dap dap in building.Cluster.DapArray)
            {
                int index = dap.Floor + building.Cellars;
                if (dap.RPN != MDAP.NumDapsConst && dap.LocationInit && index >= 0 && index < floors.Length)
                {
                    if (floors[index] == null)
                    {
                        floors[index] = new DapSyncTree.Floor(dap.Floor);
                    }
                    floors[index].AddDap(dap);
                    bounds = RectangleF.Union(bounds, new RectangleF(dap.RelativePositionX, dap.RelativePositionY, 1, 1));
                }
            }
            foreach (DapSyncTree.Line line in building.Lines)
            {
                bounds = RectangleF.Union(bounds, RectangleF.FromLTRB(Math.Min(line.X1, line.X2), Math.Min(line.Y1, line.Y2),
                    Math.Max(line.X1, line.X2) + 1, Math.Max(line.Y1, line.Y2) + 1));
            }
            Invalidate();
            return floors;
        }

        /// <summary>
        /// A click selects the floor under the mouse, and the DAP under it if there is one.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            for (int index = 0; index < tiles.Length; index++)
            {
                if (floors[index] != null && tiles[index].Contains(e.Location))
                {
                    SelectedFloor = floors[index];
                }
            }
            foreach (Dap dap in drawnDaps)
            {
                if (Math.Abs(dap.ScreenPositionX - e.X) <= DapSize && Math.Abs(dap.ScreenPositionY - e.Y) <= DapSize)
                {
                    SelectedDAP = dap;
                    if (SelectedDAPChanged != null)
                    {
                        SelectedDAPChanged(this, EventArgs.Empty);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Draws the floors of the view.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            drawnDaps.Clear();
            tiles = new Rectangle[floors.Length];
            if (building == null)
            {
                return;
            }

            Rectangle area = new Rectangle(Gap, Gap, ClientSize.Width - 2 * Gap, ClientSize.Height - 2 * Gap);
            if (state == ViewState.FloorView && selectedFloor != null)
            {
                DrawFloor(e.Graphics, selectedFloor.Number + building.Cellars, area);
                return;
            }

            int shown = 0;
            foreach (DapSyncTree.Floor floor in floors)
            {
                if (floor != null)
                {
                    shown++;
                }
            }
            if (shown == 0)
            {
                return;
            }
            // Top floor first, each floor a band of the panel.
            int top = area.Top;
            for (int index = floors.Length - 1; index >= 0; index--)
            {
                if (floors[index] != null)
                {
                    DrawFloor(e.Graphics, index, new Rectangle(area.Left, top, area.Width, area.Height / shown - Gap));
                    top += area.Height / shown;
                }
            }
        }

        private void DrawFloor(Graphics graphics, int index, Rectangle tile)
        {
            DapSyncTree.Floor floor = floors[index];
            tiles[index] = tile;
            graphics.DrawRectangle(floor == selectedFloor ? Pens.Blue : Pens.LightGray, tile);
            graphics.DrawString(floor.ToString(), Font, Brushes.Gray, tile.Left + 2, tile.Top + 2);

            // The plan keeps clear of the floor's name and leaves room for the marks and labels.
            Rectangle plan = Rectangle.FromLTRB(tile.Left + DapSize, tile.Top + Font.Height + DapSize, tile.Right - 3 * DapSize, tile.Bottom - Font.Height - DapSize);
            float scale = Math.Max(Math.Min(plan.Width / Math.Max(bounds.Width, 1), plan.Height / Math.Max(bounds.Height, 1)), 0);

            foreach (DapSyncTree.Line line in building.Lines)
            {
                if (line.Floor == floor.Number)
                {
                    graphics.DrawLine(Pens.Black, ToScreen(line.X1, line.Y1, plan, scale), ToScreen(line.X2, line.Y2, plan, scale));
                }
            }

            List<Dap> daps = new List<Dap>();
            foreach (Dap dap in building.Cluster.DapArray)
            {
                if (dap.RPN != MDAP.NumDapsConst && dap.LocationInit && dap.Floor == floor.Number)
                {
                    Point point = ToScreen(dap.RelativePositionX, dap.RelativePositionY, plan, scale);
                    dap.ScreenPositionX = point.X;
                    dap.ScreenPositionY = point.Y;
                    daps.Add(dap);
                }
            }
            foreach (Dap dap in daps)
            {
                Dap master = building.Cluster.DapArray[Math.Min(dap.LocalMaster, MDAP.NumDapsConst)];
                if (master != dap && daps.Contains(master))
                {
                    graphics.DrawLine(Pens.Gray, dap.ScreenPositionX, dap.ScreenPositionY, master.ScreenPositionX, master.ScreenPositionY);
                }
            }
            foreach (Dap dap in daps)
            {
                Rectangle mark = new Rectangle(dap.ScreenPositionX - DapSize / 2, dap.ScreenPositionY - DapSize / 2, DapSize, DapSize);
                graphics.FillEllipse(dap == selectedDAP ? Brushes.Red : (dap.Level == 0 ? Brushes.Green : Brushes.Blue), mark);
                graphics.DrawString(string.Format("{0:x}", dap.RPN), Font, Brushes.Black, mark.Right, mark.Bottom);
            }
            drawnDaps.AddRange(daps);
        }

        private DapSyncTree.Floor FloorOf(int number)
        {
            int index = number + (building == null ? 0 : building.Cellars);
            return (index >= 0 && index < floors.Length) ? floors[index] : null;
        }

        private Point ToScreen(float x, float y, Rectangle plan, float scale)
        {
            return new Point((int)(plan.Left + (x - bounds.Left) * scale), (int)(plan.Top + (y - bounds.Top) * scale));
        }
    }
}
