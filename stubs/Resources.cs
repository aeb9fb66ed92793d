// Stand-in for the maker's resource library: languages come from resource sources, and the strings of
// a consumer are read from the XML file its source hands out for the current language
// (<Resources><String Name="Type.Value">text</String></Resources>).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Resources
{
    using Log = DRAVEVIO.Robotics.Paint.Logging.Log;

    public abstract class ResourcesSource
    {
        public abstract IList<Language> GetLanguages();

        public abstract Stream GetResourceStream(string assembly, Language language);
    }

    public class Language
    {
        #region member-variables
        private readonly ResourcesSource m_Source;
        private readonly string m_ID;
        private readonly string m_FontName;
        #endregion

        public Language(ResourcesSource source, string id, string name, string fontName, string image)
        {
            m_Source = source;
            m_ID = id;
            m_FontName = fontName;
        }

        public ResourcesSource Source { get { return m_Source; } }
        public string ID { get { return m_ID; } }
        public string FontName { get { return m_FontName; } }
    }

    /// <summary>
    /// The strings of one consumer in the current language.
    /// </summary>
    public class Resources
    {
        private readonly string m_Key;
        private Dictionary<string, string> m_Strings = new Dictionary<string, string>();

        internal Resources(string key)
        {
            m_Key = key;
        }

        internal void Load(Language language)
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            try
            {
                if (language != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    using (Stream stream = language.Source.GetResourceStream(m_Key, language))
                    {
                        doc.Load(stream);
                    }
                    foreach (XmlElement o in doc.SelectNodes("/Resources/String"))
                    {
                        strings[o.GetAttribute("Name")] = o.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            m_Strings = strings;
        }

        /// <summary>
        /// A value without text gives its own name.
        /// </summary>
        public string GetString(Enum value)
        {
            string text;
            if (m_Strings.TryGetValue(value.GetType().Name + "." + value, out text))
            {
                return text;
            }
            return value.ToString();
        }
    }

    public class ResourceManager
    {
        #region member-variables
        private static readonly ResourceManager m_Instance = new ResourceManager();
        private readonly List<ResourcesSource> m_Sources = new List<ResourcesSource>();
        private readonly Dictionary<string, Resources> m_Loaded = new Dictionary<string, Resources>();
        private Language m_Language;
        #endregion

        public static ResourceManager Instance
        {
            get { return m_Instance; }
        }

        public void AddResourceSource(ResourcesSource source)
        {
            m_Sources.Add(source);
        }

        public IList<Language> Languages
        {
            get
            {
                List<Language> result = new List<Language>();
                foreach (ResourcesSource o in m_Sources)
                {
                    result.AddRange(o.GetLanguages());
                }
                return result.AsReadOnly();
            }
        }

        public Language Language
        {
            get { return m_Language; }
            set { m_Language = value; }
        }

        /// <summary>
        /// The current language's font; null when the language names none.
        /// </summary>
        public Font Font
        {
            get
            {
                if (m_Language == null || string.IsNullOrEmpty(m_Language.FontName))
                {
                    return null;
                }
                return new Font(m_Language.FontName, 8.25f);
            }
        }

        /// <summary>
        /// Reads every consumer's resources again in the current language.
        /// </summary>
        public void ReloadResources()
        {
            lock (m_Loaded)
            {
                foreach (Resources o in m_Loaded.Values)
                {
                    o.Load(m_Language);
                }
            }
        }

        /// <summary>
        /// A string consumer names its resources itself; any other consumer is known by its
        /// assembly's name.
        /// </summary>
        public Resources LoadResources(object consumer)
        {
            string key = consumer as string;
            if (key == null)
            {
                key = consumer.GetType().Assembly.GetName().Name;
            }
            lock (m_Loaded)
            {
                Resources resources;
                if (!m_Loaded.TryGetValue(key, out resources))
                {
                    resources = new Resources(key);
                    resources.Load(m_Language);
                    m_Loaded.Add(key, resources);
                }
                return resources;
            }
        }
    }
}
