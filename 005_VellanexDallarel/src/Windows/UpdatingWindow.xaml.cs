using System.Windows;

namespace Vellanex.Dallarel.Windows
{
    /// <summary> Janela de atualização </summary>    
    public partial class UpdatingWindow
    {        
        static UpdatingWindow uw = new UpdatingWindow();

        private UpdatingWindow()
        {
            InitializeComponent();
        }

        public static void MakeVisible()
        {            
            uw.Show();
        }

        public static void MakeHide()
        {
            uw.Close();
        }
    }
}
