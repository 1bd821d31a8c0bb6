/*
 * Keeps a string table with a Czech and an English text per key. The core strings are loaded
 * lazily on the first lookup or registration. Get and Format read the current Language, falling
 * back to the other language and then to the key itself. Setting Language normalises the value and
 * raises Changed only when it actually changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RenewKnife.Core
{
    /// <summary>Двуязычная таблица строк (cs/en).</summary>
    public static class Loc
    {
        private sealed class Entry
        {
            public string Cs;
            public string En;
        }

        private static readonly Dictionary<string, Entry> table = new Dictionary<string, Entry>();
        private static string language = "cs";
        private static bool coreRegistered;

        /// <summary>Вызывается после смены языка.</summary>
        public static event Action Changed;

        public static string Language
        {
            get { return language; }
            set
            {
                // Null or empty means cs; otherwise the value is trimmed and lowercased, and
                // anything but cs or en becomes en, so "CS " gives cs and "de" gives en.
                string v = string.IsNullOrEmpty(value) ? "cs" : value.Trim().ToLowerInvariant();
                if (v != "cs" && v != "en") v = "en";
                if (v == language) return;
                language = v;
                // The handler is copied to a local so it cannot become null between the check and
                // the call.
                var handler = Changed;
                if (handler != null) handler();
            }
        }

        // CoreStrings регистрируется лениво, при первом обращении к таблице.
        private static void EnsureCore()
        {
            if (coreRegistered) return;
            // The flag is set before registering, so a re-entrant EnsureCore call during
            // RegisterAll returns at once instead of looping.
            coreRegistered = true;
            CoreStrings.RegisterAll();
        }

        public static string Get(string key)
        {
            if (key == null) return string.Empty;
            EnsureCore();
            Entry e;
            if (table.TryGetValue(key, out e))
            {
                // Empty text in the active language falls back to the other language and then to
                // the key, so a non-null key never yields null.
                string p = language == "en" ? e.En : e.Cs;
                if (!string.IsNullOrEmpty(p)) return p;
                string h = language == "en" ? e.Cs : e.En;
                if (!string.IsNullOrEmpty(h)) return h;
            }
            return key;
        }

        /// <summary>Строка под конкретный язык независимо от глобального Language.</summary>
        public static string GetIn(string key, string lang)
        {
            if (key == null) return string.Empty;
            EnsureCore();
            Entry e;
            if (table.TryGetValue(key, out e))
            {
                // Unlike Get there is no fallback, and lang is compared as given: anything but
                // exactly "en" reads the Czech text.
                string v = (lang == "en") ? e.En : e.Cs;
                if (!string.IsNullOrEmpty(v)) return v;
            }
            return key;
        }

        public static string Format(string key, params object[] args)
        {
            string tmpl = Get(key);
            if (args == null || args.Length == 0) return tmpl;
            // Invariant culture keeps number formatting the same in both languages; a template
            // whose placeholders don't match the arguments comes back unformatted instead of
            // throwing.
            try { return string.Format(CultureInfo.InvariantCulture, tmpl, args); }
            catch (FormatException) { return tmpl; }
        }

        public static void Register(string key, string cs, string en)
        {
            if (string.IsNullOrEmpty(key)) return;
            // Core strings load first, so a later Register replaces a core entry rather than being
            // overwritten by the lazy load.
            EnsureCore();
            table[key] = new Entry { Cs = cs, En = en };
        }

        public static bool Has(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            EnsureCore();
            // True even when both texts are empty; the overload below checks one language.
            return table.ContainsKey(key);
        }

        /// <summary>Проверка наличия непустой строки под конкретный язык.</summary>
        public static bool Has(string key, string lang)
        {
            if (string.IsNullOrEmpty(key)) return false;
            EnsureCore();
            Entry e;
            if (!table.TryGetValue(key, out e)) return false;
            return !string.IsNullOrEmpty((lang == "en") ? e.En : e.Cs);
        }
    }
}
