using System;
using System.Xml.XPath;
using System.Text;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Text.RegularExpressions;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ELVOZA
{
    // Contains information about the current request
    // Rules are applied per request rather than per server so information
    // about this request cannot be stored in the ApplyRule instance
    class RewriteContext
    {
        public RewriteContext()
        {
            m_status = 0;
            m_httpCtxt = HttpContext.Current;
            m_redirectType = RedirectType.REDIRECT_NONE;
            m_requestUri = m_httpCtxt.Request.Url;
            FileName = m_requestUri.AbsolutePath;
        }

        public string Expand(string input)
        {
            int p;	// put iterator at 'nice' spot - %{?}
            int m;	// length of 'input'
            int e;	// hold the position of '}' while scanning 'input'.  

            StringBuilder r = new StringBuilder(input.Length);
            int open_brace;
            char[] special = new char[Module.SpecialCharacterCount];
#if DEBUG
            special.Initialize();
#endif
            special[0] = '\\';
            special[1] = '%';
            special[2] = '$';
            p = 0;
            m = input.Length;
            if (0 < m)
            {
                do
                {
                    char d = '\0';
                    e = input.IndexOfAny(special, p);
                    if (0 > e)
                    {
                        // no meta-characters.  just copy and return
                        r.Append(input, p, m - p);
                        break;
                    }

                    // append everything until the meta candidate
                    r.Append(input, p, e - p);
                    // set iterator at meta from a doubt 
                    p = e;

                    if (input[e] == '\\')
                    {
                        p = (e) + 1;

                        // escape sequence?
                        if (p < m)
                        {
                            r.Append(input[p], 1);
                        }
                    }
                    else
                    {
                        // Check whether there's next char
                        if (e < m - 1)
                        {
                            d = input[e + 1];
                        }

                        // macro start?
                        if ('{' == d)
                        {
                            e += 2;
                            open_brace = 1;
                            while (e < m)
                            {
                                if ('{' == input[e])
                                {
                                    open_brace++;
                                }
                                else if ('}' == input[e])
                                {
                                    open_brace--;
                                    if (0 == open_brace)
                                    {
                                        break;
                                    }
                                }
                                ++e;
                            }

                            // closing brace found
                            if (e < m)
                            {
                                // true meta
                                if ('%' == input[p])
                                {
                                    string name = input.Substring(p + 2, e - p - 2);
                                    r.Append(this[name]);
                                }

                                // move on if:
                                //   (1) true meta, and expanded
                                //   (2) false meta which are not required to be expanded
                                p = e;
                            }
                        }
                        else if (Char.IsDigit(d) && '$' == input[p])
                        {
                            p = p + 1;
                            int groupnum = Int32.Parse(new String(d, 1));
                            if (m_match.Success && m_match.Groups.Count > groupnum)
                            {
                                r.Append(m_match.Groups[groupnum].Value);
                            }
                        }
                        else
                        {
                            // not a meta, such as the '%' of "%20": keep it
                            r.Append(input[p]);
                        }
                    }

                    p = p + 1;
                }
                while (p < m);
            }

            return r.ToString();
        }

        // Apply a rule to the current URL returning
        // 0 - no rule matched so continue applying rules
        // 1 - rule applied and succeeded, so apply it and complete URL mapping
        // 2 - replacement is "-", the URL is left as it is
        public int ApplyRule(RewriteRule rule)
        {
            RegexOptions options = RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant;

            // Does the input match the pattern?
            if (rule.CheckFlag(RuleFlags.RULEFLAG_NOCASE))
            {
                options = RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase;
            }

            m_match = null;
            try
            {
                m_match = Regex.Match(FileName, rule.Pattern, options);
                if ((m_match.Success && rule.CheckFlag(RuleFlags.RULEFLAG_NOTMATCH)) ||
                     (!m_match.Success && !rule.CheckFlag(RuleFlags.RULEFLAG_NOTMATCH)))
                    return 0;
            }
            catch (System.Exception)
            {
                // Ignore invalid patterns: the rule does not apply
                return 0;
            }

            // Check for the dash in the replacement condition
            if (0 == String.Compare(rule.Replacement, "-"))
            {
                rule.Expand(this);
                return 2;
            }

            // Use the new path from here
            FileName = Expand(rule.Replacement);
            rule.Expand(this);

            // Append the query string if there is one, but only if the flag was specified
            if (m_requestUri.Query.Length > 0 && rule.CheckFlag(RuleFlags.RULEFLAG_QSAPPEND))
            {
                string qs = m_requestUri.Query;
                if (qs[0] == '?')
                {
                    qs = qs.Substring(1);
                }
                if (m_uri.Query.Length > 0)
                {
                    m_uri.Query = m_uri.Query.Substring(1) + "&" + qs;
                }
                else
                {
                    m_uri.Query = qs;
                }
            }

            if (rule.CheckFlag(RuleFlags.RULEFLAG_PROXY))
            {
                FullyQualifyUrl();
                this.RedirectType = RedirectType.REDIRECT_PROXY;
                return 1;
            }
            else if (rule.CheckFlag(RuleFlags.RULEFLAG_REDIRECT))
            {
                FullyQualifyUrl();
                m_status = rule.RedirectStatus;
                return 1;
            }

            // if it's a URL with the same host, we changed it to just /path/to/file
            if (0 == String.Compare(m_uri.Host, m_requestUri.Host, true) && m_uri.Port == m_requestUri.Port)
            {
                m_uri.Host = String.Empty;
                m_uri.Scheme = String.Empty;
            }

            // Handle redirecting to different sites
            if (IsAbsoluteUri)
            {
                m_status = rule.RedirectStatus;
                return 1;
            }

            return 1;
        }

        // Add a cookie to the request
        public void SetCookie(HttpCookie cookie)
        {
            if (null != m_httpCtxt)
            {
                m_httpCtxt.Response.Cookies.Add(cookie);
            }
        }

        // Generate a fully qualified URL, basing it on the current URL is possible
        public void FullyQualifyUrl()
        {
            // Add http://hostname to the URL if it is relative
            if (m_uri.Scheme.Length <= 0 && 0 == m_uri.Host.Length)
            {
                m_uri.Host = m_requestUri.Host;
                m_uri.Port = m_requestUri.Port;
                m_uri.Scheme = m_requestUri.Scheme;
            }
        }

        int m_status;
        Uri m_requestUri;
        Match m_match;
        UriBuilder m_uri;
        HttpContext m_httpCtxt;
        RedirectType m_redirectType;

        #region Properties

        public int Status
        {
            get { return m_status; }
        }

        public bool IsAbsoluteUri
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_uri.Scheme.Length > 0; }
        }

        public RedirectType RedirectType
        {
            get { return m_redirectType; }
            set { m_redirectType = value; }
        }

        public string FileName
        {
            get
            {
                // return an absolute path
                if ('/' != m_uri.Path[0])
                {
                    m_uri.Path = "/" + m_uri.Path;
                }
                if (IsAbsoluteUri)
                {
                    return m_uri.ToString();
                }
                else if (m_uri.Query.Length > 0)
                {
                    // Query already begins with '?'
                    return String.Format("{0}{1}", m_uri.Path, m_uri.Query);
                }
                else
                {
                    return m_uri.Path;
                }
            }
            set
            {
                try
                {
                    m_uri = new UriBuilder(value);
                }
                catch (UriFormatException)
                {
                    // probably string like '/file?query_str', so try
                    // parse it here.
                    int q;

                    m_uri = new UriBuilder();
                    m_uri.Host = string.Empty;
                    m_uri.Query = string.Empty;
                    m_uri.Scheme = string.Empty;

                    // ensure that it starts using '/'
                    if (0 == value.Length || '/' != value[0])
                    {
                        value = "/" + value;
                    }

                    q = value.IndexOf('?');

                    // no question mark, just rawfile
                    if (0 > q)
                    {
                        m_uri.Path = value;
                    }
                    else
                    {
                        m_uri.Path = value.Substring(0, q);
                        m_uri.Query = value.Substring(q + 1);
                    }
                }
            }
        }

        [IndexerName("ServerVariables")]
        public string this[string name]
        {
            get
            {
                if (null == m_httpCtxt)
                {
                    return null;
                }
                string result = m_httpCtxt.Request.ServerVariables.Get(name);
                return (null != result) ? result : m_httpCtxt.Items[name] as string;
            }
            set
            {
                // set the environment variable
                if (null != m_httpCtxt)
                {
                    m_httpCtxt.Items[name] = value;
                }
            }
        }

        #endregion
    }
}
