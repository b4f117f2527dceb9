/*
 * The native structs that Module's helpers work on. be, bf and bg each hold one 32-bit
 * GCHandle (a file stream, a text buffer, a multipart element); RequestParsingContext keeps
 * the parsing stage and the handles at the offsets Module reads them from.
 */
using System.Runtime.InteropServices;

public struct ELVOZAPipe { }

public struct be { int m_handle; }

public struct bf { int m_handle; }

public struct bg { int m_handle; }

namespace a
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct RequestParsingContext
    {
        [FieldOffset(0)] public int m_stage;
        [FieldOffset(4)] public bg m_element;
        [FieldOffset(8)] public VZL.VZLMessageIterator* m_packet;
        [FieldOffset(16)] public be m_file;
        [FieldOffset(20)] public bf m_text;
    }
}
