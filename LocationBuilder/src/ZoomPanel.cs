/*
 * Scrollable panel that zooms its first child panel: ZoomLevel resizes the child to zoomLevel
 * times this panel's size and scrolls so the former viewport centre stays centred, with selection
 * holding that centre in unzoomed coordinates.
 */
namespace LocationBuilder
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using IPDect.CommonLibrary;

	public class ZoomPanel : Panel
	{
		Panel childPanel = null;
		Point selection = new Point();
		float zoomLevel = 1.0F;
		public float ZoomLevel
		{
			get { return zoomLevel; }
			set
			{
				// Rejects zero when it would change the level, since the next lines divide by
				// zoomLevel.
				if (value == 0 && value != this.zoomLevel)
				{
					return;
				}
				// AutoScrollPosition is negative when scrolled: scroll -300, Width 400, zoom 2
				// gives X = (300+200)/2 = 250.
				selection.X = (int)((-AutoScrollPosition.X + Width / 2) / zoomLevel);
				selection.Y = (int)((-AutoScrollPosition.Y + Height / 2) / zoomLevel);
				AutoScroll = false;
				//Эта инструкция должна идти в любом случае — иначе зум невозможен (размер child-панелей
				//не меняется)
				zoomLevel = value;
				Zoom();
			}
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		protected override void OnResize(EventArgs e)
		{
			Diag.TraceProgramFlow();
			if (childPanel == null)
			{
				SetChildPanel();
			}
			if (childPanel != null)
			{
				// Re-fits the child only when the panel has grown past it.
				if (Width > childPanel.Width || Height > childPanel.Height)
				{
					AutoScroll = false;

					selection.X = (int)((-AutoScrollPosition.X + Width / 2) / zoomLevel);
					selection.Y = (int)((-AutoScrollPosition.Y + Height / 2) / zoomLevel);
					Zoom();

				}
				base.OnResize(e);
			}
		}

		private void SetChildPanel()
		{
			Diag.TraceProgramFlow();
			if (childPanel == null)
			{
				// Takes the first control as the child.
				foreach (Panel p in Controls)
				{
					childPanel = p;
					break;
				}
			}
		}
		/// <summary>
		/// Метод является ключевым для реализации механизма зума (изменения отдаления/приближения).
		/// </summary>
		private void Zoom()
		{
			Diag.TraceProgramFlow();
			if (childPanel == null)
			{
				SetChildPanel();
			}
			if (childPanel != null)
			{
				childPanel.Width = (int)(zoomLevel * Width);
				childPanel.Height = (int)(zoomLevel * Height);
				
				// With X=250, zoom 2 and Width 400, scrolls to 500-200 = 300.
				AutoScrollPosition = new Point((int)(selection.X * zoomLevel - Width / 2), (int)(selection.Y * zoomLevel - Height / 2));
				AutoScroll = true;
			}
		}
	}
}
