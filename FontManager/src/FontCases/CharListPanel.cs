/*
 * Draws a scrollable grid of characters through a native font handle, each cell with a small
 * caption and its decimal code, and enlarges the character under the pointer to fill the panel
 * while the left button is held. Scroll extent, painting and hit testing all use the same
 * row-major layout built from Cols and CellRectangle. Mouse moves set MagnifiedChar, and OnPaint
 * reads the live button state, so pressing or releasing the button only needs a repaint. A context
 * menu copies the character under the pointer to the clipboard.
 */
using System.Diagnostics.CodeAnalysis;
namespace ObbeTec.Plugins.FontCases
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Collections;
    using UtilityLibrary.General;
    using ObbeTec.Controls;

    [
    SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Needs cleanup.")]
    public class CharListPanel : Panel
    {
        public CharListPanel()
        {
            // The menu item is kept in a field so the popup handler can change its text and Tag
            // each time the menu opens.
            miCopy = new IconMenuItem("Copy character", new EventHandler(ctxCopy_Click));
            ContextMenu = new IconContextMenu(new IconMenuItem[] { miCopy });
            ContextMenu.Popup += new EventHandler(ctx_Popup);
        }

        #region Properties

        public ArrayList Characters
        {
            get { return _chars; }
            // Setting the list does not recompute the scroll extent; set CellRectangle or resize
            // afterwards so Rows and Cols match the new count.
            set { _chars = value; }
        }

        public FontCase FontCase
        {
            get { return _hFont; }
            set
            {
                // The incoming font gets a fresh native handle before it is stored, since OnPaint
                // draws only through FontHandle.
                if (value != null)
                    value.RecreateFontHandle();
                _hFont = value;
                Invalidate();
            }
        }

        public Rectangle CellRectangle
        {
            get { return _cell; }
            set { _cell = value; UpdateScrollBars(); }
        }

        /// <summary>
        /// Cols counts only whole cells that fit the client width, and Rows rounds up so a partial
        /// last row still scrolls into view; 223 characters in a 600-pixel panel with 50-pixel
        /// cells give 12 columns, 19 rows and a scroll height of 950.
        /// </summary>
        private void UpdateScrollBars()
        {
            if (Characters != null)
            {
                int w = ClientRectangle.Width;
                Cols = (int)Math.Floor((double)w / CellRectangle.Width);
                Rows = (int)Math.Ceiling(Characters.Count / (double)Cols);
                AutoScrollMinSize = new Size(w, CellRectangle.Height * Rows);
            }
            else
            {
                AutoScrollMinSize = new Size(0, 0);
            }
        }

        public int Rows
        {
            get { return _rows; }
            set	{ _rows = value;}
        }

        public int Cols
        {
            get { return _cols; }
            set	{ _cols = value;}
        }

        public string MagnifiedChar
        {
            get { return _magnified; }
            set { _magnified = value; }
        }

        public Font SmallFont
        {
            get { return _smallFont; }
            set { _smallFont = value; }
        }

        public string MouseOverCharacter
        {
            get
            {
                // Reads the live cursor position, so the context menu popup can use it too.
                // AutoScrollPosition.Y is zero or negative, so subtracting it turns a client Y
                // into a content Y; with 50-pixel cells, the pointer at (120, 30) and a scroll of
                // -100 gives column 2, row 2.
                Point p = PointToClient(Control.MousePosition);
                Point cur = new Point(
                    (int) (p.X / (double)CellRectangle.Width),
                    (int) ((p.Y - AutoScrollPosition.Y) / (double)CellRectangle.Height));

                if ((cur.X + 1) * CellRectangle.Width > ClientRectangle.Width)
                    return "";

                // A pointer in the strip right of the last whole column hits no cell. With 12
                // columns the example above is index 26, and indexes past the list end give an
                // empty string.
                int index = cur.Y * Cols + cur.X;
                if (index >= Characters.Count) return "";
            
                return Convert.ToString(Characters[index]);
            }
        }
        #endregion

        #region UI

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle cellRect = CellRectangle;
            if (Characters != null)
            {
                int offset = -AutoScrollPosition.Y;
                cellRect.Offset(0, -offset);

                Brush smallFont = new SolidBrush(Color.SteelBlue);
                Brush smallFont2 = new SolidBrush(Color.Gray);
                Pen penGrid = new Pen(SystemBrushes.ControlDark, 1f);
                Pen penGridH = new Pen(SystemBrushes.Highlight, 1f);

                bool left_button_down = (Control.MouseButtons & MouseButtons.Left) != MouseButtons.None;

                int col_index = 0;
                foreach (string drawChar in Characters)
                {
                    // Only cells with some part inside the client height are drawn; the position
                    // still advances for skipped cells, and the loop stops at the first cell below
                    // the panel.
                    if (cellRect.Top >= -cellRect.Height
                        && cellRect.Top < Height)
                    {
                        //draw character
                        TextUtil.DrawTextFromHFont(
                            e.Graphics, drawChar, this.FontCase.FontHandle,
                            ref cellRect, DT_CENTER | DT_VCENTER | DT_SINGLELINE);

                        //draw grid
                        Pen p = (left_button_down && (drawChar.Equals(MagnifiedChar)) )? penGridH : penGrid;
                        // Only the bottom and right edges are drawn per cell, so neighbouring
                        // cells share lines; the highlight pen marks the magnified character while
                        // the left button is down.
                        e.Graphics.DrawLines(p, new Point[] { new Point(cellRect.Left, cellRect.Bottom), new Point(cellRect.Right, cellRect.Bottom), new Point(cellRect.Right, cellRect.Top) }); 
                    
                        //draw caption
                        e.Graphics.DrawString(drawChar, SmallFont, smallFont, cellRect.Left + 1, cellRect.Top);
                        e.Graphics.DrawString(
                            Convert.ToString((int)drawChar.ToCharArray()[0]),
                            SmallFont, smallFont2, cellRect.Left + 1, cellRect.Bottom - SmallFont.Height);
                    }
                    else if (cellRect.Top >= this.Height) break; //cut it short

                    col_index++;
                    if (col_index >= Cols)
                    {
                        col_index = 0;
                        // Wrapping resets X to zero, so rows always start at the panel's left
                        // edge.
                        cellRect.X = 0;
                        cellRect.Y += CellRectangle.Height;
                    }
                    else
                    {
                        cellRect.X += CellRectangle.Width;
                    }
                }

                if (MagnifiedChar.Length > 0)  //draw if is over char and button is down
                {
                    if (left_button_down)
                    {
                        Rectangle r = ClientRectangle;
                        r.Inflate(-10, -10);

                        //resize the font;
                        int h = this.FontCase.Height;
                        // The shared font is enlarged to the inset client height for this one draw
                        // and then set back with a fresh handle, so the grid keeps its normal size
                        // on the next paint.
                        this.FontCase.Height = r.Height;
                        this.FontCase.RecreateFontHandle();

                        TextUtil.DrawTextFromHFont(
                            e.Graphics, MagnifiedChar, this.FontCase.FontHandle,
                            ref r, DT_CENTER | DT_VCENTER | DT_SINGLELINE);

                        this.FontCase.Height = h;
                        this.FontCase.RecreateFontHandle();
                    }
                }

                penGrid.Dispose();
                penGridH.Dispose();
                smallFont.Dispose();
                smallFont2.Dispose();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            pevent.Graphics.FillRectangle(
                SystemBrushes.Window,
                pevent.ClipRectangle);
        }
    
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The hit area spans the whole columns and the rows still visible below the scroll
            // offset, clipped to the client area, so the margin and the space under the last row
            // clear the magnified character.
            Rectangle r = new Rectangle(
                0, 0, CellRectangle.Width * Cols,
                CellRectangle.Height * Rows + AutoScrollPosition.Y);
            r.Intersect(ClientRectangle);
            if (r.Contains(e.X, e.Y))
                MagnifiedChar = MouseOverCharacter;
            else 
                MagnifiedChar = "";

			Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            MagnifiedChar = "";
        }
    
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // OnPaint checks the button state itself, so pressing and releasing only need a
            // repaint to show or hide the magnified glyph.
            Invalidate();
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Invalidate();
        }
        
        protected override void OnResize(EventArgs e)
        {
            base.OnResize (e);
            UpdateScrollBars();
        }
        protected override void WndProc(ref Message m)
        {
            base.WndProc (ref m);
            // Cell positions depend on AutoScrollPosition, so the panel repaints fully after
            // scrolling or a frame repaint.
            if (m.Msg == WM_NCPAINT || m.Msg == WM_VSCROLL)
                Invalidate();
        }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick (e);
            Focus();
        }
    
        /// <summary>
        /// The character under the pointer is stored in the item's Tag, where the click handler
        /// reads it; with no character there the item is disabled.
        /// </summary>
        private void ctx_Popup(object sender, System.EventArgs e)
        {
            string zChar = MouseOverCharacter;

            miCopy.Enabled = zChar.Length > 0;
            if (miCopy.Enabled)
            {
                miCopy.Tag = zChar;
                miCopy.Text = "Copy character: " + zChar;
            }
            else
                miCopy.Text = "Copy character";
        }

        private void ctxCopy_Click(object sender, EventArgs e)
        {
            IconMenuItem mi = sender as IconMenuItem;
            // The second argument keeps the text on the clipboard after the application exits.
            if (mi != null)
                Clipboard.SetDataObject(mi.Tag, true);
        }

        #endregion

        #region Members

        private const int WM_NCPAINT = 0x0085;
        private const int WM_VSCROLL = 0x0115;

        /// <summary>
        /// DrawText format flags, combined to centre one line horizontally and vertically within
        /// the cell.
        /// </summary>
        private const int DT_CENTER = 0x0001;
        private const int DT_VCENTER = 0x0004;
        private const int DT_SINGLELINE = 0x0020;

        private FontCase _hFont;
        private Rectangle _cell;
        private ArrayList _chars;
        private IconMenuItem miCopy;

        private int _rows;
        private int _cols;
        
        private string _magnified;
        private Font _smallFont;

        #endregion
    }
}
