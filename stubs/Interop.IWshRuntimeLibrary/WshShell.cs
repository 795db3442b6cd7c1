// Stand-in for IWshRuntimeLibrary (the Windows Script Host object model, a COM library), which no registry here serves: a shell that creates shortcut objects, each saved as a Windows shell link (.lnk) file to its local target, with its working folder and arguments.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>A shortcut to be saved at the given path; nothing is written before Save.</summary>
        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink ?? throw new ArgumentNullException(nameof(pathLink)));
    }

    internal sealed class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName) { FullName = fullName; }

        public string FullName { get; }
        public string TargetPath { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public string Arguments { get; set; } = "";

        /// <summary>Writes the shell link: header, link info holding the target as a local path, working folder and arguments.</summary>
        public void Save()
        {
            using var w = new BinaryWriter(File.Create(FullName));
            const uint hasLinkInfo = 0x2, hasWorkingDir = 0x10, hasArguments = 0x20, isUnicode = 0x80;
            w.Write(0x4C);
            w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
            w.Write(hasLinkInfo | hasWorkingDir | hasArguments | isUnicode);
            w.Write(0x20u); // archive file attribute
            w.Write(new byte[3 * 8 + 4 + 4]); // creation, access and write times, file size, icon index
            w.Write(1u); // show normal
            w.Write(new byte[2 + 2 + 4 + 4]); // hot key and reserved

            var basePath = Encoding.ASCII.GetBytes(TargetPath + "\0");
            const int headerSize = 0x1C, volumeIdSize = 0x11;
            int basePathOffset = headerSize + volumeIdSize;
            w.Write(basePathOffset + basePath.Length + 1);
            w.Write(headerSize);
            w.Write(1u); // volume id and local base path
            w.Write(headerSize);
            w.Write(basePathOffset);
            w.Write(0); // no network link
            w.Write(basePathOffset + basePath.Length);
            w.Write(volumeIdSize);
            w.Write(3u); // fixed drive
            w.Write(0u); // serial number
            w.Write(0x10); // empty volume label follows
            w.Write((byte)0);
            w.Write(basePath);
            w.Write((byte)0); // empty common path suffix

            foreach (var text in new[] { WorkingDirectory, Arguments })
            {
                w.Write((ushort)text.Length);
                w.Write(Encoding.Unicode.GetBytes(text));
            }
            w.Write(0); // no extra data
        }
    }
}
