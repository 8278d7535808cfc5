using System.Windows.Controls;

namespace BTWUIExt
{
    /// <summary>
    /// The proximity lock slider of the window's proximity settings (Lock_SliderUsrCtrl). The
    /// window drives LowerSlider directly and saves each new value with ProximitySetRSSILock.
    /// </summary>
    public partial class LockSliderUsrCtrl : UserControl
    {
        public LockSliderUsrCtrl()
        {
            InitializeComponent();
        }
    }
}
