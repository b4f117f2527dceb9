/*
 * Connects managed web request handling to native C++ code. The extern declarations bind native
 * routines for strings, streams, locales, exceptions, reference counts, pipes and messages, and
 * the methods below rebuild small C++ helpers by reading and writing raw 32-bit words at fixed
 * offsets. A request-parsing context keeps an integer stage at offset 0 and two GCHandle slots at
 * offsets 16 and 20: SetStage fills them with a temporary FileStream or a StringBuilder, and
 * LeaveStage hands the gathered data on and then empties them. Handle structs keep a GCHandle's
 * integer value in their first word, so AllocateHandle must run before SetTarget or GetTarget, and
 * FreeHandle ends the handle's life. A string vector is modelled as three pointers at offsets 4, 8
 * and 12 over elements spaced 28 bytes apart, and the remaining helpers convert request data,
 * settings, URLs and native strings between the two sides.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Web;

internal partial class Module {

    /// <summary>
    /// Every declaration in this block has its body in native code, and PreserveSig hands results
    /// back unchanged. AddRefCopy adds one strong reference to a shared counter. AssignSharedCount
    /// and CopySharedPointer call it whenever they copy a non-zero counter word.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void AddRefCopy(boost.detail.sp_counted_base* p0);
    /// <summary>
    /// Adds one weak reference to a shared counter. AssignWeakCount calls it, so a copied weak
    /// count keeps the counter block alive but not the object it counts.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void WeakAddRef(boost.detail.sp_counted_base* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void LockWideStreamBuffer(std.wstreambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstreambuf* GetWideStreamBuffer(std.wios* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void LockStreamBuffer(std.streambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.streambuf* GetStreamBuffer(std.ios* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void UnlockWideStreamBuffer(std.wstreambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void UnlockStreamBuffer(std.streambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyLockit(std._Lockit* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void IncrementFacetReference(std.locale.facet* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ReleaseFacet(std.locale.facet* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe bad_cast* ConstructBadCast(bad_cast* p0, sbyte* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetCharTypeCategory(std.locale.facet** p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.locale.facet* GetFacet(std.locale* p0, uint p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetLocaleIdValue(std.locale.id* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std._Lockit* ConstructLockit(std._Lockit* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetWideCharTypeCategory(std.locale.facet** p0);
    /// <summary>
    /// Runs a native string's destructor in place without freeing its storage. DestroyRange,
    /// DestroyElement, DestroyInPlace and DeleteString call it, and only DeleteString also releases
    /// the memory, through delete.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyString(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* AppendString(std.@string* p0, std.@string* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* ConstructString(std.@string* p0, std.@string* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* ConstructString(std.@string* p0, sbyte* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* ConstructString(std.@string* p0, uint p1, sbyte p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* AppendString(std.@string* p0, sbyte* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* AppendString(std.@string* p0, sbyte p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyWideString(std.wstring* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstring* AppendWideString(std.wstring* p0, std.wstring* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstring* ConstructWideString(std.wstring* p0, std.wstring* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstring* ConstructWideString(std.wstring* p0, ushort* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstring* ConstructWideString(std.wstring* p0, uint p1, ushort p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstring* AppendWideString(std.wstring* p0, ushort* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstring* AppendWideString(std.wstring* p0, ushort p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe exception* ConstructException(exception* p0, exception* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeleteArray(void* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyException(exception* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wostream* FlushWideOutput(std.wostream* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wostream* GetWideTiedStream(std.wios* p0);
    /// <summary>
    /// MarshalAs U1 reads the native result as a single byte, matching a C++ bool return. Every
    /// bool-returning extern in this block carries the same setting, so a new one should too.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsGood(std.ios_base* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FinishWideOutput(std.wostream* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsUncaughtException();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool PrepareInput(std.istream* p0, bool p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool PrepareWideInput(std.wistream* p0, bool p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* FlushOutput(std.ostream* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* GetTiedStream(std.ios* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FinishOutput(std.ostream* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int Width(std.ios_base* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetState(std.ios* p0, int p1, bool p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SyncStreamBuffer(std.streambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* AppendCharacters(std.@string* p0, uint p1, sbyte p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte ToCharType(int* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsCharType(std.ctype_char* p0, short p1, sbyte p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool EqualIntType(int* p0, int* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int PeekChar(std.streambuf* p0);
    /// <summary>
    /// StringSize and StringLength both return an unsigned count. WriteResponse sizes its byte
    /// buffer from StringLength and copies exactly that many bytes, so it never looks for a
    /// terminator.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint StringSize(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int Width(std.ios_base* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* EraseString(std.@string* p0, uint p1, uint p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyLocale(std.locale* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.locale* GetLocale(std.ios_base* p0, std.locale* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint StringLength(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AdvanceChar(std.streambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CharTraitsLength(sbyte* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CharAt(std.@string* p0, uint p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte GetFill(std.ios* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int PutChar(std.streambuf* p0, sbyte p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetFlags(std.ios_base* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetWideState(std.wios* p0, int p1, bool p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort PeekWideChar(std.wstreambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstring* AppendWideCharacters(std.wstring* p0, uint p1, ushort p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort ToWideCharType(ushort* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsWideCharType(std.ctype_wchar* p0, short p1, ushort p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool EqualWideIntType(ushort* p0, ushort* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort TakeWideChar(std.wstreambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WideStringSize(std.wstring* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.wstring* EraseWideString(std.wstring* p0, uint p1, uint p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WideStringLength(std.wstring* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort AdvanceWideChar(std.wstreambuf* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort ToWideIntType(ushort* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort* WideCharAt(std.wstring* p0, uint p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort GetWideFill(std.wios* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort PutWideChar(std.wstreambuf* p0, ushort p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte Widen(std.ios* p0, sbyte p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort WidenWide(std.wios* p0, sbyte p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe exception* ConstructException(exception* p0);
    /// <summary>
    /// ToManagedString and GetErrorMessage read the pointer returned here as null-terminated ANSI
    /// text through Marshal.PtrToStringAnsi.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CStr(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void WeakRelease(boost.detail.sp_counted_base* p0);
    /// <summary>
    /// IncrementReference and AddReference send the counter at offset 4 of a VZLRefCounter through
    /// this call instead of a plain read and write.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InterlockedIncrement(int* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ELVOZAPipe* ConstructPipe(ELVOZAPipe* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int StringToInteger(std.@string* p0);
    /// <summary>
    /// Returns the first character of a native string. WriteResponse pairs it with StringLength to
    /// copy the raw bytes out.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* StringData(std.@string* p0);
    /// <summary>
    /// Returns raw, unconstructed storage of p0 bytes. AllocateVector and both Allocate overloads
    /// request a count times 28 bytes, so the 28-byte element spacing used throughout must match
    /// the native string size.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);
    /// <summary>
    /// Assigns one already-constructed native string to another. FillRange and CopyBackward use it,
    /// so their destinations must already hold live strings, unlike ConstructInPlace's destination.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* AssignString(std.@string* p0, std.@string* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsPipeConnected(VZL.VZLIOPipePrototype* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void StartEventLoop(VZL.VZLEventLoopPipePrototype* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* GetPipeName(VZL.VZLNamedPipePrototype* p0, std.@string* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RunEventLoop(VZL.VZLEventLoopPipePrototype* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyPipe(ELVOZAPipe* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ConnectPipe(ELVOZAPipe* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void BreakEventLoop(VZL.VZLEventLoopPipePrototype* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ResetEventLoop(VZL.VZLEventLoopPipePrototype* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyEventLoopPipe(VZL.VZLEventLoopPipePrototype* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetPipeError(VZL.VZLIOPipePrototype* p0);
    /// <summary>
    /// Drops one strong reference from a shared counter. DestroySharedCount calls it only when the
    /// counter word is non-zero.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void Release(boost.detail.sp_counted_base* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe VZL.VZLMessage* CreateMessage();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* ConstructString(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DeletePipe(ELVOZAPipe* p0, uint p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DisconnectPipe(ELVOZAPipe* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ClosePipe(ELVOZAPipe* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool StringEquals(std.@string* p0, std.@string* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReceiveMessage(VZL.VZLIOPipePrototype* p0, VZL.VZLMessage** p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsStringEmpty(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SendMessage(VZL.VZLIOPipePrototype* p0, VZL.VZLMessage* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void generateID(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void TidyString(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint StringCapacity(std.@string* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyConnectivityInfo(VZL.VZLConnectivityInfo* p0);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* GetStringStreamText(std.stringstream* p0, std.@string* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* WriteText(std.ostream* p0, sbyte* p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* WriteInteger(std.ostream* p0, int p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.stringstream* ConstructStringStream(std.stringstream* p0, int p1, int p2);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetBlocking(VZL.VZLBufferedPipePrototype* p0, bool p1);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe VZL.VZLConnectivityInfo* ConstructConnectivityInfo(VZL.VZLConnectivityInfo* p0, std.@string* p1, std.@string* p2, int p3);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.@string* TrimString(std.@string* p0);

    /// <summary>
    /// Copies the counter pointer held in r's first word into p. When that pointer is non-zero, it
    /// adds a strong reference, so both counts now share ownership. A zero word means there is no
    /// owner and is copied without touching any counter. Whatever counter p held before is
    /// overwritten, not released.
    /// </summary>
    [SpecialName]
    public static unsafe boost.detail.shared_count* AssignSharedCount(boost.detail.shared_count* p, boost.detail.shared_count* r)
    {
        int count = *(int*)r;
        *(int*)p = count;
        if (count != 0)
        {
            AddRefCopy((boost.detail.sp_counted_base*)count);
        }
        return p;
    }

    /// <summary>
    /// Works like AssignSharedCount but adds a weak reference instead of a strong one. A zero
    /// counter word is copied as is and no call is made.
    /// </summary>
    [SpecialName]
    public static unsafe boost.detail.weak_count* AssignWeakCount(boost.detail.weak_count* p, boost.detail.weak_count* r)
    {
        int count = *(int*)r;
        *(int*)p = count;
        if (count != 0)
        {
            WeakAddRef((boost.detail.sp_counted_base*)count);
        }
        return p;
    }

    /// <summary>
    /// Treats the bad_weak_ptr at p as the exception object at the same address and runs that base
    /// destructor on it.
    /// </summary>
    public static unsafe void DestroyBadWeakPointer(boost.bad_weak_ptr* p)
    {
        DestroyException((exception*)p);
    }

    /// <summary>
    /// The parsing stage is the 32-bit integer at offset 0 of the context. SetStage writes it and
    /// LeaveStage reads it.
    /// </summary>
    public static unsafe int GetStage(RequestParsingContext* p)
    {
        return *(int*)p;
    }

    /// <summary>
    /// Moves the context to a new stage, from 1 to 4, and writes the new value only after the
    /// switch succeeds. The switch works on _stage minus 1. For example, SetStage(c, 3) takes case
    /// 2, opens a temporary file, and then stores 3 at offset 0.
    /// </summary>
    public static unsafe void SetStage(RequestParsingContext* p, int _stage)
    {
        switch (_stage - 1)
        {
            // Stages 1 and 4 end the current part. LeaveStage still sees the previous stage at
            // offset 0, because the field is updated only after the switch, so it flushes whatever
            // that stage gathered.
            case 0:
            case 3:
                LeaveStage(p);
                break;
            case 1:
                // Entering stage 2 places a fresh, empty StringBuilder as the target of the handle
                // at offset 20. That handle must already be allocated, or the cast from a zero
                // IntPtr throws.
                StringBuilder headers = new StringBuilder();
                GCHandle headersHandle = (GCHandle)new IntPtr(*(int*)((byte*)p + 20));
                headersHandle.Target = headers;
                break;
            case 2:
                // Entering stage 3 creates an empty temporary file at the name returned by
                // Path.GetTempFileName and stores its open stream as the target of the handle at
                // offset 16.
                FileStream stream = File.Create(Path.GetTempFileName());
                GCHandle streamHandle = (GCHandle)new IntPtr(*(int*)((byte*)p + 16));
                streamHandle.Target = stream;
                break;
            // Stage 0, negative values and anything above 4 throw before the stage field is
            // written, so the context keeps its previous stage.
            default:
                throw new Exception("Invalid parsing stage");
        }
        *(int*)p = _stage;
    }

    /// <summary>
    /// Returns the target of the handle at offset 16. It is null before any stage 3 has been
    /// entered and again after LeaveStage clears it.
    /// </summary>
    public static unsafe FileStream GetFileStream(RequestParsingContext* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)p + 16));
        return (FileStream)handle.Target;
    }

    /// <summary>
    /// Returns the target of the handle at offset 20. It is null before stage 2 is entered and
    /// after LeaveStage has flushed that stage.
    /// </summary>
    public static unsafe StringBuilder GetHeaderBuffer(RequestParsingContext* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)p + 20));
        return (StringBuilder)handle.Target;
    }

    /// <summary>
    /// Only stages 2 and 3 hold gathered data. Any other current stage returns without doing
    /// anything, so leaving stage 1 or 4 is harmless.
    /// </summary>
    public static unsafe void LeaveStage(RequestParsingContext* p)
    {
        int stage = *(int*)p;
        if (stage != 2)
        {
            if (stage == 3)
            {
                // PutFileParameter runs before the handle target is cleared, so it can still reach
                // the file stream through the handle at offset 16.
                PutFileParameter(p);
                GCHandle streamHandle = (GCHandle)new IntPtr(*(int*)((byte*)p + 16));
                streamHandle.Target = null;
            }
        }
        else
        {
            // PutTextParameter runs before the handle target is cleared, so it can still reach the
            // header buffer through the handle at offset 20.
            PutTextParameter(p);
            GCHandle headersHandle = (GCHandle)new IntPtr(*(int*)((byte*)p + 20));
            headersHandle.Target = null;
        }
    }

    /// <summary>
    /// Returns how many bytes a UTF-8 sequence spans, judged from its first byte, or 0 when the
    /// byte cannot start a sequence. ASCII bytes below 128 count as 1.
    /// </summary>
    public static int GetUtf8SequenceLength(byte _ch)
    {
        if (128u > _ch)
        {
            return 1;
        }
        // A set top bit with bit 6 clear is the 10xxxxxx continuation pattern, which cannot start
        // a sequence, so 0 is returned.
        if (0 == (_ch & 64))
        {
            return 0;
        }
        // Walks the mask down from bit 5 and counts the leading one bits. For example, 0xE2 is
        // 11100010: bit 5 is set and bit 4 is clear, so the result is 3. For 0xFE every bit down
        // to bit 1 is set and bit 0 is clear, giving 7.
        byte mask = 32;
        int length = 2;
        do
        {
            if (0 == (mask & _ch))
            {
                return length;
            }
            mask = (byte)(mask >> 1);
            length = length + 1;
        }
        while (mask != 0);
        // Reached only for 0xFF, where the mask shifts to zero without finding a clear bit.
        return 0;
    }

    /// <summary>
    /// Maps a split code to a stage change. Code 2 starts a new part at stage 1, and code 3 ends
    /// parsing at stage 4; both return false. Any other code leaves the stage alone and returns
    /// true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool HandleSplit(int _split, RequestParsingContext* _c)
    {
        switch (_split)
        {
            case 2:
                SetStage(_c, 1);
                return false;
            case 3:
                SetStage(_c, 4);
                return false;
        }
        return true;
    }

    /// <summary>
    /// Sentry assignment copies nothing and only returns p. Both overloads behave the same.
    /// </summary>
    [SpecialName]
    public static unsafe std.d* AssignSentry(std.d* p, std.d* __unnamed000)
    {
        return p;
    }

    [SpecialName]
    public static unsafe std.f* AssignSentry(std.f* p, std.f* __unnamed000)
    {
        return p;
    }

    /// <summary>
    /// A sentry's success flag is the byte at offset 4. Any non-zero value counts as true. The
    /// three other IsSentryOk overloads read the same byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsSentryOk(std.wostream.sentry* p)
    {
        return *((byte*)p + 4) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsSentryOk(std.istream.sentry* p)
    {
        return *((byte*)p + 4) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsSentryOk(std.wistream.sentry* p)
    {
        return *((byte*)p + 4) != 0;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its value as a 32-bit int in the
    /// struct's first word. Pointers throughout this file are kept as 32-bit ints, so these layouts
    /// assume 4-byte pointers.
    /// </summary>
    [SpecialName]
    public static unsafe FileStreamHandle* AllocateHandle(FileStreamHandle* p)
    {
        GCHandle handle = GCHandle.Alloc(null);
        IntPtr value = (IntPtr)handle;
        *(int*)p = value.ToInt32();
        return p;
    }

    /// <summary>
    /// Frees the handle and zeroes the word. Calling this again, or calling SetTarget or GetTarget
    /// afterwards, converts a zero IntPtr, which throws InvalidOperationException.
    /// </summary>
    public static unsafe void FreeHandle(FileStreamHandle* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        handle.Free();
        *(int*)p = 0;
    }

    /// <summary>
    /// Replaces the object the handle keeps reachable and returns p so calls can be chained.
    /// Because the handle is a normal one, the FileStream stays alive until the target is replaced,
    /// cleared or the handle is freed.
    /// </summary>
    public static unsafe FileStreamHandle* SetTarget(FileStreamHandle* p, FileStream t)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        handle.Target = t;
        return p;
    }

    /// <summary>
    /// Returns the current target, which is null until SetTarget has run. ConvertTarget below reads
    /// the handle the same way.
    /// </summary>
    public static unsafe FileStream GetTarget(FileStreamHandle* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        return (FileStream)handle.Target;
    }

    public static unsafe FileStream ConvertTarget(FileStreamHandle* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        return (FileStream)handle.Target;
    }

    /// <summary>
    /// The StringBuilder handle follows the same rules as the FileStream handle above: allocate
    /// once, set or read targets, then free once.
    /// </summary>
    [SpecialName]
    public static unsafe StringBuilderHandle* AllocateHandle(StringBuilderHandle* p)
    {
        GCHandle handle = GCHandle.Alloc(null);
        IntPtr value = (IntPtr)handle;
        *(int*)p = value.ToInt32();
        return p;
    }

    public static unsafe void FreeHandle(StringBuilderHandle* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        handle.Free();
        *(int*)p = 0;
    }

    public static unsafe StringBuilderHandle* SetTarget(StringBuilderHandle* p, StringBuilder t)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        handle.Target = t;
        return p;
    }

    public static unsafe StringBuilder GetTarget(StringBuilderHandle* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        return (StringBuilder)handle.Target;
    }

    public static unsafe StringBuilder ConvertTarget(StringBuilderHandle* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        return (StringBuilder)handle.Target;
    }

    /// <summary>
    /// The MultipartContentElement handle uses the same single-word layout and lifecycle as the
    /// other two handle types.
    /// </summary>
    [SpecialName]
    public static unsafe MultipartContentElementHandle* AllocateHandle(MultipartContentElementHandle* p)
    {
        GCHandle handle = GCHandle.Alloc(null);
        IntPtr value = (IntPtr)handle;
        *(int*)p = value.ToInt32();
        return p;
    }

    public static unsafe void FreeHandle(MultipartContentElementHandle* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        handle.Free();
        *(int*)p = 0;
    }

    public static unsafe MultipartContentElementHandle* SetTarget(MultipartContentElementHandle* p, ELVOZA.MultipartContentElement t)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        handle.Target = t;
        return p;
    }

    public static unsafe ELVOZA.MultipartContentElement GetTarget(MultipartContentElementHandle* p)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
        return (ELVOZA.MultipartContentElement)handle.Target;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsSentryOk(std.ostream.sentry* p)
    {
        return *((byte*)p + 4) != 0;
    }

    /// <summary>
    /// Merges repeated headers into one comma-separated value. For example, adding "b" to an
    /// existing "Accept: a" gives "a, b". An absent or empty existing value gets a plain Add
    /// instead.
    /// </summary>
    public static void AppendHeader(WebHeaderCollection headers, string name, string value)
    {
        string existing = headers.Get(name);
        if (existing != null && existing.Length > 0)
        {
            headers.Set(name, string.Format("{0}, {1}", existing, value));
        }
        else
        {
            headers.Add(name, value);
        }
    }

    /// <summary>
    /// Placement form of new: it allocates nothing and returns the caller's storage as is.
    /// </summary>
    public static unsafe void* @new(uint __unnamed000, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Placement form of delete: it frees nothing. ConstructInPlace calls it when construction
    /// fails, so the storage stays with its owner.
    /// </summary>
    public static unsafe void delete(void* __unnamed000, void* __unnamed001)
    {
    }

    /// <summary>
    /// The message text of a logic_error is the native string at offset 12, and this returns its
    /// character pointer.
    /// </summary>
    public static unsafe sbyte* GetErrorMessage(std.logic_error* p)
    {
        return CStr((std.@string*)((byte*)p + 12));
    }

    /// <summary>
    /// Releases one strong reference held through the counter word. A zero word means nothing is
    /// owned, and no call is made.
    /// </summary>
    public static unsafe void DestroySharedCount(boost.detail.shared_count* p)
    {
        uint count = (uint)(*(int*)p);
        if (count != 0u)
        {
            Release((boost.detail.sp_counted_base*)count);
        }
    }

    [SpecialName]
    public static unsafe VZL.noncopyable_.noncopyable* ConstructNoncopyable(VZL.noncopyable_.noncopyable* p)
    {
        return p;
    }

    public static unsafe void DestroyNoncopyable(VZL.noncopyable_.noncopyable* p)
    {
    }

    /// <summary>
    /// Atomically adds one to the count at offset 4. AddReference below does exactly the same.
    /// </summary>
    public static unsafe void IncrementReference(VZL.VZLRefCounter* p)
    {
        InterlockedIncrement((int*)((byte*)p + 4));
    }

    public static unsafe void AddReference(VZL.VZLRefCounter* p)
    {
        InterlockedIncrement((int*)((byte*)p + 4));
    }

    /// <summary>
    /// Copies both words of a shared pointer: the object pointer at offset 0 and the counter at
    /// offset 4. A strong reference is added only when the counter word is non-zero, so empty
    /// pointers copy without any native call.
    /// </summary>
    [SpecialName]
    public static unsafe boost.shared_ptr* CopySharedPointer(boost.shared_ptr* p, boost.shared_ptr* r)
    {
        *(int*)p = *(int*)r;
        int count = *(int*)((byte*)r + 4);
        *(int*)((byte*)p + 4) = count;
        if (count != 0)
        {
            AddRefCopy((boost.detail.sp_counted_base*)count);
        }
        return p;
    }

    /// <summary>
    /// Converts a native string to a managed one by reading its character pointer as
    /// null-terminated ANSI text. Characters after an embedded zero byte are lost.
    /// </summary>
    public static unsafe string ToManagedString(std.@string* s)
    {
        IntPtr text = new IntPtr(CStr(s));
        return Marshal.PtrToStringAnsi(text);
    }

    /// <summary>
    /// Copies every value of every named key into the native message iterator through
    /// put_request_parameter. Both loops run backwards, so the last key and its last value go
    /// first. Null keys are skipped, and an empty collection sends nothing.
    /// </summary>
    public static unsafe void PopulateRequestParameters(NameValueCollection _src, VZL.VZLMessageIterator* _dst)
    {
        string[] keys = _src.AllKeys;
        int keyIndex = keys.Length;
        if (keyIndex > 0)
        {
            do
            {
                keyIndex = keyIndex - 1;
                if (keys[keyIndex] != null)
                {
                    string[] values = _src.GetValues(keys[keyIndex]);
                    int valueIndex = values.Length;
                    if (valueIndex > 0)
                    {
                        do
                        {
                            valueIndex = valueIndex - 1;
                            put_request_parameter(_dst, keys[keyIndex], values[valueIndex]);
                        }
                        while (valueIndex > 0);
                    }
                }
            }
            while (keyIndex > 0);
        }
    }

    /// <summary>
    /// Finds an app setting whose key matches name ignoring case, scanning from the last key. It
    /// returns string.Empty, not null, when nothing matches.
    /// </summary>
    public static string GetAppSetting(string name)
    {
        string[] keys = ConfigurationSettings.AppSettings.AllKeys;
        int index = keys.Length;
        while (index > 0)
        {
            index = index - 1;
            if (string.Compare(name, keys[index], true) == 0)
            {
                return ConfigurationSettings.AppSettings[keys[index]];
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Cuts the instance metabase path plus five more characters off the application path. For
    /// example, with INSTANCE_META_PATH "/LM/W3SVC/1" (11 characters) and APPL_MD_PATH
    /// "/LM/W3SVC/1/ROOT/app", it skips 16 characters and returns "/app".
    /// </summary>
    public static string GetAppId(HttpRequest _src)
    {
        int num = _src.ServerVariables["INSTANCE_META_PATH"].Length + 5;
        return _src.ServerVariables["APPL_MD_PATH"].Substring(num);
    }

    /// <summary>
    /// Removes one path segment starting with "/wnd," that directly follows the script name. For
    /// example, script "/a.aspx" and URL "/a.aspx/wnd,x/rest" give "/a.aspx/rest", and
    /// "/a.aspx/wnd,x" with no further slash gives "/a.aspx". Any other URL comes back unchanged.
    /// </summary>
    public static string StripSidePanelFromURL(string _url, string _scriptName)
    {
        if (!_url.StartsWith(_scriptName))
        {
            return _url;
        }
        string rest = _url.Substring(_scriptName.Length);
        if (!rest.StartsWith("/wnd,"))
        {
            return _url;
        }
        int slash = rest.IndexOf('/', 1);
        if (-1 == slash)
        {
            return _scriptName;
        }
        return new StringBuilder(_scriptName).Append(rest.Substring(slash)).ToString();
    }

    /// <summary>
    /// Writes the native string's bytes to the response unchanged, with no encoding conversion,
    /// taking the length from StringLength rather than a terminator.
    /// </summary>
    public static unsafe void WriteResponse(std.@string* source, HttpResponse response)
    {
        byte[] buffer = new byte[(int)StringLength(source)];
        buffer.Initialize();
        IntPtr data = new IntPtr(StringData(source));
        Marshal.Copy(data, buffer, 0, buffer.Length);
        response.BinaryWrite(buffer);
    }

    /// <summary>
    /// Stores the message pointer in the first word. This wrapper holds exactly one pointer, and
    /// the accessors below read it back.
    /// </summary>
    [SpecialName]
    public static unsafe VZL.MessagePointer* ConstructMessagePointer(VZL.MessagePointer* p, VZL.VZLMessage* _Ptr)
    {
        *(int*)p = (int)_Ptr;
        return p;
    }

    public static unsafe VZL.VZLMessage* GetMessagePointer(VZL.MessagePointer* p)
    {
        return (VZL.VZLMessage*)*(int*)p;
    }

    public static unsafe VZL.VZLMessage* DereferenceMessagePointer(VZL.MessagePointer* p)
    {
        return (VZL.VZLMessage*)*(int*)p;
    }

    public static unsafe VZL.VZLMessage* MessagePointerTarget(VZL.MessagePointer* p)
    {
        return (VZL.VZLMessage*)*(int*)p;
    }

    /// <summary>
    /// Hands over the message and leaves the wrapper holding zero, so the caller becomes
    /// responsible for the returned message.
    /// </summary>
    public static unsafe VZL.VZLMessage* ReleaseMessagePointer(VZL.MessagePointer* p)
    {
        int message = *(int*)p;
        *(int*)p = 0;
        return (VZL.VZLMessage*)message;
    }

    /// <summary>
    /// Same single-word layout as the message wrapper, here holding a message iterator pointer.
    /// </summary>
    [SpecialName]
    public static unsafe std.auto_ptr* ConstructIteratorPointer(std.auto_ptr* p, VZL.VZLMessageIterator* _Ptr)
    {
        *(int*)p = (int)_Ptr;
        return p;
    }

    public static unsafe VZL.VZLMessageIterator* GetIteratorPointer(std.auto_ptr* p)
    {
        return (VZL.VZLMessageIterator*)*(int*)p;
    }

    public static unsafe VZL.VZLMessageIterator* DereferenceIteratorPointer(std.auto_ptr* p)
    {
        return (VZL.VZLMessageIterator*)*(int*)p;
    }

    public static unsafe VZL.VZLMessageIterator* IteratorPointerTarget(std.auto_ptr* p)
    {
        return (VZL.VZLMessageIterator*)*(int*)p;
    }

    /// <summary>
    /// Returns the iterator and zeroes the word, transferring ownership of the iterator to the
    /// caller.
    /// </summary>
    public static unsafe VZL.VZLMessageIterator* ReleaseIteratorPointer(std.auto_ptr* p)
    {
        int iterator = *(int*)p;
        *(int*)p = 0;
        return (VZL.VZLMessageIterator*)iterator;
    }

    /// <summary>
    /// An empty vector has first, last and end-of-storage, at offsets 4, 8 and 12, all zero.
    /// VectorSize and VectorCapacity treat a zero first pointer as size 0.
    /// </summary>
    [SpecialName]
    public static unsafe std.vector* ConstructVector(std.vector* p)
    {
        *(int*)((byte*)p + 4) = 0;
        *(int*)((byte*)p + 8) = 0;
        *(int*)((byte*)p + 12) = 0;
        return p;
    }

    /// <summary>
    /// Destroys each string in [first, last), frees the block, and then zeroes all three pointers
    /// so size and capacity read 0 afterwards. A vector that was never allocated only has its
    /// pointers zeroed.
    /// </summary>
    public static unsafe void DestroyVector(std.vector* p)
    {
        uint first = (uint)(*(int*)((byte*)p + 4));
        if (first != 0u)
        {
            DestroyRange((std.@string*)first, (std.@string*)*(int*)((byte*)p + 8), (std.allocator*)p, default(std._Nonscalar_ptr_iterator_tag));
            delete((void*)*(int*)((byte*)p + 4));
        }
        *(int*)((byte*)p + 4) = 0;
        *(int*)((byte*)p + 8) = 0;
        *(int*)((byte*)p + 12) = 0;
    }

    /// <summary>
    /// Writes the first-element pointer into the caller's iterator r and returns r. VectorEnd does
    /// the same with the last pointer.
    /// </summary>
    public static unsafe std.vector.iterator* VectorBegin(std.vector* p, std.vector.iterator* r)
    {
        *(int*)r = *(int*)((byte*)p + 4);
        return r;
    }

    public static unsafe std.vector.iterator* VectorEnd(std.vector* p, std.vector.iterator* r)
    {
        *(int*)r = *(int*)((byte*)p + 8);
        return r;
    }

    /// <summary>
    /// Size is the byte span from first to last divided by the 28-byte element spacing. For
    /// example, first 1000 and last 1084 give 3 elements.
    /// </summary>
    public static unsafe uint VectorSize(std.vector* p)
    {
        uint first = (uint)(*(int*)((byte*)p + 4));
        int count;
        if (first == 0u)
        {
            count = 0;
        }
        else
        {
            count = (*(int*)((byte*)p + 8) - (int)first) / 28;
        }
        return (uint)count;
    }

    public static unsafe std.@string* DereferenceIterator(std.vector.iterator* p)
    {
        return (std.@string*)*(int*)p;
    }

    public static unsafe std.vector.iterator* IncrementIterator(std.vector.iterator* p)
    {
        *(int*)p = *(int*)p + 28;
        return p;
    }

    /// <summary>
    /// Iterators are compared by the single pointer word they hold.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IteratorsDiffer(std.vector.const_iterator* p, std.vector.const_iterator* _Right)
    {
        return *(int*)p != *(int*)_Right;
    }

    [SpecialName]
    public static unsafe std.allocator* ConstructAllocator(std.allocator* p)
    {
        return p;
    }

    /// <summary>
    /// Counts whole element slots from first to end-of-storage. A 112-byte block gives a capacity
    /// of 4 whatever the size.
    /// </summary>
    public static unsafe uint VectorCapacity(std.vector* p)
    {
        uint first = (uint)(*(int*)((byte*)p + 4));
        int count;
        if (first == 0u)
        {
            count = 0;
        }
        else
        {
            count = (*(int*)((byte*)p + 12) - (int)first) / 28;
        }
        return (uint)count;
    }

    /// <summary>
    /// Resets the vector and then reserves room for _Capacity strings without constructing any. It
    /// returns false and allocates nothing when _Capacity is 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool AllocateVector(std.vector* p, uint _Capacity)
    {
        *(int*)((byte*)p + 4) = 0;
        *(int*)((byte*)p + 8) = 0;
        *(int*)((byte*)p + 12) = 0;
        if (_Capacity == 0u)
        {
            return false;
        }
        // 153391689 is the largest count whose size times 28 still fits in 32 bits.
        // ThrowVectorTooLong handles larger requests before the multiplication can overflow.
        if (153391689u < _Capacity)
        {
            ThrowVectorTooLong(p);
        }
        // For a capacity of 3 this requests 84 bytes. First and last both point at the block, so
        // the size is 0, and end-of-storage is first plus 84.
        uint size = _Capacity * 28u;
        int first = (int)@new(size);
        *(int*)((byte*)p + 4) = first;
        *(int*)((byte*)p + 8) = first;
        *(int*)((byte*)p + 12) = (int)size + first;
        return true;
    }

    /// <summary>
    /// Does the same work as DestroyVector and leaves an empty vector that can be allocated again.
    /// </summary>
    public static unsafe void TidyVector(std.vector* p)
    {
        uint first = (uint)(*(int*)((byte*)p + 4));
        if (first != 0u)
        {
            DestroyRange((std.@string*)first, (std.@string*)*(int*)((byte*)p + 8), (std.allocator*)p, default(std._Nonscalar_ptr_iterator_tag));
            delete((void*)*(int*)((byte*)p + 4));
        }
        *(int*)((byte*)p + 4) = 0;
        *(int*)((byte*)p + 8) = 0;
        *(int*)((byte*)p + 12) = 0;
    }

    /// <summary>
    /// Constructs _Count copies of _Val starting at _Ptr and returns the address just past them.
    /// For example, 2 copies at address 1000 return 1056.
    /// </summary>
    public static unsafe std.@string* FillVector(std.vector* p, std.@string* _Ptr, uint _Count, std.@string* _Val)
    {
        UninitializedFill(_Ptr, _Count, _Val, (std.allocator*)p, default(std._Nonscalar_ptr_iterator_tag));
        return (std.@string*)((byte*)_Ptr + _Count * 28u);
    }

    [SpecialName]
    public static unsafe std._Vector_val* ConstructAllocatorBase(std._Vector_val* p, std.allocator* _Al)
    {
        return p;
    }

    [SpecialName]
    public static unsafe std.vector.iterator* ConstructIterator(std.vector.iterator* p, std.@string* _Ptr)
    {
        *(int*)p = (int)_Ptr;
        return p;
    }

    public static unsafe std.@string* DereferenceIterator(std.vector.const_iterator* p)
    {
        return (std.@string*)*(int*)p;
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IteratorsEqual(std.vector.const_iterator* p, std.vector.const_iterator* _Right)
    {
        return *(int*)p == *(int*)_Right;
    }

    [SpecialName]
    public static unsafe std.allocator* ConstructAllocator(std.allocator* p, std.allocator* __unnamed000)
    {
        return p;
    }

    public static unsafe void Deallocate(std.allocator* p, std.@string* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Multiplies without the limit check that AllocateVector makes, so callers keep _Count at or
    /// below 153391689 before calling.
    /// </summary>
    public static unsafe std.@string* Allocate(std.allocator* p, uint _Count)
    {
        return (std.@string*)@new(_Count * 28u);
    }

    /// <summary>
    /// Matches the limit AllocateVector enforces, so size checks and allocation agree.
    /// AllocatorMaxSize returns the same value.
    /// </summary>
    public static unsafe uint VectorMaxSize(std.vector* p)
    {
        return 153391689u;
    }

    public static unsafe void DestroyVectorRange(std.vector* p, std.@string* _First, std.@string* _Last)
    {
        DestroyRange(_First, _Last, (std.allocator*)p, default(std._Nonscalar_ptr_iterator_tag));
    }

    [SpecialName]
    public static unsafe std.vector.const_iterator* ConstructIterator(std.vector.const_iterator* p, std.@string* _Ptr)
    {
        *(int*)p = (int)_Ptr;
        return p;
    }

    public static unsafe uint AllocatorMaxSize(std.allocator* p)
    {
        return 153391689u;
    }

    /// <summary>
    /// Moves the iterator by whole elements. A negative offset moves it back, so -2 subtracts 56
    /// bytes.
    /// </summary>
    public static unsafe std.vector.iterator* AdvanceIterator(std.vector.iterator* p, int _Off)
    {
        *(int*)p = *(int*)p + _Off * 28;
        return p;
    }

    /// <summary>
    /// Element distance from _Right to p. It is negative when p comes first, and addresses 1112 and
    /// 1000 give 4.
    /// </summary>
    public static unsafe int IteratorDistance(std.vector.const_iterator* p, std.vector.const_iterator* _Right)
    {
        return (*(int*)p - *(int*)_Right) / 28;
    }

    public static unsafe void UninitializedFill(std.@string* _First, uint _Count, std.@string* _Val, std.allocator* _Al)
    {
        UninitializedFill(_First, _Count, _Val, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    public static unsafe std.@string* Allocate(uint _Count, std.@string* __unnamed001)
    {
        return (std.@string*)@new(_Count * 28u);
    }

    public static unsafe void DestroyRange(std.@string* _First, std.@string* _Last, std.allocator* _Al)
    {
        DestroyRange(_First, _Last, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    public static unsafe std.@string* CopyIntoVector(std.vector* p, std.@string* _First, std.@string* _Last, std.@string* _Ptr)
    {
        return UninitializedCopy(_First, _Last, _Ptr, (std.allocator*)p, default(std._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// Assigns _Val to each live string in [_First, _Last). An empty range does nothing.
    /// </summary>
    public static unsafe void FillRange(std.@string* _First, std.@string* _Last, std.@string* _Val)
    {
        if (_First != _Last)
        {
            do
            {
                AssignString(_First, _Val);
                _First = (std.@string*)((byte*)_First + 28);
            }
            while (_First != _Last);
        }
    }

    /// <summary>
    /// Forwards to the tagged overload, which copies from the end so overlapping ranges whose
    /// destination lies after the source are copied correctly.
    /// </summary>
    public static unsafe std.@string* CopyBackward(std.@string* _First, std.@string* _Last, std.@string* _Dest)
    {
        return CopyBackward(_First, _Last, _Dest, default(std._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// Always selects the non-scalar path, so string elements are copied and destroyed one by one
    /// through their own routines.
    /// </summary>
    public static unsafe std._Nonscalar_ptr_iterator_tag GetPointerCategory(std.@string** __unnamed000, std.@string** __unnamed001)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Destroys each string in [_First, _Last) without freeing memory. The caller frees the block
    /// afterwards with delete.
    /// </summary>
    public static unsafe void DestroyRange(std.@string* _First, std.@string* _Last, std.allocator* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if (_First != _Last)
        {
            do
            {
                DestroyString(_First);
                _First = (std.@string*)((byte*)_First + 28);
            }
            while (_First != _Last);
        }
    }

    public static unsafe std.@string* UninitializedCopy(std.@string* _First, std.@string* _Last, std.@string* _Dest, std.allocator* _Al)
    {
        return UninitializedCopy(_First, _Last, _Dest, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// Copies from the last element down and returns the new start of the destination. For example,
    /// three elements from A to A+84 with _Dest at A+112 fill A+28 through A+84 and return A+28.
    /// </summary>
    public static unsafe std.@string* CopyBackward(std.@string* _First, std.@string* _Last, std.@string* _Dest, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if (_First != _Last)
        {
            do
            {
                _Last = (std.@string*)((byte*)_Last - 28);
                _Dest = (std.@string*)((byte*)_Dest - 28);
                AssignString(_Dest, _Last);
            }
            while (_Last != _First);
        }
        return _Dest;
    }

    public static unsafe void ConstructElement(std.allocator* p, std.@string* _Ptr, std.@string* _Val)
    {
        ConstructInPlace(_Ptr, _Val);
    }

    public static unsafe void DestroyElement(std.allocator* p, std.@string* _Ptr)
    {
        DestroyString(_Ptr);
    }

    /// <summary>
    /// Copy-constructs _Val into raw storage. A null _Ptr skips construction and still counts as
    /// success. If ConstructString throws, the finally block calls placement delete, which frees
    /// nothing.
    /// </summary>
    public static unsafe void ConstructInPlace(std.@string* _Ptr, std.@string* _Val)
    {
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                ConstructString(_Ptr, _Val);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    public static unsafe void DestroyInPlace(std.@string* _Ptr)
    {
        DestroyString(_Ptr);
    }

    /// <summary>
    /// Always destroys the string. Memory is freed only when bit 0 of flags is set, so flags 1
    /// releases the storage and 0 leaves it to its owner. It returns p either way.
    /// </summary>
    public static unsafe void* DeleteString(std.@string* p, uint flags)
    {
        DestroyString(p);
        if ((flags & 1u) != 0u)
        {
            delete(p);
        }
        return p;
    }
}
