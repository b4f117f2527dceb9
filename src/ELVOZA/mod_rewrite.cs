/***************************************************
 * mod_rewrite module                              *
 ***************************************************/

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Xml;

using ELVOZA;

namespace ELVOZA
{
  //////////////////////////////////////////////////////
  enum RuleFlags
  {
    RULEFLAG_NONE = 0,
    RULEFLAG_CHAIN = 1,
    RULEFLAG_NEW_ROUND = 2,
    RULEFLAG_NOCASE = 3,
    RULEFLAG_LAST = 4,
    RULEFLAG_REDIRECT = 5,
    RULEFLAG_SKIP_N = 6,
    RULEFLAG_QSAPPEND = 7,
    RULEFLAG_PROXY = 8,
    RULEFLAG_GONE = 9,
    RULEFLAG_FORBIDDEN = 10,
    RULEFLAG_NOTMATCH = 11,
    RULEFLAG_PASSTHROUGH = 12,
  }

  //////////////////////////////////////////////////////
  enum RedirectType
  {
    REDIRECT_NONE,
    REDIRECT_FORBIDDEN,
    REDIRECT_GONE,
    REDIRECT_PROXY,
    REDIRECT_PASSTHROUGH
  }

  //////////////////////////////////////////////////////
  class RewriteRule
  {
    public RewriteRule()
    {
      m_skip = 0;
      // Sets bit 0 (RULEFLAG_NONE), so a fresh rule's flag word is 1 and CheckFlag(RULEFLAG_NONE)
      // is true for every rule.
      m_flags = (1u << (int)RuleFlags.RULEFLAG_NONE);
      m_status = 302;
      m_pattern = String.Empty;
      m_replacement = String.Empty;
      m_envList = new ArrayList();
      m_cookieList = new ArrayList();
    }

    /// <summary>
    /// Maps one flag name, long or short form, to a bit on this rule; names are compared
    /// case-sensitively and unknown names are ignored. Called once per comma-separated entry by
    /// add_RewriteRuleConfig, which passes the text after '=' as value.
    /// </summary>
    public void ParseFlags(string name, string value)
    {
      if (("chain" == name) || ("C" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_CHAIN);
      }
      else if (("next" == name) || ("N" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_NEW_ROUND);
      }
      else if (("nocase" == name) || ("NC" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_NOCASE);
      }
      else if (("last" == name) || ("L" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_LAST);
      }
      else if (("proxy" == name) || ("P" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_PROXY);
      }
      else if (("qsappend" == name) || ("QSA" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_QSAPPEND);
      }
      else if (("skip" == name) || ("S" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_SKIP_N);
        // A skip flag without a value gives 0, which skips nothing; text that is not a number
        // makes int.Parse throw while the configuration loads.
        m_skip = (null != value) ? int.Parse(value) : 0;
      }
      else if (("gone" == name) || ("G" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_GONE);
      }
      else if (("forbidden" == name) || ("F" == name))
      {
        SetFlag(RuleFlags.RULEFLAG_FORBIDDEN);
      }
      else if (("redirect" == name) || ("R" == name)) 
      {
        SetFlag(RuleFlags.RULEFLAG_REDIRECT);
      }
      else if (("env" == name) || ("E" == name)) 
      {
        // Environment and cookie specs are stored unexpanded; Expand resolves them against each
        // request's context.
        if (null != value)
          m_envList.Add(value);
      }
      else if (("cookie" == name) || ("CO" == name)) 
      {
        if (null != value)
          m_cookieList.Add(value);
      }
    }

    /// <summary>
    /// Applies a matched rule's side effects to the request context: each env spec becomes a
    /// context variable and each cookie spec becomes a cookie, both expanded with context.Expand
    /// first.
    /// </summary>
    public void Expand(RewriteContext context)
    {
      foreach (string env in m_envList) 
      {
        string newVal = context.Expand(env);
        int pos = newVal.IndexOf(':');
        // The split is at the first colon, so "A:b:c" sets A to "b:c"; specs with no colon or with
        // an empty name (colon at index 0) are skipped.
        if (pos > 0) 
          context[newVal.Substring(0, pos)] = newVal.Substring(pos + 1);
      }

      foreach (string cookie in m_cookieList) 
      {
        char[] delim = { ':' };
        string[] names = context.Expand(cookie).Split(delim);
        HttpCookie pCookie = new HttpCookie("");
        // The cookie spec is name:value:domain, optionally followed by two more fields; only a
        // five-field spec sets the path, from the fifth field, and the fourth field is not read
        // here.
        switch (names.Length)
        {
        case 5:
          {
            pCookie.Path = names[4];
            break;
          }
        default:
          {
            break;
          }
        }

        // Fewer than three fields leave the cookie unset. With more than five fields, no case
        // matches, so no cookie is sent.
        switch (names.Length)
        {
        case 0:
        case 1:
        case 2:
          {
            break;
          }
        case 3:
        case 4:
        case 5:
          {
            pCookie.Name = names[0];
            pCookie.Value = names[1];
            pCookie.Domain = names[2];
            context.SetCookie(pCookie);
            break;
          }
        }
      }
    }

