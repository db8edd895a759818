// Stand-in for the Yaakov.Controls processing control: its content is disabled, under a wait cursor,
// while IsContentProcessing is set.
using System.Windows.Controls;
using System.Windows.Input;

namespace Yaakov.Controls
{
    public class ProcessingContentControl : ContentControl
    {
        public bool IsContentProcessing
        {
            get { return !IsEnabled; }
            set
            {
                IsEnabled = !value;
                Cursor = value ? Cursors.Wait : null;
            }
        }
    }
}
