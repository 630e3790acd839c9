/*
 * Builds Lantavo file and directory wrappers from path strings, rejecting null paths first, and
 * passes the removable-device check to LantavoNewTools.
 */
using System;
using System.CodeDom.Compiler;
using System.Security.Cryptography;

namespace De.DorraRo.FileSystem
{
    public class LantavoFileSystemFactory : ILantavoFileSystemFactory
    {
        
        public ILantavoDirectoryInfo CreateDirectoryInfo(string directoryPath)
        {
            if (directoryPath == null) throw new ArgumentNullException("directoryPath");


            return new LantavoDirectoryInfo(directoryPath);
        }

        public ILantavoFileInfo CreateFileInfo(string fileName)
        {
            // Null is rejected here, before LantavoFileInfo's own check and its exception
            // conversion run.
            if (fileName == null) throw new ArgumentNullException("fileName");

            return new LantavoFileInfo(fileName);
        }

        public bool IsOnRemovableDevice(string filePath)
        {
            return LantavoNewTools.IsOnRemovableDevice(filePath);
        }
    }
}
