using System;
using System.Runtime.InteropServices;

namespace ACT12Addin
{
    /// <summary>Writes the add-in's log to ACT12Addin.log in the temp folder.</summary>
    class util
    {
        static readonly object logLock = new object();

        /// <summary>
        /// Appends the line with date and time. Worker threads log too, so writes are serialised.
        /// It is called outside try blocks on those threads, so a log that cannot be written is
        /// passed over rather than thrown.
        /// </summary>
        public void WriteLine(string in_Line)
        {
            lock (logLock)
            {
                try
                {
                    System.IO.File.AppendAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ACT12Addin.log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, in_Line, Environment.NewLine));
                }
                catch (System.IO.IOException)
                {
                }
            }
        }
    }

    class Win32FuncInvoker
    {
        /// <summary>Handles the calling thread's pending window messages.</summary>
        public void PeekMessage_win32()
        {
            System.Windows.Forms.Application.DoEvents();
        }
    }

    class ISWin32API
    {
        // The loading program registers the same name to hear that the database changed.
        const string ChangedMessageName = "ACT12Addin_DatabaseChanged";
        static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posts the add-in's registered message to all top-level windows. Without user32 (Mono on
        /// Linux) there is nobody to tell, and it does nothing.
        /// </summary>
        public void PostMessage()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                PostMessage(HWND_BROADCAST, RegisterWindowMessage(ChangedMessageName), IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
