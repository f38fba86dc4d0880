using System;
using System.IO;
using System.IO.Compression;
using System.Web;

namespace Mirara.Utilities
{
    /// <summary>
    /// Paths as the web application passes them ("~/files/x", "/files/x", "files\x"): through the web server
    /// when there is a request, else from the application's folder. A path beginning with "\" is where its callers
    /// write it, the program's folder joined with the path as given.
    /// </summary>
    internal static class AppPath
    {
        public static string Map(string path)
        {
            if (Path.IsPathRooted(path) && (File.Exists(path) || Directory.Exists(path)))
            {
                return path;
            }
            if (path.StartsWith("\\"))
            {
                return AppDomain.CurrentDomain.BaseDirectory + path;
            }
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Server.MapPath(path);
            }
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~').Replace('\\', '/').TrimStart('/'));
        }
    }

    public class GZipHelper
    {
        /// <summary>
        /// Zips a folder into the file destinationFile, replacing it.
        /// </summary>
        public static void ZipFile(string sourceFile, string destinationFile)
        {
            string destination = AppPath.Map(destinationFile);
            File.Delete(destination);
            System.IO.Compression.ZipFile.CreateFromDirectory(AppPath.Map(sourceFile), destination);
        }
    }

    public class DirFileHelper
    {
        /// <summary>
        /// Deletes a folder and all it holds.
        /// </summary>
        public static void DeleteDirectory(string dir)
        {
            string path = AppPath.Map(dir);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }

    public class FileDownHelper
    {
        /// <summary>
        /// Sends a file to the browser of the current request as an attachment.
        /// </summary>
        public static void DownLoad(string FileName)
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                throw new InvalidOperationException("A download needs a web request.");
            }
            FileInfo file = new FileInfo(AppPath.Map(FileName));
            context.Response.Clear();
            context.Response.ContentType = "application/octet-stream";
            context.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(file.Name));
            context.Response.AddHeader("Content-Length", file.Length.ToString());
            context.Response.WriteFile(file.FullName);
            context.Response.Flush();
            context.Response.End();
        }
    }
}
