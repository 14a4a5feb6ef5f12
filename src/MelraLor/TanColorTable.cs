using System.Drawing;
using System.Windows.Forms;

namespace MelraLor
{
    /// <summary>
    /// Tan colours for the main window's menu.
    /// </summary>
    internal class TanColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// The strip's begin and end colours are also used for the image margin, so the two
        /// gradients line up.
        /// </summary>
        public override Color MenuStripGradientBegin
        {
            get { return Color.FromArgb(236, 225, 201); }
        }

        public override Color MenuStripGradientEnd
        {
            get { return Color.FromArgb(222, 205, 170); }
        }

        public override Color ToolStripDropDownBackground
        {
            get { return Color.FromArgb(250, 245, 233); }
        }

        public override Color ImageMarginGradientBegin
        {
            get { return Color.FromArgb(236, 225, 201); }
        }

        /// <summary>
        /// This sits midway between the margin's begin and end colours. For example, red is (236 +
        /// 222) / 2 = 229.
        /// </summary>
        public override Color ImageMarginGradientMiddle
        {
            get { return Color.FromArgb(229, 215, 186); }
        }

        public override Color ImageMarginGradientEnd
        {
            get { return Color.FromArgb(222, 205, 170); }
        }

        /// <summary>
        /// This is darker than every background above, so the hovered item stands out.
        /// </summary>
        public override Color MenuItemSelected
        {
            get { return Color.FromArgb(210, 180, 140); }
        }

        public override Color MenuItemBorder
        {
            get { return Color.FromArgb(160, 130, 90); }
        }
    }
}
