/*
 * Builds the application's file and directory paths: the config file, locale-specific cache
 * folders and the default export folder. The cache folders hold licenses, validation documents,
 * additional-test documents, update certificates and substance overviews. Cache paths are built as
 * cache root, then locale, then a folder whose name gets a prefix for quantification analyses. The
 * locale is read once in the constructor, so every path derived later uses that locale. It also
 * opens bundled PDFs from a resources folder next to the executable.
 */
using System;
using System.IO;
using System.Reflection;
using Obrinex.AnalysisModule;
using Obrinex.Common.I18n;
using Obrinex.Common.IO;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCommon.ApoConfig.IO;

public class ApoIdentFileSystem
{
	public string ConfigDir { get; private set; }
	public string ConfigFilePath { get { return Path.Combine(ConfigDir, "ApoIdent.config.xml"); } }

	private string QuickStepWorkingDirPath { get; set; }

	private static string CacheDataDirPath { get { return GlobalFiles.ApoIdentCacheDirPath; } }

	public bool WindowsProfileChanged { get; private set; }

	private CatalogLocale.LocaleType Locale { get; set; }
	/// <summary>
	/// Gives the global cache root plus the locale captured at construction, for example &lt;cache
	/// root&gt;/&lt;locale&gt;.
	/// </summary>
	public string LocalizedCacheDataDirPath { get { return Path.Combine(CacheDataDirPath, Locale.ToString()); } }

	public string SubstanceOverviewDirPath { get { return Path.Combine(LocalizedCacheDataDirPath, "substance_overview"); } }
	public string SubstanceOverviewAvailableFilePath { get { return Path.Combine(SubstanceOverviewDirPath, "available_substances.pdf"); } }
	public string SubstanceOverviewAddedFilePath { get { return Path.Combine(SubstanceOverviewDirPath, "added_substances.pdf"); } }
	public string SubstanceOverviewInsertFilePath { get { return Path.Combine(SubstanceOverviewDirPath, "insert_substances.pdf"); } }


	public ApoIdentFileSystem(bool windows_profile_changed, string config_path)
	{
		ConfigDir = config_path;

		// NOTE: this is for development -> current working directory is the ApoIdent.installer (.zip) directory, but we need the executable directory for finding the resources.
		// this is necessary for quickstep to find the resources directory
		QuickStepWorkingDirPath = new FileInfo(Assembly.GetEntryAssembly()!.Location).Directory!.FullName;

		WindowsProfileChanged = windows_profile_changed;
		Locale = CatalogLocale.GetLocaleType();
	}

	public string GetLicenseDir(AnalysisType analysis_type)
	{
		string cache_path = GetExtendedDirPath(analysis_type, "license");
		return Path.Combine(LocalizedCacheDataDirPath, cache_path);
	}

	public string GetLicenseFile(AnalysisType analysis_type)
	{
		return Path.Combine(GetLicenseDir(analysis_type), "license.txt");
	}


	public string GetValidationDir(AnalysisType analysis_type)
	{
		return Path.Combine(LocalizedCacheDataDirPath, GetExtendedDirPath(analysis_type, "ValidationDocuments"));
	}

	public string GetValidationFile(AnalysisType analysis_type, string model_class_name)
	{
		return Path.Combine(GetValidationDir(analysis_type), FileIOHelper.ConvertToValidFilename(model_class_name) + ".pdf");
	}



	public string GetAdditionalDocuDir(AnalysisType analysis_type)
	{
		string additional_tests_dir_path = GetExtendedDirPath(analysis_type, "AdditionalTests");

		return Path.Combine(LocalizedCacheDataDirPath, additional_tests_dir_path);
	}

	/// <summary>
	/// A null name falls back to "additional-tests.pdf". Any directory part and extension are
	/// stripped, the rest goes through ConvertToValidFilename, and ".pdf" is appended, so
	/// "Model.txt" becomes "Model.pdf".
	/// </summary>
	public string GetAdditionalTestFile(AnalysisType analysis_type, string model_class_name = null!)
	{
		string model_class = Path.GetFileNameWithoutExtension(model_class_name ?? "additional-tests.pdf");

		return Path.Combine(GetAdditionalDocuDir(analysis_type), FileIOHelper.ConvertToValidFilename(model_class) + ".pdf");
	}

	public string GetUpdateCertificateDir(AnalysisType analysis_type)
	{
		string cache_path = GetExtendedDirPath(analysis_type, "update_certificate");
		return Path.Combine(LocalizedCacheDataDirPath, cache_path);
	}

	/// <summary>
	/// If file_path is rooted, Path.Combine returns it unchanged and the certificate directory is
	/// not used.
	/// </summary>
	public string GetUpdateCertficatFile(AnalysisType analysis_type, string file_path)
	{
		return Path.Combine(GetUpdateCertificateDir(analysis_type), file_path);
	}

	/// <summary>
	/// For Quantification, "license" becomes "quantifier_license". Every other analysis type keeps
	/// the plain name, so the two kinds of analysis get separate folders.
	/// </summary>
	private static string GetExtendedDirPath(AnalysisType analysis_type, string dir_path)
	{
		return analysis_type == AnalysisType.Quantification ? "quantifier_" + dir_path : dir_path;
	}

	/// <summary>
	/// Uses the desktop normally and the shared public documents folder when the Windows profile
	/// changed. Throws FileNotFoundException when the chosen folder does not exist.
	/// </summary>
	public string DefaultDataExportDir
	{
		get
		{
			string db_export_dir_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

			if (WindowsProfileChanged)
			{
				db_export_dir_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
			}

			if (!Directory.Exists(db_export_dir_path))
			{
				throw new FileNotFoundException("Cannot determine default data export directory path.");
			}

			return db_export_dir_path;
		}
	}

	public void OpenPdf(string pdf_file_path)
	{
		// Bundled PDFs are looked up under <executable dir>/Resources/Pdfs/<language name>/, not
		// in the cache directory.
		string pdf_path = Path.Combine(QuickStepWorkingDirPath, "Resources", "Pdfs");
		pdf_path = Path.Combine(pdf_path, CatalogLocale.LanguageName);
		pdf_path = Path.Combine(pdf_path, pdf_file_path);
		// Backslashes become forward slashes so the text forms a file URI. Its LocalPath is
		// checked first, so a missing file throws with a localized message before anything is
		// opened.
		Uri uri = new("file://" + pdf_path.Replace("\\", "/"));

		Console.WriteLine("Open URI: " + uri?.ToString());

		if (!File.Exists(uri!.LocalPath))
		{
			throw new Exception(string.Format(Catalog.GetString("Cannot find file '{0}'."), uri.LocalPath));
		}

		Process.OpenUri(uri);
	}

	/// <summary>
	/// Points to a license file directly in the locale folder, outside the per-analysis-type
	/// license folders.
	/// </summary>
	public string OldLicenseFilePath { get { return Path.Combine(LocalizedCacheDataDirPath, "license.txt"); } }

}
