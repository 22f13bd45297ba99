/*
 * Position and size of a printed region; a zero size means the region is not drawn.
 */
using System.Drawing;

namespace zenviFen.Prining
{
    public class CDrawingLayout
    {
        public float X;
        public SizeF Size = new SizeF(0f, 0f);

        public CDrawingLayout()
        {
        }
    }
}
