/*
 * Shows a dialogue window whose text is typed out letter by letter at LettersPerSecond, with
 * optional answer buttons that each send their index to TalkingWindowManager.DoAnswer. A press
 * while text is still typing completes it; a press after that, when there are no answers, answers
 * with index 0 and closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;

public class WindowTalking : MonoBehaviour
{
    public static WindowTalking Instance;

    public TextMeshProUGUI TxtHeader;
    public TextMeshProUGUI TxtText;
    public GameObject ClickHint;
    public float LettersPerSecond = 30;
    public float DistanceUntilClosing = 3;
    public Transform AnswerParent;
    private float m_curTextLength;
    private string m_targetText;
    private int m_answers;
    private UIWindow m_window;

    public bool IsShowing { get { return m_window.IsOpen; } }

    bool canCloseByClicking
    {
        // Closable only once the text is fully shown and there are no answer buttons.
        get { return (string.IsNullOrEmpty(m_targetText) || TxtText.text.Length >= m_targetText.Length) && m_answers == 0; }
    }

    void Awake()
    {
        Instance = this;
        m_window = GetComponent<UIWindow>();
    }

    void Update()
    {
        if (!IsShowing)
            return;

        // With answers present, the click hint is hidden once the text is complete, since an
        // answer button must be used instead.
        if (ClickHint.activeSelf && m_answers > 0)
        {
            if (string.IsNullOrEmpty(m_targetText) || TxtText.text.Length >= m_targetText.Length)
            {
                ClickHint.SetActive(false);
            }
        }

        // Uses the game time manager's DeltaTime: at 30 letters per second a 0.1 second step adds
        // 3 letters.
        m_curTextLength += LettersPerSecond * BaseManager<SGTimeManager>.Instance.DeltaTime;
        var cutLetters = (int)(m_curTextLength);
        if (TxtText.text.Length < cutLetters)
            TxtText.text = m_targetText.Substring(0, Mathf.Min(cutLetters,m_targetText.Length));
    }

    public void ShowWindow(string header, string text, string[] answers, ushort[] iconids)
    {
        if (string.IsNullOrEmpty(header) || string.IsNullOrEmpty(text))
            return;

        ClickHint.SetActive(true);
        TxtHeader.text = header;
        m_targetText = text;
        // The guard above ensures the text has at least one letter for this first substring.
        TxtText.text = m_targetText.Substring(0, 1);
        m_curTextLength = 1;
        m_answers = answers == null ? 0 : answers.Length;

        resetAnswerList();
        for (int i = 0; i < m_answers; i++)
        {
            var newAnswer = UITalkingAnswer.create();
            // A copy per iteration gives each listener its own index instead of the shared loop
            // variable.
            int index = i;
            newAnswer.Button.onClick.AddListener(() => { BaseManager<TalkingWindowManager>.Instance.DoAnswer(index); });
            newAnswer.setText(answers[i]);
            // iconids is read in step with answers, one icon per answer.
            newAnswer.setIcon(iconids[i]);
            newAnswer.transform.SetParent(AnswerParent);
            newAnswer.transform.localScale = Vector3.one;
        }
        m_window.Show();
    }

    void resetAnswerList()
    {
        while (AnswerParent.childCount > 0)
        {
            var child = AnswerParent.GetChild(0);
            // Detaching first makes childCount drop now; Destroy only takes effect at the end of
            // the frame, so without it the loop would not end.
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    public void CloseWindow()
    {
        TxtText.text = string.Empty;
        m_targetText = string.Empty;
        m_curTextLength = 0;
        m_window.Hide();
    }

    public void PressButton()
    {
        if (TxtText.text.Length < m_targetText.Length)
        {
            // Update fills in the rest of the text on its next run.
            m_curTextLength = m_targetText.Length; // autofinish
        }
        else
        {
            if (canCloseByClicking)
            {
                BaseManager<TalkingWindowManager>.Instance.DoAnswer(0);
                CloseWindow();
            }
        }
    }
}
