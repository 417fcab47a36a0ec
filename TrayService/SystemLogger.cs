/*
 * Appends one line per exception to TrayService.log, giving local time, place, type name and
 * message. Any write failure is swallowed, so logging never throws out of a caller's catch block.
 */
using System;
using System.IO;

namespace TrustStampLib
{
    public static class SystemLogger
    {
        //写入日志文件(程序目录下的TrayService.log)
        public static void Log(string place, Exception ex)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrayService.log");
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + place + " " + ex.GetType().Name + ": " + ex.Message;
                File.AppendAllText(path, line + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
