// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest, UnityWebRequestMultimedia, DownloadHandler, DownloadHandlerAudioClip) as the music loader uses it; plain: local files only, read when the request is sent, and an audio clip gets the length its WAV or Ogg Vorbis header gives.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4,
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; }
        public string method { get; }
        public DownloadHandler downloadHandler { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone => result != Result.InProgress;

        /// <summary>Reads the file at once; the operation is done when it returns.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (isDone)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be changed.");
            }
            string path = LocalPath(url);
            if (path == null)
            {
                Finish(Result.ConnectionError, "Only local files can be read: " + url);
            }
            else if (!File.Exists(path))
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host: file not found: " + path);
            }
            else
            {
                string failure = downloadHandler?.Receive(path, File.ReadAllBytes(path));
                Finish(failure == null ? Result.Success : Result.DataProcessingError, failure);
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Dispose()
        {
        }

        private void Finish(Result outcome, string message)
        {
            result = outcome;
            error = message;
        }

        /// <summary>The file path of a file:// URI or a plain path; null for any other scheme.</summary>
        private static string LocalPath(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.Scheme != Uri.UriSchemeFile && uri.Scheme.Length > 1)
            {
                return null;
            }
            return uri != null && uri.IsFile ? uri.LocalPath : url;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            Complete();
        }

        public UnityWebRequest webRequest { get; }
    }

    public abstract class DownloadHandler
    {
        public byte[] data { get; private set; }

        /// <summary>Takes the file's bytes; returns why they cannot be used, or null.</summary>
        internal virtual string Receive(string path, byte[] bytes)
        {
            data = bytes;
            return null;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType audioType;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            this.audioType = audioType;
        }

        public AudioClip audioClip { get; private set; }

        /// <summary>The clip of a successful request; throws for a request that failed, as the engine does.</summary>
        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAudioClip handler))
            {
                throw new InvalidOperationException("The UnityWebRequest has no DownloadHandlerAudioClip.");
            }
            if (www.result != UnityWebRequest.Result.Success)
            {
                throw new InvalidOperationException("Cannot create an audio clip from a failed request: " + www.error);
            }
            return handler.audioClip;
        }

        internal override string Receive(string path, byte[] bytes)
        {
            base.Receive(path, bytes);
            if (!AudioFileHeader.TryRead(bytes, audioType, out int samples, out int channels, out int frequency))
            {
                return "Error: Cannot create FMOD::Sound instance for clip \"" + path + "\" (" + audioType + ")";
            }
            audioClip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), samples, channels, frequency, false);
            return null;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType));
        }
    }
}
