/*
 * Stand-in for the Director, the agent process that the handler talks to. It serves the named
 * pipe given as its argument, one thread per connection, and answers each request message
 * (XML text ended by a NUL byte) with a reply computed from it: status 200, a Content-Type
 * header and a text body that lists the URL, method, application id, each parameter as
 * name=value and each file as field, file name, content type and the size read from its
 * temp file.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Xml;

class Director
{
    static void Main(string[] args)
    {
        Console.WriteLine("Director stand-in on pipe {0}", args[0]);
        while (true)
        {
            NamedPipeServerStream pipe = new NamedPipeServerStream(args[0], PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances);
            pipe.WaitForConnection();
            new Thread(Serve) { IsBackground = true }.Start(pipe);
        }
    }

    static void Serve(object state)
    {
        using (Stream pipe = (Stream)state)
        {
            XmlDocument request;
            while (null != (request = Read(pipe)))
            {
                byte[] reply = Encoding.UTF8.GetBytes(Answer(request.DocumentElement).OuterXml + "\0");
                pipe.Write(reply, 0, reply.Length);
                pipe.Flush();
            }
        }
    }

    static XmlDocument Read(Stream pipe)
    {
        MemoryStream text = new MemoryStream();
        int b;
        while (0 < (b = pipe.ReadByte()))
        {
            text.WriteByte((byte)b);
        }
        if (0 > b)
        {
            return null;
        }
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(Encoding.UTF8.GetString(text.ToArray()));
        return doc;
    }

    static string Text(XmlElement element, string name)
    {
        XmlElement child = element[name];
        return (null != child) ? child.InnerText : String.Empty;
    }

    static XmlElement Answer(XmlElement request)
    {
        StringBuilder body = new StringBuilder();
        body.AppendFormat("url: {0}\n", Text(request, "url"));
        body.AppendFormat("method: {0}\n", Text(request, "method"));
        body.AppendFormat("application: {0}\n", Text(request, "application"));
        body.AppendFormat("client: {0}\n", Text(request, "client"));
        foreach (XmlElement param in request.SelectNodes("param"))
        {
            body.AppendFormat("param: {0}={1}\n", Text(param, "name"), Text(param, "value"));
        }
        foreach (XmlElement file in request.SelectNodes("file"))
        {
            body.AppendFormat("file: {0}, {1}, {2}, {3} bytes\n", Text(file, "field"), Text(file, "name"),
                Text(file, "type"), File.ReadAllBytes(Text(file, "path")).Length);
        }

        XmlDocument doc = new XmlDocument();
        XmlElement reply = (XmlElement)doc.AppendChild(doc.CreateElement("reply"));
        reply.AppendChild(doc.CreateElement("status")).InnerText = "200";
        XmlElement header = (XmlElement)reply.AppendChild(doc.CreateElement("header"));
        header.AppendChild(doc.CreateElement("name")).InnerText = "Content-Type";
        header.AppendChild(doc.CreateElement("value")).InnerText = "text/plain; charset=utf-8";
        reply.AppendChild(doc.CreateElement("body")).InnerText = body.ToString();
        return reply;
    }
}
