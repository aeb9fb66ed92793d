/*
 * Serves localized resource files from a Resources folder beside the running assembly, with
 * English as the only language offered. Callers take a Language from GetLanguages and pass it to
 * GetResourceStream, which builds the file name from it.
 */
namespace DRAVEVIO.Robotics.Paint.TPU
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using DRAVEVIO.Robotics.Paint.IO.FileServices;
    using DRAVEVIO.Robotics.Paint.IO.FileServices.Local;
    using DRAVEVIO.Robotics.Paint.Resources;

    public class DefaultResourceSource : ResourcesSource {
		private FileServices m_FileServices;

		public DefaultResourceSource() {
			string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
			assemblyLocation = Path.GetDirectoryName(assemblyLocation);
			m_FileServices = new LocalFileServices(assemblyLocation+"/Resources/");
		}

		#region ResourcesSource Members

		public override IList<Language> GetLanguages() {
			List<Language> result = new List<Language>();
			result.Add(new Language(this, "en", "English", "", "English.gif"));
			return result.AsReadOnly();
		}

		public override Stream GetResourceStream(string assembly, Language language) {
			// For assembly "Main" and language ID "en" the requested file is "Main.en.xml".
			return m_FileServices.Get(assembly + "." + language.ID + ".xml");
		}

		#endregion
    }
}
