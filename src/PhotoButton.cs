using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;

namespace Reptile
{
    /// <summary>
    /// A thumbnail button in the phone photo album. It passes moves, selection and clicks to its
    /// menu only while the button and the menu's photo buttons are both interactable; otherwise the
    /// event is dropped, base handling included.
    /// </summary>
    public class PhotoButton : Button
    {
        #region fields

        [SerializeField]
        internal Image thumbnailImage = null;
        
        [SerializeField]
        private Image loadIcon = null;

        [SerializeField]
        private Image selectionImage = null;

        internal int index;

        private PhotosAlbumMenu menu; // the menu this photo button is associated with
        private PhonePictureData pictureData; // the photo this photo button displays
        #endregion
        
        /// <summary>
        /// Hides the selection image
        /// </summary>
        internal void HideSelectionImage()
        {
            selectionImage.enabled = false;
        }

        /// <summary>
        /// Shows the selection image
        /// </summary>
        internal void ShowSelectionImage()
        {
            selectionImage.enabled = true;
        }

        /// <summary>
        /// Init the PhotoButton
        /// </summary>
        /// <param name="buttonIndex">index of this button</param>
        /// <param name="photosAlbumMenu">target menu</param>
        internal void Init(int buttonIndex, PhotosAlbumMenu photosAlbumMenu)
        {
            menu = photosAlbumMenu;
            index = buttonIndex;
            // Resets the display so a reused button shows no stale thumbnail, loading icon or
            // selection frame.
            ClearPhoto();
            HideLoadingIcon();
            HideSelectionImage();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // After the button is disabled, HasPhotoData returns false until SetPhoto runs again.
            pictureData = null;
        }
        
        protected override void OnDestroy()
        {
            // The sprite is created at runtime in SetPhoto, so it is destroyed along with the
            // button.
            if (thumbnailImage.sprite != null)
            {
                Destroy(thumbnailImage.sprite);
                thumbnailImage.sprite = null;
            }
        }

        private bool IsSelectable()
        {
            return interactable && menu.PhotoButtonsInteractable();
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (IsSelectable())
            {
                base.OnMove(eventData);
                menu.OnUIMove(index, eventData.moveDir); 
            }
        }
        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (IsSelectable())
            {
                base.OnPointerEnter(eventData);
                menu.OnUISelect(index); 
                // Selecting the hovered button keeps the event system's selection in step with the
                // pointer, so pad or keyboard moves continue from here.
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (IsSelectable())
            {
                base.OnPointerClick(eventData);
                menu.ShowPhotoFullscreen();   
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            if (IsSelectable())                            // prevents weirdness when deselecting
            {
                base.OnSelect(eventData);
                menu.OnUISelect(index);
            }
        }
        
        /// <summary>
        /// Checks if photo button has associated photo data
        /// </summary>
        internal bool HasPhotoData()
        {
            return pictureData != null;
        }

        /// <summary>
        /// Clears the photo button and prepares it for phone/gallery deletion (-> shows loading icon)
        /// </summary>
        /// <returns></returns>
        internal PhonePictureData MarkPhotoForDeletion()
        {
            // Read before ClearPhoto nulls the field, so the caller still gets the photo to
            // delete.
            PhonePictureData oldPictureData = pictureData;
            ClearPhoto();
            ShowLoadingIcon();
            return oldPictureData;
        }

        /// <summary>
        /// Sets the photo of the given source button on this button
        /// </summary>
        /// <param name="sourceButton">source button</param>
        internal void SetPhoto(PhotoButton sourceButton)
        {
            SetPhoto(sourceButton.pictureData);
        }

        /// <summary>
        /// Sets the associated photo data and shows the thumbnail associated with this photo
        /// </summary>
        /// <param name="pictureData">new assoicated picture data</param>
        internal void SetPhoto(PhonePictureData pictureData)
        {
            this.pictureData = pictureData;

            // The texture and sprite are created once per button and reused, and each later photo
            // loads into the same texture. 540 by 720 is used when no PlayerPhoneCameras instance
            // exists.
            if (thumbnailImage.sprite == null)
            {
                Vector2Int textureSize = new Vector2Int(540, 720);
                if(PlayerPhoneCameras.Instance != null)
                {
                    textureSize = PlayerPhoneCameras.Instance.TextureSize; //in case of loading, the player instance is null
                }
                Texture2D photoTexture = new Texture2D(textureSize.x, textureSize.y, DefaultFormat.LDR, TextureCreationFlags.Crunch); //this only happens once
                Rect rect = new Rect(0, 0, textureSize.x, textureSize.y);
                Vector2 pivot = 0.5f * Vector2.one;
                float pixPerUnit = 100f;
                uint meshExtrude = 0;
                Vector4 vector = Vector4.zero;
                thumbnailImage.sprite = Sprite.Create(photoTexture, rect, pivot, pixPerUnit, meshExtrude, SpriteMeshType.FullRect, vector, false);
            }

            if (pictureData != null)
            {
                // LoadImage replaces the texture's contents with the decoded image. With null data
                // the old texture stays and the thumbnail's visibility is left unchanged.
                thumbnailImage.sprite.texture.LoadImage(pictureData.GetPictureData());
                thumbnailImage.enabled = true;
                loadIcon.enabled = false;
            }
        }

        /// <summary>
        /// Clears the photo button, including the thumbnail image
        /// </summary>
        internal void ClearPhoto()
        {
            pictureData = null;
            // The sprite and texture are kept for reuse; only the image is hidden.
            thumbnailImage.enabled = false;
        }

        /// <summary>
        /// Shows the loading icon
        /// </summary>
        internal void ShowLoadingIcon()
        {
            thumbnailImage.enabled = false;
            loadIcon.enabled = true;
        }

        /// <summary>
        /// Hides the loading icon
        /// </summary>
        internal void HideLoadingIcon()
        {
            loadIcon.enabled = false;
        }

        internal Sprite GetPhoto()
        {
            return thumbnailImage.sprite;
        }
    }
}
