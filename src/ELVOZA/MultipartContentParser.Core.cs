/*
 * Parses a multipart request body into the packet with a stage machine whose state sits in a
 * RequestParsingContext on the stack, which Module's helpers reach through its address. Each pass
 * of the outer loop tops up the buffer from the request. The inner loop then runs the current
 * stage until a split or the header parser needs more bytes. Parsing ends at stage 4, or fails
 * when the input runs out first, and the context's three handles are freed in the finally whatever
 * happens.
 */
using System;
using System.Web;

namespace ELVOZA
{
    public unsafe partial class MultipartContentParser
    {
        /*
         * Stages: 0 the preamble, 1 the headers of a part, 2 a text part, 3 a file part, 4 the
         * end. Module's stage helpers move between them; leaving stage 2 or 3 puts the part into
         * the packet. Only ContentLength bytes are read.
         */
        void parseRequestCore(VZL.VZLMessageIterator* packet)
        {
            RequestParsingContext context = new RequestParsingContext();
            // The context holds only ints and a pointer, so its address can be taken without
            // pinning and passed to Module's helpers.
            RequestParsingContext* c = &context;
            c->m_packet = packet;
            Module.AllocateHandle(&c->m_element);
            Module.AllocateHandle(&c->m_file);
            Module.AllocateHandle(&c->m_text);
            try
            {
                Buffer buffer = new Buffer(HttpContext.Current.Request.ContentEncoding);
                MultipartContentElement element = null;
                do
                {
                    buffer.fillFromRequest(this);
                    bool parsing = true;
                    while (parsing)
                    {
                        switch (Module.GetStage(c))
                        {
                            case 0:
                                // the first boundary is matched without its leading CRLF
                                parsing = !Module.HandleSplit(buffer.split(m_boundary, 2), c);
                                break;
                            case 1:
                                // element survives refills, so a header block split across two
                                // fills keeps filling the same object; it is cleared only once the
                                // block is done.
                                if (null == element)
                                {
                                    element = new MultipartContentElement();
                                    Module.SetTarget(&c->m_element, element);
                                }
                                // A 0 from parseHeaders moves the part on; any other result ends
                                // the inner loop for a refill.
                                parsing = (0 == buffer.parseHeaders(element));
                                if (parsing)
                                {
                                    if (!element.Valid)
                                    {
                                        throw new Exception("invalid multipart-body");
                                    }
                                    // Any non-null FileName, even an empty one, makes the part a
                                    // file part.
                                    Module.SetStage(c, (null != element.FileName) ? 3 : 2);
                                    element = null;
                                }
                                break;
                            case 2:
                                // Bytes before the next boundary are appended to the context's
                                // text buffer; stage 3 does the same into its temp file stream.
                                parsing = !Module.HandleSplit(buffer.split(m_boundary, 0, Module.GetHeaderBuffer(c)), c);
                                break;
                            case 3:
                                parsing = !Module.HandleSplit(buffer.split(m_boundary, 0, Module.GetFileStream(c)), c);
                                break;
                            default:
                                parsing = false;
                                break;
                        }
                    }
                }
                while (4 != Module.GetStage(c) && (0 < m_clientBytes || m_bufferPos < m_dataLength));

                if (4 != Module.GetStage(c))
                {
                    throw new Exception("invalid multipart-body");
                }
            }
            finally
            {
                // A part cut short still goes into the packet, so its temp file gets deleted.
                Module.LeaveStage(c);
                Module.FreeHandle(&c->m_text);
                Module.FreeHandle(&c->m_file);
                Module.FreeHandle(&c->m_element);
            }
        }
    }
}
