/*
 * Lets the user pick the application language. Each public command, when executed, hands a fixed
 * code to Update, which writes it into the shared machine configuration and then closes the
 * language dialog. The commands differ only in the code they pass, and the language names sit in
 * their summaries.
 */
using Seltevik.App.Core;
using Seltevik.Config;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace Seltevik.App.ViewModels.Dialogs
{
    public class SelectLanguageDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Deutsch
        /// </summary>
        public RelayCommand DE_Command => new(DE);

        private void DE()
        {
            Update("de");
        }

        public RelayCommand US_Command => new(US);

        private void US()
        {
            Update("en");
        }

        /// <summary>
        /// Ungarisch
        /// </summary>
        public RelayCommand HU_Command => new(HU);
        private void HU()
        {
            Update("hu");
        }

        /// <summary>
        /// Portugal
        /// </summary>
        public RelayCommand PT_Command => new(PT);

        private void PT()
        {
            Update("pt");
        }

        /// <summary>
        /// Italienisch
        /// </summary>
        public RelayCommand IT_Command => new(IT);

        private void IT()
        {
            Update("it");
        }

        /// <summary>
        /// Dänisch
        /// </summary>
        public RelayCommand DA_Command => new(DA);
        private void DA()
        {
            Update("da");
        }

        /// <summary>
        /// Schwedisch
        /// </summary>
        public RelayCommand SE_Command => new(SE);
        private void SE()
        {
            Update("se");
        }

        /// <summary>
        /// Spanisch
        /// </summary>
        public RelayCommand ES_Command => new(ES);

        private void ES()
        {
            Update("es");
        }

        /// <summary>
        /// Französisch
        /// </summary>
        public RelayCommand FR_Command => new(FR);

        private void FR()
        {
            Update("fr");
        }

        /// <summary>
        /// Kroatisch
        /// </summary>
        public RelayCommand HR_Command => new(HR);

        private void HR()
        {
            Update("hr");
        }

        /// <summary>
        /// Russich
        /// </summary>
        public RelayCommand RU_Command => new(RU);

        private void RU()
        {
            Update("ru");
        }

        /// <summary>
        /// Niederländisch
        /// </summary>
        public RelayCommand NL_Command => new(NL);

        private void NL()
        {
            Update("nl");
        }

        /// <summary>
        /// Polnisch
        /// </summary>
        public RelayCommand PL_Command => new(PL);

        private void PL()
        {
            Update("pl");
        }

        /// <summary>
        /// Tschechisch
        /// </summary>
        public RelayCommand CZ_Command => new(CZ);

        private void CZ()
        {
            // The CZ command stores "cs", so a stored code does not always match its command's
            // name; in the same way, US stores "en".
            Update("cs");
        }

        /// <summary>
        /// Thailändisch
        /// </summary>
        public RelayCommand TH_Command => new(TH);

        private void TH()
        {
            Update("th");
        }

        /// <summary>
        /// Assigns the code to the shared config's AppConfig without checking it against any list,
        /// then closes the dialog. The write happens first, so the choice is stored even when no
        /// matching window is open.
        /// </summary>
        private void Update(string lang)
        {
            MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode = lang;

            CloseWindow();
        }

        /// <summary>
        /// Closes the language selection window.
        /// </summary>
        private void CloseWindow()
        {
            // Matches windows by view type rather than by this view model, so every open window
            // whose content is a SelectLanguageDialogView is closed, and a dialog hosted any other
            // way is not closed.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Content is Views.Dialogs.SelectLanguageDialogView)
                    window.Close();
            }
        }
    }
}
