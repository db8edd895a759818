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
            // A closed window can't be shown again: each run after the first gets a new one.
            if (uw == null)
                uw = new UpdatingWindow();
            uw.Show();
        }

        /// <summary>
        /// Call this only after MakeVisible. Nulling the field lets the next MakeVisible create a
        /// fresh window.
        /// </summary>
        public static void MakeHide()
        {
            uw.Close();
            uw = null;
        }
    }
}
