/*
 * Checks that AllocUTF8Buffer returns native memory holding a string's UTF-8 bytes followed by a
 * NUL, and that null maps to IntPtr.Zero, which FreeUTF8Buffer accepts.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using pelvovo.Common;

namespace pelvovo.Common.Tests
{
    public class NativeConversionTests
    {
        [Fact]
        public void AllocUTF8BufferHoldsUtf8BytesAndNul()
        {
            // ü and € take two and three bytes in UTF-8, so the comparison covers multi-byte
            // characters.
            var text = "zweite Meldung ü €";
            var expected = Encoding.UTF8.GetBytes(text + "\0");
            var actual = new byte[expected.Length];

            var buffer = NativeConversion.AllocUTF8Buffer(text);
            Marshal.Copy(buffer, actual, 0, actual.Length);
            NativeConversion.FreeUTF8Buffer(buffer);

            Assert.Equal(expected, actual);
            Assert.Equal(IntPtr.Zero, NativeConversion.AllocUTF8Buffer(null));
            NativeConversion.FreeUTF8Buffer(IntPtr.Zero);
        }
    }
}
