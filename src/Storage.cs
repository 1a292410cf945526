/*
 * Keeps settings in config.txt under the persistent data path; each read parses the whole file
 * again, and each write reads it, changes one key and rewrites every line.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

// Settings kept across runs, one "key=value" a line.
public static class Storage
{
    static string FilePath
    {
        get { return Utils.GetWritablePath() + "/config.txt"; }
    }

    static Dictionary<string, string> Load()
    {
        Dictionary<string, string> config = new Dictionary<string, string>();
        if (File.Exists(FilePath))
        {
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int i = line.IndexOf('=');
                // Lines with no '=' or with '=' first are skipped; the value is everything after
                // the first '=', so a=b=c gives key a and value b=c.
                if (i > 0)
                    config[line.Substring(0, i)] = line.Substring(i + 1);
            }
        }
        return config;
    }

    public static string ReadConfig(string key, string defaultValue)
    {
        string value;
        return Load().TryGetValue(key, out value) ? value : defaultValue;
    }

    public static void WriteConfig(string key, string value)
    {
        Dictionary<string, string> config = Load();
        config[key] = value;
        File.WriteAllLines(FilePath, config.Select(pair => pair.Key + "=" + pair.Value));
    }
}
