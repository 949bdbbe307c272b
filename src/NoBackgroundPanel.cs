/*
 * A Panel whose empty OnPaintBackground override skips the base background erase.
 */
using System.Windows.Forms;

namespace Acoustics
{
    public class NoBackgroundPanel : System.Windows.Forms.Panel
    {
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
    }
}
