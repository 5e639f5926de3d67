/*
 * Regenerates the Sound enum source file from the group names of the MasterAudio component on the
 * same object. Existing names keep their numbers and names no longer among the groups are dropped.
 * New groups get numbers above the current maximum, so stored enum values stay stable.
 * ParseContent reads an existing file before AddMasterAudio merges, and it expects the CRLF text
 * that BuildSoundsEnum writes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace DRARITEC.Audio
{
    public class SoundBuilder : MonoBehaviour
    {
        private readonly string _baseContent = @"namespace DRARITEC.Audio
{
    /// <summary>
    /// Должен совпадать со списком звуков в Master Audio
    /// Прежде чем вставить новый звук, найди максимальный: твой звук = n+1
    /// </summary>
    /// 
    public enum Sound
    {
        {0}
    };
}";

        private string _content = string.Empty;

        private readonly string _fullPathName = Environment.CurrentDirectory + "/Assets/Scripts/Audio/Sound.cs";

        private List<EnumSound> _baseSound = new List<EnumSound>();

        private List<EnumSound> _enumSound = new List<EnumSound>();

        public void BuildSoundsEnum()
        {
            if (!FileManager.GetFileExists(_fullPathName))
            {
                FileManager.CreateFile(_fullPathName);

                FileManager.AppendFileContents(_fullPathName, _baseContent);

                _content = _baseContent;

                // A fresh file has no entries to parse, so the list is seeded with None=-1;
                // FindMaxValue then yields -1, which makes the first new group 0.
                _baseSound.Add(new EnumSound { key = "None", value = -1 });
            }
            else
            {
                _content = FileManager.GetFileContents(_fullPathName);

                ParseContent();
            }

            var ma = GetComponent<MasterAudio>();

            var list = new List<string>(ma.GroupNames);

            // The first two group names are skipped and never enter the enum.
            list.RemoveRange(0, 2);

            AddMasterAudio(list);

            // The file is built from the template, not from the text read earlier. Line endings
            // are forced to CRLF so that ParseContent's CRLF marker matches on the next run.
            _content = _baseContent.Replace("\r\n", "\n").Replace("\n", "\r\n").Replace("{0}", EnumBaseSound());

            FileManager.SetFileContents(_fullPathName, _content);
        }

        private void ParseContent()
        {
            // This matches the enum's opening brace line as BuildSoundsEnum writes it, including
            // CRLF and the four-space indent; the entries run from there to the last "};".
            var start = "Sound\r\n    {\r\n";

            var startIndex = _content.IndexOf(start) + start.Length;

            var endIndex = _content.LastIndexOf("};");

            var length = endIndex - startIndex;

            var result = _content.Substring(startIndex, length);

            // Example: "None=-1,\r\nA=0\r\n    " trims to "None=-1,A=0" and splits into two pairs.
            // An entry without '=' makes pair[1] throw, and a non-numeric value makes int.Parse
            // throw.
            var trimmed = result.Replace("\r\n", string.Empty).Replace(" ", string.Empty);

            var split = trimmed.Split(',');

            _baseSound.Clear();

            foreach (var str in split)
            {
                var pair = str.Split('=');

                _baseSound.Add(new EnumSound { key = pair[0], value = int.Parse(pair[1]) });
            }
        }

        private void AddMasterAudio(List<string> sounds)
        {
            // Example: stored None=-1, A=0, B=1 and groups [B, C] give max 2, so the result is
            // None=-1, B=1, C=2.
            var max = FindMaxValue() + 1;

            var nowSounds = new List<EnumSound>(_baseSound);

            _baseSound.Clear();
            // None is re-added first with -1; a stored entry survives only if its key is still a
            // group name.
            _baseSound.Add(new EnumSound { key = "None", value = -1 });

            foreach (var sound in nowSounds)
            {
                var s = sounds.Find(t => t == sound.key);
                if (s != null)
                    _baseSound.Add(new EnumSound { key = sound.key, value = sound.value });
            }

            foreach (var sound in sounds)
            {
                var s = nowSounds.Find(t => t.key == sound);

                if (s != null)
                    continue;

                _baseSound.Add(new EnumSound { key = sound, value = max });
                max++;
            }
        }

        private string EnumBaseSound()
        {
            var enums = new string[_baseSound.Count];

            for (var i = 0; i < _baseSound.Count; i++)
            {
                enums[i] = _baseSound[i].key + "=" + _baseSound[i].value;
            }

            return string.Join(",\r\n", enums);
        }

        private int FindMaxValue()
        {
            var value = -1;

            foreach (var sound in _baseSound)
            {
                if (sound.value > value)
                    value = sound.value;
            }

            return value;
        }
    }

    [Serializable]
    public class EnumSound
    {
        [SerializeField]
        public string key;

        [SerializeField]
        public int value;
    }
}
