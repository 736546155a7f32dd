/*
 * Saves and loads raw byte arrays as files in the per-user, per-application isolated storage,
 * under a folder path fixed at construction. SaveConfig creates any missing directory level of
 * that path, then writes the file. LoadConfig reads the whole file back, or throws
 * FileNotFoundException when it is absent. Each call opens and disposes its own store, so the
 * folder path is the only state kept between calls.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;

namespace MisaLio.Client.FileIO
{
    public class ConfigFileManager
    {
        public ConfigFileManager(string folderPath)
        {
            _folderPath = folderPath;
        }

        public void SaveConfig(string fileName, byte[] bytes)
        {
            using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string pathDirectory = _folderPath;
                // The path splits on either slash and is rebuilt one level at a time: "a/b" yields
                // "a\" then "a\b\", and each level that does not exist yet is created.
                var listOfDirectories = pathDirectory.Split('\\', '/');
                string nameOfDirectory = string.Empty;
                foreach (var folderName in listOfDirectories)
                {
                    nameOfDirectory = nameOfDirectory + folderName + '\\';
                    if (!isolatedStorage.DirectoryExists(nameOfDirectory))
                    {
                        isolatedStorage.CreateDirectory(nameOfDirectory);
                    }
                }
                string filePath = Path.Combine(_folderPath, fileName);
                // FileMode.Create replaces any existing file with the new bytes.
                using (BinaryWriter binaryStream = new BinaryWriter(isolatedStorage.OpenFile(filePath, FileMode.Create, FileAccess.Write)))
                    binaryStream.Write(bytes);
            }
        }

        public byte[] LoadConfig(string fileName)
        {
            using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string filePath = Path.Combine(_folderPath, fileName);
                if (isolatedStorage.FileExists(filePath))
                    using (BinaryReader binaryStream = new BinaryReader(isolatedStorage.OpenFile(filePath, FileMode.Open, FileAccess.Read)))
                        return binaryStream.ReadBytes((int)binaryStream.BaseStream.Length);
                else
                    throw new FileNotFoundException();
            }
        }

        private string _folderPath;
    }
}
