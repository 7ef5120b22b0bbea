/*
 * Loads and keeps the ICD-11 classification, its MMS linearization, the search index, a
 * text-to-code converter and the DORIS rule engine for one language and ICD version. Construction
 * starts InitializeAsync in the background, which first fetches the language support table and UI
 * texts, then calls InitializeICDResourcesAsync. Every asset is a named entry in AssetDictionary.
 * GetFile copies an asset from the app package or downloads it into the app data folder.
 * assetHash.txt stores a fingerprint of names and sizes so ReadAssets can skip fetching when
 * nothing changed. ChangeLanguage and ChangeICDVersion rename the ICD entries and start a new
 * load, which a semaphore serializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OCT.Base;
using DorisRuleEngine;
using OCT.NewIndex;
using UtilityClasses;

using LanguageResourceNS;
using OCT.InMemory;

using DorisRuleEngine.TextToCode;
using OCT.LinearizationsNS;
using System.Diagnostics;
using System.IO;

using System.Net.Http;
using System.Linq.Expressions;
using MiniExcelLibs;
using MiniExcelLibs.Csv;

using static OCT.ICD11.ICD11RelatedExtensions;

namespace DorisDesktop
{

    public class DorisConfig : global::DorisConfig.IDorisConfig
    {



        /// <summary>
        /// Created near the end of each successful load and replaced by the next one; null until
        /// the first load gets that far.
        /// </summary>
        public DorisEngine TheDorisEngine { get; private set; }


        /// <summary>
        /// A load replaces these fields one after another: ontology, then linearization, index and
        /// converter.
        /// </summary>
        private InMemoryOntology _icd11;
        public InMemoryOntology TheOntology { get => _icd11; }

        /// <summary>
        /// Taken from the loaded ontology by the id "MMS"; a load stops with false when the
        /// ontology returns none.
        /// </summary>
        private InMemoryLinearization _mms;
        public InMemoryLinearization MMS { get => _mms; }


        /// <summary>
        /// Picked from the index repository by the first seven characters of ICDVersion and the MMS
        /// id.
        /// </summary>
        private SingleIndex _mmsIndex;
        public OCT.NewIndex.SingleIndex MmsIndex { get => _mmsIndex; }


        /// <summary>
        /// Holds an index-backed converter only when the loaded language equals TheLanguage;
        /// otherwise it is an empty converter built without an index.
        /// </summary>
        private TextToCodeConverter _textToCodeConverter;
        public TextToCodeConverter TextToCodeConverter { get => _textToCodeConverter; }


        public Language TheLanguage { get; set; }

        public string ICDVersion { get; set; }


        public string DORISVersion { get; set; }
        public ILanguageResource TheLanguageResource { get; private set; }
        /// <summary>
        /// OnInitializing fires when a load begins, OnInitialized when it ends whether or not it
        /// succeeded, and OnLanguageInitialized after UI texts load and on each ChangeLanguage.
        /// </summary>
        public event EventHandler OnInitializing;
        public event EventHandler OnInitialized;
        public event EventHandler OnLanguageInitialized;
        /// <summary>
        /// Becomes false as soon as InitializeICDResourcesAsync is called and true again in its
        /// finally block, so it marks a finished attempt, not a successful one.
        /// </summary>
        public bool Initialized { get; private set; }
        public bool LanguageInitialized { get; private set; }

        /// <summary>
        /// Keyed by asset role: LanguageSupport, LanguageResourceFile and DorisZipFile are added
        /// once by InitializeAsync, while ICDPBF and ICDIX are added or renamed by SetICDAssets.
        /// </summary>
        public Dictionary<string, AssetInfo> AssetDictionary = new Dictionary<string, AssetInfo>();

        /// <summary>
        /// Number of loads in progress; with LoadLock held it is 0 on entry and 1 while a load
        /// runs.
        /// </summary>
        private int Initializing = 0;
        // Held by one InitializeICDResourcesAsync at a time.
        private readonly SemaphoreSlim LoadLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Stays null until InitializeAsync deserializes languagesupport.json, so every Supported*
        /// and Is* member needs that step done first.
        /// </summary>
        private LanguageSupport LanguageSupport;


        /// <summary>
        /// Stores the settings before starting InitializeAsync on the thread pool so that method
        /// can read them; the constructor returns without waiting for it.
        /// </summary>
        public DorisConfig(Language language, string icdVersion, string dorisVersion, string defaultDatasetFolder)
        {
            ICDVersion = icdVersion;
            DORISVersion = dorisVersion;
            TheLanguage = language;
            DefaultDatasetFolder = defaultDatasetFolder;
            Task.Run(InitializeAsync);
        }



        /// <summary>
        /// Release languages for any given version, unlike SupportedICDLanguages, which uses
        /// ICDVersion.
        /// </summary>
        public IEnumerable<Language> SupportedICDLanguagesByVersion(string version)
        {
            return LanguageSupport.SupportedICDLanguages(version);
        }

        /// <summary>
        /// Order matters: the language support table must be read before IsSupportedICDLanguage is
        /// used below, and the UI texts become usable before the slower ICD load starts.
        /// </summary>
        public async Task InitializeAsync()
        {
            
            AssetDictionary.Add("LanguageSupport", new AssetInfo() { Name = "languagesupport.json", Url = "https://assets.example/doris/languagesupport.json" });
            await GetFile("LanguageSupport");
            // GetFile leaves the file in the app data folder, from where it is read back by its
            // name.
            var p = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, AssetDictionary["LanguageSupport"].Name);
            LanguageSupport = global::LanguageSupport.Deserialize(System.IO.File.ReadAllText(p));
            AssetDictionary.Add("LanguageResourceFile", new AssetInfo() { Name = "languageResources.txt", Url = "https://cdn.example/languageresources/codingtool/languageResources.txt" });
            // The third argument skips the copy when assetHash.txt already lists this file's name
            // and size, so a refreshed copy is not overwritten by the packaged one.
            await GetFile("LanguageResourceFile", false, true);
            TheLanguageResource = new LanguageResource(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "languageResources.txt"));
            OnLanguageInitialized?.Invoke(this, new EventArgs());
            LanguageInitialized = true; // somewhere else also the language resource is initialized/refreshed                        




            // The zip name joins the engine file version and DORISVersion. ReadAssets later
            // fetches it with the ICD files. When it comes from the app package, GetFile unzips it
            // into the app data folder, where the engine loads from.
            AssetDictionary.Add("DorisZipFile", new AssetInfo() { Name = $"DORIS_{DorisEngine.DORIS_FILE_VERSION}_{DORISVersion}.zip" });
            AssetDictionary["DorisZipFile"].Url = "https://assets.example/doris/" + AssetDictionary["DorisZipFile"].Name;


            // Failures during ICD loading are swallowed here; the language resource stays usable
            // even when classification loading fails. A language without ICD data loads English,
            // which leaves text-to-code empty.
            try
            {
                await InitializeICDResourcesAsync(IsSupportedICDLanguage ? TheLanguage : Language.EN).ConfigureAwait(false);
            }
            catch { }
        }

        /// <summary>
        /// Names the two ICD files for a language and ICDVersion, reusing existing entries so their
        /// keys stay the same. A non-English language is paired with English, codes sorted: a code
        /// fr gives en-fr and ar gives ar-en, while English alone gives en. The index name uses
        /// only the single language code plus SingleIndex.SerializationFormatVersion.
        /// </summary>
        public void SetICDAssets(Language language)
        {
            var icfpart = "icf-";
            // For this one version the file names carry no icf- part.
            if (ICDVersion == "2023-01-23")
                icfpart = "";

            var releaseOrPrerelease = "release";
            // Languages listed as prerelease for ICDVersion take their files from the prerelease
            // set.
            if (SupportedPrereleaseICDLanguages.Contains(language))
                releaseOrPrerelease = "prerelease";


            string languages = language.LanguageCode;

            if (language != Language.EN)
            {
                languages = string.Join("-", new[] { language.LanguageCode, "en" }.OrderBy(l => l));
            }

            if (AssetDictionary.ContainsKey("ICDPBF"))
            {
                AssetDictionary["ICDPBF"].Name = $"icd11_{ICDVersion}_{releaseOrPrerelease}-{icfpart}mms_{languages}.pbf.gz";
            }
            else
            {
                AssetDictionary.Add("ICDPBF", new AssetInfo() { Name = $"icd11_{ICDVersion}_{releaseOrPrerelease}-{icfpart}mms_{languages}.pbf.gz" });
            }


            if (AssetDictionary.ContainsKey("ICDIX"))
            {
                AssetDictionary["ICDIX"].Name = $"ix_({ICDVersion})_foundation-{icfpart}mms_{language.LanguageCode}_{SingleIndex.SerializationFormatVersion}.pbf.zip";
            }
            else
            {
                AssetDictionary.Add("ICDIX", new AssetInfo() { Name = $"ix_({ICDVersion})_foundation-{icfpart}mms_{language.LanguageCode}_{SingleIndex.SerializationFormatVersion}.pbf.zip" });
            }


            // URLs are rebuilt on every call so they follow the new names.
            AssetDictionary["ICDPBF"].Url = "https://cdn.example/customversions/" + AssetDictionary["ICDPBF"].Name;
            AssetDictionary["ICDIX"].Url = "https://cdn.example/released-index-files/" + AssetDictionary["ICDIX"].Name;

        }



        /// <summary>
        /// Builds a fingerprint text, not a cryptographic hash: the app version line, then
        /// key|name|length for each asset, one per line. A missing asset file returns the marker,
        /// so callers treat the set as unread. A change to the app version, a file name or a file
        /// size changes the result.
        /// </summary>
        private string GetHashForAssets()
        {
            string s = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString + "\n";
            foreach (var d in AssetDictionary)
            {
                FileInfo f = new FileInfo(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, d.Value.Name));

                if (!f.Exists) return "@@"; // file does not exist yet

                s += $"{d.Key}|{d.Value.Name}|{f.Length}\n";
            }
            return s;
        }






        /// <summary>
        /// Same fingerprint for one asset, matching one line of the full text, which GetFile looks
        /// for in assetHash.txt.
        /// </summary>
        private string GetHashForAsset(string assetInfoKey)
        {
            var d = AssetDictionary[assetInfoKey];
            FileInfo f = new FileInfo(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, d.Name));
            if (!f.Exists) return "@@"; // file does not exist yet
            return $"{assetInfoKey}|{d.Name}|{f.Length}";
        }

        /// <summary>
        /// Raises OnLanguageInitialized at once for the UI. The ICD load is started without
        /// awaiting, so the method returns before it ends and completion arrives through
        /// OnInitialized. For a language without ICD data only the converter is cleared; the loaded
        /// classification stays.
        /// </summary>
        public void ChangeLanguage(Language language)
        {
            if (TheLanguage == language) return; // no change here            

            TheLanguage = language;

            OnLanguageInitialized?.Invoke(this, new EventArgs());
            if (SupportedICDLanguages.Contains(language) || SupportedPrereleaseICDLanguages.Contains(language))
            {
                InitializeICDResourcesAsync(TheLanguage).ConfigureAwait(false);
            }
            else
            {
                _textToCodeConverter = new TextToCodeConverter();
            }
            // Save the user's language preference, making it persistent across app sessions
            Microsoft.Maui.Storage.Preferences.Default.Set("language", language.LanguageCode); 
          


        }

        public string DefaultDatasetFolder { get; set; }

        /// <summary>
        /// All four read LanguageSupport; the first two depend on the current ICDVersion.
        /// </summary>
        public IEnumerable<Language> SupportedICDLanguages => LanguageSupport.SupportedICDLanguages(ICDVersion);
        public IEnumerable<Language> SupportedPrereleaseICDLanguages => LanguageSupport.SupportedPrereleaseICDLanguages(ICDVersion);
        public IEnumerable<Language> SupportedUILanguages => LanguageSupport.SupportedUILanguages;
        public IEnumerable<string> SupportedICDVersions => LanguageSupport.ICDLanguages.Keys;

        public bool IsSupportedUILanguage => SupportedUILanguages.Contains(TheLanguage);

        /// <summary>
        /// Counts prerelease languages too, unlike IsICDLanguageSupported.
        /// </summary>
        public bool IsSupportedICDLanguage => SupportedICDLanguages.Contains(TheLanguage) || SupportedPrereleaseICDLanguages.Contains(TheLanguage);

        /// <summary>
        /// A version missing from the support table is ignored. The new version keeps the current
        /// language when that version releases it. Otherwise English is loaded and the converter is
        /// emptied at once, before the unawaited load ends. Prerelease languages are not checked
        /// here.
        /// </summary>
        public void ChangeICDVersion(string version)
        {
            if (ICDVersion == version) return;
            if (SupportedICDVersions.Contains(version))
            {

                ICDVersion = version;

                if (this.SupportedICDLanguagesByVersion(version).Contains(TheLanguage))
                {
                    InitializeICDResourcesAsync(TheLanguage).ConfigureAwait(false);
                    return;
                }

                InitializeICDResourcesAsync(Language.EN).ConfigureAwait(false);
                _textToCodeConverter = new TextToCodeConverter();
                return;

            }
        }

        /// <summary>
        /// Returns true only after all steps succeed. It returns false when the ontology lacks MMS,
        /// when the index file yields no repository, or when any step throws. In every case the
        /// finally block lowers the counter and releases the lock, and it raises OnInitialized once
        /// the count reaches zero.
        /// </summary>
        public async Task<bool> InitializeICDResourcesAsync(Language language)
        {
            // This wait serializes loads: a second call waits until the running one finishes, and
            // only then points the shared asset entries at its language and opens the log. The
            // config counts as not initialized from the call on, also while it waits.
            Initialized = false;
            await LoadLock.WaitAsync();
            while (Initializing > 0)
            {
                await Task.Delay(200);
                // loop while another InitializeICDResourcesAsync is in progress
            }

            StreamWriter initlog = null;
            try
            {
                if (Initializing == 0) // not previously Initialized

                {
                    Initialized = false;
                    OnInitializing?.Invoke(this, new EventArgs());
                }
                else
                    while (Initializing > 0) //another InitializeICDResourcesAsync is in progress                    
                    {
                        await Task.Delay(200);
                    }


                // Only the call holding LoadLock gets here, so the counter is never raised twice.
                Initializing++;
                // Renaming the shared entries only after taking the lock keeps the file names of a
                // running load stable.
                SetICDAssets(language);
                // Opening a StreamWriter on this path overwrites initlog.txt, so it holds only the
                // latest load's progress.
                initlog = new StreamWriter(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "initlog.txt"));

                // Fetches or copies the assets only when the stored fingerprint differs.
                await ReadAssets(initlog).ConfigureAwait(false);


                initlog.WriteLine("Loading ICD-11");
                initlog.Flush();

                // Reads the ontology file named by the ICDPBF entry from the app data folder.
                _icd11 = InMemoryOntology.ProtoCreateFromSerialization(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, AssetDictionary["ICDPBF"].Name));
                    
                
                
                initlog.WriteLine("Loaded ICD-11 " + _icd11.Date.ToString("yyyy-MM-dd"));
                initlog.Flush();
                _mms = (InMemoryLinearization)_icd11.GetLinearization("MMS");
                if (_mms == null)
                { 
                    // Returning inside try still runs finally, so Initialized becomes true and
                    // OnInitialized fires with the earlier index, converter and engine still in
                    // place.
                    return false;
                }

                var fileName = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, AssetDictionary["ICDIX"].Name);
                initlog.WriteLine("LoadingIndex Index:" + fileName);
                initlog.Flush();


                Debug.WriteLine($"*1 Initializing {TheLanguage} index");

                var indexRepository = await OCT.ICD11.ICD11RelatedExtensions.CreateIndexFromLocalZipFile(fileName).ConfigureAwait(false);




                if (indexRepository == null)
                {
                    return false; // invalid file                    
                }
                initlog.WriteLine("Loaded Index");
                initlog.Flush();
                initlog.WriteLine("Initialized Index");
                initlog.Flush();

                // Binds the repository to the freshly loaded ontology before an index is picked
                // from it.
                indexRepository.Initialize(new[] { _icd11 },true);
                // A version string shorter than seven characters makes Substring throw, which the
                // catch turns into a false result.
                _mmsIndex = indexRepository.GetIndexByVersionAndLinId(ICDVersion.Substring(0,7),"MMS");
                initlog.WriteLine("Loaded MMS Index " + _mmsIndex.TheLanguage.LanguageName);
                initlog.Flush();

                // A load of another language than the current one (the English fallback of a
                // release without it) leaves text-to-code empty.
                _textToCodeConverter = language == TheLanguage ? new TextToCodeConverter(_mmsIndex) : new TextToCodeConverter();
                initlog.WriteLine("Text to code converter initialized");
                initlog.Flush();
                // A new engine per load, bound to the new ontology; it reads its files from the
                // app data folder, where the unzipped DORIS asset lands.
                TheDorisEngine = new DorisRuleEngine.DorisEngine(
                    classification: DorisRuleEngine.Classification.MMS,
                    icd11: _icd11);
                await TheDorisEngine.LoadFromFolderAsync(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory).ConfigureAwait(false);
                TheDorisEngine.EngineSupport.LanguageResource = TheLanguageResource;
                // The engine gets TheLanguage rather than the loaded language, so under the
                // English fallback its texts follow the user's choice.
                TheDorisEngine.EngineSupport.Language = TheLanguage;

                initlog.WriteLine("created DORIS Engine object");
                initlog.Flush();
                // The log is closed on success; the finally block disposes it on other paths.
                initlog.Close();
                return true;
            }

            catch (Exception ex)
            {

                // Only the message reaches the log; the exception goes no further.
                initlog?.WriteLine("Error:" + ex.Message);
                initlog?.Flush();
            }
            finally
            {
                initlog?.Dispose();
                // Only the call that brings the counter back to zero raises OnInitialized, after
                // Initialized is set so its handlers see it.
                Initializing--;
                if (Initializing == 0)  
                {
                    Initialized = true;
                    OnInitialized?.Invoke(this, new EventArgs());
                }                

                LoadLock.Release();
            }
            // Reached only after a caught exception: the load failed.
            return false;
        }


        /// <summary>
        /// Fetches when assetHash.txt is missing, when an asset file is missing, or when the stored
        /// text differs from GetHashForAssets. Because the fingerprint holds file names, a change
        /// of language or version renames the ICD entries and forces a new fetch.
        /// </summary>
        private async Task ReadAssets(StreamWriter initlog)
        {
            bool read = false;
            string hashFileName = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "assetHash.txt");
            if (System.IO.File.Exists(hashFileName))
            {
                var assetHash = GetHashForAssets();
                if (assetHash == "@@")
                    read = true; // an asset file does not exist yet
                else
                {
                    string s = System.IO.File.ReadAllText(hashFileName);

                    if (s == assetHash)
                        read = false;
                    else
                        read = true;
                }
            }
            else
                read = true;


            if (read)
            {
                initlog.WriteLine("Assets not read yet. Reading Assets..");
                initlog.Flush();
                // Skips the two files InitializeAsync already fetched; the new fingerprint is
                // stored afterwards so the next start can skip this step.
                foreach (var a in AssetDictionary.Where(a => a.Value.Name!= "languagesupport.json" && a.Value.Name != "languageResources.txt"))
                    await GetFile(a.Key);
                System.IO.File.WriteAllText(hashFileName, GetHashForAssets());
            }
            else
            {
                initlog.WriteLine("Assets already read. Skipping..");
                initlog.Flush();
            }
            
        }

  


        public bool IsICDLanguageSupported => SupportedICDLanguages.Contains(TheLanguage);


  






        /// <summary>
        /// checkNewVersion forces the web download even when the app package has the file. The
        /// fingerprint is rewritten to record the new size, so a later InitializeAsync keeps this
        /// copy.
        /// </summary>
        public async Task RefreshLanguageResources()
        {

            await GetFile("LanguageResourceFile", true);
            System.IO.File.WriteAllText(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "assetHash.txt"), GetHashForAssets());

        }



        /// <summary>
        /// Copies an asset from the app package when the package has it and no new version is asked
        /// for, unzipping .zip files into the app data folder; otherwise it downloads the asset
        /// there.
        /// </summary>
        private async Task GetFile(
            string assetInfoKey,
            bool checkNewVersion = false,
            bool dontExtractFromAppPackageIfLocalFileExistsAndHasSameHash = false)
        {
            AssetInfo fileInfo = AssetDictionary[assetInfoKey];
            
            if(dontExtractFromAppPackageIfLocalFileExistsAndHasSameHash)
            {
                try
                {
                    // Any error while checking falls through to a normal fetch.
                    string h = this.GetHashForAsset(assetInfoKey);
                    if (System.IO.File.Exists(Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "assetHash.txt"))
                        && System.IO.File.ReadAllLines(Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "assetHash.txt")).Contains(h))
                        return;
                }
                catch
                { }
            }

            if (await Microsoft.Maui.Storage.FileSystem.Current.AppPackageFileExistsAsync(fileInfo.Name) && !checkNewVersion)
            {
                //load from app package
                string targetFile = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, fileInfo.Name);
                using (Stream fileStream = await Microsoft.Maui.Storage.FileSystem.Current.OpenAppPackageFileAsync(fileInfo.Name))
                {
                    using (Stream stream = new FileStream(targetFile, FileMode.Create, System.IO.FileAccess.Write, FileShare.None))
                    {
                        await fileStream.CopyToAsync(stream);
                    }

                    if (targetFile.EndsWith(".zip"))
                    {
                        Unzip(targetFile, true, Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory);
                    }
                }
            }
            else
            {
                //load from web                
                string filename = fileInfo.Url.Split('/').Last();
                // The folder keeps its trailing slash: for a Url a/b/c.zip the name is c.zip and
                // the folder is a/b/.
                string folder = fileInfo.Url.Substring(0, fileInfo.Url.Length - filename.Length);
                await HttpHelper.GetWebFileToLocalFolderAsync(folder, Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, fileInfo.Name);
            }


        }
        /// <summary>
        /// With force, every entry is extracted with overwrite. Otherwise extraction happens only
        /// if some entry's file name is missing from the folder; files already there under the same
        /// name are not compared.
        /// </summary>
        public static void Unzip(string localFile, bool force, string localCacheFolder)
        {

            using (var s = System.IO.Compression.ZipFile.OpenRead(localFile))
            {
                if (force)
                    s.MyExtractToDirectory(localCacheFolder, true);
                else
                {
                    var zipEntries = s.Entries.Select(e => e.Name);
                    bool same = true;
                    foreach (var f in zipEntries)
                    {
                        if (System.IO.File.Exists(System.IO.Path.Combine(localCacheFolder, f)) == false)
                        {
                            same = false;
                            break;
                        }
                    }
                    if (same == false)
                    {
                        s.MyExtractToDirectory(localCacheFolder, true);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Name is the file name used both in the app package and in the app data folder; Url is the
    /// download address whose last path segment is that name.
    /// </summary>
    public class AssetInfo
    {
        public bool Exists;
        public string Name;
        public string Url;
        public string FinalFileName;
    }
    public static class ExcelToCsv
    {


        /// <summary>
        /// Each call first deletes every tmpcsv_* file in the temp folder, including CSVs it
        /// returned earlier, so callers must be done with an earlier result before converting
        /// again. The GUID keeps names from clashing.
        /// </summary>
        public static string ConvertExcelToCsv(string excelfn)
        {
            RemoveTmpFiles();
            var csvfn = Path.Combine(Path.GetTempPath(), "tmpcsv_" + Guid.NewGuid().ToString() + ".csv");

            MiniExcelLibs.MiniExcel.ConvertXlsxToCsv(excelfn, csvfn);

            return csvfn;
        }

        public static void RemoveTmpFiles()
        {
            foreach (string file in System.IO.Directory.GetFiles(Path.GetTempPath(), "tmpcsv_*"))
            {
                try
                {
                    // Files that cannot be deleted, such as ones still open, are left for a later
                    // call.
                    File.Delete(file);
                }
                catch { }
            }
        }


    }

}
