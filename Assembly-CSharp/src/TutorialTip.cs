using System;
using QuaneRel.Utils;
using UnityEngine;
using SimpleLogger;
using UnityClient;
using UnityEngine.SceneManagement;
using UnityClient.UI;
using UnityEngine.UI;

 
public class TutorialTip : MonoBehaviour
{
    public static TutorialTip Instance;

    private Text _tip;
    private RectTransform _tipRect;
    private GameObject _skipButton;
    private Image _shadow;

    private float scale;
    private float width;
    private float height;

    private float widthOriginal;
    private float heightOriginal;

    private float left;
    private float right;
    private float top;
    private float bottom;

    private float maxX;
    private float maxY;
    private float minX;
    private float minY;

    private float animationSize = 20f;
    private float step = 0.01f;

    private RectTransform _backTr;
    private Vector2 _initialSize;

    private Animator _animator;
    private bool _useFrame;
    private Action _shadowClick;

    private TipInteractableElement _currentInteractableElement;

    public RectTransform RectTransform { get; private set; }


    private void Awake()
    {
        Instance = this;
        _shadow = GetComponent<Image>();
        _animator = GetComponent<Animator>();
        RectTransform = GetComponent<RectTransform>();
        _tipRect = (RectTransform) RectTransform.GetChild(1);
        _backTr = (RectTransform) _tipRect.GetChild(0).GetChild(0);
        _initialSize = new Vector2(_backTr.GetWidth(), _backTr.GetHeight());
        _tip = _backTr.GetChild(1).GetComponentInChildren<Text>();
    }

    private void Start()
    {
    
        widthOriginal = Screen.width;
        heightOriginal = Screen.height;

        _skipButton = RectTransform.FindChild("Button - Skip").gameObject;
        Visible = false;

        
        Resize();
    }

    private void Resize()
    {
        scale = CanvasHandler.main != null ? CanvasHandler.ScaleFactor : 1f;
        width = widthOriginal / scale;
        height = heightOriginal / scale;

        
        left = right = (-_backTr.rect.xMin + _backTr.rect.xMax) / 2f/ width;
        bottom = -_backTr.rect.yMin / height;
        top = _backTr.rect.yMax / height;

        maxX = 1f - step - right;
        maxY = 1f - step - Mathf.Max(top, 200 / height);
        minX = step + left;
        minY = step + bottom;

    }

    private void OnAnimationStart()
    {
    }

    private void OnAnimationFinish()
    {
        _animator.ResetTrigger("execute");
    }

    public TutorialTip SetSize(float width, float height)
    {
        _backTr.SetSize(new Vector2(width, height));
        Resize();
        return this;
    }
    public void ResetSize()
    {
        _backTr.SetSize(_initialSize);
        Resize();
    }


