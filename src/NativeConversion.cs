/*
 * Copies a string into a zero-terminated UTF-8 buffer in unmanaged HGlobal memory and frees it;
 * each non-zero pointer from AllocUTF8Buffer must be released once with FreeUTF8Buffer.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace pelvovo.Common 
{
	public class NativeConversion 
	{
		public static IntPtr AllocUTF8Buffer(string text)
		{
            if (text != null)
            {
                int byteCount = Encoding.UTF8.GetByteCount(text);
                // The extra byte stays zero as the terminator, e.g. "é" gives 2 bytes plus 0.
                var buffer = new byte[byteCount + 1];
                Encoding.UTF8.GetBytes(text, 0, text.Length, buffer, 0);

                IntPtr hGlobal = Marshal.AllocHGlobal(buffer.Length);

                Marshal.Copy(buffer, 0, hGlobal, buffer.Length);

                return hGlobal;
            }
            else 
            {
                // FreeUTF8Buffer ignores this zero pointer.
                return IntPtr.Zero;
            }
		}

		public static void FreeUTF8Buffer(IntPtr buffer)
		{
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
