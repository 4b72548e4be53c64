/*
 * Makes a panel whose native window gets two extra extended style flags when its own RightToLeft
 * is Yes, by changing the creation parameters the base panel supplies.
 */
using System.Windows.Forms;

namespace RTLTools
{
    public class RTLPanel : Panel
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams CP = base.CreateParams;
                return Control_RTL(CP, base.RightToLeft);
            }
        }
        private CreateParams Control_RTL(CreateParams CP, RightToLeft rightToLeft)
        {
            // Inherit and No both leave the parameters unchanged.
            if (rightToLeft == RightToLeft.Yes)
            {
                CP.ExStyle = (CP.ExStyle | 0x400000 | 0x100000);
            }
            return CP;
        }
    }
} 