    public void ActivateInteractableElement(TipInteractableElement interactableElement, string tip = "", Action shadowClick = null)
    {
        DeactivateCurrentInteractableElement();
        _shadowClick = shadowClick;
        interactableElement.Activate();

        var elementRect = interactableElement.GetRectTransform();
        if (elementRect == null)
        {
            Debug.LogError("Tutorial tip: elementRect = null");
            return;
        }

        float rectMaxY = elementRect.position.y + elementRect.rect.max.y;
        float heightMid = heightOriginal / 2;

        if (rectMaxY < heightMid)
        {
            Top(elementRect);
            _tip.text = tip;
            _currentInteractableElement = interactableElement;
            Visible = true;
            return;
        }

        float widthMid = widthOriginal / 2;
        float rectMaxX = elementRect.position.x + elementRect.rect.max.x;

        if (rectMaxX < widthMid)
        {
            Right(elementRect);
            _tip.text = tip;
            _currentInteractableElement = interactableElement;
            Visible = true;
            return;
        }

        float rectMinX = elementRect.position.x + elementRect.rect.min.x;

        if (rectMinX > widthMid)
        {
            Left(elementRect);
            _tip.text = tip;
            _currentInteractableElement = interactableElement;
            Visible = true;
            return;
        }

        float rectMinY = elementRect.position.y + elementRect.rect.min.y;

        if (rectMinY > heightMid)
        {
            Bottom(elementRect);
        }
        else
        {
            float distLeft = widthOriginal - rectMinX;
            float distDown = heightOriginal - rectMinY;

            var minim = rectMaxY < distDown
                ? rectMaxX < distLeft
                    ? rectMaxY < rectMaxX ? "rectMaxY" : "rectMaxX"
                    : rectMaxY < distLeft ? "rectMaxY" : "distLeft"
                : rectMaxX < distLeft
                    ? distDown < rectMaxX ? "distDown" : "rectMaxX"
                    : distDown < distLeft ? "distDown" : "distLeft";
            switch (minim)
            {
                    case "rectMaxY" : {
                        Top(elementRect);
                        break;
                    }
                    case "rectMaxX":
                    {
                        Right(elementRect);
                        break;
                    }
                    case "distLeft":
                    {
                        Left(elementRect);
                        break;
                    }
                    case "distDown":
                    {
                        Bottom(elementRect);
                        break;
                    }
            }
        }

        _tip.text = tip;
        _currentInteractableElement = interactableElement;
        Visible = true;
    }

    public void ActivateInteractableElement(float midX, float midY, string tip = "", Action shadowClick = null)
    {
        DeactivateCurrentInteractableElement();
        _shadowClick = shadowClick;

        midX = Mathf.Max(midX, minX);
        midX = Mathf.Min(midX, maxX);

        midY = Mathf.Max(midY, minY);
        midY = Mathf.Min(midY, maxY);

        _backTr.anchorMin = new Vector2(midX - left, midY - bottom);
        _backTr.anchorMax = new Vector2(midX + right, midY + top);

        _backTr.offsetMin = _backTr.offsetMax = Vector2.zero;

        _tip.text = tip;
        Visible = true;
    }

    public void ActivateInteractableElement(TipInteractableElement interactableElement, float midX, float midY,
        string tip = "", Action shadowClick = null)
    {
        DeactivateCurrentInteractableElement();
        interactableElement.Activate();
        _shadowClick = shadowClick;

        midX = Mathf.Max(midX, minX);
        midX = Mathf.Min(midX, maxX);

        midY = Mathf.Max(midY, minY);
        midY = Mathf.Min(midY, maxY);

        _backTr.anchorMin = new Vector2(midX - left, midY - bottom);
        _backTr.anchorMax = new Vector2(midX + right, midY + top);
        _backTr.offsetMin = _backTr.offsetMax = Vector2.zero;

        _tip.text = tip;
        Visible = true;

        _currentInteractableElement = interactableElement;
    }

    public void ShowCapture(string tip, Action shadowClick = null)
    {
    }

    public void ShowTip(string tip)
    {
        DeactivateCurrentInteractableElement();
        _tip.text = tip;
    }

    public void ShowTip2(string tip)
    {
        DeactivateCurrentInteractableElement();
        _tip.text = tip;

        Visible = true;
        _shadowClick = () =>
        {
            Visible = false;
            _shadowClick = null;
        };
    }

    public void DeactivateCurrentInteractableElement()
    {
        if (_currentInteractableElement == null)
        {
            return;
        }
        _currentInteractableElement.Deactivate();
    }



    private void Top(RectTransform elementRect)
    {
        float midX =
            (elementRect.anchorMin.x + elementRect.anchorMax.x + (elementRect.offsetMin.x + elementRect.offsetMax.x) / width) / 2;

        midX = Mathf.Max(midX, minX);
        midX = Mathf.Min(midX, maxX);

        _backTr.anchorMin = new Vector2(midX - left, Mathf.Min(elementRect.anchorMax.y + elementRect.offsetMax.y / height + step
            , maxY));
        _backTr.anchorMax = new Vector2(midX + right, _backTr.anchorMin.y + top + bottom);
        _backTr.offsetMin = _backTr.offsetMax = Vector2.zero;
    }

