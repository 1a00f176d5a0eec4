using System;

namespace Telneria.ViewModels
{
    /// <summary>
    /// One row of a settings list: icon, name, the arrow image and what a tap does. A row without
    /// an action is the logout row.
    /// </summary>
    public class SettingsListOption
    {
        private readonly bool _hasWarn;

        public SettingsListOption(string optionImage, string optionName, string optionActionButtonImage, Action action, bool hasWarn)
        {
            OptionImage = optionImage;
            OptionName = optionName;
            OptionActionButtonImage = optionActionButtonImage;
            Action = action;
            _hasWarn = hasWarn;
        }

        public string OptionImage { get; }

        public string OptionName { get; }

        public string OptionActionButtonImage { get; }

        public Action Action { get; }

        /// <summary>The badge text: a dot (a blank) when the row needs attention, else none.</summary>
        public string HasWarn => _hasWarn ? " " : string.Empty;

        public bool IsWarning => _hasWarn;

        /// <summary>Runs the row's action, if it has one.</summary>
        public void ExecuteAction()
        {
            Action?.Invoke();
        }
    }
}
