/*
 * Keeps settings as an in-memory string dictionary backed by "settings.ini" in the application's
 * isolated storage, one key=value line each, encoded as UTF-8. Read merges the file into the
 * dictionary, Get, Set and the typed helpers work only in memory, and Write replaces the file with
 * every current pair.
 */
using System;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace audiotools {
    public static class Settings {
        private static bool loaded = false;
        private static Dictionary<string, string> kv = new Dictionary<string, string>();

        /// <summary>
        /// With create set, CreateFile replaces any existing file; any exception in either branch
        /// becomes a null return.
        /// </summary>
        private static Stream Open(bool create) {
            try {
                IsolatedStorageFile f = IsolatedStorageFile.GetUserStoreForApplication();
                IsolatedStorageFileStream fs = null;
                if(create) {
                    fs = f.CreateFile("settings.ini");
                } else {
                    fs = f.OpenFile("settings.ini", FileMode.Open);
                }
                return fs;
            } catch {
                return null;
            }
        }

        public static string Get(string n) {
            if(kv.ContainsKey(n)) {
                return kv[n];
            }
            return string.Empty;
        }
        /// <summary>
        /// Missing or non-integer values give 0, so GetBool is true only for the stored string "1".
        /// </summary>
        public static int GetInt(string n) {
            int r = 0;
            int.TryParse(Get(n), out r);
            return r;
        }
        public static bool GetBool(string n) {
            return GetInt(n) == 1;
        }

        public static void Set(string n, string v) {
            kv[n] = v;
        }
        public static void Set(string n, bool b) {
            kv[n] = b ? "1" : "0";
        }

        /// <summary>
        /// Values read from the file overwrite entries with the same key that are already in
        /// memory. A missing or unopenable file leaves the dictionary unchanged.
        /// </summary>
        public static void Read() {
            if(loaded) {
                return;
            }
            Stream fs = Open(false);
            if(fs == null) {
                return;
            }
            using(StreamReader sr = new StreamReader(fs, Encoding.UTF8)) {
                while(!sr.EndOfStream) {
                    string s = sr.ReadLine();
                    if(s == null || s == string.Empty) {
                        continue;
                    }
                    // A line whose value itself contains '=' splits into more than two parts and
                    // is skipped.
                    string[] kvp = s.Split(new char[] { '=' });
                    if(kvp.Length == 2) {
                        kv[kvp[0]] = kvp[1];
                    }
                }
                sr.Close();
            }
        }
        public static void Write() {
            StreamWriter sw = new StreamWriter(Open(true), Encoding.UTF8);
            foreach(string k in kv.Keys) {
                sw.WriteLine(string.Format("{0}={1}", k, kv[k]));
            }
            sw.Flush();
            sw.Close();
        }
        public static string Dump() {
            string R = string.Empty;
            foreach(string k in kv.Keys) {
                R += string.Format("{0}={1}\n", k, kv[k]);
            }
            return R;
        }
    }
}
