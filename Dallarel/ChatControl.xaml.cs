/*
 * Hosts a frame that loads a fixed helpdesk web page as soon as the control is constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Vellanex.Dallarel
{
    public partial class ChatControl : UserControl
    {
        public ChatControl()
        {
            InitializeComponent();

            ChatFrame.Source = new Uri("http://helpdesk.example/");
        }
    }
}
