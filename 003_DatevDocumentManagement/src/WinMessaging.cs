/*
 * Wraps Win32 window messaging with a partner window. The constructor registers a named message
 * id, and SendMessage posts it to the partner with the caller's value as wParam and WinId as
 * lParam. WndProc answers only messages carrying that id.
 */
using System;
using System.Runtime.InteropServices;

namespace DatevDocumentManagement
{
    public class WinMessaging
    {
        [DllImport("User32.dll", EntryPoint = "RegisterWindowMessage")]
        private static extern int RegisterWindowMessage(string lpString);

        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        private static extern uint GetLastError();

        /// <summary>
        /// Both sides must register this same string to obtain the same message id.
        /// </summary>
        public static string WindowMessageName = "interneNachricht";

        public int MsgId { get; private set; }
        internal int PartnerWinId { get; set; }
        internal int WinId { get; set; }

        public WinMessaging(int partnerWinId)
        {
            PartnerWinId = partnerWinId;
            MsgId = RegisterWindowMessage(WindowMessageName);
        }

        public void SetThisWinID(int winID)
        {
            WinId = winID;
        }

        public void SendMessage(int msg)
        {
            PostMessage(PartnerWinId, MsgId, msg, WinId);
        }

        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var result = new IntPtr(0);
            // A matching message returns its wParam unchanged through ProceedParam; any other
            // message returns 0.
            if (msg == MsgId)
            {
                int param = wParam.ToInt32();
                result = (IntPtr)ProceedParam(param);
            }
            return result;
        }

        public int ProceedParam(int param)
        {
            return param;
        }
    }
}
