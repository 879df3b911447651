/*
 * Offers simple file utilities: appending text, reading a file as a list of lines or as one
 * string, and collecting files under a directory tree. Each method treats a missing file or
 * directory as empty input rather than an error. The two directory walks call themselves on every
 * subdirectory and merge each child's results into their own list. Any exception inside a walk is
 * swallowed, so a directory that cannot be read adds nothing instead of stopping the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace EvnoLin.Common
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public class FileHelper
    {
        #region 创建文件
        /// <summary>
        /// 创建文件
        /// </summary>
        public static void CreateFile(string SavePath, string Content)
        {
            StreamWriter sw;
            // An existing file is appended to and a missing one is created, so repeated calls
            // accumulate lines; the parent directory must already exist.
            if (File.Exists(SavePath))
            {
                sw = File.AppendText(SavePath);
            }
            else
            {
                sw = File.CreateText(SavePath);
            }
            // WriteLine adds a line terminator after Content, so each call writes exactly one
            // complete line.
            sw.WriteLine(Content);
            sw.Flush();
            sw.Close();
        }
        #endregion

        #region 读取文件内容到ArrayList
        /// <summary>
        /// 读取文件内容到ArrayList
        /// </summary>
        /// <param name="Path">文件路径</param>
        /// <returns>返回含有数据的ArrayList</returns>
        public static ArrayList ReadFileToList(string Path)
        {
            ArrayList ls = new ArrayList();
            // A missing file gives an empty list, not null or an exception.
            if (File.Exists(Path))
            {
                using (StreamReader sr = new StreamReader(Path))
                {
                    string Line;
                    // ReadLine drops the line terminators, so each element is one line of text
                    // without its newline.
                    while ((Line = sr.ReadLine()) != null)
                    {
                        ls.Add(Line);
                    }
                }
            }
            return ls;
        }
        #endregion

        #region 读取文件内容到字符串变量
        /// <summary>
        /// 读取文件内容到字符串变量
        /// </summary>
        /// <param name="Path">文件路径</param>
        /// <returns>返回文件内容</returns>
        public static string ReadFileToString(string Path)
        {
            string str = "";
            // A missing file returns "", which looks the same as an existing empty file.
            if (File.Exists(Path))
            {
                using (StreamReader sr = new StreamReader(Path))
                {
                    str = sr.ReadToEnd();
                }
            }
            return str;
        }
        #endregion

        #region 获取目录下所有文件(包括子文件夹)
        /// <summary>
        /// 获取目录下所有文件(包括子文件夹)
        /// </summary>
        public static List<FileInfo> GetFileListUnderDirectory(string strDirectory)
        {
            List<FileInfo> list = new List<FileInfo>();
            if (Directory.Exists(strDirectory))
            {
                // The catch covers the whole walk of this directory, so a failure keeps any files
                // already added and skips the rest; a failing subdirectory returns its own partial
                // list, because its call has its own catch.
                try
                {
                    DirectoryInfo _dir = new DirectoryInfo(strDirectory);
                    FileInfo[] fileInfos = _dir.GetFiles();
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        list.Add(fileInfo);
                    }

                    DirectoryInfo[] dirInfos = _dir.GetDirectories();
                    foreach (DirectoryInfo dirInfo in dirInfos)
                    {
                        // Depth-first recursion: files in this directory come first, then each
                        // subdirectory's whole subtree in turn.
                        List<FileInfo> dirList = GetFileListUnderDirectory(dirInfo.FullName);
                        foreach (FileInfo fileInfo in dirList)
                        {
                            list.Add(fileInfo);
                        }
                    }
                }
                catch
                { }
            }
            return list;
        }
        #endregion

        #region 获取目录下所有指定扩展名的文件(包括子文件夹)
        /// <summary>
        /// 获取目录下所有指定扩展名的文件(包括子文件夹)
        /// </summary>
        public static List<FileInfo> GetFileListUnderDirectory(string strDirectory, string strExtension)
        {
            List<FileInfo> list = new List<FileInfo>();
            if (Directory.Exists(strDirectory))
            {
                try
                {
                    DirectoryInfo _dir = new DirectoryInfo(strDirectory);
                    FileInfo[] fileInfos = _dir.GetFiles();
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        // Contains is a substring test on strExtension, so a list such as
                        // ".jpg|.png" matches both; a short extension such as ".jp" also matches,
                        // and strExtension must be lower-case because only the file's extension is
                        // lowered.
                        if (fileInfo.Extension != "" && strExtension.Contains(fileInfo.Extension.ToLower()))
                        {
                            list.Add(fileInfo);
                        }
                    }

                    DirectoryInfo[] dirInfos = _dir.GetDirectories();
                    foreach (DirectoryInfo dirInfo in dirInfos)
                    {
                        List<FileInfo> dirList = GetFileListUnderDirectory(dirInfo.FullName, strExtension);
                        foreach (FileInfo fileInfo in dirList)
                        {
                            if (strExtension.Contains(fileInfo.Extension.ToLower()))
                            {
                                list.Add(fileInfo);
                            }
                        }
                    }
                }
                catch
                { }
            }
            return list;
        }
        #endregion
    }
}
