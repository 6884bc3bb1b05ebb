/*
 * Plays a per-campaign mp4 from StreamingAssets into a render texture and shows it on a set of
 * RawImages, or shows a static fallback texture when video is ruled out. The clip info,
 * first-frame texture and fallback texture are chosen from GameManager.CurrentCampaign on each
 * read. A campaign change therefore reloads the clip behind a black fade. Preparation first shows
 * the still first frame. Once the VideoPlayer reports it is prepared, playback starts and a blend
 * material mixes the still into live frames each Update, after which the targets switch to the raw
 * video texture. Unsupported platforms and playback errors disable the player and this object.
 */
using System;
using System.Collections;
using System.Linq;
using FMODUnity;
using InControl;
using PixelCrushers.DialogueSystem;
using Prime31.TransitionKit;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;
using Random = UnityEngine.Random;

public class MainMenuVideoBackground : MonoBehaviour
{
    [Serializable]
    private class VideoClipInfo
    {
        [Tooltip("Name of video clip, used to load video from StreamingAssets")]
        public string name;
        [Tooltip("Width of the video in pixels, used to set the render texture's resolution")]
        public uint width;
        [Tooltip("Height of the video in pixels, used to set the render texture's resolution")]
        public uint height;

        public VideoClipInfo() { }
        public VideoClipInfo(string name, uint width, uint height)
        {
            this.name = name; this.width = width; this.height = height;
        }
    }

    [SerializeField] 
    private VideoClipInfo classicClipInfo = new VideoClipInfo();
    [SerializeField]
    private VideoClipInfo segrClipInfo = new VideoClipInfo();

    /// <summary>
    /// Any campaign other than the two listed uses the classic entry; firstFrame and
    /// fallbackTexture follow the same rule.
    /// </summary>
    private VideoClipInfo clipInfo => GameManager.CurrentCampaign switch
    {
        Campaign.Classic => classicClipInfo,
        Campaign.SeasonsGreetings => segrClipInfo,
        _ => classicClipInfo
    };

    [FormerlySerializedAs("firstFrame")]
    public Texture2D firstFrameClassic;
    public Texture2D firstFrameSegr;
    private Texture2D firstFrame => GameManager.CurrentCampaign switch
    {
        Campaign.Classic => firstFrameClassic,
        Campaign.SeasonsGreetings => firstFrameSegr,
        _ => firstFrameClassic
    };

    private VideoPlayer _videoPlayer;
    /// <summary>
    /// The component is looked up on first use and cached; while the lookup returns null it is
    /// repeated on each read.
    /// </summary>
    public VideoPlayer VideoPlayer
    {
        get
        {
            if (_videoPlayer == null)
            {
                _videoPlayer = GetComponent<VideoPlayer>();
            }
            return _videoPlayer;
        }
    }

    public RawImage[] targets;
    [FormerlySerializedAs("fallbackTexture")]
    [Tooltip("Assigned if the screen resolution is wider than the source video file")]
    public Texture2D fallbackTextureClassic;
    [Tooltip("Assigned if the screen resolution is wider than the source video file")]
    public Texture2D fallbackTextureSegr;
    public Texture2D fallbackTexture => GameManager.CurrentCampaign switch
    {
        Campaign.Classic => fallbackTextureClassic,
        Campaign.SeasonsGreetings => fallbackTextureSegr,
        _ => fallbackTextureClassic
    };
    public bool useFallbackForWidescreens;
    /// <summary>
    /// videoRT receives the decoded frames, while outputRT holds the blended image shown during the
    /// crossfade.
    /// </summary>
    private RenderTexture videoRT;
    private RenderTexture outputRT;
    private int videoWidth;
    private int videoHeight;
    private float videoAspect;
    private AspectRatioFitter[] aspectRatioFitters;
    /// <summary>
    /// Set when the fallback is chosen or on a playback error; Update skips all blending while it
    /// is true.
    /// </summary>
    private bool useFallback;

    /// <summary>
    /// These are matched as substrings of SystemInfo.operatingSystem, so any OS string containing
    /// one of them disables video.
    /// </summary>
    private readonly string[] UnsupportedOperatingSystems = {
        "Windows 7",
        "Windows 8",
        "Windows 8.1"
    };

