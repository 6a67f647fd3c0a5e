/*
 * Plays a one-shot intro on a start screen and then hands control back. Start places the two
 * panels, the letters and the logos at their start poses, then runs PlayIntro. PlayIntro chains
 * the other coroutines in a fixed order: panels slide in, letters slide in one after another, the
 * background hides, letters drop while the logos rise, everything fades, and the panels slide
 * back. MovePanels counts its completed runs in finishedPanelMoves. Its second completion
 * activates the audio manager, sets introDone on the parent main UI and disables this object.
 * Every B letter is kept at its A letter's position plus textBOffset, except during the drop,
 * which moves both by the same amount.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UI_StartingScreen_Animation : MonoBehaviour
{
    [Header("Background")]
    public GameObject background;

    // Objects
    [Header("Visible moving panels")]
    public RectTransform objectA;
    public RectTransform objectB;

    // Start position
    public Vector3 objectAStart = new Vector3(-642, 1339, 0);
    public Vector3 objectBStart = new Vector3(727, -1303, 0);

    // End position
    public Vector3 objectAEnd = new Vector3(-181, 514, 0);
    public Vector3 objectBEnd = new Vector3(262, -470, 0);

    [Header("Letters: logo text, in order")]
    public LetterMotion N;
    public LetterMotion A;
    public LetterMotion R;
    public LetterMotion Q;
    public LetterMotion T;
    public LetterMotion E;
    public LetterMotion C;
    public LetterMotion H;

    [Header("Text B follows Text A")]
    public Vector3 textBOffset = new Vector3(-264, 1076, 0);

    [Header("Logo")]
    public RectTransform logoA;
    public RectTransform logoB;

    public Vector3 logoAStart = new Vector3(0f, -298.3f, 0f);
    public Vector3 logoAEnd = new Vector3(0f, 0f, 0f);

    public Vector3 logoBStart = new Vector3(0f, -298.3f, 0f);
    public Vector3 logoBEnd = new Vector3(0f, 0, 0f);

    [Header("Timing")]
    public float startDelay = 0.5f;
    public float panelsDuration = 1f;

    public float lettersDuration = 0.8f;
    public float letterStagger = 0.06f;

    public float delayBeforeLettersDrop = 0.5f;

    public float lettersDropDuration = 0.35f;
    /// <summary>
    /// Added to each letter's position at the start of the drop, so A and B move by the same amount
    /// and keep their textBOffset relation.
    /// </summary>
    public Vector3 lettersDropOffset = new Vector3(89f, -159f, 0f);

    public float logoRiseDuration = 0.35f;

    /// <summary>
    /// Counted from the moment the background hides, not from the end of the drop; see the
    /// remainingWait calculation in PlayIntro.
    /// </summary>
    public float waitBeforeFade = 3f;

    public float lettersFadeDuration = 0.35f;

    public float panelsReturnDuration = 1f;

    /// <summary>
    /// At the default 0, PlayIntro skips the extra wait after the panels enter.
    /// </summary>
    public float delayAfterPanels;

    private LetterMotion[] letters;

    /// <summary>
    /// Counts completed MovePanels runs: the first is the entry and the second is the return, which
    /// ends the intro.
    /// </summary>
    private int finishedPanelMoves;

    /// <summary>
    /// Stays untouched until the intro ends, then gets activated by MovePanels.
    /// </summary>
    [SerializeField] private GameObject audioManager;

    void Start()
    {
        finishedPanelMoves = 0;
        // The array must exist before InitializeLetters and every later pass iterates it; the
        // order here sets each letter's stagger slot, from N at 0 to H at 7.
        letters = new LetterMotion[] { N, A, R, Q, T, E, C, H };

        objectA.localPosition = objectAStart;
        objectB.localPosition = objectBStart;

        InitializeLetters();
        InitializeLogos();

        StartCoroutine(PlayIntro());
    }

    void InitializeLetters()
    {
        foreach (LetterMotion letter in letters)
        {
            if (letter.letterA != null)
            {
                letter.letterA.localPosition = letter.startA;
                SetGraphicAlpha(letter.letterA, 1f);
            }

            if (letter.letterB != null)
            {
                // Letter B starts at letter A's start plus textBOffset, matching what
                // AnimateLetter writes for a letter that hasn't started yet.
                letter.letterB.localPosition = letter.startA + textBOffset;
                SetGraphicAlpha(letter.letterB, 1f);
            }
        }
    }
    void InitializeLogos()
    {
        if (logoA != null)
        {
            logoA.localPosition = logoAStart;
            // Logos stay hidden until MoveLettersDownAndRaiseLogo activates them, and their alpha
            // is reset to 1 so they reappear opaque.
            logoA.gameObject.SetActive(false);
            SetGraphicAlpha(logoA, 1f);
        }

        if (logoB != null)
        {
            logoB.localPosition = logoBStart;
            logoB.gameObject.SetActive(false);
            SetGraphicAlpha(logoB, 1f);
        }
    }

    /// <summary>
    /// Runs each phase to completion before the next, because every inner coroutine is awaited with
    /// yield return; the final panel return starts from the panels' current positions.
    /// </summary>
    IEnumerator PlayIntro()
    {
        yield return new WaitForSeconds(startDelay);

        // Panels enter
        yield return StartCoroutine(
            MovePanels(
                objectAStart, objectAEnd,
                objectBStart, objectBEnd,
                panelsDuration
            )
        );
        
        if (delayAfterPanels > 0f)
        {
            yield return new WaitForSeconds(delayAfterPanels);
        }

        // Letters animate from offscreen into place
        yield return StartCoroutine(AnimateLettersIn());

        // Clamp letters to exact end position
        foreach (LetterMotion letter in letters)
        {
            if (letter.letterA != null)
            {
                // Leaves every letter exactly on its end pose, because MoveLettersDownAndRaiseLogo
                // reads these positions as its starting points.
                letter.letterA.localPosition = letter.endA;
            }

            if (letter.letterB != null)
            {
                letter.letterB.localPosition = letter.endA + textBOffset;
            }
        }
        
        // Background disappears here
        if (background != null)
        {
            background.SetActive(false);
        }

        // Brief delay AFTER background disappears
        yield return new WaitForSeconds(delayBeforeLettersDrop);

        // Letters drop DOWN while logo comes UP
        yield return StartCoroutine(MoveLettersDownAndRaiseLogo());

        // Time already spent since the background hid; with the defaults it is 0.5 + max(0.35,
        // 0.35) = 0.85 s.
        float elapsed =
            delayBeforeLettersDrop +
            Mathf.Max(lettersDropDuration, logoRiseDuration);

        // With the defaults 3 − 0.85 = 2.15 s is still waited; if the drop phases already took
        // longer than waitBeforeFade, the fade starts at once.
        float remainingWait = waitBeforeFade - elapsed;

        if (remainingWait > 0f)
        {
            yield return new WaitForSeconds(remainingWait);
        }

        // Fade letters + logos out
        yield return StartCoroutine(FadeLettersOut());

        // Panels return to original positions
        yield return StartCoroutine(
            MovePanels(
                objectA.localPosition, objectAStart,
                objectB.localPosition, objectBStart,
                panelsReturnDuration
            )
        );
    }

    /// <summary>
    /// Moves both panels together along SmoothStep-eased straight lines and always ends with an
    /// exact snap to the targets.
    /// </summary>
    IEnumerator MovePanels(
        Vector3 aFrom,
        Vector3 aTo,
        Vector3 bFrom,
        Vector3 bTo,
        float duration
    )
    {
        float t = 0f;

        // With a duration of zero or less the loop never runs and the panels jump straight to
        // their targets.
        while (t < duration)
        {
            t += Time.deltaTime;

            float percent = Mathf.Clamp01(t / duration);
            // SmoothStep gives zero speed at both ends; a frame that overshoots the duration is
            // clamped to percent 1.
            float eased = Mathf.SmoothStep(0, 1, percent);

            objectA.localPosition = Vector3.Lerp(aFrom, aTo, eased);
            objectB.localPosition = Vector3.Lerp(bFrom, bTo, eased);

            yield return null;
        }

        // Sets the exact end pose, since the last eased frame already matches it but the loop can
        // also be skipped entirely.
        objectA.localPosition = aTo;
        objectB.localPosition = bTo;

        finishedPanelMoves++;
        // The count reaches 2 on the return move at the end of PlayIntro, which is the intro's
        // final step.
        if (finishedPanelMoves == 2)
        {
            audioManager.SetActive(true);
            
            // Looks upward from this object through its parents, so a UI_StartingScreen_MainUI
            // must sit on this object or above it.
            UI_StartingScreen_MainUI mainUI = GetComponentInParent<UI_StartingScreen_MainUI>();
            mainUI.introDone = true;

            // Disabling the GameObject also stops the coroutines running on this behaviour.
            this.gameObject.SetActive(false);

        }
    }

    /// <summary>
    /// Runs until the last letter finishes: with 8 letters and the defaults, 0.8 + 7 × 0.06 = 1.22
    /// s.
    /// </summary>
    IEnumerator AnimateLettersIn()
    {
        float totalTime =
            lettersDuration +
            (letters.Length - 1) * letterStagger;

        float t = 0f;

        while (t < totalTime)
        {
            t += Time.deltaTime;

            for (int i = 0; i < letters.Length; i++)
            {
                // Each letter runs on a delayed clock: at t = 0.3, letter index 2 (R) gets 0.3 −
                // 0.12 = 0.18 s of its 0.8 s motion.
                AnimateLetter(
                    letters[i],
                    t - (i * letterStagger)
                );
            }

            yield return null;
        }
    }

    /// <summary>
    /// Positions one letter for its local time, and holds it at its start until the stagger delay
    /// has passed.
    /// </summary>
    void AnimateLetter(LetterMotion letter, float localTime)
    {
        if (letter == null)
            return;

        // Hasn't started yet
        if (localTime <= 0f)
        {
            if (letter.letterA != null)
            {
                letter.letterA.localPosition = letter.startA;
            }

            if (letter.letterB != null)
            {
                letter.letterB.localPosition = letter.startA + textBOffset;
            }

            return;
        }

        // Local times past lettersDuration clamp to 1, so finished letters stay at endA while
        // later ones are still moving.
        float percent =
            Mathf.Clamp01(localTime / lettersDuration);

        float eased =
            Mathf.SmoothStep(0, 1, percent);

        // Letter A
        Vector3 posA = Vector3.Lerp(
            letter.startA,
            letter.endA,
            eased
        );

        if (letter.letterA != null)
        {
            letter.letterA.localPosition = posA;
        }
        if (letter.letterB != null)
        {
            letter.letterB.localPosition =
                posA + textBOffset;
        }
    }
    
    /// <summary>
    /// Drops every letter by lettersDropOffset while both logos rise, running the two motions on
    /// one clock with separate durations.
    /// </summary>
    IEnumerator MoveLettersDownAndRaiseLogo()
    {
        float t = 0f;

        // Store letter positions
        Vector3[] startPositionsA = new Vector3[letters.Length];
        Vector3[] startPositionsB = new Vector3[letters.Length];

        // Captured once before the loop so each frame lerps from a fixed origin instead of
        // compounding movement.
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i].letterA != null)
                startPositionsA[i] = letters[i].letterA.localPosition;

            if (letters[i].letterB != null)
                startPositionsB[i] = letters[i].letterB.localPosition;
        }

        // Activate logo objects
        if (logoA != null)
            logoA.gameObject.SetActive(true);

        if (logoB != null)
            logoB.gameObject.SetActive(true);

        // The loop lasts as long as the slower of the two motions; with equal defaults both take
        // 0.35 s.
        float duration = Mathf.Max(lettersDropDuration, logoRiseDuration);

        while (t < duration)
        {
            t += Time.deltaTime;

            // The faster motion reaches percent 1 early and then holds its end pose until the loop
            // ends.
            float lettersPercent =
                Mathf.Clamp01(t / lettersDropDuration);

            float logoPercent =
                Mathf.Clamp01(t / logoRiseDuration);

            float lettersEased =
                Mathf.SmoothStep(0, 1, lettersPercent);

            float logoEased =
                Mathf.SmoothStep(0, 1, logoPercent);

            // Letters drop DOWN
            for (int i = 0; i < letters.Length; i++)
            {
                if (letters[i].letterA != null)
                {
                    letters[i].letterA.localPosition =
                        Vector3.Lerp(
                            startPositionsA[i],
                            startPositionsA[i] + lettersDropOffset,
                            lettersEased
                        );
                }

                if (letters[i].letterB != null)
                {
                    letters[i].letterB.localPosition =
                        Vector3.Lerp(
                            startPositionsB[i],
                            startPositionsB[i] + lettersDropOffset,
                            lettersEased
                        );
                }
            }

            // Logo rises UP
            if (logoA != null)
            {
                logoA.localPosition =
                    Vector3.Lerp(
                        logoAStart,
                        logoAEnd,
                        logoEased
                    );
            }

            if (logoB != null)
            {
                logoB.localPosition =
                    Vector3.Lerp(
                        logoBStart,
                        logoBEnd,
                        logoEased
                    );
            }

            yield return null;
        }

        // Clamp final positions
        for (int i = 0; i < letters.Length; i++)
        {
            // Writes exact end positions, because the last frame's clamped lerp already lands
            // there but the loop may not run at all.
            if (letters[i].letterA != null)
            {
                letters[i].letterA.localPosition =
                    startPositionsA[i] + lettersDropOffset;
            }

            if (letters[i].letterB != null)
            {
                letters[i].letterB.localPosition =
                    startPositionsB[i] + lettersDropOffset;
            }
        }

        if (logoA != null)
            logoA.localPosition = logoAEnd;

        if (logoB != null)
            logoB.localPosition = logoBEnd;
    }

    /// <summary>
    /// Fades all letters and both logos together, from alpha 1 to 0 over lettersFadeDuration.
    /// </summary>
    IEnumerator FadeLettersOut()
    {
        float t = 0f;

        while (t < lettersFadeDuration)
        {
            t += Time.deltaTime;

            float percent =
                Mathf.Clamp01(t / lettersFadeDuration);

            // The fade is linear, not eased; e.g. halfway through, alpha is 0.5.
            float alpha =
                Mathf.Lerp(1f, 0f, percent);

            foreach (LetterMotion letter in letters)
            {
                SetGraphicAlpha(letter.letterA, alpha);
                SetGraphicAlpha(letter.letterB, alpha);
            }

            SetGraphicAlpha(logoA, alpha);
            SetGraphicAlpha(logoB, alpha);

            yield return null;
        }

        // Forces full transparency even when the loop is skipped by a zero duration.
        foreach (LetterMotion letter in letters)
        {
            SetGraphicAlpha(letter.letterA, 0f);
            SetGraphicAlpha(letter.letterB, 0f);
        }

        SetGraphicAlpha(logoA, 0f);
        SetGraphicAlpha(logoB, 0f);
    }

    /// <summary>
    /// Null rects and rects without a Graphic component are ignored, so it can be called on any
    /// optional slot.
    /// </summary>
    void SetGraphicAlpha(RectTransform rect, float alpha)
    {
        if (rect == null)
            return;

        Graphic g = rect.GetComponent<Graphic>();

        if (g == null)
            return;

        // Color is a struct, so it is copied, changed and assigned back for the change to reach
        // the Graphic.
        Color c = g.color;
        c.a = alpha;
        g.color = c;
    }
}
