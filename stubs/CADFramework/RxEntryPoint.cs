// Replacement for the CADFramework library's entry point: the plug-in's start, its settings file and its
// language table.
using Gssoft.Gscad.Runtime;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Serialization;

namespace CADFramework
{
    public enum ApplicationSoftID
    {
        GSCAD
    }

    /// <summary>
    /// Settings kept as XML in the user's application data, in a folder named after the plug-in's
    /// assembly.
    /// </summary>
    public abstract class LocalSetting
    {
        private string m_szPath;

        public abstract void SetDefault();

        public void SaveToXml()
        {
            StringExtensions.EnsurePathExist(m_szPath, true);
            using (var sw = new StreamWriter(m_szPath))
            {
                new XmlSerializer(GetType()).Serialize(sw, this);
            }
        }

        internal static T Load<T>(string szPath) where T : LocalSetting, new()
        {
            T setting = null;
            try
            {
                using (var sr = new StreamReader(szPath))
                {
                    setting = (T)new XmlSerializer(typeof(T)).Deserialize(sr);
                }
            }
            catch (Exception)
            {
                setting = new T();
                setting.SetDefault();
            }
            setting.m_szPath = szPath;
            return setting;
        }
    }

    /// <summary>
    /// TransTable holds the current UI language's texts, read from Language\&lt;culture&gt;.xaml
    /// beside the plug-in; it is empty where there is no such file.
    /// </summary>
    public class LanguageSetting
    {
        public ResourceDictionary TransTable { get; } = new ResourceDictionary();

        internal static LanguageSetting Current { get; private set; } = new LanguageSetting();

        internal static IDictionary Load(Assembly plugin)
        {
            Current = new LanguageSetting();
            string szPath = Path.Combine(Path.GetDirectoryName(plugin.Location), "Language",
                CultureInfo.CurrentUICulture.Name + ".xaml");
            if (File.Exists(szPath))
            {
                using (var fs = File.OpenRead(szPath))
                {
                    Current.TransTable.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(fs));
                }
            }
            return Current.TransTable;
        }
    }

    public abstract class RxEntryPoint<T> : IExtensionApplication where T : LocalSetting, new()
    {
        /// <summary>
        /// Typed as IDictionary so that L needs no WPF type to run.
        /// </summary>
        private static IDictionary m_TransTable;

        public static T localSetting { get; private set; }

        public static LanguageSetting lanSetting => LanguageSetting.Current;

        public abstract ApplicationSoftID appId();

        public abstract Assembly assembly();

        public virtual void Initialize()
        {
            string szFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                assembly().GetName().Name);
            localSetting = LocalSetting.Load<T>(Path.Combine(szFolder, "LocalSetting.xml"));
            m_TransTable = LanguageSetting.Load(assembly());
        }

        public virtual void Terminate()
        {
        }

        /// <summary>
        /// The language table's text for the key, or the key itself.
        /// </summary>
        public static string L(string szKey)
        {
            return m_TransTable?[szKey] as string ?? szKey;
        }

        /// <summary>
        /// Runs a command body (1 = done, 0 = not); an exception is reported on the CAD console and
        /// goes no further.
        /// </summary>
        protected int RunCommand(Func<int> command)
        {
            try
            {
                return command();
            }
            catch (Exception e)
            {
                CadConsole.WriteLine(e.Message);
                return 0;
            }
        }
    }
}