    public void SetFlag(RuleFlags flag)
    {
      // The enum value is the bit index. For example, RULEFLAG_NOCASE (3) sets bit 1u << 3 = 8.
      m_flags |= (1u << (int)flag);
    }

    public bool CheckFlag(RuleFlags flag)
    {
      return (((m_flags & (1u << (int)flag)) != 0)?true:false);
    }

    public int Skip
    {
      get
      {
        return m_skip;
      }
    }
    public bool IsValid
    {
      get
      {
        // add_RewriteRuleConfig keeps a rule only when this is true, so a rule whose pattern or
        // replacement is missing or empty is dropped.
        return ((m_pattern.Length > 0) && (m_replacement.Length > 0)) ? true : false;
      }
    }
    public int RedirectStatus
    {
      get
      {
        return (int)m_status;
      }
    }

    public string Pattern
    {
      get
      {
        return m_pattern;
      }
      set
      {
        m_pattern = value;
      }
    }
    public string Replacement
    {
      get
      {
        return m_replacement;
      }
      set
      {
        m_replacement = value;
      }
    }

    private int m_skip;
    private uint m_flags;
    private uint m_status;
    private string m_pattern;
    private string m_replacement;
    private ArrayList m_envList;
    private ArrayList m_cookieList;
  };

  //////////////////////////////////////////////////////
  class ELVOZA_WebHeaderCollection : WebHeaderCollection
  {
    /// <summary>
    /// Copies the request's current headers into a separate collection and overwrites Host with the
    /// given value, so the header block keeps the incoming host instead of the back end's.
    /// </summary>
    public ELVOZA_WebHeaderCollection(string host, WebHeaderCollection collection):
      base()
    {
      m_originalCollection = new NameValueCollection(collection.Count+1);
      m_originalCollection.Add(collection);
      m_originalCollection.Set("Host", host);
    }

    /// <summary>
    /// Builds the raw header block: the snapshot's entries in reverse order, then any entries added
    /// to this collection itself except Host, each as "Name: value" plus CRLF, and a final blank
    /// line.
    /// </summary>
    public override string ToString()
    {
      int count = m_originalCollection.Count;
      StringBuilder sb = new StringBuilder(count * 30);

      // The count runs from Count down to 1 and is decremented before use, so it indexes Count-1
      // down to 0.
      for(int reverse = count; reverse > 0; ) 
      {
        --reverse;

        sb = sb.Append(m_originalCollection.GetKey(reverse)).Append(": ");
        sb = sb.Append(m_originalCollection.Get(reverse)).Append("\r\n");
      }

      // Host is skipped here because the snapshot already holds the overriding Host value.
      if((count = Count) != 0)
      {
        for(int reverse = count; reverse > 0; ) 
        {
          --reverse;
          string temp = GetKey(reverse);
          if (0 != String.Compare("Host", temp, true) )
          {
            sb = sb.Append(temp).Append(": ").Append(Get(reverse)).Append("\r\n");
          }
        }
      }

      return sb.Append("\r\n").ToString();
    }

    private NameValueCollection m_originalCollection;
  }

  class RewriteLog
  {

  /// <summary>
  /// Appends one line, UTF-8 encoded and followed by CR LF, to a log file that all callers in the
  /// process share, one caller at a time. The stream is flushed after every line so the text is
  /// on disk at once.
  /// </summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  public static void log(string line)
  {
    if (s_logFile == null)
    {
      // The first call creates a new, uniquely named temporary file, and later calls keep
      // appending to it.
      s_logFile = File.Open(Path.GetTempFileName(), 
                            FileMode.Append, 
                            FileAccess.Write, 
                            FileShare.ReadWrite);
      if (s_logFile == null)
      {
        return;
      }
    }

    byte[] temp = UTF8Encoding.UTF8.GetBytes(line);
    s_logFile.Write(temp, 0, temp.Length);
    s_logFile.WriteByte(13);
    s_logFile.WriteByte(10);
    s_logFile.Flush();
  }

