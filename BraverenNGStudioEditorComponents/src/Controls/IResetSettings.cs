/*
 * Internal contract for types whose settings can be reset through one parameterless call.
 */
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    internal interface IResetSettings
    {
        void ResetSettings();
    }
}
