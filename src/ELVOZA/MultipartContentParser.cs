using System;
using System.IO;
using System.Data;
using System.Web;
using System.Reflection;
using System.Text;

namespace ELVOZA
{
    public unsafe partial class MultipartContentParser
    {
        void FillWorkerRequest()
        {
            HttpContext ctx = HttpContext.Current;
            if (null == ctx)
            {
                throw new ArgumentNullException("context");
            }

            PropertyInfo pInfo = ctx.GetType().GetProperty("WorkerRequest", BindingFlags.NonPublic | BindingFlags.Instance);

            // Where the property is missing, the context hands the worker request out as a service.
            m_requestCore = ((null != pInfo) ? pInfo.GetValue(ctx, null) : ((IServiceProvider)ctx).GetService(typeof(HttpWorkerRequest))) as HttpWorkerRequest;

            if (null != m_requestCore)
            {
                m_localBuffer = m_requestCore.GetPreloadedEntityBody();
                if (null == m_localBuffer)
                {
                    byte[] buffer;
                    buffer = new byte[0];
#if DEBUG
                    buffer.Initialize();
#endif
                    m_localBuffer = buffer;
                }
                m_dataLength = m_localBuffer.Length;
                m_clientBytes = ctx.Request.ContentLength - m_dataLength;
            }
            else
            {
                throw new ArgumentNullException("WorkerRequest");
            }
        }

        public void ParseRequest(VZL.VZLMessageIterator* packet)
        {
            HttpContext ctx = HttpContext.Current;
            if (0 == ctx.Request.ContentLength)
            {
                return;
            }

            if (null == packet)
            {
                throw new ArgumentNullException("packet");
            }
            FillWorkerRequest();

            MethodInfo mInfo = ctx.Request.GetType().GetMethod("GetMultipartBoundary", BindingFlags.NonPublic | BindingFlags.Instance);

            // Where the method is missing, the boundary is "--" and the Content-Type's boundary attribute.
            byte[] sourceBoundary = (null != mInfo) ? (byte[])mInfo.Invoke(ctx.Request, null)
                : Encoding.ASCII.GetBytes("--" + new MultipartContentElement().getHeaderAttribute("boundary", ctx.Request.ContentType));

            if (null == sourceBoundary || 0 >= sourceBoundary.Length)
            {
                throw new ArgumentNullException("GetMultipartBoundary");
            }

            byte[] targetBoundary = new byte[sourceBoundary.Length + 2];
#if DEBUG
            targetBoundary.Initialize();
#endif
            m_boundary = targetBoundary;

            m_boundary[0] = Convert.ToByte('\r');
            m_boundary[1] = Convert.ToByte('\n');
            Array.Copy(sourceBoundary, 0, m_boundary, 2, sourceBoundary.Length);

            parseRequestCore(packet);
        }

        public void RedirectInput(System.IO.Stream output)
        {
            if (null == output)
            {
                throw new ArgumentNullException("output");
            }

            FillWorkerRequest();

            Buffer buffer = new Buffer(HttpContext.Current.Request.ContentEncoding);

            if (0 == buffer.fillFromRequest(this))
            {
                return;
            }
            byte[] temp_delimeter = new byte[0];
#if DEBUG
            temp_delimeter.Initialize();
#endif
            do
            {
                if (0 != buffer.write(output))
                {
                    throw new Exception("Failed to put data to stream");
                }

                buffer.split(temp_delimeter, 0);

            } while (0 != buffer.fillFromRequest(this));
        }

        public int ReadClient(byte[] buffer, int offset, int count)
        {
            int r = 0;

            if (m_bufferPos < m_dataLength)
            {
                r = Math.Min(m_dataLength - m_bufferPos, count);
                Array.Copy(m_localBuffer, m_bufferPos, buffer, offset, r);
                m_bufferPos += r;
            }

            if ((0 < m_clientBytes) && m_bufferPos == m_dataLength)
            {
                m_bufferPos = 0;
                if (false == m_constantBuffer)
                {
                    byte[] localBuffer = new byte[16384];
#if DEBUG
                    localBuffer.Initialize();
#endif
                    m_localBuffer = localBuffer;
                    m_constantBuffer = true;
                }
                m_dataLength = m_requestCore.ReadEntityBody(m_localBuffer, m_localBuffer.Length);

                if (0 >= m_dataLength)
                {
                    throw new EndOfStreamException("Client terminated the transfer");
                }

                m_clientBytes -= m_dataLength;

                if (r < count)
                {
                    r += ReadClient(buffer, r + offset, count - r);
                }
                return r;
            }

            return r;
        }

        public MultipartContentParser()
        {
            m_bufferPos = 0;
            m_dataLength = 0;
            m_clientBytes = 0;
            m_constantBuffer = false;
        }

        byte[] m_boundary;
        byte[] m_localBuffer;
        int m_bufferPos;
        int m_dataLength;
        int m_clientBytes;
        bool m_constantBuffer;

        HttpWorkerRequest m_requestCore;
    }
}
