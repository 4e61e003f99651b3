/*
 * Intro screen state that plays a cross-fading slideshow of sprites over an audio clip and loads
 * the next scene once the clip stops, and that also drives a self-scrolling credits view. Awake
 * starts a repeating timer whose ChangeImage, ShowNextImage, InitFadeOut and ChangeFirstImage
 * chain fades the front image in, holds it, stages the following sprite on the secondary image
 * behind it and fades the front out. Update watches the audio and calls SkipIntro once. OnEnter
 * and OnUpdate handle the credits: they start at the top behind a padding spacer, scroll down in
 * unscaled time, then drop the spacer and hand scrolling to the user.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Beldavik;
using Beldavik.SceneManagement;

namespace Beldavik.UI
{    
    public class UIIntroMenu : MenuState
    {
        #region Unity Methods
        /// <summary>
        /// One timer cycle with m_delayBetweenImages 2 and fadeDuration 0.5: the front image fades
        /// in from 0 to 0.5 s, holds until 2 s, fades out from 2 to 2.5 s, and the next cycle
        /// starts at 4 s.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Invoke by twice the actual duration to make "room" for fading in/out
            InvokeRepeating("ChangeImage", 0f, m_delayBetweenImages * 2);

            // Play the audio when we start the animation
            audio = GetComponent<AudioSource>();
            // Needs an AudioSource on the same GameObject; the clip starts here, and its end is
            // what Update treats as the end of the intro.
            audio.clip = m_audioClip;
            audio.Play();

        }

        protected void Update()
        {
            /*flag bool is needed because audio.isPlaying is false until the audio interface initialized*/
            if (!audio.isPlaying && !m_hasFinishedIntro)
            {
                // Set before the call so the scene load is requested only once, even though Update
                // keeps running while it loads.
                m_hasFinishedIntro = true;
                SkipIntro();
            }
        }
        #endregion

        #region Animation of the intro screens
        private void ChangeImage()
        {
            /*fade in to the current image*/
            LeanTween.alpha(m_image.rectTransform, 1, fadeDuration).setOnComplete(ShowNextImage);
        }

        private void ShowNextImage()
        {
            /*render the next image (fade in/out is complete here)*/
            Invoke("InitFadeOut", m_delayBetweenImages - fadeDuration);
        }

        private void InitFadeOut()
        {
            /*init fade to the next image*/
            nextImage = currentImage + 1;
            // Wraps to index 0 past the last sprite.
            if (nextImage > m_images.Count - 1) nextImage = 0;

            // The upcoming sprite goes on the secondary image, which shows through as the front
            // image fades to transparent.
            m_secondaryImage.sprite = m_images[nextImage];
            LeanTween.alpha(m_image.rectTransform, 0, fadeDuration).setOnComplete(ChangeFirstImage);
        }

        private void ChangeFirstImage()
        {
            /*restore image transparency to avoid transparent image placeholder*/
            // Picks the image after the one now beneath, which fades in over it next.
            currentImage = nextImage + 1;
            // Traced with three sprites starting at 0: sprite 1 is staged behind, the front
            // becomes 2 while transparent and fades in over 1; the next cycle stages 0 and brings
            // 1 to the front.
            if (currentImage > m_images.Count - 1) currentImage = 0;
            m_image.sprite = m_images[currentImage];
        }
        #endregion

        #region Public Methods
        public void SkipIntro()
        {
           // Called by Update when the audio ends and public for direct calls; it only starts the
           // asynchronous load of m_nextScene.
           SceneManager.LoadSceneAsync(m_nextScene);
        }

        public void GoBack() { m_onGoBack.Invoke(); }
        #endregion

        #region Overrides
        public override void OnEnter()
        {
            base.OnEnter();

            // Always load the full credits.
            m_creditsField.text = m_creditsContent.text;

            // Set paddings.
            m_creditsLayout.padding.top = startTopPadding;

            // Reset.
            m_isDoneScrolling                   = false;
            // User scrolling is locked while the automatic scroll runs.
            m_scrollView.horizontal             = false;
            m_scrollView.vertical               = false;
            // 1 is the top of the scroll range and 0 the bottom, so the credits begin at their
            // first line.
            m_scrollView.verticalNormalizedPosition = 1f;
        }

        public override void OnUpdate()
        {
            // Scroll if normal credits mode.
            if (!m_isDoneScrolling)
            {
                // Moves a fixed fraction of the whole range per second whatever the text length:
                // at 0.1 the run from top to bottom takes about 10 seconds.
                m_scrollView.verticalNormalizedPosition -= m_scrollSpeed * TimeManager.unscaledDeltaTime;
                if (m_scrollView.verticalNormalizedPosition <= 0f)
                {
                    // Remove padding spacer.
                    m_creditsFitter.enabled = false;
                    // The fitter is switched off around the padding change and canvases are forced
                    // to update so the content height shrinks at once, before the position is
                    // pinned to the bottom.
                    m_creditsLayout.padding.top = 0;
                    m_creditsFitter.enabled = true;
                    Canvas.ForceUpdateCanvases();
                    
                    // Reset.
                    m_isDoneScrolling                   = true;
                    m_scrollView.verticalNormalizedPosition = 0f;
                    // From here the user scrolls the credits by hand, and OnUpdate leaves them
                    // alone until the next OnEnter.
                    m_scrollView.vertical               = true;
                }
            }
        }
        #endregion
        
        #region Editor Methods
        private void Reset()
        {
            ID = "UIIntroMenu";
        }
        #endregion

        #region Inspector Methods

        [Header("Parameters")]
        [SerializeField] private TextAsset                      m_creditsContent        = null;
        [SerializeField] private Text                           m_creditsField          = null;
        [SerializeField] private ScrollRect                     m_scrollView            = null;
        [SerializeField] private VerticalLayoutGroup            m_creditsLayout         = null;
        [SerializeField] private ContentSizeFitter              m_creditsFitter         = null;
        [SerializeField] private float                          m_scrollSpeed           = 0.1f;

        [SerializeField] private AudioClip m_audioClip;

        [SerializeField] private Image                          m_image;
        [SerializeField] private Image                          m_secondaryImage;
        [SerializeField] private List<Sprite>                   m_images                = null;
        [SerializeField] private float                          m_delayBetweenImages    = 0.1f;
        /// <summary>
        /// Index of the sprite on the front image; nextImage is the one staged on the secondary
        /// image.
        /// </summary>
        private int currentImage;
        private int nextImage;
        private AudioSource audio;
        [SerializeField] private string                         m_nextScene             = null;
        [SerializeField] private float                          fadeDuration            = 0f;
        [SerializeField] private int                            startTopPadding         = 0;

        [Header("Transitions")]
        [SerializeField] private UnityEvent                     m_onGoBack              = new UnityEvent();
        #endregion

        #region Private Members
        private bool                                            m_isDoneScrolling       = false;
        private bool                                            m_hasFinishedIntro      = false;
        #endregion
    }
}
