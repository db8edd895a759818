/*
 * Checks for and applies an application update. UpdatePending downloads a one-line spec of the
 * form version|installer URL|mode. When that version is above the running assembly's, it hands the
 * URL and mode to ProcessUpdate. ProcessUpdate asks the user through PendingUpdateWindow and shows
 * UpdatingWindow while DoUpdate saves the installer as a temp .exe and RunInstall starts it; once
 * the installer is started, the application shuts down. UpdateTaskRunning is shared state: it is
 * set true for the whole blocking check and cleared before UpdatePending returns.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics;
using Vellanex.Lib.Delivery.HTTP.Client;
using System.Reflection;
using System.Threading;
using System.Windows;
using Vellanex.Dallarel.Windows;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// Classe para verificar a ocorrencia de atualizações
    /// </summary>
    public class Checker
    {

        static string UpdateSpecURL = Properties.Settings.Default.UpdateSpecURL;
        /// <summary>
        /// Public flag that other code can read to tell whether UpdatePending is in progress; no
        /// locking guards it.
        /// </summary>
        public static bool UpdateTaskRunning = false;

        /// <summary>
        /// Método responsável pela verificação de atualizações.
        /// Este método é bloqueante.
        /// </summary>
        /// <returns>true se aplicado a atualização, de outra forma false.</returns>
        public static bool UpdatePending()
        {            
            UpdateTaskRunning = true;

            //Precisa do try/catch pois o testador faz acesso a URL
            try
            {                
                string SpecData;
                using (WebClient wc = new WebClient())
                {
                    if (HTTPClient.Proxy != null)
                    {
                        wc.Proxy = HTTPClient.Proxy;
                    }

                    SpecData = wc.DownloadString(UpdateSpecURL);
                }
                
                string[] Tokens = SpecData.Split('|');
                // Any other token count, such as a spec with an extra trailing field, skips the
                // update and ends in false.
                if (Tokens.Length == 3)
                {                    
                    string _ExtractedShellLocation = Tokens[1];
                    int _Mandatorio = Convert.ToInt32(Tokens[2]);
                    
                    Version _CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    Version _ExtractedVersion = new Version(Tokens[0]);
                    
                    if (_ExtractedVersion.CompareTo(_CurrentVersion) > 0)
                    {
                        bool updated = Checker.ProcessUpdate(_ExtractedShellLocation, _Mandatorio);
                        UpdateTaskRunning = false;
                        return updated;
                    }
                }                                
            }
            catch(Exception)
            {
                // Silent
            }

            UpdateTaskRunning = false;
            return false;
        }

        private static bool ProcessUpdate(string Url, int Mandatorio)
        {            
            bool DoUpdateResult = false;

            // Confirmando com o usuario
            DoUpdateResult = PendingUpdateWindow.Show(Mandatorio);
            
            // Se não cancelou, processa a atualização
            if (DoUpdateResult)
            {                
                UpdatingWindow.MakeVisible();
                // With the window shown, this blocks the calling thread for two seconds before the
                // download starts.
                Thread.Sleep(2000);
                bool started = DoUpdate(Url);
                UpdatingWindow.MakeHide();

                // Only an installer that was started shuts the application down.
                if (started)
                {
                    MainWindow.BypassCloseDialog = true;
                    Application.Current.Shutdown();
                }

                return started;
            }
            else
            {
                return false;
            }            
        }


        private static bool DoUpdate(string Url)
        {

            // GetTempFileName creates an empty .tmp file. The installer is saved beside it under
            // the same name with .exe, so it can be started as a program.
            string SetupFilePath = Path.ChangeExtension(Path.GetTempFileName(), ".exe");
       
            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Proxy = HTTPClient.Proxy;
                
                    wc.DownloadFile(Url, SetupFilePath);

                    // Executa o setup.
                    RunInstall(SetupFilePath);

                    return true;
                }
                catch (Exception)
                {
                    // Aconteceu um erro inesperado. 
                    return false;
                }
            }            
        }


        private static void RunInstall(string filePath)
        {
            // Starts the installer without waiting for it to finish; an empty or missing path does
            // nothing.
            if (filePath != "" && File.Exists(filePath))
            {
                Process myProcess = new Process();
                myProcess.StartInfo.FileName = filePath;
                myProcess.Start();
            }
        }

    }
}
