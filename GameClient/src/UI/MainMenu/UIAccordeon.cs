/*
 * Builds an accordion from header toggles. Each AccordeonElement turns its header into a toggle in
 * the UIAccordeon's ToggleGroup, and switching it on animates its content height open. Because the
 * group forbids switching off, turning one toggle on turns the previous one off, and that one
 * animates closed. The UIAccordeon counts attached elements and gives the open content the
 * container height left after all headers. Elements register in Start and unregister in OnDestroy,
 * so AttachElement relies on both Awake methods having set Toggle, group and rectTransform first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu {

public class AccordeonElement : MonoBehaviour {

    public UIAccordeon AccordeonGroup;

    public Toggle Toggle { get; private set; }

    public LayoutElement HeaderElement;
    public LayoutElement ContentElement;

    public System.Action OnTransitionComplete;
    public System.Action OnTransitionStart;

    private Coroutine coroutine;

    void Awake() {
        // Reuses a Toggle already on the header or adds one, so every element has a Toggle before
        // the group attaches it in Start.
        if((Toggle = HeaderElement.GetComponent<Toggle>()) == null)
            Toggle = HeaderElement.gameObject.AddComponent<Toggle>();
        Toggle.onValueChanged.AddListener((bool isOn) => OnElementStateChange(isOn));
    }

    void Start() {
        if(AccordeonGroup != null)
            AccordeonGroup.AttachElement(this);
        else Debug.LogWarning("Item isn't attached to AccordeonGroup (null).");
    }

    private void OnElementStateChange(bool isOn) {
        if(OnTransitionStart != null)
            OnTransitionStart();

        if(isOn) {
            // Stops any running open or close coroutine before starting the new one, so two
            // coroutines never change preferredHeight at the same time.
            if(coroutine != null) {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            coroutine = StartCoroutine(Open());
        } else {
            if(coroutine != null) {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            coroutine = StartCoroutine(Close());
        }
    }

    private IEnumerator Open() {
        var speed = AccordeonGroup.ContentPanelHeight / AccordeonGroup.TransitionTime;

        // Grows at a constant speed, so a full open takes TransitionTime; e.g. a height of 300
        // over 0.25 s moves 1200 units per second, and the step that would overshoot is replaced
        // by snapping to the target.
        while(ContentElement.preferredHeight + Time.deltaTime * speed < AccordeonGroup.ContentPanelHeight) {
            ContentElement.preferredHeight += Time.deltaTime * speed;

            yield return null;
        }

        ContentElement.preferredHeight = AccordeonGroup.ContentPanelHeight;

        if(OnTransitionComplete != null)
            OnTransitionComplete();

        yield break;
    }

    private IEnumerator Close() {
        var speed = AccordeonGroup.ContentPanelHeight / AccordeonGroup.TransitionTime;

        // Shrinks at the same speed as Open, stopping before the height would go below zero and
        // then snapping to 0.
        while(ContentElement.preferredHeight - Time.deltaTime * speed > 0f) {
            ContentElement.preferredHeight -= Time.deltaTime * speed;

            yield return null;
        }

        ContentElement.preferredHeight = 0f;

        if(OnTransitionComplete != null)
            OnTransitionComplete();

        yield break;
    }

    void OnDestroy() {
        if(AccordeonGroup != null)
            AccordeonGroup.RemoveElement(this);
    }
}

[RequireComponent(typeof(ToggleGroup))]
public class UIAccordeon : MonoBehaviour {

    public int HeaderHeight = 50;
    public float TransitionTime = 0.25f;

    private ToggleGroup group;
    private RectTransform rectTransform;
    private int elementsCount;
    private float contentPanelHeight;

    public float ContentPanelHeight {
        get { return contentPanelHeight; }
    }

    void Awake() {
        group = GetComponent<ToggleGroup>();
        group.allowSwitchOff = false;
        rectTransform = GetComponent<RectTransform>();
    }

    public void AttachElement(AccordeonElement element) {
        elementsCount++;
        element.Toggle.group = group;
        element.HeaderElement.preferredHeight = HeaderHeight;
        // Example: a 400-high container with three attached 50-high headers leaves 250 for the
        // open content.
        contentPanelHeight = rectTransform.rect.height - HeaderHeight * elementsCount;
    }

    public void RemoveElement(AccordeonElement element) {
        elementsCount--;
        contentPanelHeight = rectTransform.rect.height - HeaderHeight * elementsCount;
    }
}

}