    private bool IsVideoSupportedOnPlatform()
    {
        var os = SystemInfo.operatingSystem;
        foreach (var oS in UnsupportedOperatingSystems)
        {
            if (os.Contains(oS))
            {
                return false;
            }
        }

        if (IsPlatformSteamDeck)
        {
            return false;
        }

        return true;
    }

    private bool IsPlatformSteamDeck => SystemInfo.deviceName.Equals("STEAMDECK") || SystemInfo.deviceName.Contains("STEAMDECK");

    private bool m_isPrepared;
    
    private EventSystem eventSystem;
    
    private Coroutine PrepareVideoRoutine;
    private Coroutine blendToVideoDelayRoutine;
    private Coroutine blendToVideoRoutine;
    private Material blendMat;
    public Shader videoBlendShader;

    /// <summary>
    /// Blend progress units per second; at 1.0 the crossfade takes about one second.
    /// </summary>
    private const float blendSpeed = 1.0f;
    [Range(0, 1)]
    private float blendProgress;

    #region UNITY EVENTS
    /// <summary>
    /// Subscribes before the early return, so on the fallback path a later campaign change still
    /// reassigns the fallback texture for the new campaign. OnDestroy removes this subscription.
    /// </summary>
    private void Awake()
    {
        GameManager.OnCampaignChanged += UpdateBackgroundWithFade;

        if (IsPlatformSteamDeck)
        {
            EnableFallbackOption();
            return;
        }
        
        if (PrepareVideoRoutine != null) StopCoroutine(PrepareVideoRoutine);

        UpdateBackground();
    }

    private void Start()
    {
        // Each run rebuilds the URL and the render textures; PrepareVideo releases the previous
        // ones first.
        UpdateBackground();
    }

    #endregion
    
    #region DISPLAY LOGIC
    /// <summary>
    /// The reload is deferred to onScreenObscured so the new clip is prepared while the screen is
    /// black. UI input stays off until the transition completes.
    /// </summary>
    private void UpdateBackgroundWithFade()
    {
        var transition = new FadeTransition
        {
            durationIn = 0.4f, 
            durationOut = 0.15f, 
            fadedDelay = 0.0f,
            fadeToColor = Color.black
        };
        // UpdateBackground and ResetEventSystem each unsubscribe themselves when they run, so each
        // fade fires them once.
        TransitionKit.onScreenObscured += UpdateBackground;
        TransitionKit.onTransitionComplete += ResetEventSystem;
        TransitionKit.instance.transitionWithDelegate(transition);
        
        // The EventSystem captured here is the instance ResetEventSystem later re-enables.
        DisableEventSystem();
    }

    private void DisableEventSystem()
    {
        eventSystem = EventSystem.current;
        eventSystem.enabled = false;
    }
    /// <summary>
    /// If nothing was captured, this uses the current EventSystem and re-enables it if one exists.
    /// </summary>
    private void ResetEventSystem()
    {
        if (eventSystem == null)
        {
            eventSystem = EventSystem.current;
        }

        if (eventSystem != null)
        {
            eventSystem.enabled = true;
        }
        
        TransitionKit.onTransitionComplete -= ResetEventSystem;
    }

    private void UpdateBackground()
    {
        if (!IsVideoSupportedOnPlatform())
        {
            EnableFallbackOption();
            return;
        }
        
        VideoPlayer.url = "file://" + Application.streamingAssetsPath + "/" + clipInfo.name + ".mp4";
        
        // StartCoroutine needs an active and enabled component, so on an inactive object only the
        // URL is updated.
        if (isActiveAndEnabled)
        {
            PrepareVideoRoutine = StartCoroutine(PrepareVideo());
        }
        
        TransitionKit.onScreenObscured -= UpdateBackground;
    }
    #endregion
    
