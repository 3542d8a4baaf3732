using System;
using System.Reflection;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 版本信息
    /// </summary>
    public class tbAssemblyInfo
    {
        /// <summary>
        /// GetEntryAssembly can be null, for example when the code is hosted from unmanaged code.
        /// </summary>
        private static Assembly m_Assemble = Assembly.GetEntryAssembly();
        private static Version m_Version;

        static tbAssemblyInfo()
        {
            if (m_Assemble == null)
            {
                // This is a fallback; GetCallingAssembly here refers to whichever assembly
                // triggered the static constructor.
                m_Assemble = Assembly.GetCallingAssembly();
            }

            // The version is read once and cached for the life of the process.
            m_Version = m_Assemble.GetName().Version;
        }

        public static Version Version
        {
            get { return tbAssemblyInfo.m_Version; }
        }
    }
}
