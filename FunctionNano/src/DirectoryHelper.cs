using System.Collections.Generic;
using System.IO;

namespace FunctionNano
{
    /// <summary>
    /// Turns a folder into the objects to erase without following reparse points: a folder that
    /// holds a junction or link is split into its files and folders, leaving the links out, so
    /// their targets are not erased.
    /// </summary>
    public static class DirectoryHelper
    {
        public static XmlFileSystemObject[] ResolveDirectoryToXmlFileSystemObjects(DirectoryInfo directory)
        {
            var objects = new List<XmlFileSystemObject>();
            if (!ContainsReparsePoint(directory))
            {
                objects.Add(new XmlFileSystemObject(directory.FullName, XmlFileSystemObjectType.Folder, Helper.GetDirectorySize(directory.FullName)));
                return objects.ToArray();
            }
            foreach (FileInfo file in directory.EnumerateFiles())
            {
                if (!file.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    objects.Add(new XmlFileSystemObject(file.FullName, XmlFileSystemObjectType.File, file.Length));
            }
            foreach (DirectoryInfo sub in directory.EnumerateDirectories())
            {
                if (!sub.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    objects.AddRange(ResolveDirectoryToXmlFileSystemObjects(sub));
            }
            return objects.ToArray();
        }

        private static bool ContainsReparsePoint(DirectoryInfo directory)
        {
            foreach (FileSystemInfo entry in directory.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
            {
                if (entry.Attributes.HasFlag(FileAttributes.ReparsePoint)) return true;
            }
            return false;
        }
    }
}
