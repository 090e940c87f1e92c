using System.Configuration;

namespace ReportEngine.Properties
{
    public class Settings : ApplicationSettingsBase
    {
        private static Settings m_Value;
        public static Settings Value
        {
            get
            {
                if (m_Value == null)
                {
                    lock (m_SyncObject)
                    {
                        if (m_Value == null)
                        {
                            m_Value = new Settings();
                        }
                    }
                }
                return m_Value;
            }
        }

        public Settings()
        {
        }

        private static object m_SyncObject = new object();
    }
}
