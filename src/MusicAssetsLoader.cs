/*
 * Loads music either from a file path through UnityWebRequest or by loading an AudioClip's audio
 * data. It reports the outcome to MusicPlayerData through FinishedLoading or FinishedWithError.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Reptile
{
    public class MusicAssetsLoader
    {
        public IEnumerator LoadMusicAssetFromDiskRoutine(MusicPlayerData data, AudioType audioType)
        {
            // The using block disposes the request after the handler has read the clip from it.
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(data.Path, audioType))
            {
                yield return request.SendWebRequest();
                HandleLoadMusicAssetFromDiskRequest(data, request);
            }

            yield return null;
        }
        
        private void HandleLoadMusicAssetFromDiskRequest(MusicPlayerData data, UnityWebRequest request)
        {
            // An unfinished request returns without calling either callback.
            if (!request.isDone)
            {
                return;
            }
            // Any exception while getting the clip is reported as the full exception text instead
            // of escaping the coroutine.
            try
            {
                data.FinishedLoading(DownloadHandlerAudioClip.GetContent(request));
            }
            catch (System.Exception ex)
            {
                data.FinishedWithError(ex.ToString());
            }
        }

        public void LoadAudioClipAsset(AudioClip audioClip)
        {
            if (audioClip != null)
            {
                audioClip.LoadAudioData();
            }
        }

        public IEnumerator LoadAudioClipAssetASync(AudioClip audioClip)
        {
            audioClip.LoadAudioData();
            // Polls once per frame until the state leaves Loading.
            while (audioClip.loadState == AudioDataLoadState.Loading)
            {
                yield return null;
            }
        }

        public IEnumerator LoadMusicAssetFromClipASync(MusicPlayerData data)
        {
            yield return LoadAudioClipAssetASync(data.AudioClip);
            // If the clip ends in neither Loaded nor Failed, for example still Unloaded, neither
            // callback fires.
            if (data.AudioClip.loadState == AudioDataLoadState.Loaded)
            {
                data.FinishedLoading();
            }
            else if (data.AudioClip.loadState == AudioDataLoadState.Failed)
            {
                data.FinishedWithError("Could not load audio clip from asset file");
            }
        }
    }
}
