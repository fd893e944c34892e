/*
 * A popup text box whose size, text alignment and wrapping, background, content fitting and frame
 * visibility can be set at any time. Each setting is stored in a field and applied to the view
 * only once its objects exist. BindGameObjects applies the background and frame settings when the
 * prefab is bound. Show re-applies the size and text settings after the base class shows the box.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
	public class TextBox : RadioMessagePopup
	{
		public bool FrameEnabled
		{
			get { return frameEnabled; }
			set
			{
				frameEnabled = value;
				// transform is null until the prefab is bound; BindGameObjects applies the stored
				// flag then.
				if (transform != null)
					ApplyFrameSettings();
			}
		}

		public bool BackgroundEnabled
		{
			get { return backgroundEnabled; }
			set
            {
                backgroundEnabled = value; 
                // Before binding only the flag is stored; ApplyBackgroundSettings copies it onto
                // the image later.
                if(backgroundImage != null)
				     backgroundImage.enabled = value;
            }
		}

        int width = 200;
        int height = 100;
        TextAnchor alignment = TextAnchor.MiddleCenter;
        HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Overflow;
        VerticalWrapMode verticalOverflow = VerticalWrapMode.Overflow;

		public void SetSize(int width, int height)
		{
			this.width = width;
			this.height = height;

            if (transform != null)
            {
                var trans = transform as RectTransform;
                var anchorMin = trans.anchorMin;
                var anchorMax = trans.anchorMax;
                // With both anchors collapsed to one point, sizeDelta equals the rect's size, so
                // width and height are written as pixels before the original anchors are put back.
                trans.anchorMin = trans.anchorMax = Vector2.zero;
                trans.sizeDelta = new Vector2(width, height);
                trans.anchorMin = anchorMin;
                trans.anchorMax = anchorMax;
            }
		}

		public void SetTextSettings(TextAnchor alignment, HorizontalWrapMode horizontalOverflow,VerticalWrapMode verticalOverflow)
		{
			this.alignment = alignment;
			this.horizontalOverflow = horizontalOverflow;
			this.verticalOverflow = verticalOverflow;

			if (label == null)
				return;

			label.alignment = alignment;
			label.horizontalOverflow = horizontalOverflow;
			label.verticalOverflow = verticalOverflow;
		}

        public override void Show()
        {
            base.Show();
            SetSize(width, height);
            SetTextSettings(alignment, horizontalOverflow, verticalOverflow);
        }

		private Image backgroundImage;
		private ContentSizeFitter contentSizeFitter;
		private IObjectConcealer frameConcealer;
		private bool frameEnabled;

		ContentSizeFitter.FitMode horizontalFit;
		ContentSizeFitter.FitMode verticalFit;

		bool backgroundEnabled;

		public void SetBackgroundSettings(ContentSizeFitter.FitMode horizontalFit, ContentSizeFitter.FitMode verticalFit)
		{
			this.horizontalFit = horizontalFit;
			this.verticalFit = verticalFit;
			if (transform != null)
				ApplyBackgroundSettings();
		}

		protected override Transform DownloadPrefab()
		{
			return UnityEngine.Resources.Load<Transform>("Prefabs/UI/TextBox");
		}

		protected override void BindGameObjects(Transform transform)
		{
			base.BindGameObjects(transform);

			backgroundImage = transform.GetComponent<Image>();
			contentSizeFitter = transform.GetComponent<ContentSizeFitter>();
			// The prefab needs a child named Frame, whose visibility is switched through a
			// SimpleObjectConcealer.
			frameConcealer = new SimpleObjectConcealer(transform.Find("Frame").gameObject);

			ApplyBackgroundSettings();
			ApplyFrameSettings();
		}

		private void ApplyBackgroundSettings()
		{
			backgroundImage.enabled = backgroundEnabled;
			contentSizeFitter.horizontalFit = horizontalFit;
			contentSizeFitter.verticalFit = verticalFit;
			// The fixed width and height matter only when some axis is not sized by the
			// ContentSizeFitter, so SetSize runs only then.
			if (horizontalFit == ContentSizeFitter.FitMode.Unconstrained
				|| verticalFit == ContentSizeFitter.FitMode.Unconstrained)
				SetSize(width, height);
		}

		private void ApplyFrameSettings()
		{
			if (frameEnabled)
				frameConcealer.Show();
			else
				frameConcealer.Hide();
		}
	}
}
