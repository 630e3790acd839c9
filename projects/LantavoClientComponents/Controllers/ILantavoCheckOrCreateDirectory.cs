/*
 * Contract with one method that maps a path string to a DirectoryInfo.
 */
using System;
using System.IO;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoCheckOrCreateDirectory
    {
        DirectoryInfo CheckOrCreateDirectory(String path);
    }
}
