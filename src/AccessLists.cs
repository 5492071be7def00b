using System;

namespace SydeTix
{
    /// <summary>
    /// Списки разрешенных и запрещенных сайтов из настроек
    /// </summary>
    public class AccessLists
    {
        public bool Check(Uri url)
        {
            // Свои страницы программы открываются всегда
            if (url.IsFile && url.LocalPath.StartsWith(Config.Path, StringComparison.OrdinalIgnoreCase))
                return true;
            if (Contains(Config.Instance.DeniedSites, url.Host))
                return false;
            return String.IsNullOrEmpty(Config.Instance.AllowedSites) || Contains(Config.Instance.AllowedSites, url.Host);
        }

        // Сайт из списка или его поддомен
        private static bool Contains(string sites, string host)
        {
            foreach (string site in (sites ?? "").Split(';'))
            {
                string s = site.Trim().ToLowerInvariant();
                if (s.Length > 0 && (host == s || host.EndsWith("." + s)))
                    return true;
            }
            return false;
        }
    }
}
