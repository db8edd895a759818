/*
 * Asks the user whether to install an update and returns the answer. Show picks the message from
 * the mode, then blocks in ShowDialog until a button sets DialogResult, which closes the window.
 */
namespace Vellanex.Dallarel.Windows
{
   /// <summary>
   /// Interaction logic for PendingUpdateWindow.xaml
   /// </summary>
   public partial class PendingUpdateWindow
   {

      private const string Mandatorio1 = @"Para continuar utilizando o TZDataCenter, é necessario que você atualize sua versão. ";
      private const string Mandatorio2 = "Deseja atualizar agora? (Caso responda Não, o TZDataCenter poderá não \r\nfuncionar adequadamente)";

      private const string Normal1 = @"Existe uma nova versão disponivel!";
      private const string Normal2 = @"Deseja atualizar agora?";

      public PendingUpdateWindow()
      {
         InitializeComponent();
      }

      public static bool Show(int mode)
      {
         PendingUpdateWindow window = new PendingUpdateWindow();

         // Only 0 gets the plain message; any other mode, such as 1, gets the mandatory wording,
         // though the user can still decline.
         if (mode == 0)
         {
            window.MessageLabel.Content = "Existe uma nova versão disponivel!\r\nDeseja atualizar agora?";
         }
         else
         {
            window.MessageLabel.Content = "Para continuar utilizando o TZDataCenter, é necessario que você atualize sua versão. \r\nDeseja atualizar agora? (Caso responda Não, o TZDataCenter poderá não \r\nfuncionar adequadamente)";            
         }

         // ShowDialog returns a nullable bool, and a null result counts as no.
         return window.ShowDialog() ?? false;
      }

      private void YesButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         this.DialogResult = true;
      }

      private void NoButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         this.DialogResult = false;
      }
   }
}
