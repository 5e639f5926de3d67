/*
 * Keeps quest and localization data in the app's persistent storage in step with copies on a
 * remote server. CopyDataFromResourcesToPersistent seeds that storage from bundled Resources,
 * creating the version files the two coroutines later read. LoadLocalization and
 * LoadConfigsCoroutine download a version manifest, compare it with the stored one, fetch only
 * newer files, and write those files and the updated manifest back. The energy and offer settings
 * XML is handed straight to GameModel and not stored. Writes append ".txt" to the path unless told
 * otherwise, while reads use the path exactly as given.
 */
namespace DRARITEC.Config
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using UnityEngine;

    using DRARITEC.DormeNo;
    using DRARITEC.DormeNo.Data;
    using DRARITEC.DormeNo.VersionSystem;
    using DRARITEC.DormeNo.Quest;
    using DRARITEC.Model;
    using System.Linq;
    using System.Text;
    using UnityDI;
    using UniRx;
    using DRARITEC.Notifications;
    using UnityUi.Localization;

    public class RemoteConfigSystem : IDependent
    {
        private const string QuestVersionsKey = "QuestVersionsLocal";
        /// <summary>
        /// Base prefix joined directly to every relative path by the two download helpers, so the
        /// paths passed in carry no leading slash.
        /// </summary>
        private const string WebRecourcePatch = "https://cdn.studio.example/com.publisher.dormeno/Update1/";

        [Dependency]
        public NotificationManager NotificationManager { get; set; }

        /// <summary>
        /// Used here only to resolve GameModel when LoadConfigsCoroutine starts.
        /// </summary>
        [Dependency]
        public Container Container { get; set; }

        public void OnInjected()
        {
        }

        /// <summary>
        /// Returns a UniRx yield instruction that the caller yields on and then reads Result from.
        /// The request is capped by Timeout, which defaults to 10000 ms, or 10 s. Passing false to
        /// ToYieldInstruction keeps failures in HasError and Error instead of throwing them into
        /// the coroutine.
        /// </summary>
        private ObservableYieldInstruction<string> GetDataFromRemote(string path, int timeOut = 10000)
        {
            // Every download progress value is written to the log.
            var progress = new Progress<float>(p => { Debug.Log(p); });

            var request = ObservableWWW.Get(WebRecourcePatch + path, null, progress).Timeout(TimeSpan.FromMilliseconds(timeOut)).ToYieldInstruction(false);
            if (request.HasError)
            {
                Debug.Log(request.Error);
                return null;
            }

            return request;
        }

        /// <summary>
        /// Same as GetDataFromRemote but yields the raw bytes, which are used for files that are
        /// saved to disk unchanged.
        /// </summary>
        private ObservableYieldInstruction<byte[]> GetDataBytesFromRemote(string path, int timeOut = 10000)
        {
            var progress = new Progress<float>(p => { Debug.Log(p); });

            var request = ObservableWWW.GetAndGetBytes(WebRecourcePatch + path, null, progress).Timeout(TimeSpan.FromMilliseconds(timeOut)).ToYieldInstruction(false);
            if (request.HasError)
            {
                Debug.Log(request.Error);
                return null;
            }

            return request;
        }

        /// <summary>
        /// Reads the first entry of each Versions manifest, as a (file name, version) pair. When
        /// the server number is higher, it downloads "&lt;name&gt;.txt" and stores the server
        /// manifest text in place of the local one. For example, a local version of 3 and a server
        /// version of 4 trigger a download, while equal numbers do nothing.
        /// </summary>
        public IEnumerator LoadLocalization()
        {
            Debug.Log(string.Format("[RemoteConfig] Loading..."));

            var locVer = GetDataFromRemote("Localization/LocalizationVersionUnicode.txt");

            yield return locVer;

            var localLocVer = new KeyValuePair<string, int>();
            var serverLocVer = new KeyValuePair<string, int>();

            // An unreadable local or server manifest, or one with no entries so that First throws,
            // ends the coroutine without downloading anything.
            try
            {
                Debug.Log("[RemoteConfig] Reading localization versions");
                // The manifest is saved through SaveDataToPersistent as
                // "/Localization/LocalizationVersion", which appends ".txt", so it is read back
                // here with the extension written out.
                localLocVer = this.GetDataFromJsonSerializedStr<Versions>(this.GetDataFromPersistent("/Localization/LocalizationVersion.txt")).VersionsData.First();
                Debug.Log("[RemoteConfig] Local localization version: {" + localLocVer.Key + ":" + localLocVer.Value + "}");
                serverLocVer = this.GetDataFromJsonSerializedStr<Versions>(locVer.Result).VersionsData.First();
                Debug.Log("[RemoteConfig] Server localization version: {" + serverLocVer.Key + ":" + serverLocVer.Value + "}");
            }
            catch (Exception ex)
            {
                Debug.LogError("Can't read localization version: " + ex);
                yield break;
            }

            // Version check
            if (localLocVer.Value < serverLocVer.Value)
            {
                var localizationData = GetDataBytesFromRemote(serverLocVer.Key + ".txt");

                yield return localizationData;

                // The new version is kept only with its file, so a failed download is tried again.
                if (localizationData.HasError)
                    yield break;

                Debug.Log("[RemoteConfig] Saving localization version to persistent memory");

                // The server manifest text is stored verbatim, so the next comparison reads the
                // server's own numbers.
                this.SaveDataToPersistent("/Localization/LocalizationVersion", Encoding.UTF8.GetBytes(locVer.Result));

                Debug.Log("[RemoteConfig] Saving localization to persistent memory");

                Localization.UpdateLocalizationFile(localizationData.Result);
            }
        }

        /// <summary>
        /// Runs in a fixed order: both settings files, then the quest version manifest, then each
        /// changed quest file, and finally the merged manifest.
        /// </summary>
        public IEnumerator LoadConfigsCoroutine()
        {
            GameModel gameModel = Container.Resolve<GameModel>();

            var energySettings = GetDataFromRemote("CharactersEnergySettings.xml");
            yield return energySettings;

            var offerSettings = GetDataFromRemote("OfferSettings.xml");
            yield return offerSettings;

            // If either settings handler throws, the coroutine stops here and no quest versions
            // are checked.
            try
            {
                Debug.Log("[RemoteConfig] Downloading CharactersEnergySettings");
                gameModel.OnEnergySettingsLoaded(energySettings.Result);
                Debug.Log("[RemoteConfig] Downloading OfferSettings");
                gameModel.OnOfferSettingsLoaded(offerSettings.Result);
            }
            catch
            {
                yield break;
            }
            

            //Загрузка версий квестов
            bool hasNewVersion = false;
            Debug.Log("Downloading QuestsVersion :");
            //Загружаем версии квестов
            var res = GetDataFromRemote("Quests/QuestsVersion.txt");
            yield return res;
            var versionsToDownload = new QuestVersions();
            var serverVersions = new QuestVersions();
            // This read is not wrapped in a try, so the local manifest file has to exist already,
            // as it does after CopyDataFromResourcesToPersistent has run.
            var localVersions = GetDataFromJsonSerializedStr<QuestVersions>(GetDataFromPersistent("/Quests/QuestsVersion.txt"));

            try
            {
                serverVersions = GetDataFromJsonSerializedStr<QuestVersions>(res.Result);
            }
            catch
            {
                yield break;
            }

            //Проверяем версии заданий
            foreach (var key in serverVersions.Versions.Keys)
            {
                if (localVersions.Versions.ContainsKey(key))
                {
                    if (localVersions.Versions[key] < serverVersions.Versions[key])
                    {
                        localVersions.Versions[key] = serverVersions.Versions[key];
                        hasNewVersion = true;
                        versionsToDownload.Versions.Add(key, serverVersions.Versions[key]);
                    }
                }
                else
                {
                    localVersions.Versions.Add(key, serverVersions.Versions[key]);
                    hasNewVersion = true;
                    versionsToDownload.Versions.Add(key, serverVersions.Versions[key]);
                }
            }

            //Дальше скачиваем сами квесты
            foreach (var keyToDownload in versionsToDownload.Versions.Keys)
            {

                Debug.Log("Downloading quest data: https://cdn.studio.example/com.publisher.dormeno/Update1/Quests/" + keyToDownload + ".txt");

                var questData = GetDataBytesFromRemote("Quests/" + keyToDownload + ".txt");
                yield return questData;
                // The parsed result is thrown away. This block only checks that the file parses as
                // a list of quest steps before the file is written.
                try
                {
                    QuestSystem.EnsureKnownQuestTypes(Encoding.UTF8.GetString(questData.Result));
                    JsonUtils.GetObjectFromJson<List<QuestStepData>>(Encoding.UTF8.GetString(questData.Result), Newtonsoft.Json.TypeNameHandling.All);
                }
                catch
                {
                    // Its version is not claimed, so the next start downloads it again.
                    localVersions.Versions.Remove(keyToDownload);
                    continue;
                }

                // Saved as "/Quests/<key>.txt", so a key that holds a location folder and a file
                // name lands beside the bundled copies.
                this.SaveDataToPersistent("/Quests/" + keyToDownload, questData.Result);
            }

            //Если есть версии для скачивания
            if (hasNewVersion)
            {
                Debug.Log("Has new version");
                // Type names are written into the JSON, matching the TypeNameHandling.All used
                // when it is read back.
                var json = JsonUtils.GetJsonString(localVersions, Newtonsoft.Json.TypeNameHandling.All,
                    new Newtonsoft.Json.Serialization.DefaultContractResolver());
                this.SaveDataToPersistent("/Quests/QuestsVersion", Encoding.UTF8.GetBytes(json));
            }
        }

        //--------------------------   p r i v a t e -------------------------------

        void SaveDataToPersistent(string path, byte[] data, string fileExtension = ".txt")
        {
            // Null data, such as a bundled asset that was not found, is skipped without writing.
            // Missing folders are created, and an existing file is overwritten.
            if (data == null) return;

            string fullpath = Application.persistentDataPath + path + fileExtension;

            string dir = Path.GetDirectoryName(fullpath);
            if (string.IsNullOrEmpty(dir)) return;

            Directory.CreateDirectory(dir);
            File.WriteAllBytes(fullpath, data);
        }

        bool PersistentDataExists(string path, string fileExtension = ".txt")
        {
            // Appends the same default extension as SaveDataToPersistent, so a path that was saved
            // can be checked without its ".txt".
            string fullpath = Application.persistentDataPath + path + fileExtension;
            return (File.Exists(fullpath));
        }

        /// <summary>
        /// Returns the text of every file in one folder, sorted by ordinal path, so the order does
        /// not depend on how the file system lists them. Directory.GetFiles throws if the folder
        /// does not exist.
        /// </summary>
        List<string> GetDataSetFromPersistent(string path)
        {
            var result = new List<string>();
            string fullpath = Application.persistentDataPath + path;
            foreach (var filePath in Directory.GetFiles(fullpath).OrderBy(f => f, StringComparer.Ordinal))
            {
                var file = File.ReadAllText(filePath, Encoding.UTF8);
                result.Add(file);
            }
            return result;
        }

        string GetDataFromPersistent(string path)
        {
            string fullpath = Application.persistentDataPath + path;
            return File.ReadAllText(fullpath, Encoding.UTF8);
        }

        List<string> GetDataSetFromResources(string path)
        {
            var result = new List<string>();
            // Assets that are not TextAssets are skipped, and this result keeps the order
            // Resources.LoadAll gives.
            foreach (var dataAsset in Resources.LoadAll(path))
            {
                var textAssset = dataAsset as TextAsset;
                if (textAssset != null)
                {
                    result.Add(textAssset.text);
                }
            }
            return result;
        }

        string GetDataFromResources(string path)
        {
            // Returns null when the asset is missing or is not a TextAsset.
            var dataAsset = Resources.Load(path);
            var textAssset = dataAsset as TextAsset;
            if (textAssset != null)
                return textAssset.text;

            return null;
        }
        byte[] GetDataBytesFromResources(string path)
        {
            // Returns null when the asset is missing or is not a TextAsset, and
            // SaveDataToPersistent then skips the write.
            var dataAsset = Resources.Load(path);
            var textAssset = dataAsset as TextAsset;
            if (textAssset != null)
                return textAssset.bytes;

            return null;
        }

        public List<string> GetQuestsFromPersistent(Locations location)
        {
            return GetDataSetFromPersistent("/Quests/" + location.ToString());
        }

        public List<string> GetQuestsFromResources(Locations location)
        {
            return GetDataSetFromResources("Quests/" + location.ToString());
        }

        /// <summary>
        /// A missing quest or localization version file starts a full copy. The copy overwrites the
        /// bundled quests of the five listed locations and both version files in persistent
        /// storage.
        /// </summary>
        public void CopyDataFromResourcesToPersistent()
        {
            if (!PersistentDataExists("/Quests/QuestsVersion") || !PersistentDataExists("/Localization/LocalizationVersion"))
            {
                Debug.Log(String.Format("[RemoteConfig] Copying data to persistent folder"));

                List<Locations> list = new List<Locations>() { Locations.LOC_Cave2, Locations.LOC_Cliffs, Locations.LOC_Forest, Locations.LOC_Glade, Locations.LOC_Hills };
                foreach (var location in list)
                {
                    CopyQuestsFromResourcesToPersistent(location);
                }
                // The version files are written after the quests, so their presence marks a copy
                // that got past the quest step.
                var questVersionsData = GetDataBytesFromResources("Quests/QuestsVersion");
                this.SaveDataToPersistent("/Quests/QuestsVersion", questVersionsData);
                var locData = GetDataBytesFromResources("Localization/LocalizationVersion");
                this.SaveDataToPersistent("/Localization/LocalizationVersion", locData);
            }
            else
            {
                Debug.Log(String.Format("[RemoteConfig] Data already exist in persistent folder"));
            }
        }

        /// <summary>
        /// Each text asset in the location's Resources folder becomes
        /// "/Quests/&lt;location&gt;/&lt;asset name&gt;.txt", which is the folder
        /// GetQuestsFromPersistent reads.
        /// </summary>
        void CopyQuestsFromResourcesToPersistent(Locations location)
        {
            foreach (var dataAsset in Resources.LoadAll("Quests/" + location.ToString()))
            {
                var textAssset = dataAsset as TextAsset;
                if (textAssset != null)
                {
                    SaveDataToPersistent("/Quests/" + location + "/" + textAssset.name, textAssset.bytes);
                }
            }
        }

        /// <summary>
        /// The same text is passed to QuestSystem.EnsureKnownQuestTypes before Newtonsoft
        /// deserializes it with TypeNameHandling.All, which lets "$type" entries in the JSON pick
        /// the concrete classes.
        /// </summary>
        private T GetDataFromJsonSerializedStr<T>(string dataStr)
        {
            QuestSystem.EnsureKnownQuestTypes(dataStr);
            return JsonUtils.GetObjectFromJson<T>(dataStr, Newtonsoft.Json.TypeNameHandling.All);
        }
    }
}
