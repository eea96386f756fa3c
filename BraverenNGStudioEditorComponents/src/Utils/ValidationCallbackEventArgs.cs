/*
 * Event arguments that let handlers report a validation outcome.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.Import.Utils
{
    public class ValidationCallbackEventArgs : EventArgs
    {
        /// <summary>
        /// Starts as valid; a handler must set it to false to reject.
        /// </summary>
        private bool _isValid = true;

        public bool ValidationResult
        {
            get => _isValid;
            set => _isValid = value;
        }
    }
}
