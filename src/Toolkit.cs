/*
 * Static helpers: a daily file logger, COM-port name parsing, byte filtering, INI access through
 * the Win32 profile-string functions and a whole-day difference between dates. The only state they
 * share is the log directory captured when the class is first used. All but byteCut catch their
 * own exceptions and turn them into a fallback return value or console output instead of
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace LockDll
{
    class Toolkit
    {
        /// <summary>
        /// kernel32 profile-string functions behind ReadIniData and WriteIniData; they read and
        /// write key=value pairs under bracketed section headings.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Log files live under the process working directory at the moment this class is first
        /// used.
        /// </summary>
        private static string workingDirectory = System.Environment.CurrentDirectory; 

        //写日志
        public static void WriteLog(string msg)
        {
            // Each call opens, appends one line and closes the file, and the file name comes from
            // today's date, so a new log file starts each day.
            StreamWriter sw = null;
            try
            {
                // The log folder is created on first use, so logging works in a fresh working
                // directory.
                if (!Directory.Exists(workingDirectory + "/log/")) { Directory.CreateDirectory(workingDirectory + "/log/"); }
                if (!File.Exists(workingDirectory + "/log/" + DateTime.Today.ToString("yyyyMMdd") + ".log"))
                {
                    FileStream fs1 = File.Create(workingDirectory + "/log/" + DateTime.Today.ToString("yyyyMMdd") + ".log");
                    fs1.Flush(); fs1.Dispose(); fs1.Close();
                }
                sw = File.AppendText(workingDirectory + "/log/" + DateTime.Today.ToString("yyyyMMdd") + ".log");
                sw.WriteLine("{0} {1}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:fff"), msg);
                sw.Flush();
                sw.Dispose();
                sw.Close();
            }
            catch (Exception ex)
            {
                // Logging failures never reach the caller; they only go to the console.
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Closing again after Dispose is harmless, since a disposed StreamWriter ignores
                // further Close calls.
                if (sw != null) sw.Close();
            }
        }
        //转换打开端口编号
        public static int GetComPortID(string COM)
        {
            // Matching ignores case and surrounding spaces, e.g. " com3 " gives 3; USB and any
            // unrecognized name both give 0, and -1 arises only when COM is null and ToUpper
            // throws.
            try
            {
                switch (COM.ToUpper().Trim())
                {
                    case "COM1":
                        return 1;
                    case "COM2":
                        return 2;
                    case "COM3":
                        return 3;
                    case "COM4":
                        return 4;
                    case "COM5":
                        return 5;
                    case "COM6":
                        return 6;
                    case "COM7":
                        return 7;
                    case "COM8":
                        return 8;
                    case "COM9":
                        return 9;
                    case "COM10":
                        return 10;
                    case "COM11":
                        return 11;
                    case "COM12":
                        return 12;
                    case "COM13":
                        return 13;
                    case "COM14":
                        return 14;
                    case "COM15":
                        return 15;
                    case "COM16":
                        return 16;
                    case "USB":
                        return 0;
                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取端口值异常：" + ex.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Returns a new array without any byte equal to cut, leaving the input unchanged; a null
        /// array throws, as there is no catch here.
        /// </summary>
        public static byte[] byteCut(byte[] b, byte cut)
        {
            List<byte> temp = new List<byte>();
            temp.AddRange(b);
            // Walking backward keeps RemoveAt from shifting unchecked elements, e.g. {1,0,2,0}
            // with cut 0 yields {1,2}.
            for (int i = temp.Count - 1; i >= 0; i--)
            {
                if (temp[i] == cut) temp.RemoveAt(i);
            }
            byte[] c = new byte[temp.Count];
            for (int i = 0; i < temp.Count; i++)
            {
                c[i] = temp[i];
            }
            return c;
        }

        //获取特定INI文件中的一个段（Section）的键（key）值
        public static string ReadIniData(string Section, string Key, string NoText, string iniFilePath)
        {
            try
            {
                // A missing file gives String.Empty, while a missing key in an existing file gives
                // NoText, which the API copies as the default; values are cut to fit the
                // 1024-character buffer, and an exception returns its own text.
                if (File.Exists(iniFilePath))
                {
                    StringBuilder temp = new StringBuilder(1024);
                    GetPrivateProfileString(Section, Key, NoText, temp, 1024, iniFilePath);
                    return temp.ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        //修改或添加一个INI文件中的一个段（Section）的键（key）值
        public static Boolean WriteIniData(string Section, string Key, string Value, string iniFilePath)
        {
            try
            {
                // Writing is refused unless the file already exists; a zero result from the API is
                // reported as false.
                if (File.Exists(iniFilePath))
                {
                    long OpStation = WritePrivateProfileString(Section, Key, Value, iniFilePath);

                    if (OpStation == 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        public static int DateDiffInt(DateTime EndTime, DateTime StartTime)
        {
            try
            {
                // Both dates become tick spans and Duration makes the gap absolute, so argument
                // order does not matter; Days truncates, so dates 36 hours apart give 1.
                TimeSpan TimeSpan1 = new TimeSpan(EndTime.Ticks);
                TimeSpan TimeSpan2 = new TimeSpan(StartTime.Ticks);
                TimeSpan ts = TimeSpan1.Subtract(TimeSpan2).Duration();
                return ts.Days;
            }
            catch
            {
                return 0;
            }
        }
    }
}
