/*
 * Holds the service settings as key=value pairs from ServiceConfig.ini in a static dictionary. The
 * getters read it through Get, and ReLoadConfig and SaveConfigInfo replace it whole. Getters pack
 * several keys into one @@-joined string, so callers read fields by position. Save and restart log
 * their failures and return false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TrustStampLib
{
    public static class AssistUtil
    {
        //配置文件：程序目录下的ServiceConfig.ini，每行一项 键=值
        private static readonly string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceConfig.ini");

        /// <summary>
        /// Must stay below configPath, because static initializers run in textual order; with a
        /// null path the settings would start empty.
        /// </summary>
        private static Dictionary<string, string> config = LoadConfig();

        //读取配置文件
        private static Dictionary<string, string> LoadConfig()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            try
            {
                // A missing or unreadable file throws before any line is added, which gives an
                // empty dictionary and a log entry.
                foreach (string line in File.ReadAllLines(configPath))
                {
                    int index = line.IndexOf('=');
                    // Lines with no '=', or that start with it, are skipped. Only the first '='
                    // splits, so 'a=b=c' gives the value 'b=c', and a repeated key keeps its last
                    // value.
                    if (index > 0)
                    {
                        values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Log("LoadConfig", ex);
            }
            return values;
        }

        //获取配置项，缺少时为空
        private static string Get(string key)
        {
            string value;
            return config.TryGetValue(key, out value) ? value : "";
        }

        //重新加载配置文件
        public static void ReLoadConfig()
        {
            config = LoadConfig();
        }

        //印章配置：是否透明@@透明度@@印章类型@@附加印章@@印章厂家
        public static string GetStampConfig()
        {
            return string.Join("@@", Get("UseAlpha"), Get("Alpha"), Get("StampType"), Get("ExterStamp"), Get("UserType"));
        }

        //字体配置：字体|字号|粗细
        public static string GetFontConfig()
        {
            return Get("FontConfig");
        }

        //时间戳配置：服务地址@@是否启用
        public static string GetTSAConfig()
        {
            return string.Join("@@", Get("TsaUrl"), Get("IsTsa"));
        }

        //保存配置信息
        public static bool SaveConfigInfo(bool use, string alpha, string stampType, string userType, string fontConfig, string tsa, bool isTsa)
        {
            try
            {
                //单机印章+证书CN印章 存为单机印章，附加证书CN印章
                string exterStamp = "None";
                // The combined choice is split on save into StampType=LocalStamp plus
                // ExterStamp=DigitalStamp; every other type gets ExterStamp=None.
                if (stampType == "DigitalLocalStamp")
                {
                    stampType = "LocalStamp";
                    exterStamp = "DigitalStamp";
                }

                // Copying keeps the keys this method does not set, such as RestartCommand.
                Dictionary<string, string> values = new Dictionary<string, string>(config);
                values["UseAlpha"] = use.ToString();
                values["Alpha"] = alpha;
                values["StampType"] = stampType;
                values["ExterStamp"] = exterStamp;
                values["UserType"] = userType;
                values["FontConfig"] = fontConfig;
                values["TsaUrl"] = tsa;
                values["IsTsa"] = isTsa.ToString();
                File.WriteAllLines(configPath, values.Select(pair => pair.Key + "=" + pair.Value));
                // Swapped in only after the write succeeds, so a failed save keeps the old
                // settings in memory.
                config = values;
                return true;
            }
            catch (Exception ex)
            {
                SystemLogger.Log("SaveConfigInfo", ex);
                return false;
            }
        }

        //重启签章服务：运行配置的重启程序，退出码为0即成功
        public static bool RestartService()
        {
            try
            {
                // A rooted RestartCommand such as /bin/false is used as is; a relative one
                // resolves against the program directory.
                string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Get("RestartCommand"));
                using (Process process = Process.Start(new ProcessStartInfo(program) { UseShellExecute = false }))
                {
                    // Blocks until the program exits; a non-zero code becomes an exception, so it
                    // is logged and the method returns false.
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new Exception(program + " exited with " + process.ExitCode);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                SystemLogger.Log("RestartService", ex);
                return false;
            }
        }
    }
}