    /// <summary>
    /// Nothing is yielded before yield break, so the whole body runs synchronously inside the
    /// StartCoroutine call.
    /// </summary>
    private IEnumerator PrepareVideo()
    {
        videoWidth = (int) clipInfo.width;
        videoHeight = (int) clipInfo.height;

        videoAspect = videoWidth / videoHeight;

        // Earlier textures are released before new ones are created, because this runs again on
        // every campaign change.
        if (videoRT != null)
        {
            videoRT.DiscardContents(true, true);
            videoRT.Release();
        }
        
        if(VideoPlayer.targetTexture != null)
        {
            VideoPlayer.targetTexture.DiscardContents(true, true);
            VideoPlayer.targetTexture.Release();
        }
        
        // The texture has no depth buffer and no anti-aliasing, with 8 bits per RGBA channel, so
        // alpha is kept for the blend.
        videoRT = new RenderTexture(videoWidth, videoHeight, 0, GraphicsFormat.R8G8B8A8_UNorm, 0);
        VideoPlayer.targetTexture = videoRT;
        
        // Prepare runs asynchronously and reports back through prepareCompleted, which is
        // subscribed further down.
        if (!VideoPlayer.isPrepared)
        {
            VideoPlayer.Prepare();
        }
        
        // Removing before adding keeps a single handler across repeated runs; OnDestroy removes
        // it.
        VideoPlayer.errorReceived -= VideoPlayerOnErrorReceived;
        VideoPlayer.errorReceived += VideoPlayerOnErrorReceived;
        VideoPlayer.skipOnDrop = false; //Needed for VideoPlayer to stop complaining

        if (useFallbackForWidescreens)
        {
            // If the device is wider than the video (or the video fails to load/play), prepare the fallback image
            useFallback = Screen.width / Screen.height > videoAspect || VideoPlayer.clip == null;
        }
        else
        {
            useFallback = false;
        }
        
        if (!useFallback)
        {
            // Fitters are gathered once in the same order as targets, so DisplayImage can index
            // both arrays with one i.
            if (aspectRatioFitters == null || aspectRatioFitters.Length == 0)
            {
                aspectRatioFitters = new AspectRatioFitter[targets.Length];

                for (var i = 0; i < targets.Length; i++)
                {
                    aspectRatioFitters[i] = targets[i].GetComponent<AspectRatioFitter>();
                }
            }
            
            if (outputRT != null)
            {
                outputRT.DiscardContents(true, true);
                outputRT.Release();
            }

            // Copies videoRT's size and format, so the blend output matches the video resolution.
            outputRT = new RenderTexture(videoRT);

            if (blendMat == null)
            {
                // The material is created once and reused across campaign changes.
                blendMat = new Material(videoBlendShader);
            }
            
            // The still first frame stays on screen until the video is prepared.
            DisplayImage(firstFrame, videoWidth, videoHeight);

            // Stops any delay or crossfade left from the previous clip before progress is reset.
            if (blendToVideoDelayRoutine != null)
            {
                StopCoroutine(blendToVideoDelayRoutine);
            }

            if (blendToVideoRoutine != null)
            {
                StopCoroutine(blendToVideoRoutine);
            }

            // With progress back at 0, Update blends from the still again, since it only blends
            // while progress is below 0.99.
            blendProgress = 0;
            UpdateBlendMat();

            VideoPlayer.prepareCompleted -= OnVideoPlayerPrepareCompleted;
            VideoPlayer.prepareCompleted += OnVideoPlayerPrepareCompleted;
        }
        else
        {
            // Detaching the handler keeps OnVideoPlayerPrepareCompleted from starting playback and
            // blending while the fallback is shown.
            VideoPlayer.prepareCompleted -= OnVideoPlayerPrepareCompleted;
            foreach (var target in targets)
            {
                target.texture = fallbackTexture;
            }
        }

        yield break;
    }

