// Stand-in for the Easy Movie Texture video plug-in (MediaPlayerCtrl, MediaPlayerFullScreenCtrl): no video is decoded.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public void Load(string strFileName) { }
}

public class MediaPlayerFullScreenCtrl : MonoBehaviour
{
    public GameObject m_objVideo;
}
