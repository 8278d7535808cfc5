using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace BTWUIExt
{
    /// <summary>
    /// The icons of the device's connected services beside its picture (the ItemsSource of
    /// ServiceIconlistBox), rebuilt by UpdateServiceIconStatus on every state change.
    /// </summary>
    public class SvcIconList : ObservableCollection<Image>
    {
        public void addImage(Image image)
        {
            Add(image);
        }
    }
}
