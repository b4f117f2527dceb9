using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;

namespace ELVOZA
{
    internal class MultipartContentElement
    {
        internal string getHeaderAttribute(string attrName, string headerValue)
        {
            int i, j, l, len_attr_name;

            string r = null;

            if (null == headerValue)
                return null;

            len_attr_name = attrName.Length;
            l = headerValue.Length;
            i = 1;

            while (i < l)
            {
                i = CultureInfo.InvariantCulture.CompareInfo.IndexOf(headerValue, attrName, i, CompareOptions.IgnoreCase);

                // terminate search if not found
                if (0 <= i)
                {
                    if (len_attr_name + i < l)
                    {
                        // At least one character is required for attrValue to be considered "present"

                        // this is what we expect: semicolon and whitespace around or
                        // no semicolon in case of a single attribute and whitespaces around
                        char prevChar = headerValue[i - 1];
                        char nextChar = headerValue[len_attr_name + i];

                        if ((';' == prevChar || Char.IsWhiteSpace(prevChar))
                         && ('=' == nextChar || Char.IsWhiteSpace(nextChar)))
                        {
                            break;
                        }

                        i = len_attr_name + i;
                    }
                    else
                    {
                        // no room left for a value
                        i = -1;
                    }
                }

                if (0 >= i)
                {
                    break;
                }
            }

            // find '='
            // position theCurrentPosition after len(attrName)
            if (0 <= i && l > i)
            {

                i = len_attr_name + i;

                // Find next non-whitespace char
                if (i < l)
                {
                    for (; Char.IsWhiteSpace(headerValue[i]); i++)
                    {
                        if (i >= l - 1)
                        {
                            break;
                        }
                    }

                    if (i < l && '=' == headerValue[i])
                    {
                        i++;

                        if (i < l)
                        {
                            for (; i < l && Char.IsWhiteSpace(headerValue[i]); i++)
                            {
                            }

                            if (i < l)
                            {
                                if ('"' == headerValue[i])
                                {
                                    i++;
                                    if (i != l)
                                    {
                                        j = headerValue.IndexOf('"', i);
                                        if (0 <= j)
                                        {
                                            r = headerValue.Substring(i, j - i).Trim();
                                        }
                                    }
                                }
                                else
                                {
                                    j = i;
                                    while (headerValue[j] != ' ' && headerValue[j] != ';')
                                    {
                                        ++j;
                                        if (j >= l) break;
                                    }
                                    if (j > i)
                                    {
                                        r = headerValue.Substring(i, j - i).Trim();
                                    }
                                }
                                return r;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public int saveHeader(string name, string value)
        {
            // trim "name"
            string headerName = name.Trim();

            // Content-Type
            if (0 == String.Compare(headerName, "Content-Type", true, CultureInfo.InvariantCulture))
            {
                m_contentType = value.Trim();
            }


            // Content-Disposition
            if (0 == String.Compare(headerName, "Content-Disposition", true, CultureInfo.InvariantCulture))
            {
                m_name = getHeaderAttribute("name", value);
                m_valid = true;

                m_fileName = getHeaderAttribute("filename", value);
            }

            return 0;
        }

        public MultipartContentElement()
        {
            m_valid = false;
        }

        public bool Valid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_valid;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }

        public string ContentType
        {
            get
            {
                return m_contentType;
            }
        }

        bool m_valid;
        string m_name;
        string m_fileName;
        string m_contentType;
    }


    // Intermediate buffer class.
    // Buffer can contain MIME header or body (e.g.: binary content)
	internal partial class Buffer 
    {
        byte[] m_storage;
        int m_usedSpace;
        Encoding m_encoding;

        public Buffer(Encoding encoding)
        {
            m_encoding = encoding;
            if (null == m_encoding)
                throw new ArgumentNullException("encoding");
            m_storage = new byte[8192];
#if DEBUG
            m_storage.Initialize();
#endif
            m_usedSpace = 0;
        }

        Buffer() { }

        void shift(int _count)
        {
            if (_count >= m_usedSpace)
            {
                m_usedSpace = 0;
            }
            else
            {
                m_usedSpace -= _count;
                Array.Copy(m_storage, _count, m_storage, 0, m_usedSpace);
            }
        }

        /*
         * HTTP/1.1 header field names can be extended over multiple lines by preceding each extra
         * line with at least one SP or HT.  Applications ought to follow "common form", where one
         * is known or indicated, when generating HTTP constructs, since there might exist some
         * implementations that fail to accept anything beyond the common forms.
         * 
         *      header-field   = field-name ":" [ field-value ]
         *      field-name     = token
         *      field-value    = *( field-content | LWS )
         *      field-content  = <the OCTETs making up the field-value
         *                       and consisting of either *TEXT or combinations
         *                       of token, separators, and quoted-string>
         * 
         * NOTE:
         * It is conceivable that in the future, the header fold[1] might exist both IN and
         * OUTSIDE of quoted strings.  Also, this rule may be violated by different types of
         * data (for example, binary or compressed data).  At the time of writing, no such problems
         * or reports exist.
         * [1] Header fold - Continuation of header on next line via preceding space characters
         * 
         * 
         * Example...
         * White space:
         * 
         * Accept-Encoding: x-compress; test withoutavalue,
         * glob = "g" ; "l" ; "o" ;"b
         * 
         * Quoted field:
         * 
         * Accept: audio/*; q=0.2, "audio/basic"
         * Content-Type: text/plain; charset="iso-8859
         * -1"
         */

		private int parse_header(MultipartContentElement _dst)
		{
			int i;
			int cnv_char_to_next_cont_byte = 0;	// max of 3 so we can use byte
			int seq_first_char_pos = 0;	// position of starting byte of UTF-8 sequence

			int state = 0;

			StringBuilder name = new StringBuilder();
			StringBuilder value = new StringBuilder();

			for (i = 0; 0 < m_usedSpace && i < m_usedSpace; i++)
			{
				byte ch = m_storage[i];

				switch (state)
				{
					case 0:
						switch (ch)
						{
							case 58:	// colon
								if (0 == name.Length)
								{
									throw new Exception("invalid field-name");
								}
								state = 3;
								break;
							case 0:		// terminator(stop saving this header)
							case 32:	// space is invalid as well
							case 127:	// rubout is not allowed either
								throw new Exception("invalid field-name");
							default:
								{
									// control-chars + end-of-line are invalid
									if (31 < ch)
									{
										name.Append(Convert.ToChar(ch));
									}
									else
									{
										throw new Exception("invalid field-name");
									}
								}
								break;
						}
						break;
					case 1:
						if (10 != ch)
						{
							// a lone CR belongs to the value
							value.Append((char)13);
							i--;
							state = 3;
						}
						else
						{
							state = 2;
						}
						break;
					case 2:
						switch (ch)
						{
							case 9:	// horizontal tab
							case 32:	// linear white space
								{
									value.Append("\r\n").Append(Convert.ToChar(ch));
									state = 3;
								}
								break;
							default:
								// the next header starts here, so this one is complete
								if (0 != _dst.saveHeader(name.ToString(), value.ToString()))
								{
									throw new Exception("something is wrong with header name or value");
								}
								shift(i);
								return 0;
						}
						break;
					case 3:
						{
							if (13 != ch)
							{
                                cnv_char_to_next_cont_byte = Module.GetUtf8SequenceLength(ch);
								if(0 == cnv_char_to_next_cont_byte)
									throw new Exception("invalid field-body");

								cnv_char_to_next_cont_byte -= 1;
								if(0 == cnv_char_to_next_cont_byte)
								{
									value.Append( Convert.ToChar(ch) );
								}
								else
								{
									seq_first_char_pos = i;
									state = 4;
								}
							}
							else
							{
								state = 1;
							}
						} break;
					case 4:
						{
							// this byte can be anything but this range
							if(128 != (byte)(ch & 0xc0))
								throw new Exception("invalid field-body");

							cnv_char_to_next_cont_byte -= 1;
							if(0 == cnv_char_to_next_cont_byte)
							{
								value.Append( Encoding.UTF8.GetChars(m_storage, seq_first_char_pos, i - seq_first_char_pos+1) );
								state = 3;
							}
						} break;
				}
			}

			// header is incomplete, more data is needed
			return i;
		}

        public int write(System.IO.Stream _dst)
        {
            return write(m_storage, m_usedSpace, _dst);
        }

        private int interpretFound(int _nb_pattern,
                                   int _nb_found,
                                   int _start)
        {
            if (_nb_pattern <= _nb_found)
            {
                int pos = _nb_pattern + _start;
                int margin = m_usedSpace - pos;
                int shift_delta = 0;

                // check whether there's a room
                if (2 <= margin)
                {
                    shift_delta = 2;

                    // this can be the last part of multipart content
                    if ('-' == Convert.ToChar(m_storage[pos]) &&
                      m_storage[pos] == m_storage[pos + 1])
                    {
                        if (4 <= margin)
                        {
	                        // '--' was ignored
	                        pos += 2;
	                        shift_delta = 3;
                        }
                        else
                        {
                            shift(_start);
                            return 1;
                        }
                    }

                    // back to back CRLF
                    if ('\r' == Convert.ToChar(m_storage[pos]) &&
                        Convert.ToChar(m_storage[pos + 1]) == '\n')
                    {
                        shift(pos + 2);
                        return shift_delta;
                    }

                    // this can be the last part of multipart content
                    // ... or a trash		
                    throw new Exception("invalid multipart-body");
                }
            }

            shift(_start);
            return 1;
        }

        public int split(byte[] _delimeter,
                         int _delimeter_offset,
                         System.Text.StringBuilder _dst)
        {
            byte[] data = null;
            int r = split(_delimeter, _delimeter_offset, ref data);

            _dst.Append(m_encoding.GetString(data, 0, data.Length));
            return r;
        }

        public int split(byte[] _delimeter,
                         int _delimeter_offset,
                         System.IO.Stream _dst)
        {
            byte[] data = null;
            int r = split(_delimeter, _delimeter_offset, ref data);

            if (0 != write(data, data.Length, _dst))
                throw new Exception("Failed to save data to a file");
            return r;
        }

        private string extractString(int startIndex, int count)
        {
            string valStr = m_encoding.GetString(m_storage, startIndex, count);

            int nextChar = startIndex + count;
            if (nextChar < m_usedSpace)
            {
                Array.Copy(m_storage, nextChar, m_storage, startIndex, m_usedSpace - nextChar);
            }
            m_usedSpace -= count;

            return valStr;
        }


        public int fillFromRequest(MultipartContentParser request)
        {
            int r = request.ReadClient(m_storage, m_usedSpace, m_storage.Length - m_usedSpace);
            m_usedSpace += r;

            return m_usedSpace;
        }


        public int parseHeaders(MultipartContentElement _dst)
        {
            // bigger than 2
            // there should be a room for detecting terminator (CRLF)
            if (2 > m_usedSpace)
                return 1;

            // this is the terminator CRLF
            if ('\r' == Convert.ToChar(m_storage[0]) && Convert.ToChar(m_storage[1]) == '\n')
            {
                this.shift(2);
                return 0;
            }
            else
            {
                // create MIME element header from this data
                if (0 < parse_header(_dst))
                {
                    // we may have incomplete data for the header.
                    // retry again by returning here.

                    return 1;
                }

                // try to read more headers
                return parseHeaders(_dst);
            }
        }
	}
}
