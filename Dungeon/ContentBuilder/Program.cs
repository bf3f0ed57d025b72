using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EasyPak;
using K4os.Compression.LZ4;

namespace ContentBuilder
{
    /// <summary>
    /// Makes the game's placeholder content from the manifest (one asset a line: type, name, and WxH for textures):
    /// textures of a flat colour from their name with a black border (blank stays white), silent sound effects, a
    /// sprite font of plain boxes, all packed into content.pak with EasyPak, and the songs as loose Music/name.xnb
    /// files with a silent name.ogg beside each.
    /// Usage: ContentBuilder path/to/assets.txt outputFolder (silence.ogg is read from beside the manifest).
    /// </summary>
    public static class Program
    {
        const string ReaderPrefix = "Microsoft.Xna.Framework.Content.";
        const int SampleRate = 22050;

        public static void Main(string[] args)
        {
            string manifest = Path.GetFullPath(args[0]);
            string output = Path.GetFullPath(args[1]);
            string xnbFolder = Path.Combine(output, "xnb");
            string pakPath = Path.Combine(output, "content.pak");
            string silence = Path.Combine(Path.GetDirectoryName(manifest), "silence.ogg");

            // Start clean: PakFile won't overwrite a pak, and removed assets must go
            foreach (string folder in new[] { xnbFolder, Path.Combine(output, "Music") })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            // The folder must exist before File.Delete, which throws on a missing directory but
            // not on a missing file.
            Directory.CreateDirectory(output);
            File.Delete(pakPath);

            List<string> packed = new List<string>();
            foreach (string line in File.ReadAllLines(manifest))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines, one-word lines and lines starting with '#' are skipped.
                if (parts.Length < 2 || parts[0].StartsWith("#"))
                {
                    continue;
                }
                string name = parts[1];
                string xnb = name + ".xnb";
                switch (parts[0])
                {
                    case "Texture2D":
                        // A texture needs a third token such as 64x32; without one this indexing
                        // throws.
                        string[] size = parts[2].Split('x');
                        int width = int.Parse(size[0]), height = int.Parse(size[1]);
                        WriteXnb(Path.Combine(xnbFolder, xnb), new[] { "Texture2DReader" },
                            w => WriteTexture(w, width, height, Placeholder(name, width, height)));
                        packed.Add(xnb);
                        break;
                    case "SoundEffect":
                        WriteXnb(Path.Combine(xnbFolder, xnb), new[] { "SoundEffectReader" }, w => WriteSilence(w, 250));
                        packed.Add(xnb);
                        break;
                    case "SpriteFont":
                        WriteXnb(Path.Combine(xnbFolder, xnb), FontReaders, WriteBoxFont);
                        packed.Add(xnb);
                        break;
                    case "Song":
                        // Loose beside the pak: the game loads songs through a plain ContentManager over Content
                        string ogg = Path.GetFileName(name) + ".ogg";
                        string songXnb = Path.Combine(output, xnb);
                        // Song payload: the .ogg file name, which sits beside the xnb, then an
                        // object tagged with reader index 2 and the duration in ms. Reader indices
                        // are 1-based with 0 meaning null, so 2 selects Int32Reader.
                        WriteXnb(songXnb, new[] { "SongReader", "Int32Reader" }, w =>
                        {
                            w.Write(ogg);
                            w.Write7BitEncodedInt(2);
                            w.Write(1000);
                        });
                        // File.Copy throws if the target exists, so each song name may appear only
                        // once. silence.ogg must exist beside the manifest.
                        File.Copy(silence, Path.Combine(Path.GetDirectoryName(songXnb), ogg));
                        break;
                    default:
                        throw new InvalidDataException("Unknown asset type: " + line);
                }
            }

            // Pack with names relative to the xnb folder, so they are stored as e.g. "area\environment0\normal0.xnb"
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(xnbFolder);
            PakFile pak = new PakFile(pakPath);
            foreach (string file in packed)
            {
                pak.AddFile(file);
            }
            pak.Save();
            Directory.SetCurrentDirectory(current);
            Console.WriteLine("ContentBuilder: {0} assets in {1}", packed.Count, pakPath);
        }

        #region XNB

