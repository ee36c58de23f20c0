// Stand-in for the Unity engine: UnityEngine.Audio AudioMixer and AudioMixerGroup; plain: parameters are kept by name and groups by path, nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        /// <summary>For the host: adds the group at a path such as "Master/Music", as the mixer asset would hold it.</summary>
        public AudioMixerGroup AddGroup(string path)
        {
            AudioMixerGroup group = new AudioMixerGroup(this, path);
            groups.Add(group);
            return group;
        }

        /// <summary>The groups at the path and below it, e.g. "Master" finds "Master" and "Master/Music".</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.FindAll(g => g.path == subPath || g.path.StartsWith(subPath + "/", System.StringComparison.Ordinal)).ToArray();
        }

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>False, and 0, for a parameter never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        public bool ClearFloat(string name)
        {
            return parameters.Remove(name);
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            this.path = path;
            int slash = path.LastIndexOf('/');
            name = slash < 0 ? path : path.Substring(slash + 1);
        }

        public AudioMixer audioMixer { get; }

        internal string path { get; }
    }
}
