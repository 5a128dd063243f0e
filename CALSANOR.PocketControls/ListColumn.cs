/*
 * Describes one DetailList column: the DataRow field it shows, its pixel width, its text
 * alignment, and an optional Format handler that converts the value before drawing.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CALSANOR.PocketControls
{
    public class ListColumn
    {
        public string Header;
        public string DisplayMember;
        public ConvertEventHandler Format;
        public int Width;
        public HorizontalAlignment Alignment;

        /// <summary>
        /// Clip region cached by DetailList while painting; null means it is rebuilt on the next
        /// paint.
        /// </summary>
        internal Region region;

        public ListColumn(string header, string displayMember, ConvertEventHandler format, int width, HorizontalAlignment alignment)
        {
            this.Header = header;
            this.DisplayMember = displayMember;
            this.Format = format;
            this.Width = width;
            this.Alignment = alignment;
            this.region = null;
        }

        /// <summary>
        /// Left-aligned column with no Format handler.
        /// </summary>
        public ListColumn(string header, string displayMember, int width)
            : this(header, displayMember, null, width, HorizontalAlignment.Left)
        {
        }
    }
}
