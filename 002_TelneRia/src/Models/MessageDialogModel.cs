using System;
using System.Collections.Generic;
using Telneria.Helpers;

namespace Telneria.Models
{
    /// <summary>
    /// A dialog a view model asks its page to show: a title, a message and one or two actions
    /// (the first is the accept button). Texts are given as translation keys.
    /// </summary>
    public class MessageDialogModel
    {
        public MessageDialogModel(string titleKey, string messageKey)
        {
            Title = TranslationHelper.Translate(titleKey);
            Message = TranslationHelper.Translate(messageKey);
        }

        public string Title { get; }

        public string Message { get; }

        public List<MessageAction> Actions { get; set; } = new List<MessageAction>();
    }

    /// <summary>A button of a MessageDialogModel: its text and what it does.</summary>
    public class MessageAction
    {
        public MessageAction(string actionNameKey, Action action)
        {
            ActionName = TranslationHelper.Translate(actionNameKey);
            Action = action ?? (() => { });
        }

        public string ActionName { get; }

        public Action Action { get; }
    }
}