    private void Right(RectTransform elementRect)
    {
        float midY =
            (elementRect.anchorMin.y + elementRect.anchorMax.y + (elementRect.offsetMin.y + elementRect.offsetMax.y) / height) / 2;

        midY = Mathf.Max(midY, minY);
        midY = Mathf.Min(midY, maxY);

        _backTr.anchorMin = new Vector2(Mathf.Min(elementRect.anchorMax.x + elementRect.offsetMax.x / width + step
            , maxX), midY - bottom);
        _backTr.anchorMax = new Vector2(_backTr.anchorMin.x + left + right, midY + top);
        _backTr.offsetMin = _backTr.offsetMax = Vector2.zero;
    }

    private void Left(RectTransform elementRect)
    {
        float midY =
            (elementRect.anchorMin.y + elementRect.anchorMax.y + (elementRect.offsetMin.y + elementRect.offsetMax.y) / height) / 2;

        midY = Mathf.Max(midY, minY);
        midY = Mathf.Min(midY, maxY);

        _backTr.anchorMax = new Vector2(Mathf.Max(elementRect.anchorMin.x + elementRect.offsetMin.x / width - step
            , minX), midY + top);
        _backTr.anchorMin = new Vector2(_backTr.anchorMax.x - left - right, midY - bottom);
        _backTr.offsetMin = _backTr.offsetMax = Vector2.zero;
    }

    private void Bottom(RectTransform elementRect)
    {
        float midX =
            (elementRect.anchorMin.x + elementRect.anchorMax.x + (elementRect.offsetMin.x + elementRect.offsetMax.x) / width) / 2;

        midX = Mathf.Max(midX, minX);
        midX = Mathf.Min(midX, maxX);

        _backTr.anchorMax = new Vector2(midX + right, Mathf.Max(elementRect.anchorMin.y + elementRect.offsetMin.y / height - step
            , minY));
        _backTr.anchorMin = new Vector2(midX - left, _backTr.anchorMax.y - top - bottom);
        _backTr.offsetMin = _backTr.offsetMax = Vector2.zero;
    }

    public bool Visible
    {
        get { return _shadow.enabled; }
        set
        {
            if (value)
            {
                _animator.SetTrigger("execute");
                _shadow.enabled = true;
                _tipRect.gameObject.SetActive(true);
                AudioManager.Instance.PlayUISound(MenuSound.UI.Hint, SoundPriority.High);
            }
            else
            {
                _shadow.enabled = false;
                _tipRect.gameObject.SetActive(false);

                DeactivateCurrentInteractableElement();
            }

            if (_skipButton != null)
            {
                _skipButton.SetActive(value);
            }
        }
    }

    public void SkipTuturial()
    {
        var serializer = new ProtobufSerializer<Tutorial.TutorialData>();

        var tutorialData = new Tutorial.TutorialData();
        tutorialData.IsPhase1Completed = Tutorial.PhaseResult.Completed;
        tutorialData.IsPhase2Completed = Tutorial.PhaseResult.Completed;
        tutorialData.IsPhase3Completed = Tutorial.PhaseResult.Completed;

        var bytes = serializer.SerializeToBytes(tutorialData);
        Tutorial.TutorialDataHandler.Instance.LoadedBytes = bytes;

        var clientResponse = new System.Collections.Generic.Dictionary<string, byte[]>
                        {{"TutorialData", bytes}};

        NetworkManager.Instance.Client.MasterService.ClientStorageService.StoreAll(clientResponse).OnReceived +=
            (res) =>
            {
                if (res.HasResult && res.Result)
                {
                    SceneManager.LoadScene("Intro");
                }
                else
                {
                    SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Error, "TutorialTip -> ClientStorageService.StoreAll  failed (E4401)");
                }
            };
    }

    public void ShadowClick()
    {
        if (_shadowClick != null)
        {
            _shadowClick();
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }
}
