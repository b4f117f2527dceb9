/*
 * Stand-in for VZL, the agent's native client library, which cannot be had here. A message is
 * an XML element tree; on the pipe it travels as its XML text followed by one NUL byte. An
 * iterator points at one element of a message and a pipe wraps a named pipe client; each of
 * the two lives in unmanaged memory and carries a GCHandle to its managed object, so the
 * project's code can hold it by pointer. The other VZL types are only named in native
 * signatures and are empty.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace VZL
{
    public struct MessagePointer { }
    public struct VZLMessage { }
    public struct VZLIOPipePrototype { }
    public struct VZLEventLoopPipePrototype { }
    public struct VZLBufferedPipePrototype { }
    public struct VZLConnectivityInfo { }
    public struct VZLRefCounter { }
    namespace noncopyable_
    {
        public struct noncopyable { }
    }

    public unsafe struct VZLMessageIterator
    {
        int m_handle;

        internal static VZLMessageIterator* Wrap(XmlElement element)
        {
            VZLMessageIterator* p = (VZLMessageIterator*)Marshal.AllocHGlobal(sizeof(VZLMessageIterator));
            p->m_handle = ((IntPtr)GCHandle.Alloc(element)).ToInt32();
            return p;
        }

        internal XmlElement Element
        {
            get { return (XmlElement)((GCHandle)new IntPtr(m_handle)).Target; }
        }

        // Starts a new message whose root element has the given name.
        public static VZLMessageIterator* Create(string name)
        {
            XmlDocument doc = new XmlDocument();
            return Wrap((XmlElement)doc.AppendChild(doc.CreateElement(name)));
        }

        // Releases the iterator; the message itself lives on while another iterator holds it.
        public static void Delete(VZLMessageIterator* p)
        {
            ((GCHandle)new IntPtr(p->m_handle)).Free();
            Marshal.FreeHGlobal((IntPtr)p);
        }

        public VZLMessageIterator* AddChild(string name)
        {
            XmlElement element = Element;
            return Wrap((XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(name)));
        }

        public void PutValue(string name, string value)
        {
            XmlElement element = Element;
            element.AppendChild(element.OwnerDocument.CreateElement(name)).InnerText = value;
        }

        // Text of the first child element with that name, or null.
        public string GetValue(string name)
        {
            XmlElement child = Element[name];
            return (null != child) ? child.InnerText : null;
        }

        // The index-th child element with that name, or null when there are fewer.
        public VZLMessageIterator* GetChild(string name, int index)
        {
            foreach (XmlNode node in Element.ChildNodes)
            {
                if (XmlNodeType.Element == node.NodeType && name == node.Name && 0 == index--)
                {
                    return Wrap((XmlElement)node);
                }
            }
            return null;
        }
    }

    public unsafe struct VZLNamedPipePrototype
    {
        int m_handle;

        Stream Pipe
        {
            get { return (Stream)((GCHandle)new IntPtr(m_handle)).Target; }
        }

        // Connects to the named pipe on this machine; throws when no server answers in time.
        public static VZLNamedPipePrototype* Open(string name, int timeout)
        {
            NamedPipeClientStream pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut);
            try
            {
                pipe.Connect(timeout);
            }
            catch
            {
                pipe.Dispose();
                throw;
            }
            VZLNamedPipePrototype* p = (VZLNamedPipePrototype*)Marshal.AllocHGlobal(sizeof(VZLNamedPipePrototype));
            p->m_handle = ((IntPtr)GCHandle.Alloc(pipe)).ToInt32();
            return p;
        }

        public static void Close(VZLNamedPipePrototype* p)
        {
            GCHandle handle = (GCHandle)new IntPtr(p->m_handle);
            ((Stream)handle.Target).Dispose();
            handle.Free();
            Marshal.FreeHGlobal((IntPtr)p);
        }

        // Sends the whole message the iterator belongs to; 0 on success, -1 when the pipe failed.
        public int Send(VZLMessageIterator* message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message->Element.OwnerDocument.DocumentElement.OuterXml + "\0");
            try
            {
                Pipe.Write(data, 0, data.Length);
                Pipe.Flush();
                return 0;
            }
            catch (IOException)
            {
                return -1;
            }
        }

        // Reads one message and returns an iterator at its root; throws when the pipe closes first.
        public VZLMessageIterator* Receive()
        {
            MemoryStream text = new MemoryStream();
            int b;
            while (0 < (b = Pipe.ReadByte()))
            {
                text.WriteByte((byte)b);
            }
            if (0 > b)
            {
                throw new IOException("The pipe closed before the message ended");
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(text.ToArray()));
            return VZLMessageIterator.Wrap(doc.DocumentElement);
        }
    }
}
