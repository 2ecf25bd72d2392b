using System.Runtime.InteropServices;
using ClassControl.Business.Helpers;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Control;

namespace ClassControl.Business.Service
{
    /// <summary>
    /// Blocks the keys that leave the app the teacher put in front (Windows keys, Alt+Tab, Alt+Esc, Ctrl+Esc, Alt+F4)
    /// with a low-level keyboard hook.
    /// </summary>
    public class KeyboardBlockerService : IKeyboardBlockerService
    {
        private const int VK_TAB = 0x09;
        private const int VK_CONTROL = 0x11;
        private const int VK_ESCAPE = 0x1B;
        private const int VK_LWIN = 0x5B;
        private const int VK_RWIN = 0x5C;
        private const int VK_F4 = 0x73;
        private const int LLKHF_ALTDOWN = 0x20;

        [StructLayout(LayoutKind.Sequential)]
        private struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        private readonly LowLevelHook _hook;

        public KeyboardBlockerService()
        {
            _hook = new LowLevelHook(LowLevelHook.WH_KEYBOARD_LL, (_, lParam) => IsBlockedKey(Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam)));
        }

        public void startKeyboarBlocking()
        {
            if (_hook.IsRunning) return;
            Logger.I($"[KeyboardBlockerService] Keyboard blocking {(_hook.Start() ? "started" : "could not start")}");
        }

        public void stopKeyboarBlocking()
        {
            if (!_hook.IsRunning) return;
            _hook.Stop();
            Logger.I("[KeyboardBlockerService] Keyboard blocking stopped");
        }

        private static bool IsBlockedKey(KBDLLHOOKSTRUCT key)
        {
            var altDown = (key.flags & LLKHF_ALTDOWN) != 0;
            return key.vkCode switch
            {
                VK_LWIN or VK_RWIN => true,
                VK_TAB or VK_F4 => altDown,
                VK_ESCAPE => altDown || (GetAsyncKeyState(VK_CONTROL) & 0x8000) != 0,
                _ => false
            };
        }
    }
}
