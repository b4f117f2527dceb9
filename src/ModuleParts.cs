/*
 * More Module members, in managed code: the count of special characters that RewriteContext.Expand
 * looks for, the vector's length check and tag-taking fill and copy, and the request parameters
 * and files that the multipart stages put into the packet.
 */
using System;
using System.IO;

internal partial class Module {

    /// <summary>
    /// RewriteContext.Expand looks for three special characters: '\\', '%' and '$'.
    /// </summary>
    public const int SpecialCharacterCount = 3;

    public static unsafe void ThrowVectorTooLong(std.vector* p)
    {
        throw new Exception("vector too long");
    }

    public static unsafe void UninitializedFill(std.@string* _First, uint _Count, std.@string* _Val, std.allocator* _Al, std._Nonscalar_ptr_iterator_tag __unnamed004)
    {
        if (_Count != 0u)
        {
            do
            {
                ConstructElement(_Al, _First, _Val);
                _First = (std.@string*)((byte*)_First + 28);
                _Count = _Count - 1u;
            }
            while (_Count != 0u);
        }
    }

    /// <summary>
    /// Returns the slot just past the last element constructed.
    /// </summary>
    public static unsafe std.@string* UninitializedCopy(std.@string* _First, std.@string* _Last, std.@string* _Dest, std.allocator* _Al, std._Nonscalar_ptr_iterator_tag __unnamed004)
    {
        if (_First != _Last)
        {
            do
            {
                ConstructElement(_Al, _Dest, _First);
                _First = (std.@string*)((byte*)_First + 28);
                _Dest = (std.@string*)((byte*)_Dest + 28);
            }
            while (_First != _Last);
        }
        return _Dest;
    }

    public static unsafe void put_request_parameter(VZL.VZLMessageIterator* _dst, string _name, string _value)
    {
        VZL.VZLMessageIterator* param = _dst->AddChild("param");
        param->PutValue("name", _name);
        param->PutValue("value", _value);
        VZL.VZLMessageIterator.Delete(param);
    }

    /// <summary>
    /// Leaving stage 2: the part's name and the text gathered in the header buffer become a request
    /// parameter of the packet.
    /// </summary>
    public static unsafe void PutTextParameter(RequestParsingContext* p)
    {
        ELVOZA.MultipartContentElement element = GetTarget(&p->m_element);
        put_request_parameter(p->m_packet, element.Name, GetHeaderBuffer(p).ToString());
    }

    /// <summary>
    /// Leaving stage 3: the temp file is closed, and the field name, the client's file name, the
    /// content type and the temp path go into the packet, where the agent reads the file and the
    /// handler finds it to delete it.
    /// </summary>
    public static unsafe void PutFileParameter(RequestParsingContext* p)
    {
        FileStream stream = GetFileStream(p);
        stream.Close();
        ELVOZA.MultipartContentElement element = GetTarget(&p->m_element);
        VZL.VZLMessageIterator* file = p->m_packet->AddChild("file");
        file->PutValue("field", element.Name);
        file->PutValue("name", element.FileName);
        file->PutValue("type", element.ContentType);
        file->PutValue("path", stream.Name);
        VZL.VZLMessageIterator.Delete(file);
    }
}
