/*
 * Static wrapper over the application's isolated storage settings. Each change is saved at once,
 * and lookups of absent keys return null instead of throwing.
 */
using System;
using System.IO.IsolatedStorage;

namespace IxvaBex.Utilities
{
    public static class UserData
    {
        private static IsolatedStorageSettings m_userSettings = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>
        /// The indexer handles keys that already exist, because Add would throw on a duplicate key.
        /// </summary>
        public static void UpdateOrAdd(string szKey, object objValue)
        {
            if (m_userSettings.Contains(szKey))
            {
                m_userSettings[szKey] = objValue;
            }
            else
            {
                m_userSettings.Add(szKey, objValue);
            }
            m_userSettings.Save();
        }

        public static object GetData(string szKey)
        {
            if (m_userSettings.Contains(szKey))
            {
                return m_userSettings[szKey];
            }
            
            return null;
        }

        public static bool Remove(string szKey)
        {
            // This is false when the key was absent, but Save still runs either way.
            var response = m_userSettings.Remove(szKey);
            m_userSettings.Save();
            return response;
        }

        public static void RemoveAll()
        {
            m_userSettings.Clear();
            m_userSettings.Save();
        }
    }
}