    /// <summary>
    /// Logs device details, then stops preparation, disables both the cached player and the
    /// reporting source, detaches the children and deactivates this object.
    /// </summary>
    private void VideoPlayerOnErrorReceived(VideoPlayer source, string message)
    {
        Debug.LogError("Video playback error for device: " + SystemInfo.deviceName + ", Model: " + SystemInfo.deviceModel + ", OS: " + SystemInfo.operatingSystem);
        var name = "null";
        if (source != null && source.clip != null)
        {
            name = source.clip.name;
        }
        Debug.LogError("Video ("+ name +"), playback error: " + message);
        
        if (PrepareVideoRoutine != null) StopCoroutine(PrepareVideoRoutine);

        useFallback = true;

        if (VideoPlayer != null)
        {
            VideoPlayer.Stop();
            VideoPlayer.enabled = false;
        }

        if (source != null)
        {
            source.Stop();
            source.enabled = false;
        }
        
        if (transform != null)
        {
            transform.DetachChildren();
        }

        if (gameObject != null)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When preparation finishes, playback starts and the targets switch to outputRT primed with
    /// the still. Blending then begins after a 0.05 s delay.
    /// </summary>
    private void OnVideoPlayerPrepareCompleted(VideoPlayer source)
    {
        // Play the video and then blit the last displayed frome with the render tex of the video
        // Then we can display the final blended image onto the render target(s)
        source.Play();
        
        // Copying the still into outputRT first makes the switch from firstFrame to outputRT
        // invisible.
        Graphics.Blit(firstFrame, outputRT);
        // Use the first from the video player to make use of the alpha channel
        DisplayImage(outputRT, videoWidth, videoHeight); 

        blendToVideoDelayRoutine = StartCoroutine(StartVideoBlending(0.05f));
    }

    /// <summary>
    /// While progress is below 0.99, this re-blends every frame so outputRT follows the live video
    /// frames during the crossfade.
    /// </summary>
    private void Update()
    {
        if (useFallback) return;
        
        if (blendProgress < 0.99f)
        {
            UpdateBlendMat();
        }
    }

    /// <summary>
    /// Blits firstFrame into outputRT through the blend shader, with the video texture as _Target
    /// and the mix amount as _Progress. blendMat exists only after PrepareVideo has created it.
    /// </summary>
    private void UpdateBlendMat()
    {
        blendMat.SetFloat("_Progress", blendProgress);
        blendMat.SetTexture("_Target", VideoPlayer.targetTexture);
        Graphics.Blit(firstFrame, outputRT, blendMat);
    }

    /// <summary>
    /// Clears its own handle once ProgressVideoBlending is started, so PrepareVideo only stops a
    /// delay routine that is still pending.
    /// </summary>
    private IEnumerator StartVideoBlending(float delay)
    {
        yield return new WaitForSeconds(delay);
        blendToVideoRoutine = StartCoroutine(ProgressVideoBlending());
        blendToVideoDelayRoutine = null;
    }

    /// <summary>
    /// At 60 fps deltaTime is about 0.0167, so timer reaches 1 after about 60 frames, roughly one
    /// second. Lerp from 0 to 1 makes blendProgress equal timer clamped to 1.
    /// </summary>
    private IEnumerator ProgressVideoBlending()
    {
        var timer = 0.0f;

        var rate = blendSpeed;
        while (timer < 1.0f)
        {
            timer += Time.deltaTime * rate;
            blendProgress = Mathf.Lerp(0, 1, timer);
            yield return null;
        }

        // Display the render tex from the video player directly for visual purity
        DisplayImage(VideoPlayer.targetTexture, videoWidth, videoHeight);

        blendToVideoRoutine = null;
    }

    /// <summary>
    /// Width over height gives the fitter's ratio; for example, 1920 by 1080 gives about 1.78.
    /// aspectRatioFitters needs an entry for every target.
    /// </summary>
    private void DisplayImage(Texture texture, int width, int height)
    {
        for (var i = 0; i < targets.Length; i++)
        {
            aspectRatioFitters[i].aspectRatio = (float)width / (float)height;
            targets[i].texture = texture;
        }
    }

    /// <summary>
    /// Frees the GPU memory of both render textures, destroys the texture objects and removes the
    /// subscriptions made in Awake and PrepareVideo.
    /// </summary>
    private void OnDestroy()
    {
        StopAllCoroutines();

        if (videoRT != null)
        {
            videoRT.DiscardContents();
            videoRT.Release();
        }

        if (outputRT != null)
        {
            outputRT.DiscardContents();
            outputRT.Release();
        }
        
        if (videoRT != null)
        {
            DestroyImmediate(videoRT);
        }

        if (outputRT != null)
        {
            DestroyImmediate(outputRT);
        }

        VideoPlayer.errorReceived -= VideoPlayerOnErrorReceived;
        
        GameManager.OnCampaignChanged -= UpdateBackgroundWithFade;
    }
    
    /// <summary>
    /// Sets useFallback so Update skips blending, disables the player, detaches the children,
    /// deactivates this object and shows the campaign's fallback texture on every target.
    /// </summary>
    private void EnableFallbackOption()
    {
        useFallback = true;

        if (VideoPlayer != null)
        {
            VideoPlayer.enabled = false;
        }
        
        transform.DetachChildren();
        gameObject.SetActive(false);
        
        foreach (var target in targets)
        {
            target.texture = fallbackTexture;
        }
        
        // Also drops a pending fade-triggered UpdateBackground.
        TransitionKit.onScreenObscured -= UpdateBackground;
    }
}
