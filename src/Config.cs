using System;
using System.IO;
using System.Xml.Serialization;

namespace SydeTix
{
    /// <summary>
    /// Настройки программы (config.xml в папке программы)
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Папка программы, с разделителем в конце
        /// </summary>
        public static string Path;

        private static Config instance;

        public static Config Instance
        {
            get
            {
                if (instance == null)
                {
                    using (FileStream stream = File.OpenRead(Path + "config.xml"))
                    {
                        instance = (Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
                    }
                }
                return instance;
            }
        }

        public string HomePage { get; set; }
        public string SearchPage { get; set; }
        public string EmailPage { get; set; }
        public string ErrorPage { get; set; }
        /// <summary>
        /// Файл оболочки относительно папки программы
        /// </summary>
        public string Skin { get; set; }
        /// <summary>
        /// Минуты без нажатий до возврата на домашнюю страницу, 0 - не возвращаться
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// Сайты через ';'
        /// </summary>
        public string AllowedSites { get; set; }
        public string DeniedSites { get; set; }

        public string GetHomePage()
        {
            return GetPage(HomePage);
        }

        public string GetSearchPage()
        {
            return GetPage(SearchPage);
        }

        public string GetEmailPage()
        {
            return GetPage(EmailPage);
        }

        public string GetErrorPage()
        {
            return GetPage(ErrorPage);
        }

        /// <summary>
        /// Полный путь к файлу оболочки
        /// </summary>
        public string GetSkinPath()
        {
            return Path + Skin;
        }

        // Абсолютный адрес остается как есть, иначе это файл в папке программы
        private static string GetPage(string page)
        {
            Uri uri;
            if (Uri.TryCreate(page, UriKind.Absolute, out uri))
                return page;
            return new Uri(Path + page).AbsoluteUri;
        }

        public static Config GetClone()
        {
            return (Config)Instance.MemberwiseClone();
        }

        public static void NewConfig(Config config)
        {
            instance = config;
        }

        public void Save()
        {
            using (FileStream stream = File.Create(Path + "config.xml"))
            {
                new XmlSerializer(typeof(Config)).Serialize(stream, this);
            }
        }
    }
}
