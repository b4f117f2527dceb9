/*
 * The native structs that Module's helpers work on. FileStreamHandle, StringBuilderHandle and
 * MultipartContentElementHandle each hold one 32-bit GCHandle; RequestParsingContext keeps the
 * parsing stage and the handles at the offsets Module reads them from.
 */
using System.Runtime.InteropServices;

public struct ELVOZAPipe { }

public struct FileStreamHandle { int m_handle; }

public struct StringBuilderHandle { int m_handle; }

public struct MultipartContentElementHandle { int m_handle; }

[StructLayout(LayoutKind.Explicit)]
public unsafe struct RequestParsingContext
{
    [FieldOffset(0)] public int m_stage;
    [FieldOffset(4)] public MultipartContentElementHandle m_element;
    [FieldOffset(8)] public VZL.VZLMessageIterator* m_packet;
    [FieldOffset(16)] public FileStreamHandle m_file;
    [FieldOffset(20)] public StringBuilderHandle m_text;
}
