/*
 * Creates a tmp folder two levels above the assembly's own folder and hands out unique paths
 * inside it; init must run before GetTempFileName.
 */
using System;

namespace evvetra
{
    public static class temp
    {
        static string tmp_path;
        public static void init()
        {
            // For C:\app\bin\Debug\evvetra.exe this gives C:\app\bin\Debug, then C:\app\bin, then
            // C:\app.
            tmp_path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            tmp_path = System.IO.Path.GetDirectoryName(tmp_path);
            tmp_path = System.IO.Path.GetDirectoryName(tmp_path);

            tmp_path = System.IO.Path.Combine(tmp_path, "tmp");

            if (!System.IO.Directory.Exists(tmp_path))
            {
                System.IO.Directory.CreateDirectory(tmp_path);
            }
        }

        public static string GetTempFileName()
        {
            return System.IO.Path.Combine(tmp_path, Guid.NewGuid().ToString());
        }
    }
}
