/*
 * Serves XNA content loading from a pak archive held in memory rather than from loose files. The
 * constructor reads the whole archive, and the ContentManager's asset loading then reaches entries
 * through the OpenStream override. After ReleasePakFile drops the archive, every method here
 * throws until a new manager is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace EasyPak
{
    public class PakContentManager : ContentManager
    {
        string pakFilePath;
        PakFile pakFile;

        public string PakFilePath {  get { return pakFilePath; } }

        public PakContentManager(IServiceProvider serviceProvider, string pakFilePath)
            : base(serviceProvider)
        {
            // PakFile.Read opens the path through TitleContainer and buffers the entire archive,
            // so a missing pak fails here, at construction.
            pakFile = PakFile.Read(pakFilePath);
            this.pakFilePath = pakFilePath;
        }

        public void ReleasePakFile()
        {
            pakFile = null;
        }

        protected override Stream OpenStream(string assetName)
        {
            if (pakFile == null)
            {
                throw new System.NullReferenceException(String.Format("Attempting to call OpenStream(\"{0}\") when pak file is released or not yet loaded", assetName));
            }

            // Asset names have no extension, so ".xnb" is appended; the indexer lowercases and
            // turns '/' into '\', so "Sprites/Hero" finds "sprites\hero.xnb".
            PakEntry foundFile = pakFile[assetName  + ".xnb"];
            if ( foundFile == null )
            {
                throw new Exception("Failed to find asset '" + assetName + "' in pak file.");
            }

            return foundFile.GetStream();
        }

        public string[] GetAssetNames()
        {
            if (pakFile == null)
            {
                throw new System.NullReferenceException("Attempting to call GetAssetNames() when pak file is released or not yet loaded");
            }
            List<string> rv = new List<string>();
            foreach (PakEntry pe in pakFile)
            {
                string s = pe.FileName;

                // Only a trailing ".xnb" is stripped; other entries are listed with their
                // extension.
                if (s.EndsWith(".xnb"))
                    s = s.Remove(s.Length - 4, 4);

                rv.Add(s);
            }

            return rv.ToArray();
        }

         public string[] GetAssetNamesFromDirectory(string directory)
        {
            if (pakFile == null)
            {
                throw new System.NullReferenceException(String.Format("Attempting to call GetAssetNamesFromDirectory(\"{0}\") when pak file is released or not yet loaded", directory));
            }

            List<string> rv = new List<string>();
            foreach (PakEntry pe in pakFile)
            {
                string s = pe.FileName;

                if (s.EndsWith(".xnb"))
                    s = s.Remove(s.Length - 4, 4);

                // Stored names use '\' separators, but the directory is rebuilt with '/' and a
                // trailing slash: "sprites\hero" gives "sprites/". Callers must pass that form;
                // root entries give "", and subdirectories never match.
                string[] pieces = s.Split('\\');
                //Path
                string entryDirectory = "";
                for (int x = 0; x < pieces.Length - 1; x++)
                {
                    entryDirectory += pieces[x] + "/";
                }
                if (entryDirectory == directory.ToLower())
                {
                    rv.Add(s);
                }
            }
            return rv.ToArray();
        }

         public Stream GetFileStream(string filename)
         {
             if (pakFile == null)
             {
                 throw new System.NullReferenceException(String.Format("Attempting to call GetFileStream(\"{0}\") when pak file is released or not yet loaded", filename));
             }
             // Unlike OpenStream, nothing is appended, so the name must include its extension.
             PakEntry foundFile = pakFile[filename];
             
             if ( foundFile == null )
             {
                 throw new Exception("Failed to find asset '" + filename + "' in pak file.");
             }

             return foundFile.GetStream();
         }
    }
}
