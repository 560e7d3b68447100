using System.IO;

namespace NorteTec.Util
{
    /// <summary>
    /// The add-in's material resources.
    /// </summary>
    public class MaterialRes
    {
        /// <summary>
        /// Lines "name,English name" that translate material classes and names.
        /// </summary>
        public static string Material_i18N_csv
        {
            get
            {
                using (var reader = new StreamReader(typeof(MaterialRes).Assembly.GetManifestResourceStream("NorteTec.Util.Material_i18N.csv")))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
