using System.Windows;
using System.Windows.Controls;
using wbtapiM;

namespace SMSEditor
{
	/// <summary>
	/// Interaction logic for InboxContent_UsrCtrl.xaml
	/// </summary>
	public partial class InboxContent_UsrCtrl : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the markup and assigns the named elements, which are null
		/// before it runs.
		/// </summary>
		public InboxContent_UsrCtrl()
		{
			this.InitializeComponent();
		}
	}
}
