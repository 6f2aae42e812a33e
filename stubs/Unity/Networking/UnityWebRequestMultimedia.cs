// Stand-in for Unity's UnityWebRequestMultimedia: a GET whose DownloadHandlerAudioClip turns the
// body into an AudioClip.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }
}
