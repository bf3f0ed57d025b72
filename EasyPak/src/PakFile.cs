using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;  // for TitleContainer

namespace EasyPak
{
    /// <summary>
    /// Maps each normalised name to its entry. The whole pak stays in memory in _allFilesData,
    /// shared by all entries.
    /// </summary>
    public class PakFile : IEnumerable<PakEntry>
    {
        private bool _debug;
        private static int READ_CHUNK_SIZE = 32768;
        private Dictionary<string,PakEntry> _entries;
        private string _pakFileName;
        private byte[] _allFilesData;

        public string PakFileName
        {
            get { return _pakFileName; }
        }

        private PakFile(){}  // Used by Read to load an existing pak file

        public PakFile(string newPakFileName)
        {
            // Allow for creation of a content file -- but don't allow overwrite of an existing file this way.
            _pakFileName = Path.GetFullPath(newPakFileName);  // store full path here to make equality comparison easier (e.g. if some are ..\ and some not)
            // Only for building a new pak; an existing file at the path makes this throw.
            if (File.Exists(_pakFileName))
            {
                throw new Exception(String.Format("The specified content pak file ({0}) already exists.", _pakFileName));
            }

            _entries = new Dictionary<string, PakEntry>();
        }

        public void AddFile(string fileName)
        {
            AddFile(fileName, false);
        }
        public void AddFile(string fileName, bool WantVerbose)
        {
            if (!File.Exists(fileName))
            {
                throw new Exception(String.Format("The specified content file ({0}) does not exist!", fileName));
            }
            
            // Add file to list of entries (using lowercased name, with only \ as separator in string)
            PakEntry newPakEntry = PakEntry.Create(fileName.ToLower().Replace('/', '\\'));
            newPakEntry._sourceFile = fileName;
            if (WantVerbose)
            {
                Console.WriteLine("adding {0}...", fileName);
            }

            _entries.Add(newPakEntry.FileName, newPakEntry);
        }

        /// <summary>
        /// Entries are written back to back in dictionary order, with no index or count. Readers
        /// parse headers until the data runs out.
        /// </summary>
        public void Save()
        {
            using Stream outStream = File.OpenWrite(_pakFileName);
            foreach (PakEntry entry in _entries.Values)
            {
                entry.Write(outStream);
            }
            outStream.Flush();
            outStream.Close();
            outStream.Dispose();
        }

        public static PakFile Read(string pakfilename)
        {
            return Read(pakfilename, false);
        }

        // Open specified .pak file and read its contents into a list of PakEntry objects contained
        // in this PakFile object
        public static PakFile Read(string pakfilename, bool turnOnDebug)
        {
            PakFile newPakFile = new PakFile();

            newPakFile.readAllEntries(pakfilename, turnOnDebug);

            return newPakFile;
        }

        internal void readAllEntries(string pakfilename, bool turnOnDebug)
        {
            _debug = turnOnDebug;
            _pakFileName = pakfilename;     // store the name so we have it
            _entries = new Dictionary<string,PakEntry>();

            // First read in all file data from the .pak file into our memory array
            Stream pakFileInputStream = TitleContainer.OpenStream(_pakFileName);
            // The whole file is loaded first so each entry's GetStream can point into this one
            // array.
            _allFilesData = new byte[pakFileInputStream.Length];

            // Read the whole file in chunks until the buffer is full, since a single read
            //    may return fewer bytes than requested -- so make sure we read whole thing
            //    before we try to parse what we got back
            int bufIdx=0;
            int lenToGo, lenRead;
            while (bufIdx < _allFilesData.Length)
            {
                lenToGo = Math.Min(_allFilesData.Length - bufIdx, READ_CHUNK_SIZE);
                lenRead = pakFileInputStream.Read(_allFilesData, bufIdx, lenToGo);
                bufIdx += lenRead;
            }

            pakFileInputStream.Close();

            // Create a new reader stream off the bytes in memory
            pakFileInputStream = new MemoryStream(_allFilesData, false);

            PakEntry newEntry;
            // read returns null when attempting to read past end of data
            while ((newEntry = PakEntry.Read(pakFileInputStream, _allFilesData, _debug)) != null)
            {
                if (_debug)
                {
                    Console.WriteLine("  Read new PakEntry: {0}", newEntry.FileName);
                }
                // Add new pakfile entry to our list
                _entries.Add(newEntry.FileName.ToLower().Replace('/', '\\'), newEntry);
            }

            pakFileInputStream.Close();
            pakFileInputStream.Dispose();
        }

        // Allow for a pakfile["filename"] syntax to access file entries
        public PakEntry this[string filename]
        {
            get
            {
                PakEntry pe = null;
                // Lookup is case-insensitive and accepts either separator. A missing entry returns
                // null rather than throwing.
                if (_entries.TryGetValue(filename.ToLower().Replace('/', '\\'), out pe))
                {
                    return pe;
                }
                else
                {
                    return null;
                }
            }
        }

        // IEnumerable<PakEntry> support for enumerating all the entries in this pak file
        public IEnumerator<PakEntry> GetEnumerator()
        {
            return _entries.Values.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _entries.Values.GetEnumerator();
        }

    }
}
