// Stand-in for the Easy Movie Texture video plug-in (MediaPlayerCtrl, MediaPlayerFullScreenCtrl): no video is decoded, the loaded file is kept.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public string m_strFileName;

    public void Load(string strFileName)
    {
        m_strFileName = strFileName;
    }
}

public class MediaPlayerFullScreenCtrl : MonoBehaviour
{
    public GameObject m_objVideo;
}
