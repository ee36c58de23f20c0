/*
 * Plays the credits sequence over a video. Once the video is playing and a starting delay has
 * passed, it steps through localized credit entries one display at a time. Each display is either
 * a coloured role-and-name text block or a logo sprite, placed at one of seven screen positions.
 * Waits between displays are counted in video frames so the credits stay in step with the footage,
 * and they switch to game time once the video reaches its end. The videoEnded flag links the
 * video's loop-point event, the frame wait and the final exit, which shows a loading screen,
 * unloads the credits scene and loads the hideout stage.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

#pragma warning disable 0649

namespace Reptile
{
    public class CreditsManager : MonoBehaviour
    {
        #region Unity inspector statuses

        public VideoPlayer videoPlayer;
        public TextMeshProUGUI textBox;
        public Image logoImage;

        public Vector2 insideOffset = new Vector2(20f, 10f);
        /// <summary>
        /// Converted once in Start into the hex string held by titlesColourText, which goes into
        /// every role's rich-text colour tag.
        /// </summary>
        public Color32 titlesColour;
        internal string titlesColourText;

        public float startingDelay;
        public float timeBetweenCredits;

        [Tooltip("Order should be that of PositionTag enum! Starting with CENTER rect.")]
        public RectTransform[] availablePositions;

        public Sprite[] spritesToUse;

        /// <summary>
        /// Key of the next credit entry. Keys run from "1" up to creditsCount inclusive, so
        /// counting starts at 1, and ShowNextCredit reports the end once the index passes
        /// creditsCount.
        /// </summary>
        private int creditsIndex = 1;
        private int creditsCount;

        /// <summary>
        /// Entries are matched by name against each credit's position text with Enum.TryParse,
        /// which is case-sensitive in this overload, so the text must spell these names exactly;
        /// any other non-blank text falls back to CENTER.
        /// </summary>
        private enum PositionTag
        {
            CENTER,
            LEFT_TOP,
            LEFT_CENTER,
            LEFT_BOTTOM,
            RIGHT_TOP,
            RIGHT_CENTER,
            RIGHT_BOTTOM
        }
        #endregion

        #region Private vars

        /// <summary>
        /// Set by VideoEnded at the player's loop point. WaitForSecondsVideoSynced reads it to
        /// switch to game-time waiting, and CreditsCycle reads it to know when to leave the scene.
        /// </summary>
        private bool videoEnded;

        #endregion

        #region Mono functions

        private void Start()
        {
            // The group length bounds creditsIndex. The localizer is cast to the TextMeshPro
            // implementation, which is the type that exposes this length.
            creditsCount = (Core.Instance.Localizer as TextMeshProGameTextLocalizer).GetCreditsGroupLength();
            titlesColourText = ConvertToColourCode(titlesColour);
            // Both display objects start hidden; only ShowNextText or ShowNextImage reveals them,
            // after the starting delay.
            textBox.gameObject.SetActive(false);
            logoImage.gameObject.SetActive(false);
            // These are static events, so OnDestroy removes the same handlers to stop a destroyed
            // manager from being called back.
            Core.OnCoreUpdatePaused += PauseVideo;
            Core.OnCoreUpdateUnPaused += UnpauseVideo;
            // Forces Core out of any pause so the credits run regardless of the pause state the
            // scene was entered with.
            Core.Instance.UnPauseCore(PauseType.ForceOff);
            StartCoroutine(CreditsCycle());
        }

        /// <summary>
        /// Writes each channel as two uppercase hex digits in RGBA order, e.g. (255, 128, 0, 255)
        /// gives "#FF8000FF", the form a TextMeshPro color tag accepts.
        /// </summary>
        internal static string ConvertToColourCode(Color32 color)
        {
            return $"#{color.r:X2}{color.g:X2}{color.b:X2}{color.a:X2}";
        }

        private void OnDestroy()
        {
            Core.OnCoreUpdatePaused -= PauseVideo;
            Core.OnCoreUpdateUnPaused -= UnpauseVideo;
        }

        /// <summary>
        /// Losing focus pauses the video and regaining it resumes playback, so the frame-based
        /// waits also halt while the window is in the background.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            if (focus)
            {
                UnpauseVideo();
                return;
            }

            PauseVideo();
        }

        #endregion

        #region Public functions

        internal void PauseVideo()
        {
            videoPlayer.Pause();
        }

        internal void UnpauseVideo()
        {
            videoPlayer.Play();
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Shows one text block, hides the logo, and picks alignment and horizontal margins from
        /// the position. marginSize is a quarter of the canvas width; e.g. a width of 1920 gives
        /// 480. CENTER then leaves 240 on each side, LEFT_* keeps a 960 right margin so the text
        /// stays in the left half, and RIGHT_* keeps a 960 left margin. TextMeshPro margins are x
        /// left, y top, z right, w bottom; top and bottom stay zero.
        /// </summary>
        private void ShowNextText(string textToPrint, PositionTag positionTag)
        {
            textBox.gameObject.SetActive(true);
            logoImage.gameObject.SetActive(false);

            textBox.text = textToPrint;
            var alignment = TextAlignmentOptions.BottomLeft;
            var margin = Vector4.zero;
            float marginSize = textBox.canvas.RectTransform().sizeDelta.x / 4f;
            switch(positionTag)
            {
                case PositionTag.CENTER:
                    alignment = TextAlignmentOptions.Center;
                    margin.x = marginSize / 2;
                    margin.z = marginSize / 2;
                    break;
                case PositionTag.LEFT_TOP:
                    alignment = TextAlignmentOptions.TopLeft;
                    margin.x = 0;
                    margin.z = marginSize * 2;
                    break;
                case PositionTag.LEFT_CENTER:
                    alignment = TextAlignmentOptions.BaselineLeft;
                    margin.x = 0;
                    margin.z = marginSize * 2;
                    break;
                case PositionTag.LEFT_BOTTOM:
                    alignment = TextAlignmentOptions.BottomLeft;
                    margin.x = 0;
                    margin.z = marginSize * 2;
                    break;
                case PositionTag.RIGHT_TOP:
                    alignment = TextAlignmentOptions.TopRight;
                    margin.x = marginSize * 2;
                    margin.z = 0;
                    break;
                case PositionTag.RIGHT_CENTER:
                    alignment = TextAlignmentOptions.BaselineRight;
                    margin.x = marginSize * 2;
                    margin.z = 0;
                    break;
                case PositionTag.RIGHT_BOTTOM:
                    alignment = TextAlignmentOptions.BottomRight;
                    margin.x = marginSize * 2;
                    margin.z = 0;
                    break;
                default:
                    break;
            }
            textBox.alignment = alignment;
            textBox.margin = margin;
        }

        /// <summary>
        /// Only the last character of the identifier is parsed, so sprite indexes 0 to 9 can be
        /// reached. A non-digit or an index past the end of spritesToUse hides both the text and
        /// the logo instead of showing anything.
        /// </summary>
        private void ShowNextImage(string imageIdentifierText, PositionTag positionTag)
        {
            int spriteIndex = 0;
            bool parseSuccess = int.TryParse(imageIdentifierText[imageIdentifierText.Length - 1].ToString(), out spriteIndex);
            if (!parseSuccess || spriteIndex >= spritesToUse.Length)
            {
                textBox.gameObject.SetActive(false);
                logoImage.gameObject.SetActive(false);
                return;
            }

            // Positions are local to the image's parent. Horizontal placement is plus or minus
            // insideOffset.x, and the top and bottom positions also shift by half the image
            // height. E.g. with insideOffset (20, 10) and height 100, LEFT_TOP lands at (-20, 60),
            // LEFT_BOTTOM at (-20, -60), LEFT_CENTER at (-20, -10) and RIGHT_CENTER at (20, 10).
            switch (positionTag)
            {
                case PositionTag.CENTER:
                    logoImage.rectTransform.localPosition = new Vector2(0, 0);
                    break;
                case PositionTag.LEFT_TOP:
                    logoImage.rectTransform.localPosition = new Vector2(-insideOffset.x, insideOffset.y + (logoImage.rectTransform.sizeDelta.y * 0.5f));
                    break;
                case PositionTag.LEFT_CENTER:
                    logoImage.rectTransform.localPosition = new Vector2(-insideOffset.x, -insideOffset.y);
                    break;
                case PositionTag.LEFT_BOTTOM:
                    logoImage.rectTransform.localPosition = new Vector2(-insideOffset.x, -insideOffset.y - (logoImage.rectTransform.sizeDelta.y * 0.5f));
                    break;
                case PositionTag.RIGHT_TOP:
                    logoImage.rectTransform.localPosition = new Vector2(insideOffset.x, insideOffset.y + (logoImage.rectTransform.sizeDelta.y * 0.5f));
                    break;
                case PositionTag.RIGHT_CENTER:
                    logoImage.rectTransform.localPosition = new Vector2(insideOffset.x, insideOffset.y);
                    break;
                case PositionTag.RIGHT_BOTTOM:
                    logoImage.rectTransform.localPosition = new Vector2(insideOffset.x, -insideOffset.y - (logoImage.rectTransform.sizeDelta.y * 0.5f));
                    break;
                default:
                    break;
            }

            textBox.gameObject.SetActive(false);
            logoImage.gameObject.SetActive(true);

            logoImage.sprite = spritesToUse[spriteIndex];
        }

        /// <summary>
        /// Shows one display's worth of credits and returns whether entries remain. Entries chained
        /// by non-blank link text are handled in one call: text entries are appended into a single
        /// block separated by blank lines, while an image entry is shown at once. Blank position
        /// text keeps the tag from the previous entry in the chain. Example with creditsCount 3,
        /// entry 1 linked and entry 2 not: the first call shows 1 and 2 together, leaves
        /// creditsIndex at 3 and returns true; the second call shows 3 and returns false.
        /// </summary>
        private bool ShowNextCredit()
        {
            PositionTag tag = PositionTag.CENTER;
            bool isLinked = false;
            bool hasText = false;
            string printingText = string.Empty;
            do
            {
                string key = creditsIndex.ToString();
                string roleText = Core.Instance.Localizer.GetCreditsText(key);
                // Besides the role, each entry is read with indexes 2 and 3 for position and link
                // text; index 1, the name, is read only for text entries.
                string positionText = Core.Instance.Localizer.GetCreditsText(key, 2);
                string linkText = Core.Instance.Localizer.GetCreditsText(key, 3);

                if(!string.IsNullOrWhiteSpace(positionText))
                {
                    bool parseSuccess = System.Enum.TryParse<PositionTag>(positionText, out tag);
                    if(!parseSuccess)
                    {
                        tag = PositionTag.CENTER;
                    }
                }
                    
                isLinked = !string.IsNullOrWhiteSpace(linkText);

                // A role starting with an underscore marks an image entry whose identifier ends in
                // the sprite index.
                if(roleText[0] == '_')
                {
                    ShowNextImage(roleText, tag);
                }
                else
                {
                    hasText = true;
                    string name = Core.Instance.Localizer.GetCreditsText(key, 1);
                    int entryStart = printingText.Length;
                    // E.g. role "Director" gives "<color=#FF8000FF>Director</color><br>" followed
                    // by the name, with the role on its own coloured line.
                    printingText += "<color=" + titlesColourText + ">" + roleText + "</color><br>" + name;
                    if (roleText[0] == '*')
                    {
                        // This replaces this entry's role and name with the name alone, keeping
                        // text gathered from earlier linked entries in the same group.
                        printingText = printingText.Substring(0, entryStart) + (name ?? "");
                    }
                    // The blank-line separator is added only when another entry follows in the
                    // same block.
                    if (isLinked)
                        printingText += "<br><br>";
                }

                if (isLinked)
                {
                    creditsIndex++;
                    // Ends the chain at the last entry even if it carries link text, so no key
                    // beyond creditsCount is read.
                    if(creditsIndex > creditsCount)
                    {
                        break;
                    }
                }

            } while (isLinked);

            // A chain of image entries only leaves the text box as ShowNextImage set it.
            if(hasText)
            {
                ShowNextText(printingText, tag);
            }
            
            creditsIndex++;
            return creditsIndex > creditsCount? false : true;
        }
        #endregion

        #region Coroutines

        /// <summary>
        /// Handler for the player's loop-point event; stopping the player keeps it from restarting,
        /// and the flag releases both waiting coroutines.
        /// </summary>
        private void VideoEnded(VideoPlayer videoPlayer)
        {
            videoEnded = true;
            videoPlayer.Stop();
        }

        /// <summary>
        /// Shows the loading screen first, then unloads this scene and loads the hideout stage.
        /// </summary>
        private void ExitCreditsScene()
        {
            Core.Instance.BaseModule.ShowLoadingScreen();
            Core.Instance.BaseModule.UnloadCreditsScene();
            Core.Instance.BaseModule.LoadStage(Stage.hideout);
        }

        /// <summary>
        /// Drives the whole sequence. It waits for playback to begin, then for the starting delay,
        /// and only then resets videoEnded and subscribes to the loop-point event. The loop waits
        /// only after a display that leaves entries remaining, so the extra wait after it gives the
        /// final credit its time on screen. After that it waits for the video to end, unsubscribes
        /// and exits the scene.
        /// </summary>
        internal IEnumerator CreditsCycle()
        {
            if(!videoPlayer.isPlaying)
            {
                yield return new WaitUntil(()=>videoPlayer.isPlaying);
            }

            yield return WaitForSecondsVideoSynced(startingDelay);

            videoEnded = false;
            videoPlayer.loopPointReached += VideoEnded;
            while (ShowNextCredit())
            {
                yield return WaitForSecondsVideoSynced(timeBetweenCredits);
            }

            yield return WaitForSecondsVideoSynced(timeBetweenCredits);
            // Only the text box is hidden here; a logo shown by a final image entry stays visible
            // until the scene unloads.
            textBox.gameObject.SetActive(false);

            yield return new WaitUntil(()=>videoEnded);
            videoPlayer.loopPointReached -= VideoEnded;
            ExitCreditsScene();
        }

        /// <summary>
        /// Waits until a frame target that is rounded up to a whole-second boundary of the video.
        /// E.g. frame 100, 2 seconds at 30 fps gives 100 + 60 = 160, and ceil(160 / 30) = 6 makes
        /// the target 6 × 30 = 180. If the video ends first, the rest of the wait is finished in
        /// game time.
        /// </summary>
        internal IEnumerator WaitForSecondsVideoSynced(float seconds)
        {
            double endTime = videoPlayer.time + seconds;
            double currentTime = videoPlayer.time;
            long endFrame = videoPlayer.frame + Mathf.RoundToInt(seconds * (float)videoPlayer.frameRate);
            float frameRate = (float)videoPlayer.frameRate;
            endFrame = (long)(Mathf.CeilToInt((float)endFrame / frameRate) * frameRate);
            while (videoPlayer.frame < endFrame)
            {
                yield return null;
                if(videoEnded)
                {
                    // overflow is the time already spent in this wait, measured from the start
                    // time, endTime minus seconds. The new end time leaves only the remaining part
                    // to wait out on Time.time.
                    double overflow = currentTime - (endTime - seconds);
                    endTime = Time.time + seconds - overflow;
                    while (currentTime < endTime)
                    {
                        yield return null;
                        currentTime = Time.time;
                    }
                    break;
                }
                currentTime = videoPlayer.time;
            }
        }
        #endregion
    }
}