        /// <summary>
        /// Writes an XNB file (MonoGame DesktopGL, version 5) whose body is LZ4-compressed (flag 0x40):
        /// the type readers, no shared resources, then the root object read by the first reader.
        /// </summary>
        static void WriteXnb(string path, string[] readers, Action<BinaryWriter> writePayload)
        {
            MemoryStream body = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                w.Write7BitEncodedInt(readers.Length);
                foreach (string reader in readers)
                {
                    // Each reader is its full type name followed by a version number of 0.
                    w.Write(ReaderPrefix + reader);
                    w.Write(0);
                }
                // There are no shared resources. The 1 is the 1-based reader index of the root
                // object, so the payload must be what the first reader expects.
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                writePayload(w);
            }
            byte[] data = body.ToArray();
            // MaximumOutputSize is LZ4's worst case for this input, so Encode always has room.
            // Only compressedSize bytes are written.
            byte[] compressed = new byte[LZ4Codec.MaximumOutputSize(data.Length)];
            int compressedSize = LZ4Codec.Encode(data, 0, data.Length, compressed, 0, compressed.Length);

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("XNBd"));
                w.Write((byte)5);
                w.Write((byte)0x40);
                // The header is 14 bytes: 4 for "XNBd", 1 for the version, 1 for the flags, 4 for
                // the file size and 4 for the decompressed size. The stored size includes the
                // header, so 300 compressed bytes give 314.
                w.Write(14 + compressedSize);
                w.Write(data.Length);
                w.Write(compressed, 0, compressedSize);
            }
        }

        static byte[] Blank(int length)
        {
            byte[] pixels = new byte[length];
            Array.Fill(pixels, (byte)255);
            return pixels;
        }

        /// <summary>
        /// A flat mid-tone colour from a hash of the asset name inside a 2-pixel black border, so placeholders can be
        /// told apart; blank stays plain white (the game tints it for flashes, fades and bars).
        /// </summary>
        static byte[] Placeholder(string name, int width, int height)
        {
            byte[] pixels = Blank(width * height * 4);
            if (name == "blank")
            {
                return pixels;
            }
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(name));
            for (int i = 0; i < width * height; i++)
            {
                int x = i % width, y = i / width;
                bool border = x < 2 || y < 2 || x >= width - 2 || y >= height - 2;
                for (int c = 0; c < 3; c++)
                {
                    // Each channel is 64 + hash byte % 128, a range of 64..191; byte 200 gives
                    // 136. Alpha stays 255 from Blank. A texture 4 pixels or less on a side is all
                    // border.
                    pixels[i * 4 + c] = border ? (byte)0 : (byte)(64 + hash[c] % 128);
                }
            }
            return pixels;
        }

        /// <summary>Texture2D: Color format, one mip level of RGBA pixels.</summary>
        static void WriteTexture(BinaryWriter w, int width, int height, byte[] rgba)
        {
            // Surface format 0 is Color. Then come width, height, one mip level, and its byte
            // length (width * height * 4) and data.
            w.Write(0);
            w.Write(width);
            w.Write(height);
            w.Write(1);
            w.Write(rgba.Length);
            w.Write(rgba);
        }

        /// <summary>SoundEffect: mono 16-bit PCM at 22050 Hz, all zeros.</summary>
        static void WriteSilence(BinaryWriter w, int durationMs)
        {
            // Multiply before dividing to keep the fraction: 22050 * 250 / 1000 = 5512 samples, or
            // 11024 bytes.
            int samples = SampleRate * durationMs / 1000;
            // The format block is an 18-byte WAVEFORMATEX: PCM tag 1, one channel, the rate, rate
            // * 2 bytes a second, block align 2, 16 bits and no extra bytes.
            w.Write(18);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(SampleRate);
            w.Write(SampleRate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write((short)0);
            w.Write(samples * 2);
            w.Write(new byte[samples * 2]);
            // Loop start 0 and a loop length of every sample, then the duration in ms.
            w.Write(0);
            w.Write(samples);
            w.Write(durationMs);
        }

        #endregion

        #region Box font

        /// <summary>
        /// The order fixes the reader indices WriteBoxFont writes. Index 1, SpriteFontReader, reads
        /// the root object.
        /// </summary>
        static readonly string[] FontReaders =
        {
            "SpriteFontReader", "Texture2DReader",
            "ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]", "RectangleReader",
            "ListReader`1[[System.Char, System.Private.CoreLib]]", "CharReader",
            "ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]", "Vector3Reader"
        };

        const char FirstChar = ' ', LastChar = '~';
        const int GlyphWidth = 8, GlyphHeight = 12, LineSpacing = 16, Columns = 16;

        /// <summary>
        /// SpriteFont of the printable ASCII characters, each a white box (the space an empty one) on a 16-column
        /// sheet, advancing 10 pixels a character; '?' stands in for any other character.
        /// </summary>
        static void WriteBoxFont(BinaryWriter w)
        {
            // ' ' to '~' is 95 characters, so rows = (95 + 15) / 16 = 6 and the sheet is 128 x 72
            // pixels.
            int count = LastChar - FirstChar + 1;
            int rows = (count + Columns - 1) / Columns;
            int width = Columns * GlyphWidth;
            byte[] pixels = Blank(width * rows * GlyphHeight * 4);
            for (int y = 0; y < GlyphHeight; y++)
            {
                // Clears the first cell, the space, to transparent black. Each y clears one row of
                // that cell: 8 pixels * 4 bytes.
                Array.Clear(pixels, y * width * 4, GlyphWidth * 4);
            }

            // These 7-bit values are 1-based indices into FontReaders: 2 is Texture2D, 3
            // List<Rectangle>, 5 List<char> and 7 List<Vector3>. Reordering FontReaders breaks
            // them.
            w.Write7BitEncodedInt(2);
            WriteTexture(w, width, rows * GlyphHeight, pixels);
            w.Write7BitEncodedInt(3);
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                WriteRectangle(w, i % Columns * GlyphWidth, i / Columns * GlyphHeight, GlyphWidth, GlyphHeight);
            }
            w.Write7BitEncodedInt(3);
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                // Cropping: each 12-pixel box is drawn (16 - 12) / 2 = 2 pixels down in a 10 x 16
                // cell.
                WriteRectangle(w, 0, (LineSpacing - GlyphHeight) / 2, GlyphWidth + 2, LineSpacing);
            }
            w.Write7BitEncodedInt(5);
            w.Write(count);
            for (char c = FirstChar; c <= LastChar; c++)
            {
                w.Write(c);
            }
            // Line spacing 16, then 0 spacing between characters.
            w.Write(LineSpacing);
            w.Write(0f);
            w.Write7BitEncodedInt(7);
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                // Kerning per character is 1 before, 8 wide and 1 after, which gives the 10-pixel
                // advance.
                w.Write(1f);
                w.Write((float)GlyphWidth);
                w.Write(1f);
            }
            // A default character is present, '?'.
            w.Write(true);
            w.Write('?');
        }

        static void WriteRectangle(BinaryWriter w, int x, int y, int width, int height)
        {
            w.Write(x);
            w.Write(y);
            w.Write(width);
            w.Write(height);
        }

        #endregion
    }
}
