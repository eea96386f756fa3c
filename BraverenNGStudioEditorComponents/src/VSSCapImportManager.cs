/*
 * Receives import requests from another process as WM_COPYDATA messages to the main window, asks
 * the user to confirm, and hands the capture file to ImportCommands as a screen-capture import.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Braveren.LocalizationTools;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import;

namespace Braveren.NGStudio.EditorComponents.Import
{
    public class VSSCapImportManager
    {
        private const int WM_COPYDATA = 0x004A;
        private const int IMPORT_COMMAND = 1000;

        /// <summary>
        /// The window must already have a window handle, since HwndSource.FromVisual yields null
        /// for a visual not attached to one.
        /// </summary>
        public static void initMessageHandler(Window mainWindow)
        {
            HwndSource source = (HwndSource)HwndSource.FromVisual(mainWindow);
            source.AddHook(new HwndSourceHook(HandleMessages));
        }

        private static IntPtr HandleMessages(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only messages whose dwData equals IMPORT_COMMAND are acted on, with lpData read as
            // an ANSI path. handled is never set, so the message still reaches the window
            // procedure.
            if (msg == WM_COPYDATA)
            {
                CopyDataStruct cds = (CopyDataStruct)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                if ((int)cds.dwData == IMPORT_COMMAND)
                {
                    ImportFromVSSCapStore(Marshal.PtrToStringAnsi(cds.lpData));
                }
            }
            return IntPtr.Zero;
        }

        private static void ImportFromVSSCapStore(string captureFileName)
        {
            Window mainWindow = Application.Current.MainWindow;
            mainWindow.Activate();
            // The prompt defaults to Yes and any other answer drops the request. IsScreenCapture
            // must be set before DoImportFiles, which reads it to register the batch.
            if(BraverenMessageBox.Show(mainWindow, string.Format(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.VSSCapImportManager.ImportFromVSSCap"), captureFileName),
                LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.VSSCapImportManager.ImportFromVSSCapHeader"),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
            {
                return;
            }

            string[] files = new string[] { captureFileName };
            ImportCommands.IsScreenCapture = true;
            ImportCommands.DoImportFiles(files);
        }
    }
}
