using System;
using System.Collections;
using System.Web;

namespace ELVOZA
{
  public unsafe partial class ELVOZA_Handler
  {
    /// <summary>
    /// Builds m_packet for the Director: client id, application id, the URL without its side
    /// panel, the method, and the parameters. A multipart body is parsed into parameters and temp
    /// files, whose paths go to m_RequestFiles even when the parsing fails.
    /// </summary>
    private void PrepareRequest(HttpContext context)
    {
      HttpRequest request = context.Request;
      m_packet = VZL.VZLMessageIterator.Create("request");
      m_packet->PutValue("client", s_pipe.ClientID);
      m_packet->PutValue("application", Module.GetAppId(request));
      m_packet->PutValue("url", Module.StripSidePanelFromURL(request.Path, request.FilePath));
      m_packet->PutValue("method", request.HttpMethod);
      Module.PopulateRequestParameters(request.QueryString, m_packet);

      if (request.ContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
      {
        try
        {
          new MultipartContentParser().ParseRequest(m_packet);
        }
        finally
        {
          ArrayList files = new ArrayList();
          VZL.VZLMessageIterator* file;
          for (int i = 0; null != (file = m_packet->GetChild("file", i)); ++i)
          {
            files.Add(file->GetValue("path"));
            VZL.VZLMessageIterator.Delete(file);
          }
          m_RequestFiles = (String[])files.ToArray(typeof(String));
        }
      }
      else
      {
        Module.PopulateRequestParameters(request.Form, m_packet);
      }
    }

    // Returns true when the packet could not be sent.
    private bool WriteRequest()
    {
      return 0 != s_pipe.send(m_packet);
    }

    /// <summary>
    /// Writes the Director's reply: its status, its headers (Content-Type through the ContentType
    /// property) and its body.
    /// </summary>
    private void ProcessResponse(HttpContext context)
    {
      HttpResponse response = context.Response;
      VZL.VZLMessageIterator* reply = s_pipe.receive();
      try
      {
        response.StatusCode = int.Parse(reply->GetValue("status"));
        VZL.VZLMessageIterator* header;
        for (int i = 0; null != (header = reply->GetChild("header", i)); ++i)
        {
          string name = header->GetValue("name");
          if (0 == String.Compare("Content-Type", name, true))
          {
            response.ContentType = header->GetValue("value");
          }
          else
          {
            response.AddHeader(name, header->GetValue("value"));
          }
          VZL.VZLMessageIterator.Delete(header);
        }
        response.Write(reply->GetValue("body"));
      }
      finally
      {
        VZL.VZLMessageIterator.Delete(reply);
      }
    }

    private void CleanPacket()
    {
      if (null != m_packet)
      {
        VZL.VZLMessageIterator.Delete(m_packet);
        m_packet = null;
      }
    }

    private unsafe partial class AgentPipe
    {
      /// <summary>
      /// Opens the pipe named by the DirectorPipe application setting unless it is open. The
      /// client id is made on the first connect and kept across reconnects.
      /// </summary>
      public void connect()
      {
        if (null != m_pipe)
          return;
        if (0 == m_ClientID.Length)
          m_ClientID = Guid.NewGuid().ToString();
        m_pipe = VZL.VZLNamedPipePrototype.Open(Module.GetAppSetting("DirectorPipe"), 3000);
      }

      public void close()
      {
        if (null != m_pipe)
        {
          VZL.VZLNamedPipePrototype.Close(m_pipe);
          m_pipe = null;
        }
      }

      public string ClientID
      {
        get
        {
          return m_ClientID;
        }
      }

      public int send(VZL.VZLMessageIterator* packet)
      {
        return m_pipe->Send(packet);
      }

      public VZL.VZLMessageIterator* receive()
      {
        return m_pipe->Receive();
      }
    }
  }
}
