/*
 * A full-screen banner window that shows a downloaded texture scaled to cover the screen and sits
 * on top of interfaces opened after it. Its close button appears after a delay that NormeNoSystem
 * reads from its config. Clicks are reported through BannerClicked and CloseClicked. Close and
 * Hide both unsubscribe from the UI controller and destroy the object; only Close raises
 * CloseClicked.
 */
using DRARITEC.Crafties.Animation;
using DRARITEC.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.Banner
{
	public class BannerView : Window, NormeNo.IBannerView
	{
		private TweenPosition _moveTweener;
		private TweenAlpha _alphaTweener;
		private bool _isHiding;
		[SerializeField] private Image _texture;
		[SerializeField] private bool _hideImmediately;
		[SerializeField] private GameObject _btnClose;
		private int _timeShowBtnClose;

		public event Action BannerClicked;
		public event Action CloseClicked;

		public override void Start()
		{
			base.Start();
			if (_texture != null)
			{
				return;
			}

			// Falls back to the first Image among the children when none is assigned in the
			// Inspector.
			_texture = GetComponentInChildren<Image>();
			if (_texture == null)
			{
				Debug.LogError("UITexture not found!");
			}
		}

		public void Show(Texture2D texture)
		{
			// The sprite pivot is set to the bottom-left corner (0,0), and the rect covers the
			// whole texture.
			_texture.overrideSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
				new Vector2(0, 0));
			transform.SetParent(UIController.transform);
			// Stretches the view's RectTransform across its new parent before the image is scaled.
			ResetBanner();
			float currRt = (float)texture.width / texture.height;
			float screenRt = (float)Screen.width / Screen.height;
			float scale;
			// Picks a uniform scale so the image covers the screen. For a 512x1024 texture (ratio
			// 0.5) on a 1920x1080 screen (about 1.778), the scale is 1.778 / 0.5 ≈ 3.56. For a
			// 1024x512 texture (ratio 2), the scale is 1080 * 2 / 1920 = 1.125.
			if (currRt < screenRt)
			{
				scale = screenRt / currRt;
			}
			else
			{
				scale = Screen.height * currRt / Screen.width;
			}

			_texture.GetComponent<RectTransform>().localScale = new Vector3(scale, scale, 1);

			Open();
			// Subscribes so that the next interface opened after the banner can push the banner
			// back to the top of the draw order.
			UIController.InterfaceOpened += UiControllerOnInterfaceOpened;
			// Uses the static delay as it stands at this moment. It keeps its default of 0 until
			// the banner config has been parsed.
			StartCoroutine(ShowBtnClose(NormeNoSystem.ShowTimeBtnClose));
		}

		private IEnumerator ShowBtnClose(float time)
		{
			yield return new WaitForSeconds(time);
			_btnClose.SetActive(true);
		}

		/// <summary>
		/// Unsubscribes on the first call, so the banner moves to the front only once, after the
		/// first interface that opens over it.
		/// </summary>
		private void UiControllerOnInterfaceOpened(Interface iface)
		{
			UIController.InterfaceOpened -= UiControllerOnInterfaceOpened;
			GetComponent<RectTransform>().SetAsLastSibling();
		}

		private void ResetBanner()
		{
			transform.localPosition = Vector3.zero;
			transform.localScale = Vector3.one;
			var r = GetComponent<RectTransform>();
			r.anchorMin = Vector2.zero;
			r.anchorMax = Vector2.one;
			r.offsetMin = Vector2.zero;
			r.offsetMax = Vector2.zero;
		}

		public void OnBannerClicked()
		{
			if (BannerClicked != null)
			{
				BannerClicked();
			}
		}

		public override void Close()
		{
			// Cleanup runs after the base close and the CloseClicked event. Hide does the same
			// cleanup without raising the event.
			base.Close();
			if (CloseClicked != null)
				CloseClicked();
			UIController.InterfaceOpened -= UiControllerOnInterfaceOpened;
			Destroy(this.gameObject);
		}

		public void Hide()
		{
			UIController.InterfaceOpened -= UiControllerOnInterfaceOpened;
			Destroy(this.gameObject);
		}
	}
}
