using System;
using System.IO;

namespace ELVOZA
{
    internal partial class Buffer
    {
        int write(byte[] data, int count, System.IO.Stream _dst)
        {
            try
            {
                _dst.Write(data, 0, count);
            }
            catch (IOException)
            {
                return -1;
            }
            return 0;
        }

        /*
         * Looks for _delimeter[_delimeter_offset..] in the buffer. The bytes before it are handed
         * back in data; without a match, every byte that cannot begin one is, and a partial match
         * at the end stays for the next fill. interpretFound then tells what comes next: 1 more
         * data is needed, 2 the next part, 3 the last part. An empty delimiter matches nothing,
         * so all bytes are handed back and the buffer empties.
         */
        public int split(byte[] _delimeter,
                         int _delimeter_offset,
                         ref byte[] data)
        {
            int length = _delimeter.Length - _delimeter_offset;
            int start = (0 < length) ? 0 : m_usedSpace;
            int found = 0;

            for (; start < m_usedSpace; start++)
            {
                found = 0;
                while (found < length && start + found < m_usedSpace &&
                       m_storage[start + found] == _delimeter[_delimeter_offset + found])
                {
                    found++;
                }
                // the whole delimiter, or its beginning cut by the end of the buffer
                if (length == found || m_usedSpace == start + found)
                {
                    break;
                }
            }

            data = new byte[start];
            Array.Copy(m_storage, 0, data, 0, start);
            return interpretFound(length, found, start);
        }

        public int split(byte[] _delimeter,
                         int _delimeter_offset)
        {
            byte[] data = null;
            return split(_delimeter, _delimeter_offset, ref data);
        }
    }
}
