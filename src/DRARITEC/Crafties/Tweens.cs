using UnityEngine;

// BannerView only holds these tweens as fields; nothing drives them.
namespace DRARITEC.Crafties.Animation
{
	public class TweenPosition : MonoBehaviour
	{
	}

	public class TweenAlpha : MonoBehaviour
	{
	}
}
