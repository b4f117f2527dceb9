/*
 * Reads a headers configuration section into two ordered lists of rules: one for incoming request
 * headers and one for outgoing response headers. HeaderEntry.Parse turns each RequestHeader or
 * Header element into one rule by reading its header, action and value children and checking that
 * they fit the action. HeaderEntry.FixupHeaders then adds, appends, sets, removes or echoes that
 * header on a collection it is given. Create must run first to fill the lists. The two event
 * methods then walk a list in document order against the current HttpContext, so later rules see
 * the effects of earlier ones.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.Collections;
using System.Configuration;
using System.Collections.Specialized;
using System.Reflection;
using System.Text.RegularExpressions;


namespace ELVOZA {
    #region Header class
    /// <summary>
    /// One rule made of a header name, an action and a value; its fields are set only inside Parse.
    /// </summary>
    class HeaderEntry
    {
        /// <summary>
        /// m_action is never initialised explicitly, so a rule with no action element gets the zero
        /// value, HEADER_ADD.
        /// </summary>
        enum HeaderAction
        {
            HEADER_ADD = 0,
            HEADER_APPEND,
            HEADER_SET,
            HEADER_UNSET,
            HEADER_ECHO
        }

        private HeaderEntry()
        {
            m_name = String.Empty;
            m_value = String.Empty;
        }

        /// <summary>
        /// Children are scanned from last to first, so when an element such as value appears twice,
        /// the first one in document order is applied last and wins. Element names are matched
        /// case-insensitively, and non-element nodes and unknown element names are ignored. Throws
        /// ArgumentException for an unknown action, an empty header name, or a value that doesn't
        /// fit the action.
        /// </summary>
        public static HeaderEntry Parse(XmlNode root)
        {
            HeaderEntry hdrEntry = new HeaderEntry();

            string actionTag = null;
            XmlNodeList children = root.ChildNodes;

            int nChildCount = children.Count;

            // Parse each action tag in turn
            while (0 < nChildCount)
            {
                nChildCount--;
                XmlNode child = children.Item(nChildCount);
                if (XmlNodeType.Element == child.NodeType)
                {
                    if (0 == String.Compare(child.Name, "value", true))
                    {
                        hdrEntry.m_value = child.InnerText;
                    }
                    else if (0 == String.Compare(child.Name, "action", true))
                    {
                        actionTag = child.InnerText;
                        // Action text is compared case-insensitively, so "Set" and "SET" both
                        // select HEADER_SET.
                        if (0 == String.Compare("add", actionTag, true))
                        {
                            hdrEntry.m_action = HeaderAction.HEADER_ADD;
                        }
                        else if (0 == String.Compare("append", actionTag, true))
                        {
                            hdrEntry.m_action = HeaderAction.HEADER_APPEND;
                        }
                        else if (0 == String.Compare("set", actionTag, true))
                        {
                            hdrEntry.m_action = HeaderAction.HEADER_SET;
                        }
                        else if (0 == String.Compare("unset", actionTag, true))
                        {
                            hdrEntry.m_action = HeaderAction.HEADER_UNSET;
                        }
                        else if (0 == String.Compare("echo", actionTag, true))
                        {
                            hdrEntry.m_action = HeaderAction.HEADER_ECHO;
                        }
                        else
                        {
                            throw new ArgumentException(String.Format("{0}/{1}: unknown action tag {2}", root.Name, child.Name, actionTag));
                        }
                    }
                    else if (0 == String.Compare(child.Name, "header", true))
                    {
                        string name = child.InnerText;
                        if (name.Length > 0)
                        {
                            // Headers should not contain a colon (except preceding colon)
                            int nColonIndex = name.IndexOf(':');
                            // A colon after the first character cuts the name there: " X-Foo :
                            // bar" becomes "X-Foo". A colon at index 0 keeps the whole text,
                            // untrimmed.
                            if (nColonIndex > 0)
                            {
                                name = name.Substring(0, nColonIndex).Trim();
                            }
                            hdrEntry.m_name = name;
                        }
                        else
                        {
                            throw new ArgumentException(String.Format("{0}/{1}: value is empty", root.Name, child.Name));
                        }
                    }
                }
            }

            // Check the arguments
            switch (hdrEntry.m_action)
            {
                // Unset and echo must come with no value, while every other action needs a
                // non-empty one.
                case HeaderAction.HEADER_UNSET:
                    if (0 != hdrEntry.m_value.Length)
                    {
                        throw new ArgumentException(String.Format("{0}: header unset takes two arguments", root.Name));
                    }
                    break;
                case HeaderAction.HEADER_ECHO:
                    if (0 < hdrEntry.m_value.Length)
                    {
                        throw new ArgumentException(String.Format("{0}: header echo takes two arguments", root.Name));
                    }
                    // Echo reads the request headers, so on a request rule it would copy the
                    // request's headers onto themselves.
                    if (0 == String.Compare(root.Name, "RequestHeader", true))
                    {
                        throw new ArgumentException(String.Format("{0}: header echo only valid on Header directive", root.Name));
                    }
                    break;
                default:
                    if (null == hdrEntry.m_value || 0 == hdrEntry.m_value.Length)
                    {
                        throw new ArgumentException(String.Format("{0}: header requires value", root.Name));
                    }
                    break;
            }

            return hdrEntry;
        }

        /// <summary>
        /// Works on whichever collection the caller passes; it reads HttpContext.Current only for
        /// echo.
        /// </summary>
        public void FixupHeaders(NameValueCollection headers)
        {
            switch (m_action)
            {
                case HeaderAction.HEADER_ADD:
                    // Add keeps any existing value and stores another one under the same name.
                    headers.Add(m_name, m_value);
                    break;
                case HeaderAction.HEADER_APPEND:
                    // For example, an existing "gzip" and m_value "br" give "gzip, br"; with no
                    // existing or an empty value the header is simply added.
                    string currentValue = headers.Get(m_name);
                    if (currentValue != null && currentValue.Length > 0)
                    {
                        headers.Set(m_name, String.Format("{0}, {1}", currentValue, m_value));
                    }
                    else
                    {
                        headers.Add(m_name, m_value);
                    }
                    break;
                case HeaderAction.HEADER_SET:
                    headers.Set(m_name, m_value);
                    break;
                case HeaderAction.HEADER_ECHO:
                    // Every request header whose name matches m_name as a regular expression is
                    // copied into the collection.
                    NameValueCollection requestHeaders = HttpContext.Current.Request.Headers;
                    foreach (string key in requestHeaders.AllKeys)
                    {
                        // The pattern is not anchored, so a name of "Accept" also copies
                        // "Accept-Encoding".
                        if (Regex.IsMatch(key, m_name, RegexOptions.IgnoreCase))
                        {
                            headers.Set(key, requestHeaders.Get(key));
                        }
                    }
                    break;
                case HeaderAction.HEADER_UNSET:
                    // Removing a name that is not present leaves the collection unchanged.
                    headers.Remove(m_name);
                    break;
            }
        }

        HeaderAction m_action;
        string m_name;
        string m_value;

    }

    #endregion

    public partial class ModHeaders : IConfigurationSectionHandler
    {

        public ModHeaders()
        {
            // Both lists stay empty until Create runs, so the event handlers do nothing before
            // then.
            m_inHeaderList = new ArrayList();
            m_outHeaderList = new ArrayList();
        }

        /// <summary>
        /// Configuration handler for the headers section: each RequestHeader element becomes a
        /// request rule and each Header element a response rule, in document order.
        /// </summary>
        public virtual object Create(object parent, object configContext, XmlNode section)
        {
            // Other element names in the section are skipped. A failing Parse throws out of
            // Create, so one bad rule stops the whole section from loading.
            foreach (XmlNode node in section.ChildNodes)
            {
                if (XmlNodeType.Element != node.NodeType)
                    continue;

                if (0 == String.Compare(node.Name, "RequestHeader", true))
                {
                    m_inHeaderList.Add(HeaderEntry.Parse(node));
                }
                else if (0 == String.Compare(node.Name, "Header", true))
                {
                    m_outHeaderList.Add(HeaderEntry.Parse(node));
                }
            }
            // Returning this makes the handler instance itself the section's configuration object,
            // holding both lists.
            return this;
        }

        // BeginRequest handler: applies the request rules to the request's headers.
        public void FixupHeaders(object sender, EventArgs e)
        {
            NameValueCollection headers = HttpContext.Current.Request.Headers;
            // The request's headers are read-only where the pipeline does not allow changing them;
            // the rules change them all the same.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(headers, false, null);
            // The read-only flag has to be cleared before this loop, since Add, Set and Remove on
            // a read-only collection throw.
            foreach (HeaderEntry entry in m_inHeaderList)
            {
                entry.FixupHeaders(headers);
            }
        }

        // PreSendRequestHeaders handler: applies the response rules to the response's headers.
        public void FilterHeaders(object sender, EventArgs e)
        {
            // Response rules run in document order too, so an unset after an add for the same name
            // removes that header again.
            NameValueCollection headers = HttpContext.Current.Response.Headers;
            foreach (HeaderEntry entry in m_outHeaderList)
            {
                entry.FixupHeaders(headers);
            }
        }

        /// <summary>
        /// HeaderEntry objects in document order: request rules come from RequestHeader elements,
        /// response rules from Header elements.
        /// </summary>
        ArrayList m_inHeaderList;
        ArrayList m_outHeaderList;
    }
}
