/*
 * Event arguments that carry a single string value, both readable and settable.
 */
using System;

namespace Telneria.Templates
{
    public class EditableTextEventArgs : EventArgs
    {
        /// <summary>
        /// This is null until a value is assigned, and nothing here checks the value.
        /// </summary>
        public string NewValue { set; get; }
    }
}
