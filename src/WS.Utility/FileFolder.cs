/*
 * Two independent directory-tree helpers that share no state. One resets the attributes of a
 * folder and everything under it to Normal, which clears flags such as ReadOnly and Hidden. The
 * other writes every file under a folder into a new zip archive with SharpZipLib, keeping entry
 * paths relative to that folder.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace WS.Utility
{
    /// <summary>
    /// 文件夹操作
    /// </summary>
    public static class FileFolder
    {
        /// <summary>
        /// 将文件夹及其下所有文件夹、文件的属性设为正常
        /// </summary>
        public static void SetDirAttrNormal(string pDirPath)
        {
            // If the folder is missing, setting its attributes or listing its contents throws
            // DirectoryNotFoundException.
            DirectoryInfo dir = new DirectoryInfo(pDirPath);
            dir.Attributes = FileAttributes.Normal;
            // AllDirectories already walks the whole tree, so one flat loop covers every nested
            // file.
            foreach (FileInfo file in dir.GetFiles("*", SearchOption.AllDirectories))
            {
                file.Attributes = FileAttributes.Normal;
            }
            foreach (DirectoryInfo sub in dir.GetDirectories("*", SearchOption.AllDirectories))
            {
                sub.Attributes = FileAttributes.Normal;
            }
        }

        /// <summary>
        /// 压缩文件夹(含子文件夹)为zip文件
        /// </summary>
        /// <param name="pDirPath">要压缩的文件夹</param>
        /// <param name="pZipFile">生成的zip文件</param>
        /// <param name="pLevel">压缩级别(0-9)</param>
        /// <param name="pBlockSize">读写缓冲区大小</param>
        public static void CompressDirectory(string pDirPath, string pZipFile, int pLevel, int pBlockSize)
        {
            // Gives a full path with exactly one trailing separator, so Substring(root.Length)
            // cuts each file down to its relative path. For example, root /srv/out/ and file
            // /srv/out/a/b.txt give the entry a/b.txt.
            string root = Path.GetFullPath(pDirPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // One buffer is reused for every file. A size of 0 makes each Read return 0, which
            // leaves every entry empty.
            byte[] buffer = new byte[pBlockSize];
            // The zip file is created or overwritten first. Disposing the zip stream at the end of
            // the using block writes the archive's central directory.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(pZipFile)))
            {
                zip.SetLevel(pLevel);
                // Only files are listed, so an empty subfolder leaves no entry.
                foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    // Zip entry names use '/' as the separator, hence the Replace on Windows
                    // paths.
                    zip.PutNextEntry(new ZipEntry(file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/')));
                    using (FileStream fs = File.OpenRead(file))
                    {
                        int count;
                        while ((count = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            zip.Write(buffer, 0, count);
                        }
                    }
                }
            }
        }
    }
}
