using System;
using System.Reflection;

namespace SvnVersion
{
    /// <summary>
    /// По информации из атрибутов сборки извлекаем версию сборки, ревизию и число SVN 
    /// ревизию сборки указывали в атрибуте AssemblyDescriptionAttribute, там же храним флаг 
    /// залиты ли изменения или в сборке используются только закоммиченные изменения
    /// </summary>
    public static class SvnVersion
    {
        /// <summary>
        /// Вычисляем версию и ревизию сборки из атрибутов сборки
        /// </summary>
        /// <returns>Возвращает Version, который содержит версию в формате Major.Minor.Build.Revision.</returns>
        public static Version GetAssemblyVersion()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            return asm.GetName().Version;
        }

        /// <summary>
        /// Splits the assembly description on ';'. Expected layout is "revision;build
        /// date;committed flag", e.g. "1234;2015-01-01;true" gives three parts.
        /// </summary>
        public static string[] GetAssemblyVersionDesc()
        {
            // Throws if the executing assembly has no AssemblyDescriptionAttribute, since the cast
            // result is used without a check.
            AssemblyDescriptionAttribute attrAd = (AssemblyDescriptionAttribute) Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof (AssemblyDescriptionAttribute));
            return attrAd.Description.Split(new char[] {';'});
        }

        public static string Revision
        {
            get
            {
                string ret = "";
                string[] desc = GetAssemblyVersionDesc();
                // Any description that does not split into exactly three parts yields an empty
                // string rather than a partial value.
                if (desc.Length == 3)
                {
                    ret = desc[0];
                }
                return ret;
            }
        }

        public static string BuildDate
        {
            get
            {
                string ret = "";
                string[] desc = GetAssemblyVersionDesc();
                // Same three-part rule as Revision; the date is returned as raw text, never
                // parsed.
                if (desc.Length == 3)
                {
                    ret = desc[1];
                }
                return ret;
            }
        }

        public static bool IsCommited
        {
            get
            {
                bool ret = false;

                string[] desc = GetAssemblyVersionDesc();
                if (desc.Length == 3)
                {
                    // Only the exact lowercase text "true" counts as committed; "True" or a
                    // missing third part gives false.
                    ret = desc[2] == "true";
                }
                return ret;
            }
        }

        /// <summary>
        /// Hides Object.ToString by name only; being static, it is called as SvnVersion.ToString(),
        /// not through an instance.
        /// </summary>
        public static string ToString()
        {
            return String.Format("Revision: {0}, builded: {1}, commited: {2}", Revision, BuildDate, IsCommited);
        }
    }
}
