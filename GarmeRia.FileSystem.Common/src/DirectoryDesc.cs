/*
 * Immutable pair of a key and a path, both fixed by the constructor.
 */
namespace GarmeRia.FileSystem.Common
{
    public class DirectoryDesc
    {
        public DirectoryDesc(string key, string path)
        {
            Key = key;
            Path = path;
        }

        public string Key { get; }
        public string Path { get; }
    }
}
