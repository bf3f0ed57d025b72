using System;
using System.Text;
using System.IO;

namespace EasyPak
{
    /// <summary>
    /// One file inside a pak. The header holds a 4-byte little-endian size, a 2-byte little-endian
    /// name length, and the name at one byte per char; the data follows. Read entries point into
    /// the shared buffer instead of copying their data.
    /// </summary>
    public class PakEntry
    {
        private bool _debug;

        private static int BUFFER_SIZE = 8192;

        private string _FileName;
        internal string _sourceFile;   // the file to read when packing (_FileName is the stored, lower-cased name)
        private long _offset;
        private long _size;
        internal byte[] _allFilesData;

        public string FileName
        {
            get { return _FileName; }
        }

        public long Offset
        {
            get { return _offset; }
        }

        public long Size
        {
            get { return _size; }
        }

        // Read returns null when attempting to read past end of data.
        public static PakEntry Read(Stream s, byte[] allFilesData)
        {
            return Read(s, allFilesData, false);
        }

        /// <summary>
        /// Returns null when fewer than 6 header bytes remain. Otherwise it seeks past the data, so
        /// the stream is left at the next header.
        /// </summary>
        public static PakEntry Read(Stream s, byte[] allFilesData, bool turnOnDebug)
        {
            PakEntry pe = new PakEntry();
            pe._debug = turnOnDebug;

            pe._allFilesData = allFilesData;
            if (!ReadHeader(s,pe))
            {
                return null;
            }

            // Skip over size bytes in preparation for reading next entry
            s.Seek(pe.Size, SeekOrigin.Current);

            return pe;
        }

        internal static PakEntry Create(string filename)
        {
            PakEntry pe = new PakEntry();
            pe._FileName = filename;

            return pe;
        }

        // Sort of acts like an internal constructor... will return a stream positioned to the file's data
        internal Stream GetStream()
        {
            // _offset is the file position of this entry's file data
            return new MemoryStream(_allFilesData, (int)_offset, (int)_size, false);
        }

        //
        // internal operations
        //

        public void CopyStream(Stream input, Stream output)
        {
            // Reads until Read returns 0. Each chunk is written as it arrives, since a read can
            // return fewer bytes than asked.
            byte[] buffer = new byte[BUFFER_SIZE];

            int bytes_actual, bytes_to_read = BUFFER_SIZE;

            while ((bytes_actual = input.Read(buffer, 0, bytes_to_read)) > 0)
                output.Write(buffer, 0, bytes_actual);
        }

        // Header:
        // 32 bits of size
        // 16 bits of length of filename
        // Filename
        private void WriteHeader(Stream s, byte[] bytes)
        {
            int ptr = 0;
            // Write size of this file
            int size = (int)_size;

            // Shifting as uint keeps the top byte from being sign-extended.
            uint tmpSize = (uint)size;  // cast to uint so we bit shift as unsigned values

            bytes[ptr++] = (byte)((tmpSize & 0x000000ff) >> 0);
            bytes[ptr++] = (byte)((tmpSize & 0x0000ff00) >> 8);
            bytes[ptr++] = (byte)((tmpSize & 0x00ff0000) >> 16);
            bytes[ptr++] = (byte)((tmpSize & 0xff000000) >> 24);

            // Write length of filename in two bytes
            short fnameLength = (short)(FileName.Length);
            bytes[ptr++] = (byte)((fnameLength & 0x00ff) >> 0);
            bytes[ptr++] = (byte)((fnameLength & 0xff00) >> 8);

            // Write filename, one char at a time
            char[] name = FileName.ToCharArray();
            int charIdx = 0;
            if (_debug)
            {
                Console.WriteLine("local header: writing filename, {0} chars", name.Length);
                Console.WriteLine("starting offset={0}", ptr);
            }
            // Stores the first byte BitConverter gives for each char, which is the low byte on
            // little-endian machines. Names round-trip only for chars up to 0xFF.
            for (charIdx = 0; (charIdx < name.Length) && (ptr + charIdx < bytes.Length); charIdx++)
            {
                bytes[ptr + charIdx] = BitConverter.GetBytes(name[charIdx])[0];
                if (_debug)
                {
                    Console.Write(" {0:X2}", bytes[ptr + charIdx]);
                }
            }
            if (_debug)
            {
                Console.WriteLine();
            }
            ptr += charIdx;

            if (_debug)
            {
                Console.WriteLine("\nAll header data:");
                for ( charIdx=0; charIdx<ptr; charIdx++ )
                {
                    Console.Write(" {0:X2}", bytes[charIdx]);
                }
                Console.WriteLine();
            }

            // write the data to file
            s.Write(bytes, 0, ptr);
        }

