/*
 * Shows a check or a cross as the lobby search result and enables joining only after a lobby is
 * found. OnEnable hides the icon and greys the join button. SetupImage shows the result, and
 * JoinLobby asks the parent main UI to join only when a lobby was found. SearchForCode always
 * reports found.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StartingScreen_JoinLobby : MonoBehaviour
{
    [SerializeField] private Sprite checkSprite;
    [SerializeField] private Sprite xSprite;
    [SerializeField] private Image myImage;
    [SerializeField] private GameObject joinLobbyButton;

    private bool lobbyFound = false;

    private void OnEnable()
    {
        lobbyFound = false;
        SetTransparency(0f);
        joinLobbyButton.GetComponent<Image>().color = Color.gray;
    }

    /// <summary>
    /// Each sprite gets its own scale and size; only the found case whitens the button and sets the
    /// flag.
    /// </summary>
    public void SetupImage(bool _lobbyFound)
    {
        RectTransform _rectTransform = myImage.GetComponent<RectTransform>();
        if (_lobbyFound)
        {
            myImage.sprite = checkSprite;

            _rectTransform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
            _rectTransform.sizeDelta = new Vector2(1080, 909);
            joinLobbyButton.GetComponent<Image>().color = Color.white;
            lobbyFound = true;
        }
        else 
        {
            myImage.sprite = xSprite;

            _rectTransform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            _rectTransform.sizeDelta = new Vector2(618, 618);
        }

        SetTransparency(1f);
    }


    /// <summary>
    /// Only alpha changes; the image's RGB tint is kept.
    /// </summary>
    private void SetTransparency(float alpha)
    {
        Color _myColor = myImage.color;
        _myColor.a = alpha;
        myImage.color = _myColor;
    }

    public void SearchForCode()
    {
        SetupImage(true);

    }

    public void JoinLobby()
    {
        // The greyed button can still be clicked, so this flag is what blocks joining.
        if (!lobbyFound) return;


        GetComponentInParent<UI_StartingScreen_MainUI>().JoinLobbyFromCode();
    }

}
