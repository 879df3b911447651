/*
 * Reads and edits this application's own config file and the machine-wide Windows Run registry
 * key, which holds programs started at logon. SaveAppSetting rewrites one appSettings entry in
 * place. The other four methods each open the Run key under HKEY_LOCAL_MACHINE on their own, so no
 * state is shared between calls. IsExistKey and DeleteKey match value names case-insensitively.
 * ReadKey and WriteKey turn any exception into a "0" or false result instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Xml;

namespace EvnoLin.Common
{
    public static class ConfigHelper
    {
        /// <summary>
        /// 修改配置文件
        /// </summary>
        public static void SaveAppSetting(string key, string value)
        {
            XmlDocument doc = new XmlDocument();
            // The "?" placeholder is replaced by the key, so key "Port" selects
            // /configuration/appSettings/add[@key='Port'].
            string path = "/configuration/appSettings/add[@key='?']";
            doc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            XmlNode node = doc.SelectSingleNode(path.Replace("?", key));

            // An absent key is ignored: nothing is added and the file is not rewritten, so only
            // existing entries can be changed.
            if (node != null)
            {
                node.Attributes["value"].InnerText = value;
                doc.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);                        
            }
        }

        /// <summary>
        /// 检查要启动的Key是否存在
        /// </summary>
        public static bool IsExistKey(string keyName)
        {
            bool _exist = false;
            RegistryKey local = Registry.LocalMachine;
            using (RegistryKey aim = local.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                foreach (string s in aim.GetValueNames())
                {
                    // Both names are upper-cased before comparing, so "myapp" matches a value
                    // named "MyApp".
                    if (s.ToUpper() == keyName.ToUpper())
                    {
                        _exist = true;
                        return _exist;
                    }
                }
            }
            return _exist;
        }

        /// <summary>
        /// 读取开机自动运行程序注册表的指定项返回注册表值
        /// </summary>
        /// <param name="KeyName">指定关键字</param>        
        public static string ReadKey(string keyName)
        {
            RegistryKey local = Microsoft.Win32.Registry.LocalMachine;
            using (RegistryKey run = local.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                try
                {
                    // A missing value yields the default "0"; a value that is not a string makes
                    // the cast throw, which the catch also turns into "0".
                    string s = (string) run.GetValue(keyName, "0");
                    local.Close();
                    return s.ToString();
                }
                catch
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// 添加启动项
        /// </summary>      
        public static bool WriteKey(string keyName, string keyValue)
        {
            RegistryKey local = Microsoft.Win32.Registry.LocalMachine;
            // CreateSubKey opens the key writable and creates it if missing; any failure to write
            // returns false.
            using (RegistryKey run = local.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                try
                {
                    run.SetValue(keyName, keyValue);
                    local.Close();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除制定的启动项，如果不存在则不做任何操作
        /// </summary>
        /// <param name="KeyName">制定的启动项</param>
        public static void DeleteKey(string keyName)
        {
            RegistryKey local = Microsoft.Win32.Registry.LocalMachine;
            // The second argument opens the key writable, which DeleteValue needs.
            using (RegistryKey run = local.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run",true))
            {
                if (run == null)
                {
                    return;
                }
                string[] runs = run.GetValueNames();
                foreach (string s in runs)
                {
                    // Every value whose name matches case-insensitively is deleted, not just the
                    // first.
                    if (s.ToUpper() == keyName.ToUpper())
                    {
                        run.DeleteValue(s, false);
                    }
                }
            }
        }
    }
}
