using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook
{
    /// <summary>
    /// Handles one window message; returns true when the message is handled.
    /// </summary>
    public delegate bool Win32MessageHandler(int msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Passes the messages of the host window to the handlers registered for them. Handlers can be
    /// added before the window is known; they get messages once InitializeHwndSource has run.
    /// </summary>
    public class Win32Hook
    {
        private readonly Dictionary<int, List<Win32MessageHandler>> _handlers = new Dictionary<int, List<Win32MessageHandler>>();
        // Undoes the hook; kept as a delegate so that the class loads where WPF is absent.
        private Action _removeHook;
        private IntPtr _notificationHandle;

        public void AddHandler(int msg, Win32MessageHandler handler)
        {
            lock (_handlers)
            {
                List<Win32MessageHandler> handlers;
                if (!_handlers.TryGetValue(msg, out handlers))
                {
                    _handlers[msg] = handlers = new List<Win32MessageHandler>();
                }
                handlers.Add(handler);
            }
        }

        public void RemoveHandler(int msg, Win32MessageHandler handler)
        {
            lock (_handlers)
            {
                List<Win32MessageHandler> handlers;
                if (_handlers.TryGetValue(msg, out handlers))
                {
                    handlers.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Hooks the window's message loop and asks Windows for the device-interface broadcasts of
        /// all interface classes, which WM_DEVICECHANGE carries only to windows that register.
        /// </summary>
        public void InitializeHwndSource(Window window)
        {
            if (_removeHook != null)
            {
                _removeHook();
                Win32Import.UnregisterDeviceNotification(_notificationHandle);
            }

            IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();
            HwndSource hwndSource = HwndSource.FromHwnd(hwnd);
            hwndSource.AddHook(WndProc);
            _removeHook = () => hwndSource.RemoveHook(WndProc);

            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = Win32Import.DBT_DEVTYP_DEVICEINTERFACE;
            _notificationHandle = Win32Import.RegisterDeviceNotification(hwnd, ref filter,
                Win32Import.DEVICE_NOTIFY_WINDOW_HANDLE | Win32Import.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Win32MessageHandler[] handlers;
            lock (_handlers)
            {
                List<Win32MessageHandler> list;
                if (!_handlers.TryGetValue(msg, out list))
                {
                    return IntPtr.Zero;
                }
                handlers = list.ToArray();
            }

            foreach (Win32MessageHandler handler in handlers)
            {
                handled |= handler(msg, wParam, lParam);
            }
            return IntPtr.Zero;
        }
    }
}