  private static FileStream s_logFile;

  }

  /////////////////////////////////////////////////////////////////////////////
  // ModRewrite

  public class ModRewrite : IConfigurationSectionHandler
  {
    /// <summary>
    /// The proxy timeout is in seconds. It stays at 10 unless the configuration section has a
    /// proxytimeout element.
    /// </summary>
    public ModRewrite()
    {
      m_rulesList = new ArrayList();
      m_proxyTimeout = 10;
    }

    /// <summary>
    /// BeginRequest handler. It evaluates the rules against a new RewriteContext and, when they
    /// matched, ends the request with an error, proxies it, redirects it, or rewrites its path
    /// internally.
    /// </summary>
    public void FixupUrl(Object sender, EventArgs e)
    {
      HttpContext context = HttpContext.Current;

      // Create new Apache context
      RewriteContext ctx = new RewriteContext();
      // A zero result means no rule applied, and the request goes on unchanged.
      if (0 != ApplyRules(ctx))
      {
        RewriteLog.log(String.Format("RewriteRules lead to {0} ", ctx.FileName));
        HttpResponse response = context.Response;
        switch (ctx.RedirectType)
        {
        case RedirectType.REDIRECT_FORBIDDEN:
          {
            context.AddError(new HttpException(403, "Forbidden"));
            break;
          }
        case RedirectType.REDIRECT_GONE:
          {
            context.AddError(new HttpException(410, "Gone"));
            break;
          }
        case RedirectType.REDIRECT_PROXY:
          {
            ProxyRequest(ctx);
            break;
          }
        default:
          {
            // An absolute target becomes an HTTP redirect; a relative one is served in-process.
            if(ctx.IsAbsoluteUri)
            {
              // Redirect the page
              if ((ctx.Status >= 300) && (ctx.Status < 400)) 
                response.StatusCode = ctx.Status;
              else
              {
                // A context status outside 300–399 falls back to 302 Found, so the redirect always
                // carries a redirect status.
                response.StatusCode = 302;
                response.StatusDescription = "Found";
              }

              response.RedirectLocation = ctx.FileName;
            }
            else
            {
              // Returns before response.End so the pipeline goes on to serve the rewritten path.
              context.RewritePath(ctx.FileName);
              return;
            }
            break;
          }
        }
        // Every other outcome ends the request here: errors through CompleteRequest, which keeps
        // their status page, proxied output and redirects through End.
        if (null != context.Error)
          context.ApplicationInstance.CompleteRequest();
        else
          response.End();
      }
    }

