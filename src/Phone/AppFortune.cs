/*
 * Runs a once-per-day fortune app on the phone, where the user chooses Yes or No. Yes draws a
 * fortune, unlocks it, records the day in the current save slot and plays an eight-ball reveal
 * that ends by adding boost charge to the player. Each time the app opens it restarts a paused,
 * reusable sequence that resets the choice. If the save shows a fortune already drawn on today's
 * date, that sequence swaps to a blocked panel with an animated ZZZ. A Yes runs ActivateButton,
 * then ShowFortune, then the RevealFortune coroutine, then the prebuilt revealFortune sequence,
 * whose last callback reads the player, boost amount and pickup count that RevealFortune stored in
 * fields. OnAppInit must run first, since it captures the positions ResetToInitial restores and
 * builds the sequences the other handlers restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Reptile.Phone
{
    public class AppFortune : App
    {
        /// <summary>
        /// Colour of the highlighted choice's label; a deselected label goes back to white.
        /// </summary>
        [SerializeField] private Color textSelectedColor = Color.blue;
        /// <summary>
        /// Index 0 is Yes and index 1 is No: ActivateButton shows a fortune for 0 and closes the
        /// app otherwise. yesNoImage uses the same indexing.
        /// </summary>
        [SerializeField] private TextMeshProUGUI[] yesNoButton = new TextMeshProUGUI[2];
        [SerializeField] private Image[] yesNoImage = new Image[2];
        
        [SerializeField] private GameObject initialPanel;
        [SerializeField] private GameObject blockedPanel;
        [SerializeField] private GameObject bottomAskPrompt;
        [SerializeField] private TextMeshProUGUI m_FortuneLabel;
        
        [SerializeField] private RectTransform fortuneRectTransform;
        [SerializeField] private RectTransform eightBallRectTransform;
        [SerializeField] private RectTransform eyeRectTransform;
        /// <summary>
        /// Target for DOMoveY in the reveal sequence, so it is a world-space Y, not a local one.
        /// </summary>
        [SerializeField] private float eightBallYPositionOutOfScreenBottom = -1200f;
        /// <summary>
        /// World-space Y the eight ball falls to over 2 seconds while the iris shuffles shapes.
        /// </summary>
        [SerializeField] private float eightBallYPositionFortuneReveal;
        /// <summary>
        /// Anchored Y the eye moves to during the reveal.
        /// </summary>
        [SerializeField] private float eyeYPositionFortuneReveal = -10f;
        [SerializeField] private Image irisImage;

        [SerializeField] private Sprite eightSprite;
        /// <summary>
        /// Shapes the iris cycles through while shaking; RevealFortune settles on index 2, so at
        /// least three are needed.
        /// </summary>
        [SerializeField] private Sprite[] shapeSprites;

        [SerializeField] private Transform fortunePickupPosition;
        /// <summary>
        /// Drawn from instead of the regular unlockables on one roll in five.
        /// </summary>
        [SerializeField] private FortuneRare[] rareFortunes;

        [SerializeField] private TextMeshProUGUI zzzText;
        /// <summary>
        /// Both the largest scale a letter reaches and the period after which each letter's cycle
        /// wraps.
        /// </summary>
        [SerializeField] private float zzzMaxScale = 5;

        /// <summary>
        /// Growth of zzzScale per unit of Core.dt.
        /// </summary>
        [SerializeField] private float zzzScaleDelta = .25f;
        /// <summary>
        /// Drift each letter reaches by the end of its cycle, interpolated from zero.
        /// </summary>
        [SerializeField] private float zzzOffsetX = -200f;
        [SerializeField] private float zzzOffsetY = 50f;

        private RectTransform rectTransform;

        private Sequence openAppSequence;
        private Sequence closeAppSequence;

        private int selectedButton;
        /// <summary>
        /// Input handlers act only in Initial; Blocked is set on opening when today's fortune is
        /// already taken.
        /// </summary>
        private FortuneState state = FortuneState.Initial;

        private Player currentPlayer;
        /// <summary>
        /// Set in RevealFortune and read later by the reveal sequence's callback, which is built
        /// before these values exist.
        /// </summary>
        private float boostAmount;
        private int boostPickups;

        private Sequence revealFortune;
        private Tween eightBallTween;

        private float zzzScale;

        private Image selectedButtonImage;

        /// <summary>
        /// Captured once in OnAppInit so each opening can put the eight ball and eye back after a
        /// reveal has moved them.
        /// </summary>
        private Vector3 originalPositionEightBall;
        private Vector3 originalPositionEye;

        private enum FortuneState
        {
            Initial = 0,
            Showing = 1,
            Blocked = 2,
        }

        private delegate void buttonAction();

        protected override void OnAppInit()
        {
            rectTransform = GetComponent<RectTransform>();

            // Hidden until RevealFortune scales the label up.
            m_FortuneLabel.rectTransform.localScale = Vector3.zero;

            // Must be captured before ResetToInitial runs, since it writes these values back.
            originalPositionEightBall = eightBallRectTransform.localPosition;
            originalPositionEye = eyeRectTransform.localPosition;
            ResetToInitial();
            InitRevealSequence();

            openAppSequence = DOTween.Sequence();
            // Kept alive and paused so OnAppEnable can Restart it on every opening.
            openAppSequence.SetAutoKill(false);
            openAppSequence.Pause();
            // Resets the choice to Yes, then blocks the app if the save's last crack falls on
            // today's local calendar date; for example, a fortune taken at 23:50 does not block
            // the app at 00:05 the next day.
            openAppSequence.AppendCallback(() =>
            {
                selectedButton = 0;
                state = FortuneState.Initial;
                SelectButton(yesNoImage[0], yesNoButton[0]);
                DeselectButton(yesNoImage[1], yesNoButton[1]);

                var lastFortuneCrackDate = Core.Instance.SaveManager.CurrentSaveSlot.fortuneLastCrack.Date;
                DateTime now = DateTime.Now;

                if (lastFortuneCrackDate.Equals(now.Date))
                {
                    state = FortuneState.Blocked;
                    initialPanel.SetActive(false);
                    blockedPanel.SetActive(true);
                    bottomAskPrompt.SetActive(false);
                    StartCoroutine(AnimateZZZText());
                    return;
                }
            });

            // Grows the app in from the zero Y scale set by ResetToInitial.
            openAppSequence.Append(transform.DOScaleY(1, 0.15f));

            closeAppSequence = DOTween.Sequence();
            closeAppSequence.SetAutoKill(false);
            closeAppSequence.Pause();
            closeAppSequence.Append(transform.DOScaleY(0, 0.15f));
            // The app is closed only after the shrink finishes.
            closeAppSequence.AppendCallback(() => MyPhone.CloseCurrentApp());
        }

        protected override void OnAppTerminate()
        {
            if (eightBallTween != null){
                eightBallTween.Kill();}
            // These sequences have auto-kill turned off, so they stay alive until killed here.
            revealFortune.Kill();
            openAppSequence.Kill();
            closeAppSequence.Kill();
        }

        private void ResetToInitial(){
            initialPanel.SetActive(true);
            blockedPanel.SetActive(false);
            bottomAskPrompt.SetActive(true);
            irisImage.sprite = eightSprite;

            // Zero Y scale so the open sequence can grow the app in.
            transform.localScale = new Vector3(1, 0, 1.0f);
            fortuneRectTransform.localScale = new Vector3(0f, 0f, 0f);
            eightBallRectTransform.localPosition = originalPositionEightBall;
            eyeRectTransform.localPosition = originalPositionEye;
        }

        public override void OnAppEnable(){
            ResetToInitial();
            openAppSequence.Restart();
        }
        
        public override void OnAppDisable()
        {
            // Stops the ZZZ loop and any RevealFortune still shuffling; the pickup coroutine keeps
            // running because it was started on the player.
            StopAllCoroutines();
            if (eightBallTween != null){
                eightBallTween.Kill();
            }

            // Paused rather than killed so it can be restarted later.
            if (revealFortune.IsPlaying()){
                revealFortune.Pause();
            }
        }

        public override void OnPressUp(){
            if (state != FortuneState.Initial){
                return;}

            // -1 moves toward Yes, +1 toward No.
            ButtonUpDown(-1);
        }

        public override void OnPressDown(){
            if (state != FortuneState.Initial){
                return;}

            ButtonUpDown(1);
        }

        public override void OnPressRight()
        {
            if (state != FortuneState.Initial){
                return;}

            ActivateButton();
        }

        public override void OnReleaseLeft(){
            closeAppSequence.Restart();
        }

        /// <summary>
        /// Keeps the selection within the two buttons by ignoring a move past either end. With the
        /// default 0 it deselects and then reselects the current button.
        /// </summary>
        private void ButtonUpDown(int direction = 0)
        {
            if (selectedButton == 0 && direction == -1){
                return;}
            if (selectedButton == 1 && direction == 1){
                return;}


            DeselectButton(yesNoImage[selectedButton], yesNoButton[selectedButton]);
            selectedButton += direction;
            SelectButton(yesNoImage[selectedButton], yesNoButton[selectedButton]);
        }

        /// <summary>
        /// Blinks the chosen highlight off, on, off, on with 0.1 s gaps, 0.3 s in all, and then
        /// acts on the choice: Yes shows the fortune and No plays the close animation.
        /// </summary>
        private void ActivateButton()
        {
            var sequence = DOTween.Sequence();
            // Stored in a field so every blink callback toggles the same image.
            selectedButtonImage = yesNoImage[selectedButton];
            sequence.AppendCallback(() => selectedButtonImage.enabled = false);
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() => selectedButtonImage.enabled = true);
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() => selectedButtonImage.enabled = false);
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() => selectedButtonImage.enabled = true);
            sequence.AppendCallback(() =>
            {
                // selectedButton is read when the blink ends, not when it started.
                if (selectedButton == 0){
                    ShowFortune();
                }
                else{
                    closeAppSequence.Restart();
                }
            });
        }

        private void SelectButton(Image buttonImage, TextMeshProUGUI text)
        {
            buttonImage.enabled = true;
            text.color = textSelectedColor;
            // Adds the '>' marker only once; text[0] requires a non-empty label.
            if (text.text[0] != '>'){
                text.text = ">" + text.text;
            }
        }

        private void DeselectButton(Image buttonImage, TextMeshProUGUI text)
        {
            buttonImage.enabled = false;
            text.color = Color.white;
            if (text.text[0] == '>'){
                // TrimStart strips every leading '>', not just one.
                text.text = text.text.TrimStart('>');
            }
        }

        public void ShowFortune()
        {
            // Check if a fortune has already been picked today, prevent breaking a new cookie.
            var lastFortuneCrackDate = Core.Instance.SaveManager.CurrentSaveSlot.fortuneLastCrack.Date;
            var now = DateTime.Now;
            if (lastFortuneCrackDate.Equals(now.Date)){
                return;
            }

            // The integer overload of Random.Range excludes the upper bound, so the values 0 to 4
            // give a one-in-five chance of a rare fortune.
            bool isFortuneRare = Random.Range(0, 5) == 0;
            int rndIndex = 0;
            FortuneCookie pickedFortune = null;
            if (isFortuneRare){
                rndIndex = Random.Range(0, rareFortunes.Length);
                pickedFortune = rareFortunes[rndIndex];
                // Drawing a fortune sets it unlocked in the user's unlockable save data, even if
                // it was already unlocked.
                var unlockable = Core.Instance.Platform.User.GetUnlockableSaveDataFor(rareFortunes[rndIndex]);
                unlockable.IsUnlocked = true;
            }
            else{
                // Regular fortunes come from this app's m_Unlockables, each cast to FortuneCookie.
                rndIndex = Random.Range(0, m_Unlockables.Length);
                pickedFortune = (FortuneCookie)m_Unlockables[rndIndex];
                var unlockable = Core.Instance.Platform.User.GetUnlockableSaveDataFor(m_Unlockables[rndIndex]);
                unlockable.IsUnlocked = true;
            }

            SaveSlotData saveSlot = Core.Instance.SaveManager.CurrentSaveSlot;
            // Stores the time, index and pool; the index alone is ambiguous because both pools
            // start at 0, so the rare flag goes with it.
            saveSlot.fortuneLastCrack = now;
            saveSlot.lastFortune = rndIndex;
            saveSlot.lastFortuneWasRare = isFortuneRare;
            // Saved before the animation starts, so the day counts as used even if the reveal is
            // interrupted.
            Core.Instance.SaveManager.SaveCurrentSaveSlot();
            StartCoroutine(RevealFortune(pickedFortune));
        }

        /// <summary>
        /// Shows the advice and computes the boost, then drops the eight ball while the iris
        /// shuffles shapes, and starts the prebuilt reveal once the fall completes.
        /// </summary>
        private IEnumerator RevealFortune(FortuneCookie pickedFortune)
        {
            m_FortuneLabel.text = pickedFortune.advice;
            m_FortuneLabel.rectTransform.DOScale(Vector3.one, 0.5f);

            currentPlayer = WorldHandler.instance.GetCurrentPlayer();
            boostAmount = currentPlayer.maxBoostCharge * pickedFortune.boostPercentage;
            // Rounds to the nearest whole pickup: for example, boostAmount 25 with a pickup value
            // of 10 gives (int)(2.5 + 0.5) = 3, and a boost of 0 gives 0 pickups.
            boostPickups = (int)(boostAmount / Pickup.boostChargeValue + 0.5f);

            //start tween of eightBall falling into position - happens simultaneously to shaking eye animation
            eightBallTween = eightBallRectTransform.DOMoveY(eightBallYPositionFortuneReveal, 2f);

            bottomAskPrompt.SetActive(false);
            var shapeInterval = 0.4f;

            //shaking eye animation
            var shakeReps = 18;
            // Intervals halve from 0.4 s (0.4, 0.2, 0.1, ...) and sum to just under 0.8 s, so the
            // later repetitions last about a frame each and the shuffle speeds up.
            for (var numReps = 0; numReps < shakeReps; numReps++)
            {
                var rndShapeIndex = Random.Range(0, shapeSprites.Length);
                var randomShape = shapeSprites[rndShapeIndex];
                irisImage.sprite = randomShape;
                yield return new WaitForSeconds(shapeInterval);
                shapeInterval *= 0.5f;
            }

            // Settles on a fixed shape once the shuffle ends.
            irisImage.sprite = shapeSprites[2];

            // The 2-second fall usually outlasts the shuffle, so this waits out the rest of it.
            yield return eightBallTween.WaitForCompletion();
            //start reveal  
            revealFortune.Restart();
        }

        /// <summary>
        /// Initializes fortune reveal sequence, must be played after eightball has shake and falled down
        /// </summary>
        private void InitRevealSequence()
        {
            // Built once at init and replayed with Restart; its three joined tweens run together
            // for one second before the callback fires.
            revealFortune = DOTween.Sequence();
            revealFortune.SetAutoKill(false);
            revealFortune.Pause();
            revealFortune.Join(eightBallRectTransform.DOMoveY(eightBallYPositionOutOfScreenBottom, 1));
            revealFortune.Join(eyeRectTransform.DOAnchorPosY(eyeYPositionFortuneReveal, 1));
            revealFortune.Join(fortuneRectTransform.DOScale(1f, 1f));

            revealFortune.AppendCallback(() =>
            {
                // Uses the player and amounts stored by RevealFortune, so the sequence must only
                // be restarted from there.
                currentPlayer.AddBoostCharge(boostAmount);
                // Started on the player, so disabling this app, which stops only its own
                // coroutines, does not cut the pickups short.
                currentPlayer.StartCoroutine(ShowPickups(currentPlayer, boostPickups));
            });
        }

        /// <summary>
        /// Spawns one pickup visual at the fortune position after each 0.01 s wait and reuses a
        /// single WaitForSeconds; a count of 0 spawns none.
        /// </summary>
        private IEnumerator ShowPickups(Player currentPlayer, int boostPickups)
        {
            WaitForSeconds waitSeconds = new WaitForSeconds(0.01f);

            for (int i = 0; i < boostPickups; i++)
            {
                currentPlayer.PickupVisualization(fortunePickupPosition.position, Pickup.PickUpType.FORTUNE_BOOST);
                yield return waitSeconds;
            }

            yield return null;
        }

        /*
         * Animates the "ZZZ" letters: each one grows, drifts by the configured offset and fades out, in a loop
         */
        private IEnumerator AnimateZZZText()
        {
            zzzText.text = "ZZZ";
            // Forcing a mesh update fills textInfo for the new text before its vertices are read.
            zzzText.ForceMeshUpdate();
            var textInfo = zzzText.textInfo;

            // One vertex buffer per mesh: transformed quads go to the mesh, while meshInfo's own
            // vertices stay as the untransformed source read every frame, so transforms never
            // compound.
            Vector3[][] copyOfVertices = new Vector3[0][];

            if (copyOfVertices.Length < textInfo.meshInfo.Length){
                copyOfVertices = new Vector3[textInfo.meshInfo.Length][];
            }

            for (var i = 0; i < textInfo.meshInfo.Length; i++){
                var numVertices = textInfo.meshInfo[i].vertices.Length;
                copyOfVertices[i] = new Vector3[numVertices];
            }

            // Phase offsets by letter index, staggering the three letters about a third of a cycle
            // apart; they are indexed by character index, so they match the three letters of the
            // text.
            float[] alphas = new float[] { 0.99f, 0.66f, 0.33f };
            while (true)
            {
                int first = textInfo.lineInfo[0].firstCharacterIndex;
                int last = textInfo.lineInfo[0].lastCharacterIndex;

                // Moves every letter onto the last letter's spot: letter 0 by last minus first,
                // the middle one by last minus middle, and the last by zero, so all start from one
                // place before drifting.
                Vector3[] fromOffset = new[] {
            textInfo.characterInfo[last].bottomLeft - textInfo.characterInfo[first].bottomLeft,
            textInfo.characterInfo[last].bottomLeft - textInfo.characterInfo[(last - first) / 2].bottomLeft,
            textInfo.characterInfo[last].bottomLeft - textInfo.characterInfo[last].bottomLeft };

                for (int i = last; i >= first; i--)
                {
                    if (!textInfo.characterInfo[i].isVisible)
                    {
                        continue;
                    }

                    var materialReferenceIndex = textInfo.characterInfo[i].materialReferenceIndex;
                    
                    var vertexIndex = textInfo.characterInfo[i].vertexIndex;
                    var vertexColor = textInfo.meshInfo[materialReferenceIndex].colors32;
                    var sourceVertx = textInfo.meshInfo[materialReferenceIndex].vertices;

                    // Quad centre taken from opposite corners 0 and 2 with z dropped, so each
                    // letter scales around its own centre.
                    var offset = (Vector3)(Vector2)((sourceVertx[vertexIndex] + sourceVertx[vertexIndex + 2]) / 2);
                    copyOfVertices[materialReferenceIndex][vertexIndex] = sourceVertx[vertexIndex] - offset;
                    copyOfVertices[materialReferenceIndex][vertexIndex + 1] = sourceVertx[vertexIndex + 1] - offset;
                    copyOfVertices[materialReferenceIndex][vertexIndex + 2] = sourceVertx[vertexIndex + 2] - offset;
                    copyOfVertices[materialReferenceIndex][vertexIndex + 3] = sourceVertx[vertexIndex + 3] - offset;

                    // Advances once per visible letter, so with three letters zzzScale grows by
                    // three times zzzScaleDelta * Core.dt each frame.
                    zzzScale += zzzScaleDelta * Core.dt;
                    // Example with zzzMaxScale 5 at zzzScale 0: the letters get scales 4.95, 3.3
                    // and 1.65 and times 0.99, 0.66 and 0.33; each wraps back to small and opaque
                    // when its value passes the cycle.
                    float progress = (zzzScale + alphas[i] * zzzMaxScale) % zzzMaxScale;
                    float time = (zzzScale / zzzMaxScale + alphas[i]) % 1;
                    
                    float x = Mathf.Lerp(0f, zzzOffsetX, time);
                    float y = Mathf.Lerp(0f , zzzOffsetY, time);
                    // Alpha falls from 255 to 0 as the letter grows and drifts.
                    byte alpha = (byte)Mathf.Lerp(255, 0, time);
                    
                    // Scales the centred quad about the origin and then translates it by its start
                    // offset plus the drift; the centre is added back afterwards.
                    Matrix4x4 matrix4x = Matrix4x4.TRS(new Vector3(fromOffset[i].x + x, fromOffset[i].y + y, 0), Quaternion.identity, Vector3.one * progress);

                    copyOfVertices[materialReferenceIndex][vertexIndex] = matrix4x.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex]);
                    copyOfVertices[materialReferenceIndex][vertexIndex + 1] = matrix4x.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 1]);
                    copyOfVertices[materialReferenceIndex][vertexIndex + 2] = matrix4x.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 2]);
                    copyOfVertices[materialReferenceIndex][vertexIndex + 3] = matrix4x.MultiplyPoint3x4(copyOfVertices[materialReferenceIndex][vertexIndex + 3]);

                    copyOfVertices[materialReferenceIndex][vertexIndex] = copyOfVertices[materialReferenceIndex][vertexIndex] + offset;
                    copyOfVertices[materialReferenceIndex][vertexIndex + 1] = copyOfVertices[materialReferenceIndex][vertexIndex + 1] + offset;
                    copyOfVertices[materialReferenceIndex][vertexIndex + 2] = copyOfVertices[materialReferenceIndex][vertexIndex + 2] + offset;
                    copyOfVertices[materialReferenceIndex][vertexIndex + 3] = copyOfVertices[materialReferenceIndex][vertexIndex + 3] + offset;

                    // Colours are written into meshInfo in place and pushed by UpdateVertexData
                    // below.
                    vertexColor[vertexIndex] = new Color32(vertexColor[vertexIndex].r, vertexColor[vertexIndex].g, vertexColor[vertexIndex].b, alpha);
                    vertexColor[vertexIndex + 1] = new Color32(vertexColor[vertexIndex + 1].r, vertexColor[vertexIndex + 1].g, vertexColor[vertexIndex + 1].b, alpha);
                    vertexColor[vertexIndex + 2] = new Color32(vertexColor[vertexIndex + 2].r, vertexColor[vertexIndex + 2].g, vertexColor[vertexIndex + 2].b, alpha);
                    vertexColor[vertexIndex + 3] = new Color32(vertexColor[vertexIndex + 3].r, vertexColor[vertexIndex + 3].g, vertexColor[vertexIndex + 3].b, alpha);
                }

                // Upload the mesh with the revised information
                for (int i = 0; i < textInfo.meshInfo.Length; i++)
                {
                    textInfo.meshInfo[i].mesh.vertices = copyOfVertices[i];
                    zzzText.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
                    zzzText.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
                }

                // Loops until StopAllCoroutines in OnAppDisable ends it.
                yield return null;
            }
        }
    }
}
