/*
 * Handles the Yarn slideshow command: each call either shows an image by Addressables address or,
 * with the word hide, tears the slideshow down. Images load as Texture2D, are wrapped in a new
 * full-container Image, cached in imagesDict by address and reused on later calls. currentImage
 * tracks the image on screen so the next shown image fades the previous one out. The dialogue's
 * onComplete callback fires once the new image finishes fading in, so the script continues only
 * then. Hiding fades or destroys every cached image, releases loaded assets and hides the blocker
 * and default dialogue container.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Yarn.Unity;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using DG.Tweening;

public class SlideshowController : MonoBehaviour
{
    public Transform ImageContainer;

    private Image currentImage;
    private Tween currentImageFadeTween;

    [SerializeField] private Image blockerImage;
    [SerializeField] private DialogueRunner dialogueRunner;
    [SerializeField] private RectTransform defaultDialoguePosition;

    [SerializeField] private DialogueCharacterMover dcMover;
    public bool IsSlideshowVisible;

    private Dictionary<string, Image> imagesDict = new Dictionary<string, Image>();
    private List<AsyncOperationHandle> assetHandles = new List<AsyncOperationHandle>();

    // Start is called before the first frame update
    void Start()
    {
        AddSlideshowCommand();
    }

    /// <summary>
    /// targetImage captures the image because currentImage is cleared immediately, before the 0.5 s
    /// linear fade completes and deactivates it.
    /// </summary>
    private void ResetCurrentImage()
    {
        if(currentImage != null)
        {
            var targetImage = currentImage;

            currentImageFadeTween = currentImage.DOFade(0, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                if(targetImage != null)
                {
                    targetImage.gameObject.SetActive(false);
                }
                
            });

            currentImage = null;
        }
    }

    private void LoadImage(string imageAddress, Action onComplete)
    {

        // Each show raises the blocker and places the default dialogue container at its preset
        // position, whether the image is cached or not.
        blockerImage.DOFade(1, 0.1f);
        IsSlideshowVisible = true;

        // Make sure the default dialogue is visible
        dcMover.SetMainCanvasLocalPosition(defaultDialoguePosition.localPosition);
        dcMover.SetDefaultDialogueContainerVisible(true);

        if (imagesDict.ContainsKey(imageAddress))
        {
            // The previous image must be reset before currentImage is reassigned. Otherwise the
            // new image would be faded out instead. The image already shown is not reset, or its
            // fade-out would hide it again.
            if (currentImage != imagesDict[imageAddress])
            {
                ResetCurrentImage();
            }

            currentImage = imagesDict[imageAddress];
            imagesDict[imageAddress].gameObject.SetActive(true);
            imagesDict[imageAddress].DOFade(1, 0.5f)
                .OnComplete(() =>
                {
                    onComplete();
                });
        }   
        else
        {
            // Uncached address: the asset loads asynchronously and the image setup runs in
            // Completed; the handle is kept so hide can release it.
            var handle = Addressables.LoadAssetAsync<Texture2D>(imageAddress);
            handle.Completed += (obj) =>
            {
                // A failed or empty load still calls onComplete so the command finishes.
                if (obj.Result == null)
                {
                    Debug.LogError("Game object was null:" + imageAddress);
                    onComplete();
                    return;
                }

                GameObject imgObj = new GameObject(imageAddress);
                imgObj.transform.SetParent(ImageContainer);

                var img = imgObj.AddComponent<Image>();
                RectTransform trans = imgObj.GetComponent<RectTransform>();

                // reset properties
                trans.localScale = Vector3.one;
                // Anchors 0 to 1 with zero size delta and position stretch the image over the
                // whole ImageContainer; preserveAspect then fits the sprite inside it.
                trans.anchorMin = Vector2.zero;
                trans.anchorMax = Vector2.one;
                trans.anchoredPosition = Vector2.zero;
                trans.sizeDelta = Vector2.zero;

                var sprite = Sprite.Create(
                    obj.Result,
                    new Rect(0, 0, obj.Result.width, obj.Result.height),
                    Vector2.zero
                );

                img.sprite = sprite;
                img.preserveAspect = true;
                // Starts at alpha 0 so the fade below takes it from 0 to 1 over 0.5 s.
                img.color = new Color(1,1,1,0);

                img.DOFade(1, 0.5f)
                .OnComplete(() =>
                {
                    onComplete();
                });

                imagesDict.Add(imageAddress, img);
                // Reset runs after the new image is cached but before currentImage is reassigned,
                // so the previous image is the one faded out.
                ResetCurrentImage();
                currentImage = img;

            };
            assetHandles.Add(handle);
        }
    }

    private void DestroyAllImages()
    {
        IsSlideshowVisible = false;
        foreach(var item in imagesDict)
        {
            // Images already inactive are destroyed at once; visible ones fade out over 0.5 s
            // first, and the null check skips an image destroyed during the fade.
            if (!item.Value.gameObject.activeInHierarchy)
            {
                Destroy(item.Value.gameObject);
            } 
            else
            {
                var targetImage = item.Value;
                if (targetImage != null)
                {
                    targetImage.DOFade(0, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        if (targetImage != null)
                        {
                            targetImage.gameObject.SetActive(false);
                            Destroy(targetImage.gameObject);
                        }
                    });
                }
            }
        }
        // The dictionary is cleared immediately while fading images still finish and destroy
        // themselves through their captured references.
        imagesDict.Clear();

        // Release assets
        for (int i = 0; i < assetHandles.Count; i++)
        {
            // IsValid guards the release of handles that no longer refer to a live operation.
            if(assetHandles[i].IsValid())
            {
                Addressables.Release(assetHandles[i]);
            }
        }

        blockerImage.DOFade(0, 0.1f);
        dcMover.SetDefaultDialogueContainerVisible(false);
    }

    private void AddSlideshowCommand()
    {
        dialogueRunner.AddCommandHandler("slideshow", ShowSlideshowCommand);
    }

    private void ShowSlideshowCommand(string[] parameters, Action onComplete)
    {
        // Only a single parameter is handled; the literal hide tears down instead of loading an
        // address.
        if (parameters.Length == 1)
        {
            var imageAddress = parameters[0];
            if (imageAddress == "hide")
            {
                DestroyAllImages();
                onComplete();
                return;
            }

            // wait for image then show
            LoadImage(imageAddress, onComplete);
        }
    }

    public class SlideshowData
    {
        public string action;
        public string image;
    }
}