    /// <summary>
    /// Walks the rule list in order and returns 1 once any rule applied, otherwise 0. A result of 0
    /// from context.ApplyRule skips the rule, 2 applies its flags without changing the result, and
    /// any other value sets the result to 1. The flags then decide whether to stop, restart from
    /// the first rule, or skip ahead.
    /// </summary>
    private int ApplyRules(RewriteContext context)
    {
      int result = 0;
      for (int i = 0, count = m_rulesList.Count; i < count; ++i) 
      {
        RewriteRule rule = m_rulesList[i] as RewriteRule;
        switch(context.ApplyRule(rule))
        {
        case 0:
          {
            // If rule has chain flag set, skip the rules chained to it.
            if (rule.CheckFlag(RuleFlags.RULEFLAG_CHAIN))
            {
              // Skips the rules after a failed chained rule while they also carry the chain flag,
              // and the first rule without it, which ends the chain. For example, with rules
              // A(C), B(C), D, E, if A fails, E is evaluated next.
              while (++i < count)
              {
                if (!(m_rulesList[i] as RewriteRule).CheckFlag(RuleFlags.RULEFLAG_CHAIN))
                {
                  break;
                }
              }
            }
            continue;
          }
        case 2:
          {
            break;
          }
        default:
          {
            result = 1;
            break;
          }
        }

        // Forbidden and gone take effect only when the rule applied, because failed rules continue
        // above.
        if (rule.CheckFlag(RuleFlags.RULEFLAG_PASSTHROUGH))
        {
          context.RedirectType = RedirectType.REDIRECT_PASSTHROUGH;
          result = 1;
          break;
        }
        if(rule.CheckFlag(RuleFlags.RULEFLAG_FORBIDDEN))
        {
          context.RedirectType = RedirectType.REDIRECT_FORBIDDEN;
          result = 1;
          break;
        }
        else if(rule.CheckFlag(RuleFlags.RULEFLAG_GONE))
        {
          context.RedirectType = RedirectType.REDIRECT_GONE;
          result = 1;
          break;
        }
        // Proxy and last stop the rule walk. The proxy target is then handled by FixupUrl through
        // the context's RedirectType.
        if(rule.CheckFlag(RuleFlags.RULEFLAG_PROXY) || rule.CheckFlag(RuleFlags.RULEFLAG_LAST))
          break;

        // Restart rewriting from the first rule
        if(rule.CheckFlag(RuleFlags.RULEFLAG_NEW_ROUND))
        {
          // Set to -1 so the loop's ++i restarts at rule 0.
          i = -1;
        }
        // Skip those rules that have Skip flag
        else if(rule.CheckFlag(RuleFlags.RULEFLAG_SKIP_N))
        {
          // Advances i by Skip, capped at the list end, before the loop adds one more. For
          // example, Skip=2 at i=3 means rules 4 and 5 are skipped and rule 6 is next.
          for (int skip = rule.Skip; skip > 0;  --skip)
          {
            if (++i >= count)
              break;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Builds the back-end request for ctx.FileName. It copies the client's headers, appends the
    /// forwarding headers (Via, X-Forwarded-For, X-Forwarded-Server, X-Forwarded-Host), and swaps
    /// in a header collection that keeps the client's Host. Redirects from the back end are not
    /// followed, so FixupUrl's caller passes them straight back to the client.
    /// </summary>
    private HttpWebRequest CreateProxyRequest(RewriteContext ctx)
    {
      HttpWebRequest webRequest;
      System.Web.HttpRequest httpRequest = HttpContext.Current.Request;

      RewriteLog.log(String.Format("Request to {0} via proxy", ctx.FileName));

      // create request
      webRequest = WebRequest.Create(ctx.FileName) as HttpWebRequest;
      webRequest.AllowAutoRedirect = false;
      // m_proxyTimeout is in seconds, so the default of 10 gives 10000 ms for both the
      // connect/response and the read/write timeouts.
      webRequest.Timeout = (int)(m_proxyTimeout * 1000);
      webRequest.ReadWriteTimeout = (int)(m_proxyTimeout * 1000);

      NameValueCollection headers = httpRequest.Headers;
      for (int reverse = headers.Count; reverse > 0;)
      {
        --reverse;
        string key = headers.GetKey(reverse);
        try
        {
          // HttpWebRequest refuses restricted headers through Headers.Add with ArgumentException.
          // Those headers are dropped here and the main ones are set through their properties
          // below.
          webRequest.Headers.Add(key, headers.Get(reverse));
        }
        catch (ArgumentException)
        {
        }
      }
      webRequest.Accept = headers.Get("Accept");
      // The Expect property refuses 100-continue, which the request sends by itself for a body.
      String expect = headers.Get("Expect");
      if (0 != String.Compare(expect, "100-continue", true))
        webRequest.Expect = expect;
      webRequest.Referer = headers.Get("Referer");
      webRequest.UserAgent = headers.Get("User-Agent");

      String connection = headers.Get("Connection");
      try
      {
        webRequest.Connection = connection;
      }
      catch (ArgumentException)
      {
        // The Connection property rejects "keep-alive" and "close" with ArgumentException;
        // keep-alive is mapped to KeepAlive instead.
        if (0 == String.Compare(connection, "keep-alive", true))
        {
          webRequest.KeepAlive = true;
        }
      }
      webRequest.ContentType = headers.Get("Content-Type");

      // The TransferEncoding property refuses "chunked"; the body is sent with its length.
      String transferEncoding = headers.Get("Transfer-Encoding");
      if (0 != String.Compare(transferEncoding, "chunked", true))
        webRequest.TransferEncoding = transferEncoding;

      webRequest.Method = httpRequest.HttpMethod;
      String http = httpRequest.ServerVariables["SERVER_PROTOCOL"];
      // For example, "HTTP/1.1" yields version 1.1. Without a '/', the full protocol string is
      // left in http and is later used in the Via value.
      int where = http.IndexOf('/');
      if (where > 0) 
      {
        http = http.Substring(where + 1);
        webRequest.ProtocolVersion = new Version(http);
      }
      int contentLength = httpRequest.ContentLength;
      if (contentLength > 0) 
        webRequest.ContentLength = contentLength;

      // The Via entry is "<protocol version> <host>:<port>". If the client already sent a Via,
      // this entry is appended after a comma, which keeps the hop order.
      String viaValue = String.Format("{0} {1}:{2}", http, httpRequest.Url.Host, httpRequest.ServerVariables["SERVER_PORT"]);
      String viaKey = "Via";
      WebHeaderCollection webHeaders = webRequest.Headers;
      String via = webHeaders.Get(viaKey);
      if (via != null && via.Length > 0) 
      {
        webHeaders.Set(viaKey, String.Format("{0}, {1}", via, viaValue));
      }
      else
      {
        webHeaders.Add(viaKey, viaValue);
      }

      // The client's address is appended to any X-Forwarded-For value it sent, in the form
      // "earlier, this".
      String xffValue = httpRequest.ServerVariables["REMOTE_ADDR"];
      String xffKey = "X-Forwarded-For";
      webHeaders = webRequest.Headers;
      String xff = webHeaders.Get(xffKey);
      if (xff != null && xff.Length > 0) 
      {
        webHeaders.Set(xffKey, String.Format("{0}, {1}", xff, xffValue));
      }
      else
      {
        webHeaders.Add(xffKey, xffValue);
      }

      String xfsValue = httpRequest.ServerVariables["SERVER_NAME"];
      String xfsKey = "X-Forwarded-Server";
      webHeaders = webRequest.Headers;
      String xfs = webHeaders.Get(xfsKey);
      if (xfs != null && xfs.Length > 0) 
      {
        webHeaders.Set(xfsKey, String.Format("{0}, {1}", xfs, xfsValue));
      }
      else
      {
        webHeaders.Add(xfsKey, xfsValue);
      }

      // X-Forwarded-Host is added only when the client sent a Host header.
      String xfhValue = headers.Get("Host");
      if (xfhValue != null) 
      {
        String xfhKey = "X-Forwarded-Host";
        webHeaders = webRequest.Headers;
        String xfh = webHeaders.Get(xfhKey);
        if (xfh != null && xfh.Length > 0) 
        {
          webHeaders.Set(xfhKey, String.Format("{0}, {1}", xfh, xfhValue));
        }
        else
        {
          webHeaders.Add(xfhKey, xfhValue);
        }
      }

      // The snapshot is taken after every header above is added, so they all appear in its
      // ToString output.
      ELVOZA_WebHeaderCollection newCollection = new ELVOZA_WebHeaderCollection(
        httpRequest.ServerVariables["HTTP_HOST"],
        webRequest.Headers);

      FieldInfo httpRequestHeaders = webRequest.GetType().GetField("_HttpRequestHeaders",
        BindingFlags.Instance| 
        BindingFlags.NonPublic);

      // When the private field exists, the request's own header collection is replaced with the
      // snapshot; otherwise the request keeps its own headers and Host.
      if (httpRequestHeaders != null)
        httpRequestHeaders.SetValue(webRequest, newCollection);

      return webRequest;
    }

    // Passes the request on to the proxied server and sends the
    // results back.
    private void ProxyRequest(RewriteContext directives)
    {
      HttpWebResponse webResponse = null;
      try
      {
        HttpContext context = HttpContext.Current;
        HttpResponse response = context.Response;
      
        // Connect to back end 
        HttpWebRequest proxyRequest = CreateProxyRequest(directives);
        try
        {
          // A request body is written to the back-end stream only when the request declares a
          // positive length. The stream is closed before GetResponse so the body is complete.
          if (proxyRequest.ContentLength > 0)
          {
            MultipartContentParser parser = new MultipartContentParser();
            Stream inputStream = proxyRequest.GetRequestStream();
            parser.RedirectInput(inputStream);
            inputStream.Close();
          }

          // Process response - Output Headers
          webResponse = proxyRequest.GetResponse() as HttpWebResponse;
          // The back end's status line is passed to the client unchanged.
          response.StatusCode = (int)webResponse.StatusCode;
          response.StatusDescription = webResponse.StatusDescription;
          NameValueCollection headers = webResponse.Headers;
          for (int reverse = headers.Count; reverse > 0;)
          {
            --reverse;
            string key = headers.GetKey(reverse);
            // Content-Type goes through the ContentType property. Transfer-Encoding is dropped so
            // the back end's framing is not passed on, and ASP.NET frames the output itself.
            if (0 == String.Compare("Content-Type", key, true))
            {
              response.ContentType = headers.Get(reverse);
              continue;
            }
            if (0 == String.Compare("Transfer-Encoding", key, true))
            {
              continue;
            }
            // Every value of a repeated header is added, in reverse order.
            String [] values = headers.GetValues(reverse);

            for (int val = values.Length; val > 0;)
            {
              --val;
              response.AddHeader(key, values[val]);
            }
          }          

          byte[] buffer = new byte[4096];
          buffer.Initialize();

          Stream inputResponse = webResponse.GetResponseStream();
          // With buffering off, each 4 KB chunk is sent to the client as it arrives instead of
          // after the whole body has been read.
          response.BufferOutput = false;
          int count = 0;
          while ((count = inputResponse.Read(buffer, 0, buffer.Length)) > 0)
          {
            response.OutputStream.Write(buffer, 0, count);
          }
        }
        catch (WebException e)
        {
          switch (e.Status)
          {
            // A non-2xx back-end status is reported as an HttpException with that same status
            // code.
            case WebExceptionStatus.ProtocolError:
            {
              webResponse = e.Response as HttpWebResponse;
              context.AddError(new HttpException((int)webResponse.StatusCode, e.Message, e));
              break;
            }
            case WebExceptionStatus.Timeout:
            {
              // A back-end timeout is reported to the client as 502 Bad Gateway. Its connection is
              // closed, or it stays taken and later requests to the back end time out waiting.
              proxyRequest.ServicePoint.CloseConnectionGroup(proxyRequest.ConnectionGroupName);
              context.AddError(new HttpException(502, "Bad Gateway", e));
              break;
            }
            default:
            {
              context.AddError(e);
              break;
            }
          }
        }
      }
      finally
      {
        // Closes the success response or the error response taken from a ProtocolError, which
        // releases the back-end connection.
        if (webResponse != null)
          webResponse.Close();
      }
    }

    /// <summary>
    /// Builds one rule from the child elements flags, pattern and replacement, matched
    /// case-insensitively; other children are ignored. The rule is added only if it is valid.
    /// </summary>
    private void add_RewriteRuleConfig(XmlNode node)
    {
      String value = null;
      RewriteRule currentRule = new RewriteRule();

      XmlNodeList nodes = node.ChildNodes;

      for(int i = 0, c = nodes.Count; i < c; ++i)
      {
        XmlNode attrib = nodes.Item(i);
        if (attrib.NodeType != XmlNodeType.Element)
        {
          continue;
        }

        if (0 == String.Compare(attrib.Name, "flags", true))
        {
          string temp = attrib.InnerText;

          // Splits the flags text on commas. For "NC, R": the first entry is "NC", pos moves to
          // the comma at 2, then pos++ gives 3; " R" is trimmed to "R".
          for (int pos = 0, count = temp.Length; pos < count;) 
          {
            string name;
            int wherenext = temp.IndexOf(',', pos);
            if (wherenext < 0) 
            {
              name = temp.Substring(pos);
              pos = count;
            }
            else
            {
              name = temp.Substring(pos, wherenext - pos);
              pos = wherenext;
            }

            name = name.Trim();

            if (name.Length != 0) 
            {
              // Text after the first '=' is the flag's value. For example, "S=2" gives name "S"
              // and value "2"; a flag without '=' has none.
              value = null;
              int wherevalue = name.IndexOf('=');
              if (wherevalue > 0) 
              {
                value = name.Substring(wherevalue + 1);
                name = name.Substring(0, wherevalue);
              }

              currentRule.ParseFlags(name, value);
            }
            pos++;
          }

        }
        else if(0 == String.Compare(attrib.Name, "pattern", true))
        {        
          string attrval = attrib.InnerText;
          // A leading '!' sets RULEFLAG_NOTMATCH and is removed from the stored pattern.
          if (attrval.Length > 0 && attrval[0] == '!') 
          {
  						currentRule.SetFlag(RuleFlags.RULEFLAG_NOTMATCH);
						  currentRule.Pattern = attrval.Substring(1);
          }
          else
          {
  						currentRule.Pattern = attrval;
          }
        }
        else if(0 == String.Compare(attrib.Name, "replacement", true))
        {
          currentRule.Replacement = attrib.InnerText;
        }
      }
      if (currentRule.IsValid)
      {
        m_rulesList.Add(currentRule);
      }
    }

    private ArrayList m_rulesList;
    /// <summary>
    /// Timeout in seconds for proxied back-end requests.
    /// </summary>
    private uint m_proxyTimeout;

    #region IConfigurationSectionHandler Members
    /// <summary>
    /// Configuration handler for the rewrite section. It fills this instance's rule list in
    /// document order and returns the instance itself, which ELVOZA_Module then fetches through
    /// GetAppConfig. Rule order in the configuration is the order ApplyRules evaluates them in.
    /// </summary>
    public virtual object Create(Object parent, Object configContext, XmlNode section)
    {
      XmlNodeList nodes = section.ChildNodes;
      for (int i = 0, count = nodes.Count; i < count; ++i)
      {
        XmlNode node = nodes.Item(i);
        if (node.NodeType != XmlNodeType.Element)
          continue;

        if (0 == String.Compare(node.Name, "rewriterule", true))
        {
          add_RewriteRuleConfig(node);
        }
        if (0 == String.Compare(node.Name, "proxytimeout", true))
        {
          // The value must be a non-negative integer, or uint.Parse throws while the configuration
          // loads.
          m_proxyTimeout = uint.Parse(node.InnerText);
        }
      }
      return this;
    }
    #endregion
  }

  /////////////////////////////////////////////////////////////////////////////
  // ELVOZA_Handler
  //
  public unsafe partial class ELVOZA_Handler : IHttpHandler
  {


    /// <summary>
    /// Sends the request over the agent pipe and writes the reply. A failed write gets one
    /// reconnect and retry. Errors are recorded on the context, not thrown. Request files are
    /// deleted and the packet is cleaned up whatever the outcome, so a reused handler instance
    /// starts each request fresh.
    /// </summary>
    public virtual void ProcessRequest(HttpContext context)
    {
      try
      {
        Connect();

        PrepareRequest(context);
        if ( context.Error == null)
        {
          // A true result from WriteRequest means the send failed: the pipe is reopened once, and
          // a second failure raises the exception below.
          if (WriteRequest())
          {
            DisConnect();
            Connect();
            if (WriteRequest())
            {
              throw new Exception("Failed to send request to the director.");
            }
          }

          ProcessResponse(context);
        }
      }
      catch(Exception e)
      {
        context.AddError(e);
      }

      // Files are deleted from last to first, and missing or empty entries are skipped.
      if (m_RequestFiles != null && 
          m_RequestFiles.Length > 0)
      {
        for (int i = m_RequestFiles.Length; i > 0;)
        {
          --i;
          if(m_RequestFiles[i] != null && 
             m_RequestFiles[i].Length > 0 && 
             File.Exists(m_RequestFiles[i]))
          {
            File.Delete(m_RequestFiles[i]);
          }
        }
        m_RequestFiles = null;
      }
      CleanPacket();
    }
    private void Connect()
    {
      // The pipe is per thread because of ThreadStatic, created on first use and reused by later
      // requests on the same thread.
      if (s_pipe == null)
        s_pipe = new AgentPipe();
      s_pipe.connect();
    }
    private void DisConnect()
    {
      if (s_pipe != null)
        s_pipe.close();
    }

    [ThreadStatic]
    private static AgentPipe s_pipe;

    private unsafe partial class AgentPipe
    {
      private string m_ClientID;
      private VZL.VZLNamedPipePrototype* m_pipe;

      public AgentPipe()
      {
        m_ClientID = String.Empty;
        m_pipe = null;
      }

      /// <summary>
      /// The finalizer closes the pipe when the object is collected without having been
      /// disconnected.
      /// </summary>
      ~AgentPipe()
      {
        close();
      }
    }

    /// VZM packet created to start our communication with Director.
    private VZL.VZLMessageIterator* m_packet;
    /// <summary>
    /// File paths created for the current request; ProcessRequest deletes them and clears the array
    /// afterwards.
    /// </summary>
    private String [] m_RequestFiles;

    /// <summary>
    /// Returns false: the packet and the request files are per-request fields, and a host may hand
    /// one reusable instance to concurrent requests.
    /// </summary>
    public virtual bool IsReusable
    {
      get
      {
        return false;
      }
    }
  }
}
