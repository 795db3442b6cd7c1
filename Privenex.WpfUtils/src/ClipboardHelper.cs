/*
 * Puts text or an image on the clipboard, retrying when the clipboard call throws a COMException
 * and reporting success as a bool instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Privenex.WpfUtils
{
    public static class ClipboardHelper
    {
        private const int RetryCount = 3;
        private const int DelayMs = 20;

        public static bool SetTextSafe(string text)
        {
            return Retry(() => Clipboard.SetText(text));
        }

        public static bool SetImageSafe(System.Windows.Media.Imaging.BitmapSource image)
        {
            return Retry(() => Clipboard.SetImage(image));
        }

        /// <summary>
        /// Runs the action up to three times and sleeps 20 ms on the calling thread between
        /// attempts, so a persistent failure blocks for about 40 ms before returning false.
        /// Exceptions other than COMException propagate at once.
        /// </summary>
        private static bool Retry(Action action)
        {
            for (int i = 0; i < RetryCount; i++)
            {
                try
                {
                    action.Invoke();
                    return true;
                }
                catch (COMException)
                {
                    if (i == RetryCount - 1)
                        return false;

                    Thread.Sleep(DelayMs);
                }
            }

            return false;
        }
    }
}