        // Header:
        // 32 bits of size
        // 16 bits of length of filename
        // Filename
        private static bool ReadHeader(Stream s, PakEntry pe)
        {
            byte[] hdrBytes = new byte[6];  // size of all the fixed-size part of header
            int bytesRead = s.Read(hdrBytes, 0, hdrBytes.Length);
            if (bytesRead != hdrBytes.Length)
            {
                return false;
            }

            // Size is little-endian, e.g. bytes 10 27 00 00 give 0x2710 = 10000.
            int ptr = 0;
            // size of this pak entry
            pe._size = hdrBytes[ptr++] + hdrBytes[ptr++] * 0x0100 + hdrBytes[ptr++] * 0x010000 + hdrBytes[ptr++] * 0x01000000;
            // filename length
            short fnameLength = (short)(hdrBytes[ptr++] + hdrBytes[ptr++] * 0x0100);

            // filename, one char at a time
            byte[] fnameArray = new byte[fnameLength];
            bytesRead = s.Read(fnameArray, 0, fnameArray.Length);

            // fnameArray is a byte array read in from the file
            pe._FileName = StringFromBuffer(fnameArray,0,fnameArray.Length);
            // Data starts right after the name. This position is a valid index into _allFilesData
            // only because the stream reads that same array from offset 0.
            pe._offset = s.Position;
            
            return true;
        }

        private static string StringFromBuffer(byte[] buf, int start, int maxlength)
        {
            int i;
            char[] name = new char[maxlength];
            for (i = 0; (i < maxlength) && (i < buf.Length); i++)
            {
                // A zero byte ends the name early.
                if ( buf[i] == 0 )
                    break;
                name[i] = (char)buf[i];
            }

            return new string(name, 0, i);
        }

        /// <summary>
        /// The size is needed before the header is written, because the header carries it. The same
        /// buffer is then reused for the data.
        /// </summary>
        internal void Write(Stream s)
        {
            byte[] buffer = new byte[4096];
            int bytesRead;

            using Stream source = File.Open( _sourceFile ?? _FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
            // _sourceFile is opened when set, because _FileName has been lowercased and its
            // separators changed. FileShare.ReadWrite allows packing files that other processes
            // hold open.
            _size = source.Length;

            WriteHeader(s, buffer);

            if (_debug)
            {
                Console.WriteLine("{0}: writing data to pakfile...", FileName);
                Console.WriteLine("{0}: total data length: {1}", FileName, _size);
            }

            // Write the data
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                if (_debug)
                {
                    Console.WriteLine("{0}: transferring {1} bytes...", FileName, bytesRead);
                    for (int i = 0; i < bytesRead; i+=2)
                    {
                        if (i>0 && i%40 == 0)
                        {
                            Console.WriteLine();
                        }
                        Console.Write(" {0:X2}", buffer[i]);
                        if (i+1 < bytesRead)
                        {
                            Console.Write("{0:X2}", buffer[i + 1]);
                        }
                    }
                    Console.WriteLine("\n");
                }
                s.Write(buffer, 0, bytesRead);
            }

            source.Close();
        }

    }
}
